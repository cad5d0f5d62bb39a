/*
 * Displays one batch's progress and then its result. Token is handed to the batch; the Cancel
 * button and the window's Closed event both cancel it. Report maps each ExtractProgress onto the
 * heading, item, bar and statistics. ShowResult stops the clock, fills the bar and swaps Cancel
 * for Close.
 */
using System.Diagnostics;
using System.Windows;
using BlueZip.App.Localization;
using BlueZip.Core.Archives;

namespace BlueZip.App.Views;

/// <summary>
/// One batch's progress, then its result. Cancel, or closing the window, cancels the batch.
/// </summary>
public partial class ProgressWindow : Window
{
    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// Starts when the window is built, so the elapsed time counts from then.
    /// </summary>
    private readonly Stopwatch _clock = Stopwatch.StartNew();
    private readonly string _working;
    private string? _folder;

    /// <summary>working: the text of the Processing stage, such as Progress.Extracting.</summary>
    public ProgressWindow(string working)
    {
        InitializeComponent();
        _working = working;
        TxtHeading.Text = working;
        Closed += (_, _) => _cts.Cancel();
    }

    public CancellationToken Token => _cts.Token;

    public void Report(ExtractProgress p)
    {
        // Once cancelled, processing reports show Cancelling, so they do not overwrite the text
        // that Cancel_Click set.
        TxtHeading.Text = p.Stage switch
        {
            ProgressStage.Preparing => Loc.T("Progress.Preparing"),
            ProgressStage.Finalizing => Loc.T("Progress.Finalizing"),
            _ when _cts.IsCancellationRequested => Loc.T("Progress.Cancelling"),
            _ => _working,
        };
        // While preparing, the item line shows the number of files found so far, once there is
        // one.
        TxtItem.Text = p.Stage == ProgressStage.Preparing && p.FilesTotal > 0 ? Loc.TF("Progress.FoundFiles", p.FilesTotal) : p.CurrentItem ?? "";
        // Compressed tars read forward-only and have no totals.
        Bar.IsIndeterminate = p.FilesTotal == 0 && p.Stage == ProgressStage.Processing;
        // Bytes take priority over file counts: 25 MB done of 100 MB gives 0.25 whatever the file
        // counts.
        Bar.Value = p.BytesTotal > 0 ? (double)p.BytesDone / p.BytesTotal : p.FilesTotal > 0 ? (double)p.FilesDone / p.FilesTotal : 0;
        TxtStats.Text = Loc.TF("Progress.StatFiles", p.FilesDone, p.FilesTotal) + "   "
            + Loc.TF("Progress.Elapsed", _clock.Elapsed.ToString(@"m\:ss"));
    }

    /// <summary>Shows the outcome: a heading, the lines under it, and Open folder when the folder exists.</summary>
    public void ShowResult(string heading, IReadOnlyList<string> lines, string? folder)
    {
        _clock.Stop();
        Title = TxtHeading.Text = heading;
        TxtItem.Text = "";
        Bar.IsIndeterminate = false;
        // The bar is filled whatever the last report showed, cancelled or failed runs included.
        Bar.Value = Bar.Maximum;
        TxtFailures.Text = string.Join(Environment.NewLine, lines);
        TxtFailures.Visibility = lines.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        _folder = folder;
        // Directory.Exists(null) is false, so a result without a folder hides the button.
        BtnOpenFolder.Visibility = Directory.Exists(folder) ? Visibility.Visible : Visibility.Collapsed;
        BtnCancel.Visibility = Visibility.Collapsed;
        BtnClose.Visibility = Visibility.Visible;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        _cts.Cancel();
        TxtHeading.Text = Loc.T("Progress.Cancelling");
        BtnCancel.IsEnabled = false;
    }

    private void OpenFolder_Click(object sender, RoutedEventArgs e)
        => Process.Start(new ProcessStartInfo(_folder!) { UseShellExecute = true });

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
