using System;
using System.Collections.Generic;
using System.Threading;

namespace BlueZip.Core.Archives;

/// <summary>
/// Uniform engine contract; every supported format plugs in here.
/// </summary>
public interface IArchiveEngine
{
    /// <summary>Cheap probe telling whether this engine can open the archive.</summary>
    bool CanOpen(string archivePath);

    /// <summary>Metadata listing of the archive's entries.
    /// <para><paramref name="forcedZipCodepage"/>, if non-null, overrides ZIP filename codepage detection.</para></summary>
    IReadOnlyList<ArchiveEntry> List(string archivePath, string password = null, int? forcedZipCodepage = null);
    /// <summary>Streams extraction and reports the outcome.</summary>
    ExtractOutcome Extract(ExtractRequest request, IProgress<ExtractProgress> progress = null, CancellationToken ct = default);
    /// <summary>Writes an archive from the given sources.</summary>
    void Compress(CompressRequest request, IProgress<ExtractProgress> progress = null, CancellationToken ct = default);
}
