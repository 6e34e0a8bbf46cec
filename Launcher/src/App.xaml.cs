using System.Windows;
using System.Windows.Threading;
using GHubSdk;
using Launcher.Localization;
using Launcher.Services;
using Launcher.Services.GameScanning;
using Launcher.ViewModels;
using Launcher.Views;
using Shared;
using Shared.StreamDeck;

namespace Launcher;

/// <summary>
/// The start: creates the real services, restores what settings.json holds that nothing else
/// applies, shows the main window and loads the library.
/// </summary>
public partial class App : Application
{
    private StreamDeckApiServer? _streamDeck;

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        DispatcherUnhandledException += OnUnhandledException;

        var settingsService = new AppSettingsService();
        var library = new GameLibraryService();
        var ghub = new GHubClient();
        var g13 = new G13BridgeService();
        var launchService = new GameLaunchService(ghub, g13);
        var steamApi = new SteamApiClient();
        var updateService = new UpdateService();
        var maps = new MapSiteCatalog();
        var blacklist = new ScanBlacklistService();
        var scanService = new GameScanService([new SteamGameScanner()], blacklist);

        AppSettings settings = await settingsService.LoadAsync();
        Strings.Instance.Language = settings.Language;
        ThemeManager.ApplyAccentColor(settings.AccentColorHex);
        FranchiseCatalog.LoadCustom(settings.CustomCollections);
        FranchiseCatalog.LoadHidden(settings.HiddenCollections);

        var main = new MainViewModel(library, launchService, ghub, settingsService, steamApi, updateService, g13);
        MainWindow = new MainWindow(main, ghub, g13, steamApi, maps, blacklist, scanService);
        MainWindow.Show();
        await main.LoadAsync();

        // The Stream Deck plugin's API answers once the library is loaded.
        _streamDeck = new StreamDeckApiServer(new StreamDeckHost(main, SynchronizationContext.Current!));
        _streamDeck.Start();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        _streamDeck?.Dispose();
        base.OnExit(e);
    }

    /// <summary>An error on the UI thread is shown instead of closing the program.</summary>
    private void OnUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
    {
        MessageBox.Show(string.Format(Strings.Instance.UnhandledErrorMessageFormat, e.Exception.Message),
            Strings.Instance.UnhandledErrorTitle, MessageBoxButton.OK, MessageBoxImage.Error);
        e.Handled = true;
    }
}
