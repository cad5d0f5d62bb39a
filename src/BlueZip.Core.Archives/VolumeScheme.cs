namespace BlueZip.Core.Archives;

/// <summary>Multi-volume naming scheme recognised by <see cref="VolumeDetector"/>.</summary>
public enum VolumeScheme
{
    /// <summary>
    /// None means a single, non-volume file.
    /// </summary>
    None,
    RarPart,
    RarLegacy,
    NumericSplit,
    ZipSpan,
}
