/*
 * Turns shell commands into archive operations. Submit sorts each command's paths into per-action
 * queues and restarts a 450 ms timer. When that timer fires without a new Submit, Flush drains the
 * queues into OperationRunner calls or dialogs. Open commands skip the queues and show viewer
 * windows at once.
 */
using BlueZip.App.Services;
using BlueZip.App.Views;
using BlueZip.Core.Archives;
using System.Windows;
using System.Windows.Threading;

namespace BlueZip.App.Cli;

public sealed class AppController
{
    private readonly AppSettings _settings;
    private readonly OperationRunner _runner;
    private readonly DispatcherTimer _timer;
    /// <summary>
    /// There is one queue per action. CompressDialog and CompressFolder both feed _compressDialog.
    /// </summary>
    private readonly List<string> _extractHere = new();
    private readonly List<string> _extractSmart = new();
    private readonly List<string> _extractToFolder = new();
    private readonly List<string> _extractDialog = new();
    private readonly List<string> _compressZip = new();
    private readonly List<string> _compressDialog = new();

    public AppController(AppSettings settings, OperationRunner runner)
    {
        _settings = settings;
        _runner = runner;
        // Each Submit restarts this quiet period, and Tick stops the timer before calling Flush,
        // so it fires once per burst of commands.
        _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(450) };
        _timer.Tick += (_, _) => { _timer.Stop(); Flush(); };
    }

    // True while there is still work queued or operations running (keeps the singleton app alive).
    public bool HasPendingWork
        => _timer.IsEnabled || _extractHere.Count > 0 || _extractSmart.Count > 0
        || _extractToFolder.Count > 0 || _extractDialog.Count > 0 || _compressZip.Count > 0 || _compressDialog.Count > 0;

    public void Submit(CommandLine cmd)
    {
        switch (cmd.Verb)
        {
            // Open never queues work or arms the timer. With no paths it shows one empty viewer;
            // otherwise it opens one window per path.
            case Verb.Open: if (cmd.Paths.Count == 0) { OpenViewer(null); } else
                { foreach (var p in cmd.Paths) { OpenViewer(p); } } return;
            case Verb.ExtractHere: _extractHere.AddRange(cmd.Paths); break;
            case Verb.ExtractHereSmart: _extractSmart.AddRange(cmd.Paths); break;
            case Verb.ExtractToFolder: _extractToFolder.AddRange(cmd.Paths); break;
            case Verb.ExtractDialog: _extractDialog.AddRange(cmd.Paths); break;
            case Verb.CompressZip: _compressZip.AddRange(cmd.Paths); break;
            case Verb.CompressDialog:
            case Verb.CompressFolder: _compressDialog.AddRange(cmd.Paths); break;
        }
        _timer.Stop();
        _timer.Start();   // re-armed so every selected item of one shell command is batched
    }

    /// <summary>
    /// Order is fixed: the three extract layouts, then the extract dialog, then quick zip, then the
    /// compress dialog. Queues are copied before use and cleared right after; the two dialog queues
    /// are cleared before their modal dialog opens, so paths submitted while it is open are left for
    /// the Flush that their own Submit arms.
    /// </summary>
    private void Flush()
    {
        if (_extractHere.Count > 0)
        {
            _runner.RunExtract(_extractHere.Select(p => new ExtractSpec(p, ExtractLayoutChoice.Here)).ToList());
            _extractHere.Clear();
        }

        if (_extractSmart.Count > 0)
        {
            _runner.RunExtract(_extractSmart.Select(p => new ExtractSpec(p, ExtractLayoutChoice.Smart)).ToList());
            _extractSmart.Clear();
        }

        if (_extractToFolder.Count > 0)
        {
            _runner.RunExtract(_extractToFolder.Select(p => new ExtractSpec(p, ExtractLayoutChoice.ToFolder)).ToList());
            _extractToFolder.Clear();
        }

        if (_extractDialog.Count > 0)
        {
            var archives = _extractDialog.ToList();
            _extractDialog.Clear();
            RunExtractDialog(archives);
        }

        if (_compressZip.Count > 0)
        {
            QuickZip(_compressZip.ToList());
            _compressZip.Clear();
        }

        if (_compressDialog.Count > 0)
        {
            var sources = _compressDialog.ToList();
            _compressDialog.Clear();
            var req = CompressDialog.Show(ActiveWindow(), sources, _settings);
            if (req is not null)
            {
                _runner.RunCompress(req);
            }
        }
        App.RequestShutdownIfIdle();
    }

    private void RunExtractDialog(List<string> archives)
    {
        // The dialog is shown for the first archive only, and its one choice is applied to every
        // archive in the batch.
        var choice = ExtractDialog.Show(ActiveWindow(), archives[0], _settings);
        if (choice is null)
        {
            return;
        }

        // With MakeSubfolder, each archive gets its own root from SmartExtract.PlanToFolder, which
        // receives PathExists to test both files and folders. Without it, all archives go straight
        // into the chosen destination.
        var specs = archives.Select(a =>
        {
            var dest = choice.MakeSubfolder
                ? SmartExtract.PlanToFolder(a, choice.Destination, PathExists).DestinationRoot
                : choice.Destination;
            return new ExtractSpec(a, ExtractLayoutChoice.Here, dest);
        }).ToList();
        _runner.RunExtract(specs);
    }

    private void QuickZip(List<string> sources)
    {
        // Trimming the trailing separator makes C:\Docs\Photos\ yield Photos rather than an empty
        // name. GetDirectoryName is null for a root path, so the root itself becomes the parent.
        var first = sources[0].TrimEnd(Path.DirectorySeparatorChar);
        var parent = Path.GetDirectoryName(first) ?? Path.GetPathRoot(sources[0]) ?? Environment.CurrentDirectory;
        // The base name comes out as follows: one file C:\Docs\Report.txt gives Report, and one
        // folder C:\Docs\Photos gives Photos. Several items under C:\Docs give Docs, while several
        // items at C:\ have an empty parent name and give archive.
        string baseName = sources.Count == 1 ? (Directory.Exists(first) ? Path.GetFileName(first) : Path.GetFileNameWithoutExtension(first))! : Path.GetFileName(parent) is { Length: > 0 } p ? p : "archive";
        // A single file named only by an extension, such as .env, leaves an empty base, which also
        // falls back to archive.
        if (baseName!.Length == 0)
        {
            baseName = "archive";
        }

        var output = NameCollision.UniqueFile(Path.Combine(parent, baseName + ".zip"), File.Exists);
        _runner.RunCompress(new CompressRequest { Sources = sources, OutputPath = output, Format = ArchiveType.Zip, Level = _settings.DefaultCompressLevel });
    }

    private void OpenViewer(string? path)
    {
        new MainWindow(_settings, _runner, path).Show();
    }

    private static bool PathExists(string p) => File.Exists(p) || Directory.Exists(p);

    /// <summary>
    /// This finds the owner for the modal dialogs: the active window, else the first open window,
    /// else null.
    /// </summary>
    private static Window? ActiveWindow()
        => Application.Current.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
           ?? Application.Current.Windows.OfType<Window>().FirstOrDefault();
}
