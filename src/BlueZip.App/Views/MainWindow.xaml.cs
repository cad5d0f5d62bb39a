/*
 * Lists one archive's files and extracts them through the runner. Load clears the view, lists the
 * entries on a thread-pool task, and asks for a password again after each password fault until the
 * list loads or the user gives up. Only a successful load sets _path and enables the extract
 * buttons, so both click handlers can rely on it. Open and drop also go through Load.
 */
using System.Windows;
using BlueZip.App.Localization;
using BlueZip.App.Services;
using BlueZip.Core.Archives;
using Microsoft.Win32;

namespace BlueZip.App.Views;

/// <summary>
/// The viewer: lists one archive's files off the UI thread and extracts it through the runner. An empty start
/// shows the drop hint.
/// </summary>
public partial class MainWindow : Window
{
    private readonly AppSettings _settings;
    private readonly OperationRunner _runner;
    /// <summary>
    /// Null while loading or after a failed load; the extract buttons are disabled then.
    /// </summary>
    private string? _path;

    public MainWindow(AppSettings settings, OperationRunner runner, string? path)
    {
        InitializeComponent();
        _settings = settings;
        _runner = runner;
        // Without a path the drop hint stays visible.
        if (path is not null) Load(path);
    }

    private sealed record Row(string Name, string Folder, string Size, string Modified);

    private async void Load(string path)
    {
        // Cleared first, so a failed load of a second archive leaves no stale list or enabled
        // buttons.
        _path = null;
        BtnExtract.IsEnabled = BtnExtractTo.IsEnabled = false;
        TxtDropHint.Visibility = Visibility.Collapsed;
        Items.ItemsSource = null;
        Title = Path.GetFileName(path) + " - BlueZip";
        if (!File.Exists(path))
        {
            TxtStatus.Text = Loc.TF("Main.FileNotFound", path);
            return;
        }

        TxtStatus.Text = Loc.T("Main.Loading");
        string? password = null;
        while (true)
        {
            try
            {
                // Only files are shown and counted; folder entries are left out of the list and of
                // the totals.
                var files = (await Task.Run(() => _runner.Engine.List(path, password, _settings.ZipCodepage))).Where(e => !e.IsFolder).ToList();
                Items.ItemsSource = files.Select(e =>
                {
                    var p = e.Path.Replace('\\', '/');
                    // For docs\a\b.txt the path becomes docs/a/b.txt and the last slash is at
                    // index 6, giving the name b.txt and the folder docs/a; for x.txt the index is
                    // -1, giving the name x.txt and an empty folder.
                    int slash = p.LastIndexOf('/');
                    return new Row(p[(slash + 1)..], slash < 0 ? "" : p[..slash], FormatSize(e.Size), $"{e.Modified:g}");
                }).ToList();
                TxtStatus.Text = Loc.TF("Main.FilesSize", files.Count, FormatSize(files.Sum(e => e.Size)));
                _path = path;
                BtnExtract.IsEnabled = BtnExtractTo.IsEnabled = true;
                return;
            }
            catch (ArchivePasswordException e)
            {
                // WrongPassword tells the dialog whether a password was already tried; the loop
                // then lists again with the new one.
                password = PasswordDialog.Ask(this, Path.GetFileName(path), e.WrongPassword);
                if (password is null)
                {
                    TxtStatus.Text = Loc.T("Main.PasswordRequired");
                    return;
                }
            }
            catch (Exception)
            {
                TxtStatus.Text = Loc.TF("Main.CannotOpen", Path.GetFileName(path));
                return;
            }
        }
    }

    private void Open_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new OpenFileDialog
        {
            Filter = $"{Loc.T("Filter.Archives")}|*.zip;*.7z;*.rar;*.r00;*.tar;*.gz;*.tgz;*.bz2;*.tbz;*.tbz2;*.xz;*.txz;*.zst;*.z01;*.001|{Loc.T("Filter.AllFiles")}|*.*",
        };
        if (dlg.ShowDialog(this) == true) Load(dlg.FileName);
    }

    private void Window_Drop(object sender, DragEventArgs e)
    {
        // Only the first dropped path is opened.
        if (e.Data.GetData(DataFormats.FileDrop) is string[] { Length: > 0 } paths) Load(paths[0]);
    }

    private void Extract_Click(object sender, RoutedEventArgs e)
        => _runner.RunExtract([new ExtractSpec(_path!, ExtractLayoutChoice.Smart)]);

    private void ExtractTo_Click(object sender, RoutedEventArgs e)
    {
        var choice = ExtractDialog.Show(this, _path!, _settings);
        if (choice is null) return;
        // With a subfolder, PlanToFolder picks a folder under the destination, told which names
        // already exist; the archive is then extracted Here into that folder.
        var dest = choice.MakeSubfolder
            ? SmartExtract.PlanToFolder(_path!, choice.Destination, p => File.Exists(p) || Directory.Exists(p)).DestinationRoot
            : choice.Destination;
        _runner.RunExtract([new ExtractSpec(_path!, ExtractLayoutChoice.Here, dest)]);
    }

    /// <summary>
    /// Divides by 1024 until below 1024 or at TB: 1536 gives 1.5 KB, 1023 gives 1023 B. The decimal
    /// separator follows the current culture. ConflictDialog also uses this.
    /// </summary>
    internal static string FormatSize(long bytes)
    {
        string[] units = ["B", "KB", "MB", "GB", "TB"];
        double size = bytes;
        int unit = 0;
        for (; size >= 1024 && unit < units.Length - 1; unit++) size /= 1024;
        return unit == 0 ? $"{bytes} B" : $"{size:0.#} {units[unit]}";
    }
}
