using System.Collections.Generic;

namespace BlueZip.Core.Archives;

/// <summary>Files and folders to pack into <see cref="OutputPath"/>; a folder is stored under its own name.</summary>
public sealed record CompressRequest
{
    public IReadOnlyList<string> Sources { get; init; }
    public string OutputPath { get; init; }
    public ArchiveType Format { get; init; }
    public CompressionLevelOption Level { get; init; } = CompressionLevelOption.Normal;

    /// <summary>Zip and 7z only.</summary>
    public string Password { get; init; }

    /// <summary>7z only: the file names are encrypted too.</summary>
    public bool EncryptNames { get; init; }
}
