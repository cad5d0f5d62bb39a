namespace BlueZip.Core.Archives;

/// <summary>
/// InPlace extracts into the archive's directory; NewFolder creates a new folder named for the archive.
/// Explicit in the request so Core never guesses.
/// </summary>
public enum ExtractLayout
{
    /// <summary>
    /// The layout is given explicitly in the request rather than worked out from the archive's
    /// contents.
    /// </summary>
    InPlace,
    NewFolder,
}
