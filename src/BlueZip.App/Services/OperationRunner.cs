/*
 * Extract and compress batches each get one ProgressWindow, and the engine runs on a pool thread
 * through Task.Run. Results, prompts and failures come back to the UI thread. RunExtract turns
 * each spec into an ExtractRequest through Request; for the Smart layout, Request first lists the
 * archive through Smart. A password fault from either listing or extracting reaches RunExtract,
 * which prompts and retries that archive with the new password.
 */
using BlueZip.App.Localization;
using BlueZip.App.Views;
using BlueZip.Core.Archives;

namespace BlueZip.App.Services;

/// <summary>
/// Runs extract and compress batches on the engine off the UI thread, one progress window a batch. Passwords
/// and conflicts are asked on the UI thread.
/// </summary>
public sealed class OperationRunner
{
    /// <summary>
    /// At most this many failure lines follow the summary line; with 13 failures, the summary, ten
    /// lines and a line for the remaining 3 are shown.
    /// </summary>
    private const int FailuresShown = 10;

    private readonly AppSettings _settings;

    public OperationRunner(IArchiveEngine engine, AppSettings settings)
    {
        Engine = engine;
        _settings = settings;
    }

    /// <summary>The viewer lists archives through the same engine.</summary>
    public IArchiveEngine Engine { get; }

    public async void RunExtract(IReadOnlyList<ExtractSpec> specs)
    {
        // Volumes of one chain extract once.
        var chains = specs
            .GroupBy(s => Path.Combine(Path.GetDirectoryName(s.Archive) ?? "", VolumeDetector.Detect(s.Archive).FirstVolumeName), StringComparer.OrdinalIgnoreCase)
            .Select(g => g.First()).ToList();
        var window = new ProgressWindow(chains.Count == 1 ? Loc.T("Progress.Extracting") : Loc.TF("Progress.ExtractingN", chains.Count));
        window.Show();
        var progress = new Progress<ExtractProgress>(window.Report);
        var failures = new List<string>();
        // Only the first archive's folder is kept, and that is the folder the result window
        // offers.
        string? folder = null;
        // Set once an answer applies to all; later conflicts return it without a dialog, and
        // ConflictDialog never marks Cancel as applying to all.
        ConflictAction? forAll = null;

        // Called on the engine's thread.
        ConflictAction OnConflict(string path, ArchiveEntry entry) => forAll ?? window.Dispatcher.Invoke(() =>
        {
            var (action, applyToAll) = ConflictDialog.Ask(window, path, entry);
            if (applyToAll) forAll = action;
            return action;
        });

        foreach (var spec in chains)
        {
            string name = Path.GetFileName(spec.Archive);
            string? password = null;
            // The same archive is retried after each password prompt until it finishes, is
            // skipped, or the window's token is cancelled.
            while (!window.Token.IsCancellationRequested)
            {
                try
                {
                    // Request is built inside Task.Run, so a password fault from Smart's listing
                    // also lands in the catch below.
                    var outcome = await Task.Run(() => Engine.Extract(Request(spec, password, OnConflict), progress, window.Token));
                    folder ??= outcome.Folder;
                    failures.AddRange(outcome.Failures.Select(f => $"{name}: {f.Item} ({Loc.T("Fail." + f.Reason)})"));
                    if (outcome.Cancelled) window.Close();
                    break;
                }
                catch (ArchivePasswordException e)
                {
                    // WrongPassword tells the prompt whether a given password failed rather than
                    // none being given.
                    password = PasswordDialog.Ask(window, name, e.WrongPassword);
                    // A cancelled prompt skips this archive.
                    if (password is null) break;
                }
            }
        }

        // A cancelled batch ends here, with no result shown.
        if (window.Token.IsCancellationRequested) return;
        List<string> lines = failures.Count == 0 ? [] : failures.Take(FailuresShown).Prepend(Loc.TF("Progress.FailedSummary", failures.Count)).ToList();
        if (failures.Count > FailuresShown) lines.Add(Loc.TF("Progress.AndMoreFailures", failures.Count - FailuresShown));
        window.ShowResult(Loc.T(failures.Count == 0 ? "Progress.ExtractDone" : "Progress.ExtractedWithErrors"), lines, folder);
    }

    public async void RunCompress(CompressRequest request)
    {
        var window = new ProgressWindow(Loc.T("Progress.Compressing"));
        window.Show();
        try
        {
            await Task.Run(() => Engine.Compress(request, new Progress<ExtractProgress>(window.Report), window.Token));
            window.Close();
        }
        catch (OperationCanceledException)
        {
            // Cancellation closes the window quietly; any other failure keeps it open with its
            // message.
            window.Close();
        }
        catch (Exception e)
        {
            window.ShowResult(Loc.T("Progress.CompressFailed"), [e.Message], null);
        }
    }

    /// <summary>
    /// Here: in place, into the spec's destination or the archive's folder. ToFolder: a new folder under the
    /// archive's folder. Smart: SmartExtract's choice from the listing.
    /// </summary>
    private ExtractRequest Request(ExtractSpec spec, string? password, Func<string, ArchiveEntry, ConflictAction> onConflict)
    {
        // The archive's own folder, taken from its full path, is the default destination.
        string folder = Path.GetDirectoryName(Path.GetFullPath(spec.Archive))!;
        var (layout, destination) = spec.Layout switch
        {
            ExtractLayoutChoice.ToFolder => (ExtractLayout.NewFolder, folder),
            ExtractLayoutChoice.Smart => Smart(spec.Archive, folder, password),
            _ => (ExtractLayout.InPlace, spec.Destination ?? folder),
        };
        return new ExtractRequest
        {
            ArchivePath = spec.Archive, Destination = destination, Layout = layout, Overwrite = _settings.Overwrite,
            Password = password, ForcedZipCodepage = _settings.ZipCodepage, OnConflict = onConflict,
        };
    }

    /// <summary>An archive that cannot be listed goes to a new folder, where Extract reports why.</summary>
    private (ExtractLayout, string) Smart(string archive, string folder, string? password)
    {
        IReadOnlyList<ArchiveEntry> entries;
        try
        {
            // The password is passed so an archive with encrypted names can be listed; a password
            // fault is not caught here, so it reaches RunExtract's prompt.
            entries = Engine.List(archive, password, _settings.ZipCodepage);
        }
        catch (Exception e) when (e is not ArchivePasswordException)
        {
            return (ExtractLayout.NewFolder, folder);
        }

        // SmartExtract.Choose is given a test against existing files and folders on disk.
        return (ExtractLayout.InPlace, SmartExtract.Choose(archive, entries, p => File.Exists(p) || Directory.Exists(p)).DestinationRoot);
    }
}
