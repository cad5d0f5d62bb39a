namespace BlueZip.Core.Archives;

/// <summary>
/// The Extract destination's overwrite policy. Ask is the default. Skip/Overwrite/Rename apply to every conflicting
/// item without further prompts.
/// </summary>
public enum OverwriteMode
{
    /// <summary>
    /// Ask is the only mode that prompts; every other mode applies its answer to each conflict.
    /// </summary>
    Ask,
    Overwrite,
    Skip,
    Rename,
}
