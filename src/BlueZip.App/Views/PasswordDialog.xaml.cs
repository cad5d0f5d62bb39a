using System.Windows;
using System.Windows.Input;

namespace BlueZip.App.Views;

public partial class PasswordDialog : Window
{
    /// <summary>İptal edilirse null.</summary>
    public string? Password { get; private set; }

    /// <summary>
    /// archiveName: dialogda bağlam olarak gösterilir.
    /// </summary>
    public PasswordDialog(string archiveName, bool wrongPrevious)
    {
        InitializeComponent();
        TxtArchive.Text = archiveName;
        TxtError.Visibility = wrongPrevious ? Visibility.Visible : Visibility.Collapsed;
        // Focus is deferred to Loaded because the PasswordBox cannot take keyboard focus before
        // the window is shown.
        Loaded += (_, _) => Pwd.Focus();
    }

    /// <summary>Çift alan senkronizasyonu: gösterim açıkken TextBox, gizliyken
    /// PasswordBox.</summary>
    private string Current => PwdPlain.Visibility == Visibility.Visible
        ? PwdPlain.Text
        : Pwd.Password;

    private void ToggleShow(object sender, RoutedEventArgs e)
    {
        // Göster → TextBox'a kopyala; gizle → PasswordBox'a geri kopyala.
        if (ChkShow.IsChecked == true)
        {
            // The text is copied before the boxes swap, so the reveal shows exactly what was
            // typed. The hidden field may go stale until the next toggle.
            PwdPlain.Text = Pwd.Password;
            PwdPlain.Visibility = Visibility.Visible;
            Pwd.Visibility = Visibility.Collapsed;
            PwdPlain.Focus();
            // Cursor'u sona al — kullanıcı yazmaya devam edebilsin.
            PwdPlain.CaretIndex = PwdPlain.Text.Length;
        }
        else
        {
            Pwd.Password = PwdPlain.Text;
            Pwd.Visibility = Visibility.Visible;
            PwdPlain.Visibility = Visibility.Collapsed;
            Pwd.Focus();
        }
    }

    private void Pwd_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter) Ok_Click(sender, e);
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        // Current reads whichever field is visible, so text typed while revealed is used without
        // copying it back.
        Password = Current;
        DialogResult = true;
        Close();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        // Null marks a cancel, while OK on an empty field returns an empty string.
        Password = null;
        DialogResult = false;
        Close();
    }

    /// <summary>
    /// owner: görünür durumdaysa dialogun sahibi olarak atanır.
    /// archiveName: dialogda gösterilen arşiv adı.
    /// </summary>
    public static string? Ask(Window? owner, string archiveName, bool wrongPrevious)
    {
        var dlg = new PasswordDialog(archiveName, wrongPrevious);
        // WPF does not accept an owner window that has not been shown.
        if (owner is not null && owner.IsVisible) dlg.Owner = owner;

        // Closing with the title-bar button also leaves DialogResult not true, so it counts as a
        // cancel too.
        if (dlg.ShowDialog() != true) return null; // İptal
        return dlg.Password;
    }
}
