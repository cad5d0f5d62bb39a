namespace BlueZip.Core.Archives;

/// <summary>The four states of the progress line (Processing… / Preparing… / Finalizing… / Completed).</summary>
public enum ProgressStage
{
    /// <summary>Steady-state work; shown as Processing…</summary>
    Processing,
    /// <summary>Setup in progress (folder scan, before any work begins); shown as Preparing…</summary>
    Preparing,
    /// <summary>Work complete, settling (archive trailer write, file flush); shown as Finalizing…</summary>
    Finalizing,
    /// <summary>Terminal success; shown as Completed.</summary>
    Completed,
}
