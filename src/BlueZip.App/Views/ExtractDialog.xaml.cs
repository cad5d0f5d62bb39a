/*
 * Asks where to extract one archive, proposing the archive's own folder. Ok refuses a blank
 * folder. Show returns the trimmed folder as a full path, together with whether a subfolder should
 * be made.
 */
using System.Windows;
using BlueZip.App.Localization;
using BlueZip.App.Services;
using Microsoft.Win32;

namespace BlueZip.App.Views;

/// <summary>The folder chosen in the extract dialog, and whether each archive gets its own folder under it.</summary>
public sealed record ExtractChoice(string Destination, bool MakeSubfolder);

public partial class ExtractDialog : Window
{
    public ExtractDialog(string archive)
    {
        InitializeComponent();
        TxtArchive.Text = Path.GetFileName(archive);
        // For an archive at a drive root GetDirectoryName gives null, so the box starts empty and
        // Ok asks for a folder.
        TxtDest.Text = Path.GetDirectoryName(archive);
    }

    private void Browse_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new OpenFolderDialog { InitialDirectory = TxtDest.Text };
        if (dlg.ShowDialog(this) == true) TxtDest.Text = dlg.FolderName;
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        if (string.IsNullOrWhiteSpace(TxtDest.Text))
        {
            MessageBox.Show(this, Loc.T("Extract.ChooseDest"), Title);
            return;
        }

        DialogResult = true;
    }

    /// <summary>Null when cancelled.</summary>
    public static ExtractChoice? Show(Window? owner, string archive, AppSettings settings)
    {
        var dlg = new ExtractDialog(archive);
        if (owner is not null && owner.IsVisible) dlg.Owner = owner;
        // GetFullPath resolves a relative entry against the process's current directory.
        return dlg.ShowDialog() == true
            ? new ExtractChoice(Path.GetFullPath(dlg.TxtDest.Text.Trim()), dlg.ChkSubfolder.IsChecked == true)
            : null;
    }
}
