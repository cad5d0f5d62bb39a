namespace BlueZip.Core.Archives;

/// <summary>
/// Per-item answer to an existing file at the destination.
/// </summary>
public enum ConflictAction
{
    /// <summary>
    /// These are one-off answers for a single item; OverwriteMode holds the policy that applies to
    /// the whole batch.
    /// </summary>
    Overwrite,
    Skip,
    /// <summary>A chosen name replaces the item's name at the destination.</summary>
    Rename,
    /// <summary>Stop the whole batch.</summary>
    Cancel,
}
