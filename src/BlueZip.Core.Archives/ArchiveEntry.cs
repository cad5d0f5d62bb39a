using System;

namespace BlueZip.Core.Archives;

/// <summary>One item of an archive listing; <paramref name="Path"/> is the path inside the archive.</summary>
public sealed record ArchiveEntry(string Path, long Size, DateTime? Modified, bool IsFolder, bool IsEncrypted);
