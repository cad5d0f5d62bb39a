/*
 * Shows a found update with the running version and the release notes, if any. Download opens the
 * page through the shell, and Skip stores the version in the settings and saves them at once.
 */
using System.Diagnostics;
using System.Windows;
using BlueZip.App.Localization;
using BlueZip.App.Services;

namespace BlueZip.App.Views;

/// <summary>Offers a newer version: Download opens its page, Later does nothing, Skip remembers this version.</summary>
public partial class UpdateDialog : Window
{
    private readonly UpdateInfo _info;
    private readonly AppSettings _settings;

    public UpdateDialog(UpdateInfo info, AppSettings settings)
    {
        InitializeComponent();
        _info = info;
        _settings = settings;
        TxtVersion.Text = Loc.TF("Update.Version", info.Version, UpdateChecker.Current);
        TxtNotes.Text = info.Notes;
        // Blank notes hide the notes box rather than leaving it empty.
        TxtNotes.Visibility = string.IsNullOrWhiteSpace(info.Notes) ? Visibility.Collapsed : Visibility.Visible;
    }

    private void Download_Click(object sender, RoutedEventArgs e)
    {
        // UpdateChecker only offers https URLs.
        Process.Start(new ProcessStartInfo(_info.Url) { UseShellExecute = true });
        Close();
    }

    private void Later_Click(object sender, RoutedEventArgs e) => Close();

    private void Skip_Click(object sender, RoutedEventArgs e)
    {
        // Saved at once, so the choice outlasts this run.
        _settings.SkippedVersion = _info.Version;
        _settings.Save();
        Close();
    }
}
