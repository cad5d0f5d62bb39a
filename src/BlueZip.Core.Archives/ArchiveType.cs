namespace BlueZip.Core.Archives;

/// <summary>
/// Writable archive formats.
/// <see cref="Tar"/> is a tar bundle wrapped in a codec: the codec is inferred from the file extension in the
/// compress request — .tar.gz/.tgz → gzip, .tar.bz2/.tbz2/.tbz → bzip2, .tar.zst → zstd.
/// Plain gzip (single-stream, no tar bundling) is a separate format that doesn't enumerate member filenames.
/// </summary>
public enum ArchiveType
{
    /// <summary>
    /// Only Tar takes its codec from the output extension; the other formats are fixed by this
    /// value.
    /// </summary>
    Zip,
    SevenZip,
    Tar,
    /// <summary>
    /// GZip compresses a single stream, so it holds no member filenames.
    /// </summary>
    GZip,
}
