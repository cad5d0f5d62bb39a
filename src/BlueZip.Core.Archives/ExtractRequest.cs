using System;

namespace BlueZip.Core.Archives;

/// <summary>One archive to extract, where, and how conflicts and passwords are handled.</summary>
public sealed record ExtractRequest
{
    public string ArchivePath { get; init; }

    /// <summary>InPlace extracts straight into this folder; NewFolder into a new folder named for the archive
    /// under it.</summary>
    public string Destination { get; init; }

    public ExtractLayout Layout { get; init; }

    public OverwriteMode Overwrite { get; init; } = OverwriteMode.Ask;

    public string Password { get; init; }

    /// <summary>If non-null, overrides ZIP filename codepage detection.</summary>
    public int? ForcedZipCodepage { get; init; }

    /// <summary>Asked only under <see cref="OverwriteMode.Ask"/>, with the existing file's path and the incoming
    /// entry.</summary>
    public Func<string, ArchiveEntry, ConflictAction> OnConflict { get; init; }
}
