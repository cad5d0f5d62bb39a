namespace BlueZip.Core.Archives;

/// <summary>
/// Compression level chosen for a compress request, from Store (no compression) to Ultra.
/// </summary>
public enum CompressionLevelOption
{
    /// <summary>
    /// Store keeps the data uncompressed; the levels run from fastest to strongest compression.
    /// </summary>
    Store,
    Fastest,
    Fast,
    Normal,
    Maximum,
    Ultra,
}
