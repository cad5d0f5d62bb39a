namespace BlueZip.Core.Archives;

/// <summary>Progress of an extract or compress run. Totals are 0 when they are not known up front.</summary>
public sealed record ExtractProgress(ProgressStage Stage, int FilesDone, int FilesTotal, long BytesDone, long BytesTotal, string CurrentItem);
