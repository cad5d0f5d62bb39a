/*
 * Builds a compress request for the chosen sources. The constructor proposes an output path and
 * lists only the formats the sources allow. Each format change rewrites the output's extension and
 * enables the password box only for zip and 7z, and name encryption only for 7z. Create_Click
 * checks only that an output was typed. Show turns an accepted dialog into a CompressRequest, with
 * the output made absolute and the disabled options dropped. The settings give the preselected
 * format and level.
 */
using System.Windows;
using System.Windows.Controls;
using BlueZip.App.Localization;
using BlueZip.App.Services;
using BlueZip.Core.Archives;
using Microsoft.Win32;

namespace BlueZip.App.Views;

public partial class CompressDialog : Window
{
    /// <summary>The extension each format writes; a tar takes its codec from the extension the user gives.</summary>
    private static readonly Dictionary<ArchiveType, string> Extensions = new()
    {
        [ArchiveType.Zip] = ".zip", [ArchiveType.SevenZip] = ".7z", [ArchiveType.Tar] = ".tar.gz", [ArchiveType.GZip] = ".gz",
    };

    /// <summary>The levels the localization tables name.</summary>
    private static readonly CompressionLevelOption[] Levels =
    [
        CompressionLevelOption.Store, CompressionLevelOption.Fast, CompressionLevelOption.Normal,
        CompressionLevelOption.Maximum, CompressionLevelOption.Ultra,
    ];

    /// <summary>
    /// paths must hold at least one item, since the first one names the output.
    /// </summary>
    public CompressDialog(IReadOnlyList<string> paths, AppSettings settings)
    {
        InitializeComponent();
        // Trimming the separator lets a folder given as C:\Docs\Reports\ yield the name Reports
        // and the parent C:\Docs, so the output becomes C:\Docs\Reports, and C:\Docs\Reports.zip
        // once Zip is selected.
        var first = Path.TrimEndingDirectorySeparator(paths[0]);
        // At a drive root GetDirectoryName gives null, so the root itself is the parent; its file
        // name is then empty and the stem falls back to "archive".
        var parent = Path.GetDirectoryName(first) ?? first;
        TxtItems.Text = paths.Count == 1 ? Path.GetFileName(first) : Loc.TF("Compress.NItems", paths.Count);
        // One source is named for itself, several for their folder.
        var stem = paths.Count == 1 ? (Directory.Exists(first) ? Path.GetFileName(first) : Path.GetFileNameWithoutExtension(first)) : Path.GetFileName(parent);
        TxtOutput.Text = Path.Combine(parent, stem is { Length: > 0 } ? stem : "archive");
        // GZip packs exactly one file.
        var formats = Extensions.Where(f => f.Key != ArchiveType.GZip || (paths.Count == 1 && File.Exists(first))).ToList();
        CmbFormat.ItemsSource = formats;
        CmbLevel.ItemsSource = Levels.Select(l => new KeyValuePair<CompressionLevelOption, string>(l, Loc.T("Level." + l)));
        // The level list holds the five named levels, so a saved default outside them leaves
        // nothing selected, and Show then uses the setting itself.
        CmbLevel.SelectedValue = settings.DefaultCompressLevel;
        // Selecting the format adds its extension to the output.
        CmbFormat.SelectedValue = formats.Any(f => f.Key == settings.DefaultFormat) ? settings.DefaultFormat : ArchiveType.Zip;
    }

    /// <summary>
    /// Set in the constructor before Show reads it, so the cast always has a format to unbox.
    /// </summary>
    private ArchiveType Format => (ArchiveType)CmbFormat.SelectedValue;

    private void Format_Changed(object sender, SelectionChangedEventArgs e)
    {
        var text = TxtOutput.Text;
        // Only the extensions in the table are replaced. An extension the user typed, such as
        // .tar.bz2, is kept and the new one appended: x.tar.bz2 becomes x.tar.bz2.zip.
        var old = Extensions.Values.FirstOrDefault(x => text.EndsWith(x, StringComparison.OrdinalIgnoreCase));
        TxtOutput.Text = (old is null ? text : text[..^old.Length]) + Extensions[Format];
        // Show ignores a password typed while this box is disabled, so a password typed for zip is
        // dropped after a switch to tar.
        Pwd.IsEnabled = Format is ArchiveType.Zip or ArchiveType.SevenZip;
        ChkEncryptNames.IsEnabled = Format == ArchiveType.SevenZip;
    }

    private void Browse_Click(object sender, RoutedEventArgs e)
    {
        // Opens on the current output's folder and name, and filters on the selected format's
        // extension.
        var dlg = new SaveFileDialog
        {
            InitialDirectory = Path.GetDirectoryName(TxtOutput.Text),
            FileName = Path.GetFileName(TxtOutput.Text),
            Filter = $"{Loc.T("Filter.Archives")}|*{Extensions[Format]}|{Loc.T("Filter.AllFiles")}|*.*",
        };
        if (dlg.ShowDialog(this) == true) TxtOutput.Text = dlg.FileName;
    }

    private void Create_Click(object sender, RoutedEventArgs e)
    {
        // Only blank text is refused here; Show makes the path absolute once the dialog is
        // accepted.
        if (string.IsNullOrWhiteSpace(TxtOutput.Text))
        {
            MessageBox.Show(this, Loc.T("Compress.ChooseOutput"), Title);
            return;
        }

        DialogResult = true;
    }

    /// <summary>Null when cancelled.</summary>
    public static CompressRequest? Show(Window? owner, IReadOnlyList<string> paths, AppSettings settings)
    {
        var dlg = new CompressDialog(paths, settings);
        // A window that is not visible is not used as owner, so the dialog then stands on its own.
        if (owner is not null && owner.IsVisible) dlg.Owner = owner;
        if (dlg.ShowDialog() != true) return null;
        // An empty password becomes null, which RunSevenZip treats as no encryption.
        return new CompressRequest
        {
            Sources = paths,
            OutputPath = Path.GetFullPath(dlg.TxtOutput.Text.Trim()),
            Format = dlg.Format,
            Level = (CompressionLevelOption?)dlg.CmbLevel.SelectedValue ?? settings.DefaultCompressLevel,
            Password = dlg.Pwd.IsEnabled && dlg.Pwd.Password.Length > 0 ? dlg.Pwd.Password : null,
            EncryptNames = dlg.ChkEncryptNames.IsEnabled && dlg.ChkEncryptNames.IsChecked == true,
        };
    }
}
