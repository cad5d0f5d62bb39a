using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using BlueZip.App.Cli;
using BlueZip.App.Localization;
using BlueZip.App.Services;
using BlueZip.App.Views;
using BlueZip.Core.Archives;

namespace BlueZip.App;

/// <summary>
/// The start. A later launch forwards its command to the primary instance and exits; the primary batches
/// every launch's command through AppController and ends once no work is pending and no window is open. An
/// Open start also checks for updates.
/// </summary>
public partial class App : Application
{
    private const int ShcneAssocChanged = 0x08000000;
    private const uint ShcnfIdList = 0;

    private SingleInstance? _instance;
    private AppController? _controller;

    private void OnStartup(object sender, StartupEventArgs e)
    {
        var cmd = CommandLineParser.Parse(e.Args);
        _instance = new SingleInstance("BlueZip." + Environment.UserName);
        // If forwarding fails, this launch runs its command itself.
        if (!_instance.IsFirst && _instance.SendToPrimary(cmd))
        {
            Shutdown();
            return;
        }

        var settings = AppSettings.Load();
        Loc.Instance.SetLanguage(settings.Language ?? Languages.FromCulture(CultureInfo.CurrentUICulture));
        _controller = new AppController(settings, new OperationRunner(new ArchiveEngine(), settings));
        // Each window's closing asks again whether the app may end.
        EventManager.RegisterClassHandler(typeof(Window), FrameworkElement.LoadedEvent,
            new RoutedEventHandler((w, _) => ((Window)w).Closed += (_, _) => RequestShutdownIfIdle()));
        // MessageReceived is raised on the pipe's thread.
        _instance.MessageReceived += c => Dispatcher.InvokeAsync(() => Submit(c));
        _instance.StartServer();
        Submit(cmd);
        if (cmd.Verb == Verb.Open)
        {
            CheckForUpdate(settings);
        }
    }

    /// <summary>Runs the update check off the UI thread and offers what it finds; failures stay silent.</summary>
    private static async void CheckForUpdate(AppSettings settings)
    {
        var result = await Task.Run(() => UpdateChecker.CheckAsync(settings));
        if (result.Info is { } info)
        {
            new UpdateDialog(info, settings).Show();
        }
    }

    private void Submit(CommandLine cmd)
    {
        if (cmd.Verb == Verb.RefreshShell)
        {
            // Tells the shell that file associations changed; the timer then ends the app like any other verb.
            SHChangeNotify(ShcneAssocChanged, ShcnfIdList, IntPtr.Zero, IntPtr.Zero);
        }

        _controller!.Submit(cmd);
    }

    /// <summary>Ends the app when the controller has no pending work and no window is open.</summary>
    public static void RequestShutdownIfIdle()
    {
        if (Current is not App app)
        {
            return;
        }

        // Deferred, so a closing window has left Windows and a running Flush has cleared its queues.
        app.Dispatcher.InvokeAsync(() =>
        {
            if (app._controller is { HasPendingWork: false } && app.Windows.Count == 0)
            {
                app.Shutdown();
            }
        }, DispatcherPriority.Background);
    }

    private void OnExit(object sender, ExitEventArgs e) => _instance?.Dispose();

    [DllImport("shell32.dll")]
    private static extern void SHChangeNotify(int eventId, uint flags, IntPtr item1, IntPtr item2);
}
