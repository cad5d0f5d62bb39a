using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using SharpCompress.Archives;
using SharpCompress.Common;
using SharpCompress.Common.SevenZip;
using SharpCompress.Common.Zip;
using SharpCompress.Compressors.ZStandard;
using SharpCompress.Crypto;
using SharpCompress.IO;
using SharpCompress.Readers;
using SharpCompress.Writers;
using SharpCompress.Writers.GZip;
using ArchiveFormat = SharpCompress.Common.ArchiveType;

namespace BlueZip.Core.Archives;

/// <summary>
/// The engine for every format: reads through SharpCompress, writes zip and 7z with the 7-Zip console program
/// and tar and gzip with SharpCompress.
/// </summary>
public sealed class ArchiveEngine : IArchiveEngine
{
    /// <summary>7z.exe beside BlueZip.exe on Windows; Debian's 7zip package (7zz) elsewhere.</summary>
    private static readonly string SevenZipProgram =
        OperatingSystem.IsWindows() ? Path.Combine(AppContext.BaseDirectory, "7z.exe") : "7zz";

    private static readonly Encoding StrictUtf8 = new UTF8Encoding(false, true);

    static ArchiveEngine() => Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

    public bool CanOpen(string archivePath)
    {
        try
        {
            var first = Volumes(archivePath)[0];
            if (ArchiveFactory.IsArchive(first.FullName, out _))
            {
                return true;
            }

            // Compressed tars (.tar.bz2, .tar.xz, .tar.zst) are known only to the forward-only readers.
            using var reader = ReaderFactory.Open(first, new ReaderOptions());
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public IReadOnlyList<ArchiveEntry> List(string archivePath, string password = null, int? forcedZipCodepage = null)
    {
        var volumes = Volumes(archivePath);
        var options = Options(volumes, password, forcedZipCodepage);
        return Guarded(password, () =>
        {
            using var archive = OpenSeekable(volumes, options);
            var entries = archive is null ? Items(null, volumes, options).Select(i => i.Entry) : archive.Entries;
            return entries.Select(e => ToEntry(e, Key(e, archivePath))).ToList();
        });
    }

    public ExtractOutcome Extract(ExtractRequest request, IProgress<ExtractProgress> progress = null, CancellationToken ct = default)
    {
        string name = Path.GetFileName(request.ArchivePath);
        string root = request.Layout == ExtractLayout.NewFolder
            ? SmartExtract.PlanToFolder(request.ArchivePath, request.Destination, p => File.Exists(p) || Directory.Exists(p)).DestinationRoot
            : request.Destination;
        string rootPrefix = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        var failures = new List<ExtractFailure>();
        int done = 0, total = 0, extracted = 0;
        long bytes = 0, bytesTotal = 0;
        bool cancelled = false;
        progress?.Report(new ExtractProgress(ProgressStage.Preparing, 0, 0, 0, 0, name));

        IArchive archive = null;
        try
        {
            var volumes = Volumes(request.ArchivePath);
            var options = Options(volumes, request.Password, request.ForcedZipCodepage);
            var entries = Guarded(request.Password, () => CheckPassword(archive = OpenSeekable(volumes, options), request.Password));
            total = entries?.Count(e => !e.IsDirectory) ?? 0;
            bytesTotal = entries?.Sum(e => e.Size) ?? 0;

            foreach (var (entry, open) in Items(archive, volumes, options))
            {
                if (ct.IsCancellationRequested)
                {
                    cancelled = true;
                    break;
                }

                string key = Key(entry, name);
                string target = Path.GetFullPath(Path.Combine(root, key));
                if (!target.StartsWith(rootPrefix, StringComparison.Ordinal))
                {
                    failures.Add(new ExtractFailure(key, FailureReason.UnsafePath));
                    continue;
                }

                if (entry.IsDirectory)
                {
                    Directory.CreateDirectory(target);
                    continue;
                }

                progress?.Report(new ExtractProgress(ProgressStage.Processing, done, total, bytes, bytesTotal, key));
                done++;
                bytes += entry.Size;
                if (File.Exists(target))
                {
                    var action = request.Overwrite switch
                    {
                        OverwriteMode.Overwrite => ConflictAction.Overwrite,
                        OverwriteMode.Skip => ConflictAction.Skip,
                        OverwriteMode.Rename => ConflictAction.Rename,
                        _ => request.OnConflict?.Invoke(target, ToEntry(entry, key)) ?? ConflictAction.Skip,
                    };
                    if (action == ConflictAction.Cancel)
                    {
                        cancelled = true;
                        break;
                    }

                    if (action == ConflictAction.Skip)
                    {
                        continue;
                    }

                    if (action == ConflictAction.Rename)
                    {
                        target = NameCollision.UniqueFile(target, File.Exists);
                    }
                }

                try
                {
                    if (Write(entry, open, target, ct))
                    {
                        extracted++;
                    }
                    else
                    {
                        failures.Add(new ExtractFailure(key, FailureReason.CrcError));
                    }
                }
                catch (OperationCanceledException)
                {
                    cancelled = true;
                    break;
                }
                catch (Exception e)
                {
                    // The partial file stays; the rest of the batch goes on.
                    failures.Add(new ExtractFailure(key, Classify(e)));
                }
            }
        }
        catch (Exception e) when (e is not ArchivePasswordException)
        {
            failures.Add(new ExtractFailure(name, Classify(e)));
        }
        finally
        {
            archive?.Dispose();
        }

        progress?.Report(new ExtractProgress(ProgressStage.Finalizing, done, total, bytes, bytesTotal, null));
        progress?.Report(new ExtractProgress(ProgressStage.Completed, done, total, bytes, bytesTotal, null));
        return new ExtractOutcome(root, extracted, failures, cancelled);
    }

    public void Compress(CompressRequest request, IProgress<ExtractProgress> progress = null, CancellationToken ct = default)
    {
        // A folder is stored under its own name.
        var files = request.Sources.SelectMany(s => Directory.Exists(s)
            ? Directory.EnumerateFiles(s, "*", SearchOption.AllDirectories)
                .Select(f => (Path: f, Name: Path.Combine(Path.GetFileName(Path.TrimEndingDirectorySeparator(s)), Path.GetRelativePath(s, f))))
            : [(Path: s, Name: Path.GetFileName(s))]).ToList();
        long bytesTotal = files.Sum(f => new FileInfo(f.Path).Length);
        progress?.Report(new ExtractProgress(ProgressStage.Preparing, 0, files.Count, 0, bytesTotal, null));
        if (request.Format == ArchiveType.GZip && (request.Sources.Count != 1 || !File.Exists(request.Sources[0])))
        {
            throw new ArgumentException("GZip takes exactly one file.");
        }

        // Written beside the output and moved over it at the end, so an existing output is replaced, never
        // appended to, and a cancelled or failed run leaves no partial archive.
        string temp = request.OutputPath + "." + Guid.NewGuid().ToString("N") + ".tmp";
        try
        {
            if (request.Format is ArchiveType.Zip or ArchiveType.SevenZip)
            {
                progress?.Report(new ExtractProgress(ProgressStage.Processing, 0, files.Count, 0, bytesTotal, null));
                RunSevenZip(request, temp, ct);
            }
            else
            {
                WriteTarOrGZip(request, files, temp, bytesTotal, progress, ct);
            }

            progress?.Report(new ExtractProgress(ProgressStage.Finalizing, files.Count, files.Count, bytesTotal, bytesTotal, null));
            File.Move(temp, request.OutputPath, overwrite: true);
        }
        finally
        {
            File.Delete(temp);
        }

        progress?.Report(new ExtractProgress(ProgressStage.Completed, files.Count, files.Count, bytesTotal, bytesTotal, null));
    }

    /// <summary>The chain of volumes from its first one, whichever volume was named.</summary>
    private static List<FileInfo> Volumes(string archivePath)
    {
        string full = Path.GetFullPath(archivePath);
        string first = Path.Combine(Path.GetDirectoryName(full), VolumeDetector.Detect(full).FirstVolumeName);
        var volumes = File.Exists(first) ? ArchiveFactory.GetFileParts(first).Select(p => new FileInfo(p)).ToList() : [];
        // A missing first volume, or a gap before the named one, leaves the named volume out of the chain.
        if (!volumes.Any(v => string.Equals(v.FullName, full, StringComparison.OrdinalIgnoreCase)))
        {
            throw new FileNotFoundException("A volume of the archive is missing.", full);
        }

        return volumes;
    }

    /// <summary>Null for what only opens forward-only: compressed tars and .gz.</summary>
    private static IArchive OpenSeekable(List<FileInfo> volumes, ReaderOptions options)
    {
        ArchiveFactory.IsArchive(volumes[0].FullName, out var type);
        return type is null or ArchiveFormat.GZip ? null : ArchiveFactory.Open(volumes, options);
    }

    /// <summary>
    /// Every entry in archive order with a way to open its data. Solid archives and 7z go through one forward
    /// pass, as they decode in sequence.
    /// </summary>
    private static IEnumerable<(IEntry Entry, Func<Stream> Open)> Items(IArchive archive, List<FileInfo> volumes, ReaderOptions options)
    {
        bool spanned = volumes.Count > 1 && VolumeDetector.Detect(volumes[1].Name).Scheme == VolumeScheme.ZipSpan;
        if (archive is not null && !archive.IsSolid && archive.Type != ArchiveFormat.SevenZip && !spanned)
        {
            foreach (var entry in archive.Entries)
            {
                yield return (entry, entry.OpenEntryStream);
            }

            yield break;
        }

        // A spanned zip's entries end early read from its .zip: it reads in the order it was written (.z01, .z02,
        // ..., its .zip last), from past the split marker that starts its first part.
        var parts = spanned ? volumes.Skip(1).Append(volumes[0]).ToList() : volumes;
        using var stream = archive is null || spanned ? new SourceStream(parts[0], i => i < parts.Count ? parts[i] : null, options) : null;
        if (spanned)
        {
            stream.Position = 4;
        }

        using var reader = stream is null ? archive.ExtractAllEntries() : ReaderFactory.Open(stream, options);
        while (reader.MoveToNextEntry())
        {
            yield return (reader.Entry, reader.OpenEntryStream);
        }
    }

    /// <summary>
    /// Reads the first encrypted file, so a missing or wrong password is known before anything is written.
    /// </summary>
    private static List<IArchiveEntry> CheckPassword(IArchive archive, string password)
    {
        var entries = archive?.Entries.ToList();
        var locked = entries?.FirstOrDefault(e => e.IsEncrypted && !e.IsDirectory);
        if (locked is null)
        {
            return entries;
        }

        if (password is null)
        {
            throw new ArchivePasswordException(false);
        }

        // A stored file decodes under a wrong key without error: only its CRC tells.
        using var data = locked.OpenEntryStream();
        using var check = new Crc32Stream(Stream.Null);
        data.CopyTo(check);
        return CrcMatches(locked, check.Crc) ? entries : throw new ArchivePasswordException(true);
    }

    /// <summary>
    /// Password faults: a crypto error with no password given, and, with one given, the crypto or data error
    /// that a wrong key gives (7z with encrypted names already fails while listing).
    /// </summary>
    private static T Guarded<T>(string password, Func<T> body)
    {
        try
        {
            return body();
        }
        catch (CryptographicException) when (password is null)
        {
            throw new ArchivePasswordException(false);
        }
        catch (SharpCompressException) when (password is not null)
        {
            throw new ArchivePasswordException(true);
        }
    }

    /// <summary>Copies the entry to <paramref name="target"/>; false when the CRC that zip and 7z store does not
    /// match, as SharpCompress does not check it there.</summary>
    private static bool Write(IEntry entry, Func<Stream> open, string target, CancellationToken ct)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        uint crc;
        using (var source = open())
        using (var file = File.Create(target))
        using (var output = new Crc32Stream(file))
        {
            var buffer = new byte[81920];
            for (int n; (n = source.Read(buffer, 0, buffer.Length)) > 0;)
            {
                ct.ThrowIfCancellationRequested();
                output.Write(buffer, 0, n);
            }

            crc = output.Crc;
        }

        if (entry.LastModifiedTime is { } modified)
        {
            File.SetLastWriteTime(target, modified);
        }

        return CrcMatches(entry, crc);
    }

    private static bool CrcMatches(IEntry entry, uint crc) => entry.Crc == 0 || entry is not (ZipEntry or SevenZipEntry) || crc == (uint)entry.Crc;

    private static FailureReason Classify(Exception e) => e switch
    {
        FileNotFoundException or IncompleteArchiveException or MultiVolumeExtractionException or MultipartStreamRequiredException
            => FailureReason.Unavailable,
        EndOfStreamException => FailureReason.UnexpectedEnd,
        NotSupportedException => FailureReason.UnsupportedMethod,
        SharpCompressException => FailureReason.DataError,
        IOException or UnauthorizedAccessException => FailureReason.IoError,
        _ => FailureReason.Unknown,
    };

    private static ArchiveEntry ToEntry(IEntry e, string key) => new(key, e.Size, e.LastModifiedTime, e.IsDirectory, e.IsEncrypted);

    /// <summary>A .gz made without a stored name holds its file under the archive's name less ".gz".</summary>
    private static string Key(IEntry entry, string archivePath) => entry.Key ?? Path.GetFileNameWithoutExtension(archivePath);

    /// <summary>The forced codepage overrides zip names only.</summary>
    private static ReaderOptions Options(List<FileInfo> volumes, string password, int? forcedZipCodepage)
    {
        bool zip = ArchiveFactory.IsArchive(volumes[0].FullName, out var format) && format == ArchiveFormat.Zip;
        return new()
        {
            Password = password,
            ArchiveEncoding = new ArchiveEncoding { CustomDecoder = (bytes, start, length, type) => DecodeName(bytes, start, length, type, zip ? forcedZipCodepage : null) },
        };
    }

    /// <summary>
    /// Names flagged UTF-8 stay UTF-8. Others take the forced codepage, else UTF-8 when they are valid UTF-8,
    /// else the system's OEM code page.
    /// </summary>
    private static string DecodeName(byte[] bytes, int start, int length, EncodingType type, int? forcedCodepage)
    {
        if (type == EncodingType.UTF8)
        {
            return Encoding.UTF8.GetString(bytes, start, length);
        }

        if (forcedCodepage is { } codepage)
        {
            return Encoding.GetEncoding(codepage).GetString(bytes, start, length);
        }

        try
        {
            return StrictUtf8.GetString(bytes, start, length);
        }
        catch (DecoderFallbackException)
        {
            return Encoding.GetEncoding(CultureInfo.CurrentCulture.TextInfo.OEMCodePage).GetString(bytes, start, length);
        }
    }

    private static void RunSevenZip(CompressRequest request, string output, CancellationToken ct)
    {
        var start = new ProcessStartInfo(SevenZipProgram) { UseShellExecute = false, CreateNoWindow = true, RedirectStandardError = true };
        bool zip = request.Format == ArchiveType.Zip;
        foreach (var arg in new[] { "a", zip ? "-tzip" : "-t7z", "-mx" + new[] { 0, 1, 3, 5, 7, 9 }[(int)request.Level], "-y", "-bso0", "-bsp0" })
        {
            start.ArgumentList.Add(arg);
        }

        if (!string.IsNullOrEmpty(request.Password))
        {
            start.ArgumentList.Add("-p" + request.Password);
            start.ArgumentList.Add(zip ? "-mem=AES256" : "-mhe=" + (request.EncryptNames ? "on" : "off"));
        }

        start.ArgumentList.Add("--");
        start.ArgumentList.Add(output);
        foreach (var source in request.Sources)
        {
            start.ArgumentList.Add(Path.TrimEndingDirectorySeparator(source));
        }

        using var process = Process.Start(start);
        using var kill = ct.Register(() => process.Kill(entireProcessTree: true));
        string errors = process.StandardError.ReadToEnd();
        process.WaitForExit();
        ct.ThrowIfCancellationRequested();
        if (process.ExitCode != 0)
        {
            throw new IOException(errors.Trim());
        }
    }

    /// <summary>Tar takes its codec from the output extension (.tar.gz/.tgz, .tar.bz2/.tbz2/.tbz, .tar.zst; else
    /// plain tar); GZip packs its one file.</summary>
    private static void WriteTarOrGZip(CompressRequest request, List<(string Path, string Name)> files, string output,
        long bytesTotal, IProgress<ExtractProgress> progress, CancellationToken ct)
    {
        string lower = request.OutputPath.ToLowerInvariant();
        var codec = request.Format == ArchiveType.GZip ? CompressionType.GZip
            : lower.EndsWith(".tar.gz") || lower.EndsWith(".tgz") ? CompressionType.GZip
            : lower.EndsWith(".tar.bz2") || lower.EndsWith(".tbz2") || lower.EndsWith(".tbz") ? CompressionType.BZip2
            : lower.EndsWith(".tar.zst") ? CompressionType.ZStandard
            : CompressionType.None;
        using var file = File.Create(output);
        // SharpCompress's tar writer has no zstd codec: the plain tar goes through a zstd stream instead.
        using Stream zstd = codec == CompressionType.ZStandard ? new CompressionStream(file) : null;
        using var writer = request.Format == ArchiveType.GZip
            ? WriterFactory.Open(file, ArchiveFormat.GZip, new GZipWriterOptions())
            : WriterFactory.Open(zstd ?? file, ArchiveFormat.Tar, new WriterOptions(zstd is null ? codec : CompressionType.None));
        long bytes = 0;
        for (int i = 0; i < files.Count; i++)
        {
            ct.ThrowIfCancellationRequested();
            progress?.Report(new ExtractProgress(ProgressStage.Processing, i, files.Count, bytes, bytesTotal, files[i].Name));
            writer.Write(files[i].Name.Replace('\\', '/'), files[i].Path);
            bytes += new FileInfo(files[i].Path).Length;
        }
    }
}
