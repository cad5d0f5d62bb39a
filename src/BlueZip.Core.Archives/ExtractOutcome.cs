using System.Collections.Generic;

namespace BlueZip.Core.Archives;

/// <summary>One item that could not be extracted, and why.</summary>
public sealed record ExtractFailure(string Item, FailureReason Reason);

/// <summary>The folder extracted into, how many items were written, the items that failed, and whether the
/// batch was cancelled.</summary>
public sealed record ExtractOutcome(string Folder, int Extracted, IReadOnlyList<ExtractFailure> Failures, bool Cancelled);
