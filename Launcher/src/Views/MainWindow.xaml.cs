/*
 * Connects the main window's buttons to MainViewModel and to the services passed to the
 * constructor. Each handler reads the clicked item from its sender's DataContext or Tag. It then
 * either calls the view model directly or opens a modal child window owned by this one and passes
 * the dialog's result back. Windows that can change the library get their ImportRequested or
 * Applied event wired to the main view model before they are shown.
 */
using System.Windows;
using GHubSdk;
using Launcher.Localization;
using Launcher.Services;
using Launcher.Services.GameScanning;
using Launcher.ViewModels;
using Shared;

namespace Launcher.Views;

/// <summary>
/// Binds MainViewModel; the handlers open the dialogs and call the view model's methods.
/// </summary>
public partial class MainWindow : Window
{
    private readonly MainViewModel _vm;
    private readonly IGHubClient _ghub;
    private readonly IG13Bridge _g13;
    private readonly ISteamApiClient _steamApi;
    private readonly IMapSiteCatalog _maps;
    private readonly IScanBlacklistService _blacklist;
    private readonly IGameScanService _scanService;

    public MainWindow(MainViewModel vm, IGHubClient ghub, IG13Bridge g13, ISteamApiClient steamApi,
        IMapSiteCatalog maps, IScanBlacklistService blacklist, IGameScanService scanService)
    {
        _vm = vm;
        _ghub = ghub;
        _g13 = g13;
        _steamApi = steamApi;
        _maps = maps;
        _blacklist = blacklist;
        _scanService = scanService;
        DataContext = vm;
        InitializeComponent();
    }

    /// <summary>
    /// Casts the sender's DataContext to the item type its button sits on; a button bound to
    /// another type throws InvalidCastException.
    /// </summary>
    private static T Item<T>(object sender) => (T)((FrameworkElement)sender).DataContext;

    private static void Open(string target) => StreamDeckHost.Open(target);

    /// <summary>
    /// The nav button's Tag must hold a NavSection value, or the unboxing cast throws.
    /// </summary>
    private void OnNavClick(object sender, RoutedEventArgs e) => _vm.SelectSection((NavSection)((FrameworkElement)sender).Tag);

    /// <summary>
    /// Category and collection tiles share CategoryTileViewModel; only the second argument, false
    /// here and true below, tells them apart.
    /// </summary>
    private void OnCategoryClick(object sender, RoutedEventArgs e) => _vm.NavigateToCategory(Item<CategoryTileViewModel>(sender).Key, false);

    private void OnCollectionClick(object sender, RoutedEventArgs e) => _vm.NavigateToCategory(Item<CategoryTileViewModel>(sender).Key, true);

    private void OnSortDirectionClick(object sender, RoutedEventArgs e) => _vm.ToggleSortDirection();

    private void OnGridViewClick(object sender, RoutedEventArgs e) => _vm.SetListView(false);

    private void OnListViewClick(object sender, RoutedEventArgs e) => _vm.SetListView(true);

    /// <summary>The editor, with the G HUB profiles (none when G HUB is absent) and the G13 profiles.</summary>
    private async Task<GameEditorWindow> CreateEditorAsync(GameEntry? existing)
    {
        IReadOnlyList<GHubProfileInfo> profiles = [];
        // Any exception from either call is swallowed, so a failure after InitializeAsync still
        // leaves the list empty and the editor opens.
        try
        {
            await _ghub.InitializeAsync();
            profiles = await _ghub.GetProfilesAsync();
        }
        catch (Exception)
        {
        }
        var editor = new AddEditGameViewModel(existing, profiles, _vm.DistinctCategories, _maps, _g13.ReadG13Profiles());
        // A null entry means adding, which GameEditorWindow uses to pick its title.
        return new GameEditorWindow(editor, existing is null) { Owner = this };
    }

    /// <summary>
    /// The editor is built before it is shown; nothing is added unless the dialog returns true.
    /// </summary>
    private async void OnAddGameClick(object sender, RoutedEventArgs e)
    {
        GameEditorWindow window = await CreateEditorAsync(null);
        if (window.ShowDialog() == true) _vm.AddGame(window.Editor.ToGameEntry());
    }

    private async void OnEditClick(object sender, RoutedEventArgs e)
    {
        var card = Item<GameCardViewModel>(sender);
        GameEditorWindow window = await CreateEditorAsync(card.Model);
        // Cancelling leaves card.Model untouched, because ApplyTo runs only after a true result.
        if (window.ShowDialog() != true) return;
        window.Editor.ApplyTo(card.Model);
        _vm.NotifyGameEdited(card);
        if (_vm.SelectedGame == card)
        {
            // The game page reads the entry's trainer and map links, which the card does not raise.
            _vm.SelectedGame = null;
            _vm.SelectedGame = card;
        }
    }

    private void OnDeleteClick(object sender, RoutedEventArgs e)
    {
        var card = Item<GameCardViewModel>(sender);
        // RemoveGameConfirmFormat gets the card's name as its placeholder; only Yes removes the
        // game.
        if (MessageBox.Show(string.Format(Strings.Instance.RemoveGameConfirmFormat, card.Name), Strings.Instance.ConfirmTitle,
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
            _vm.RemoveGame(card);
        }
    }

    private void OnFriendsClick(object sender, RoutedEventArgs e) =>
        new GameDetailsWindow(new GameDetailsViewModel(Item<GameCardViewModel>(sender).Model)) { Owner = this }.ShowDialog();

    private void OnTrainerClick(object sender, RoutedEventArgs e) => Open(Item<GameCardViewModel>(sender).Model.TrainerPath);

    /// <summary>The store page opens in the Steam client.</summary>
    private void OnStoreClick(object sender, RoutedEventArgs e) => Open("steam://store/" + Item<GameCardViewModel>(sender).SteamAppId);

    /// <summary>
    /// Map buttons sit on GameMapLink items, not on game cards.
    /// </summary>
    private void OnMapClick(object sender, RoutedEventArgs e) => Open(Item<GameMapLink>(sender).Url);

    private void OnCopySectionClick(object sender, RoutedEventArgs e) =>
        new CopyProfileSectionWindow(new CopyProfileSectionViewModel(_ghub)) { Owner = this }.ShowDialog();

    private void OnSteamImportClick(object sender, RoutedEventArgs e)
    {
        // The Steam API key and SteamID64 are read from settings at click time, so a change made
        // in settings applies to the next import; imported games reach the library through
        // ImportRequested.
        var import = new SteamImportViewModel(_steamApi, _vm.Settings.SteamApiKey, _vm.Settings.SteamId64, _vm.AllGameModels);
        import.ImportRequested += (_, games) => _vm.AddGames(games);
        new SteamImportWindow(import) { Owner = this }.ShowDialog();
    }

    private void OnSteamEnrichClick(object sender, RoutedEventArgs e)
    {
        var enrich = new SteamEnrichViewModel(_steamApi, _vm.AllGameModels, _vm.DistinctCategories);
        // The enrich view model works on the entry models rather than the cards, so Applied
        // triggers a refresh of every card and a save.
        enrich.Applied += (_, _) => _vm.RefreshAllCardsAndPersist();
        new SteamEnrichWindow(enrich) { Owner = this }.ShowDialog();
    }

    private void OnScanClick(object sender, RoutedEventArgs e)
    {
        // The scan view model gets the library's known keys and the blacklist; the window gets the
        // same blacklist for its blacklist button.
        var scan = new ScanResultsViewModel(_scanService, _blacklist, _vm.KnownGameKeys);
        scan.ImportRequested += (_, games) => _vm.AddGames(games);
        new ScanResultsWindow(scan, _blacklist) { Owner = this }.ShowDialog();
    }

    /// <summary>
    /// The button's Tag must be a string key of MapSiteCatalog.DefaultSites.
    /// </summary>
    private void OnMapSiteClick(object sender, RoutedEventArgs e) => Open(MapSiteCatalog.DefaultSites[(string)((FrameworkElement)sender).Tag]);

    private void OnMapScanClick(object sender, RoutedEventArgs e)
    {
        var scan = new MapScanViewModel(_maps, _vm.AllGameModels);
        scan.Applied += (_, _) => _vm.RefreshAllCardsAndPersist();
        new MapScanWindow(scan) { Owner = this }.ShowDialog();
    }

    private async void OnAddCollectionClick(object sender, RoutedEventArgs e)
    {
        var window = new AddCollectionWindow { Owner = this };
        // By the time the dialog returns true, AddCollectionWindow has already checked that the
        // name and the keyword list are not empty.
        if (window.ShowDialog() == true) await _vm.AddCustomCollectionAsync(window.CollectionName, window.Keywords);
    }

    private async void OnRemoveCollectionClick(object sender, RoutedEventArgs e)
    {
        // The tile's Key is the collection name, both shown in the prompt and passed to
        // HideCollectionAsync.
        string name = Item<CategoryTileViewModel>(sender).Key;
        if (MessageBox.Show(string.Format(Strings.Instance.RemoveCollectionConfirmFormat, name), Strings.Instance.ConfirmTitle,
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
            await _vm.HideCollectionAsync(name);
        }
    }
}
