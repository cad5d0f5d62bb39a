using System.Windows;
using BlueZip.App.Localization;
using BlueZip.Core.Archives;

namespace BlueZip.App.Views;

/// <summary>Asks what to do with an item whose file already exists at the destination.</summary>
public partial class ConflictDialog : Window
{
    // Cancel, or closing the window, stops the batch.
    private ConflictAction _action = ConflictAction.Cancel;

    public ConflictDialog(string existingPath, ArchiveEntry incoming)
    {
        InitializeComponent();
        var existing = new FileInfo(existingPath);
        TxtPath.Text = existingPath;
        TxtExisting.Text = $"{Loc.T("Conflict.Existing")}: {MainWindow.FormatSize(existing.Length)}, {existing.LastWriteTime:g}";
        TxtNew.Text = $"{Loc.T("Conflict.New")}: {MainWindow.FormatSize(incoming.Size)}, {incoming.Modified:g}";
    }

    private void Answer_Click(object sender, RoutedEventArgs e)
    {
        _action = (ConflictAction)((FrameworkElement)sender).Tag;
        DialogResult = true;
    }

    /// <summary>The answer, and whether it applies to every remaining conflict of the batch.</summary>
    public static (ConflictAction Action, bool ApplyToAll) Ask(Window? owner, string existingPath, ArchiveEntry incoming)
    {
        var dlg = new ConflictDialog(existingPath, incoming);
        if (owner is not null && owner.IsVisible) dlg.Owner = owner;
        dlg.ShowDialog();
        return (dlg._action, dlg._action != ConflictAction.Cancel && dlg.ChkAll.IsChecked == true);
    }
}
