/*
 * Holds the launcher's main screen state: every game card, the filtered and sorted subset shown in
 * the grid or list, the current section, category or collection, the sort and install filters, and
 * the sidebar tile counts. LoadAsync reads settings and the library, builds one card per entry,
 * rebuilds tiles and the visible list, then starts G HUB profile-name, Steam profile and image
 * backfill loads without awaiting them. Adding, removing or editing games repeats one sequence:
 * reset a stale category, rebuild tiles, reapply the filter, then save the library without
 * awaiting it. Generated change hooks rerun ApplyFilter whenever search, category, section, sort
 * or install filter changes, and ApplyFilter fills the visible collection 15 cards at a time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using Launcher.Localization;
using Launcher.Services;
using GHubSdk;
using Launcher.Services.GameScanning;
using Shared;

namespace Launcher.ViewModels;

public sealed partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// Tag keys serve both as tile keys and as SelectedCategory values; ApplyFilter and
    /// RebuildCategories match them through card flags, so a real category with the same text is
    /// matched through the flag, not through Categories.
    /// </summary>
    private const string TagMultiplayer = "Multi-joueurs";
    private const string TagCoop = "Coop";
    private const string TagController = "Manette";

    private readonly IGameLibraryService _library;
    private readonly IGameLaunchService _launchService;
    private readonly IGHubClient _ghub;
    private readonly ISteamApiClient _steamApi;
    /// <summary>
    /// When true, SelectedCategory holds a collection name matched against game names by
    /// FranchiseCatalog.Matches; when false it is a category or one of the tag keys.
    /// </summary>
    private bool _filterByFranchise;
    /// <summary>
    /// Bumped on every ApplyFilter; a background fill compares its captured value with this one to
    /// stop once a newer pass has replaced FilteredGames.
    /// </summary>
    private int _applyFilterGeneration;

    public SettingsViewModel Settings { get; }
    public ServersViewModel Servers { get; }

    /// <summary>
    /// Every card, unfiltered; the source for filtering, tile counts and saving, replaced wholesale
    /// by LoadAsync.
    /// </summary>
    private List<GameCardViewModel> _allGames = new();
    /// <summary>
    /// Empty until the G HUB load succeeds, so ResolveProfileName returns the no-profile label
    /// until then.
    /// </summary>
    private Dictionary<string, string> _profileNamesByGuid = new(StringComparer.OrdinalIgnoreCase);

    [ObservableProperty]
    private GameCardViewModel? selectedGame;

    [ObservableProperty]
    private ObservableCollection<GameCardViewModel> filteredGames = new();

    [ObservableProperty]
    private string searchText = "";

    /// <summary>
    /// "Toutes" means no category: ApplyFilter skips category filtering for it and
    /// RebuildCategories leaves it alone.
    /// </summary>
    [ObservableProperty]
    private string selectedCategory = "Toutes";

    [ObservableProperty]
    private string statusText = Strings.Instance.StatusReady;

    [ObservableProperty]
    private double cardWidth = 180;

    [ObservableProperty]
    private double coverColorMix = 0.6;

    [ObservableProperty]
    private bool isListView;

    [ObservableProperty]
    private bool isGridView = true;

    [ObservableProperty]
    private NavSection currentSection;

    [ObservableProperty]
    private string sectionTitle = Strings.Instance.SectionLibrary;

    [ObservableProperty]
    private bool isSettingsVisible;

    [ObservableProperty]
    private bool isAboutVisible;

    [ObservableProperty]
    private bool isServersVisible;

    [ObservableProperty]
    private bool isGridSectionVisible = true;

    [ObservableProperty]
    private bool isCategoriesExpanded;

    [ObservableProperty]
    private bool isCollectionsExpanded;

    [ObservableProperty]
    private bool isMapsExpanded;

    [ObservableProperty]
    private ObservableCollection<CategoryTileViewModel> categoryTiles = new();

    [ObservableProperty]
    private ObservableCollection<CategoryTileViewModel> collectionTiles = new();

    /// <summary>
    /// Filled by TryLoadSteamProfileAsync once a summary arrives.
    /// </summary>
    public SteamProfileViewModel SteamProfile { get; } = new();

    [ObservableProperty]
    private SortField sortField;

    [ObservableProperty]
    private bool sortAscending = true;

    [ObservableProperty]
    private InstallFilter installFilter;

    /// <summary>
    /// Passes itself to SettingsViewModel and ServersViewModel so they can call back into this view
    /// model.
    /// </summary>
    public MainViewModel(IGameLibraryService library, IGameLaunchService launchService, IGHubClient ghub, IAppSettingsService settingsService, ISteamApiClient steamApi, UpdateService updateService, IG13Bridge g13Bridge)
    {
        _library = library;
        _launchService = launchService;
        _ghub = ghub;
        _steamApi = steamApi;
        Settings = new SettingsViewModel(settingsService, ghub, library, steamApi, updateService, g13Bridge, this);
        Servers = new ServersViewModel(this);

        // Any property change on the shared Strings instance re-localizes titles, cards and tiles.
        Strings.Instance.PropertyChanged += OnLanguageChanged;
    }

    private void OnLanguageChanged(object? sender, PropertyChangedEventArgs e)
    {
        SectionTitle = GetSectionTitle(CurrentSection);
        // Cards and tiles hold translated text, so each card is refreshed and both tile sets
        // rebuilt, their labels coming from TranslateCategory and the tooltip strings.
        foreach (var card in _allGames) card.RefreshFromModel();
        RebuildCategoryTiles();
        RebuildCollectionTiles();
    }

    /// <summary>
    /// Counts all games, not the filtered ones; ApplyFilter raises its change notification.
    /// </summary>
    public int GameCount => _allGames.Count;

    public async Task LoadAsync()
    {
        // Settings load first because card width, colour mix and, later, the Steam key and id are
        // read from them.
        await Settings.LoadAsync();
        // A stored 250 becomes 190 and 40 becomes 80; when the clamped value differs from the
        // current one, OnCardWidthChanged saves it back.
        CardWidth = Math.Clamp(Settings.CardWidth, 80, 190);
        CoverColorMix = Math.Clamp(Settings.CoverColorMix, 0.0, 1.0);

        var entries = await _library.LoadAsync();
        _allGames = entries.Select(g => new GameCardViewModel(g, this, _launchService)).ToList();

        // RebuildCategories runs before ApplyFilter so a category no game matches any more is
        // reset to "Toutes" before filtering.
        RebuildCategories();
        RebuildCategoryTiles();
        RebuildCollectionTiles();
        ApplyFilter();

        // An existing selection is kept; otherwise the first visible card is chosen, or null when
        // the list is empty.
        if (SelectedGame == null)
            SelectedGame = FilteredGames.FirstOrDefault();

        // These three start concurrently and LoadAsync returns without waiting; each updates state
        // whenever it finishes.
        _ = TryLoadGHubProfileNamesAsync();
        _ = TryLoadSteamProfileAsync();
        _ = BackfillMissingImagesAsync();
    }

    /// <summary>
    /// Copies only non-null icon and banner paths found by GameImageRefresher onto the models,
    /// refreshes every card, then saves once; any exception ends the backfill silently.
    /// </summary>
    private async Task BackfillMissingImagesAsync()
    {
        try
        {
            // ToList snapshots the models so the lookup enumerates a fixed list across its awaits.
            var fixes = await GameImageRefresher.FindMissingImagesAsync(_allGames.Select(c => c.Model).ToList());
            // Nothing found means no card refresh and no save.
            if (fixes.Count == 0) return;

            foreach (var fix in fixes)
            {
                if (fix.IconPath != null) fix.Game.IconPath = fix.IconPath;
                if (fix.BannerPath != null) fix.Game.BannerPath = fix.BannerPath;
            }
            foreach (var card in _allGames) card.RefreshFromModel();
            await PersistLibraryAsync();
        }
        catch { /* fond d'écran du lancement : on ignore les erreurs réseau/image */ }
    }

    public void SelectGame(GameCardViewModel card)
    {
        SelectedGame = card;
    }

    public void SetListView(bool listView)
    {
        // Both flags are set together so exactly one view mode is on.
        IsListView = listView;
        IsGridView = !listView;
    }

    public void ToggleCategoriesExpanded()
    {
        IsCategoriesExpanded = !IsCategoriesExpanded;
    }

    public void ToggleCollectionsExpanded()
    {
        IsCollectionsExpanded = !IsCollectionsExpanded;
    }

    public void ToggleMapsExpanded()
    {
        IsMapsExpanded = !IsMapsExpanded;
    }

    public void SelectSection(NavSection section)
    {
        // The flag is cleared before SelectedCategory changes because the category change hook
        // filters at once and reads it.
        _filterByFranchise = false;
        SelectedCategory = "Toutes";
        CurrentSection = section;
    }

    public void NavigateToCategory(string categoryKey, bool isFranchise)
    {
        // Set before SelectedCategory so the immediate ApplyFilter from the category hook uses the
        // right matching mode; if the section is already Library, that hook is what refreshes the
        // list.
        _filterByFranchise = isFranchise;
        SelectedCategory = categoryKey;
        CurrentSection = NavSection.Library;
    }

    public async Task AddCustomCollectionAsync(string name, List<string> keywords)
    {
        // Registered in the catalog before the tile rebuild so the new collection gets a tile and
        // count.
        FranchiseCatalog.AddCustom(name, keywords);
        await Settings.SaveCustomCollectionAsync(name, keywords);
        RebuildCollectionTiles();
    }

    public async Task HideCollectionAsync(string name)
    {
        FranchiseCatalog.Hide(name);
        await Settings.HideCollectionAsync(name);
        // If the hidden collection is the active filter, fall back to all games; names compare
        // case-insensitively.
        if (_filterByFranchise && SelectedCategory.Equals(name, StringComparison.OrdinalIgnoreCase))
        {
            _filterByFranchise = false;
            SelectedCategory = "Toutes";
        }
        RebuildCollectionTiles();
    }

    public void SelectSortField(SortField field) => SortField = field;

    public void SelectInstallFilter(InstallFilter filter) => InstallFilter = filter;

    public void ToggleSortDirection() => SortAscending = !SortAscending;

    /// <summary>
    /// Unlisted sections fall back to the library title.
    /// </summary>
    private static string GetSectionTitle(NavSection section) => section switch
    {
        NavSection.Library => Strings.Instance.SectionLibrary,
        NavSection.Favorites => Strings.Instance.SectionFavorites,
        NavSection.Recent => Strings.Instance.SectionRecent,
        NavSection.MostPlayed => Strings.Instance.SectionMostPlayed,
        NavSection.Settings => Strings.Instance.SectionSettings,
        NavSection.Servers => Strings.Instance.SectionServers,
        NavSection.About => Strings.Instance.SectionAbout,
        _ => Strings.Instance.SectionLibrary,
    };

    /// <summary>
    /// Groups non-blank categories case-insensitively, so the first spelling seen becomes the key;
    /// counts occurrences, e.g. two "Action" and one "action" give one "Action" tile with 3. Tag
    /// tiles come first, each only when at least one game has that flag.
    /// </summary>
    private void RebuildCategoryTiles()
    {
        var categoryTiles = _allGames
            .SelectMany(g => g.Categories)
            .Where(c => !string.IsNullOrWhiteSpace(c))
            .GroupBy(c => c, StringComparer.OrdinalIgnoreCase)
            .Select(g => new CategoryTileViewModel(g.Key, Strings.Instance.TranslateCategory(g.Key), g.Count()))
            .OrderBy(t => t.DisplayName, StringComparer.OrdinalIgnoreCase)
            .ToList();

        var tagTiles = new List<CategoryTileViewModel>();
        var mpCount = _allGames.Count(g => g.IsMultiplayer);
        var coopCount = _allGames.Count(g => g.IsCoop);
        var controllerCount = _allGames.Count(g => g.SupportsController);
        if (mpCount > 0) tagTiles.Add(new CategoryTileViewModel(TagMultiplayer, Strings.Instance.MultiplayerTooltip, mpCount));
        if (coopCount > 0) tagTiles.Add(new CategoryTileViewModel(TagCoop, Strings.Instance.CoopTooltip, coopCount));
        if (controllerCount > 0) tagTiles.Add(new CategoryTileViewModel(TagController, Strings.Instance.ControllerTooltip, controllerCount));

        // A new collection is assigned rather than mutated, so the generated property raises one
        // change.
        CategoryTiles = new ObservableCollection<CategoryTileViewModel>(tagTiles.Concat(categoryTiles));
    }

    private void RebuildCollectionTiles()
    {
        // Même calcul que le filtre pour que le
        // compteur soit cohérent avec le contenu de la collection une fois ouverte.
        var collectionTiles = FranchiseCatalog.Names
            .Select(name => new CategoryTileViewModel(name, name, _allGames.Count(g => FranchiseCatalog.Matches(g.Name, name))))
            .ToList();

        CollectionTiles = new ObservableCollection<CategoryTileViewModel>(collectionTiles);
    }

    /// <summary>
    /// A null guid or an id missing from the map gives the localized no-profile label.
    /// </summary>
    public string ResolveProfileName(string? guid)
        => guid != null && _profileNamesByGuid.TryGetValue(guid, out var name)
            ? name
            : Strings.Instance.HeroNoneProfileLabel;

    private async Task TryLoadGHubProfileNamesAsync()
    {
        // Best-effort: if G HUB isn't installed/running we just fall back to "Non défini".
        try
        {
            await _ghub.InitializeAsync();
            var profiles = await _ghub.GetProfilesAsync();
            // Swapped in one assignment so lookups never see a half-built map; a duplicate id
            // makes ToDictionary throw into the catch, keeping the previous map.
            _profileNamesByGuid = profiles.ToDictionary(p => p.Id, p => p.Name, StringComparer.OrdinalIgnoreCase);
            // Re-render the Profil line now that real names are known (cards already built).
            SelectedGame?.RefreshFromModel();
        }
        catch
        {
            // Fall back to "Non défini" silently.
        }
    }

    /// <summary>
    /// Skipped when either the API key or SteamID64 setting is blank; a null summary leaves
    /// SteamProfile unchanged.
    /// </summary>
    private async Task TryLoadSteamProfileAsync()
    {
        var apiKey = Settings.SteamApiKey;
        var steamId = Settings.SteamId64;

        if (string.IsNullOrWhiteSpace(apiKey) || string.IsNullOrWhiteSpace(steamId))
            return;

        var summary = await _steamApi.GetPlayerSummaryAsync(apiKey, steamId);
        if (summary != null)
            SteamProfile.ApplyFrom(summary);
    }

    public void AddGame(GameEntry game)
    {
        // Same refresh sequence as AddGames, run for a single entry; the save is not awaited.
        _allGames.Add(new GameCardViewModel(game, this, _launchService));
        RebuildCategories();
        RebuildCategoryTiles();
        RebuildCollectionTiles();
        ApplyFilter();
        _ = PersistLibraryAsync();
    }

    /// <summary>Adds many games at once and re-sorts a single time. Far faster than calling
    /// AddGame() in a loop during a big scan (which re-sorts the whole list on every insert).</summary>
    public void AddGames(IEnumerable<GameEntry> games)
    {
        // Cards are created once from the sequence; the tile rebuilds and a single ApplyFilter
        // follow.
        _allGames.AddRange(games.Select(g => new GameCardViewModel(g, this, _launchService)));
        RebuildCategories();
        RebuildCategoryTiles();
        RebuildCollectionTiles();
        ApplyFilter();
        _ = PersistLibraryAsync();
    }

    /// <summary>
    /// Returns the live list, so later adds and removes show through it.
    /// </summary>
    public IReadOnlyList<GameCardViewModel> AllCards => _allGames;

    /// <summary>
    /// Builds a new list on every read.
    /// </summary>
    public IReadOnlyList<GameEntry> AllGameModels => _allGames.Select(c => c.Model).ToList();

    public void RefreshAllCardsAndPersist()
    {
        foreach (var card in _allGames) card.RefreshFromModel();
        _ = PersistLibraryAsync();
    }

    /// <summary>
    /// Uses the default, case-sensitive Distinct, so "RPG" and "rpg" both appear here while the
    /// tiles merge them.
    /// </summary>
    public IReadOnlyList<string> DistinctCategories
        => _allGames.SelectMany(g => g.Categories)
                    .Where(c => !string.IsNullOrWhiteSpace(c))
                    .Distinct()
                    .ToList();

    /// <summary>
    /// One key per card from exe path and arguments, in list order, duplicates kept.
    /// </summary>
    public IReadOnlyList<string> KnownGameKeys
        => _allGames.Select(g => GameIdentity.Key(g.Model.ExePath, g.Model.Arguments)).ToList();

    public void RemoveGame(GameCardViewModel card)
    {
        // If the card is not in the list nothing is removed, but the rebuilds and save still run.
        _allGames.Remove(card);
        RebuildCategories();
        RebuildCategoryTiles();
        RebuildCollectionTiles();
        ApplyFilter();
        _ = PersistLibraryAsync();
    }

    public void NotifyGameEdited(GameCardViewModel card)
    {
        // The card is refreshed from its model before the rebuilds and filter read it.
        card.RefreshFromModel();
        RebuildCategories();
        RebuildCategoryTiles();
        RebuildCollectionTiles();
        ApplyFilter();
        _ = PersistLibraryAsync();
    }

    /// <summary>
    /// Saves every model in current list order and returns the task; most callers here discard it,
    /// BackfillMissingImagesAsync awaits it.
    /// </summary>
    public Task PersistLibraryAsync()
    {
        var models = _allGames.Select(c => c.Model);
        return _library.SaveAsync(models);
    }

    public void RefreshAfterLaunch()
    {
        // Reruns filtering and sorting only; tiles are not rebuilt.
        ApplyFilter();
    }

    /// <summary>
    /// Returns the count GameImageRefresher reports; cards are refreshed and the library saved only
    /// when it is above zero.
    /// </summary>
    public int RefreshMissingBanners()
    {
        var n = GameImageRefresher.RefreshMissingBanners(_allGames.Select(c => c.Model));
        if (n > 0)
        {
            foreach (var card in _allGames) card.RefreshFromModel();
            _ = PersistLibraryAsync();
        }
        return n;
    }

    private void ApplyFilter()
    {
        // Builds a lazy query: section filter, install filter, name search, then category,
        // collection or tag, and materializes once after sorting.
        IEnumerable<GameCardViewModel> filtered = _allGames;

        if (CurrentSection == NavSection.Favorites)
            filtered = filtered.Where(g => g.IsFavorite);
        else if (CurrentSection == NavSection.Recent)
            filtered = filtered.Where(g => g.LastPlayedUtc != null);
        else if (CurrentSection == NavSection.MostPlayed)
            filtered = filtered.Where(g => g.HasPlaytime);

        if (InstallFilter == InstallFilter.InstalledOnly)
            filtered = filtered.Where(g => g.IsInstalled);
        else if (InstallFilter == InstallFilter.NotInstalledOnly)
            filtered = filtered.Where(g => !g.IsInstalled);

        if (!string.IsNullOrWhiteSpace(SearchText))
            filtered = filtered.Where(g => g.Name.Contains(SearchText, StringComparison.OrdinalIgnoreCase));

        // Tags are matched through card flags and other categories against Categories ignoring
        // case; with the franchise flag set, the name is matched through the catalog.
        if (!string.IsNullOrWhiteSpace(SelectedCategory) && SelectedCategory != "Toutes")
        {
            filtered = _filterByFranchise
                ? filtered.Where(g => FranchiseCatalog.Matches(g.Name, SelectedCategory))
                : SelectedCategory switch
                {
                    TagMultiplayer => filtered.Where(g => g.IsMultiplayer),
                    TagCoop => filtered.Where(g => g.IsCoop),
                    TagController => filtered.Where(g => g.SupportsController),
                    _ => filtered.Where(g => g.Categories.Contains(SelectedCategory, StringComparer.OrdinalIgnoreCase)),
                };
        }

        IEnumerable<GameCardViewModel> sorted;
        // Recent ignores SortField and SortAscending and always lists the most recently played
        // first.
        if (CurrentSection == NavSection.Recent)
        {
            sorted = filtered.OrderByDescending(g => g.LastPlayedUtc);
        }
        else
        {
            sorted = SortField switch
            {
                SortField.Playtime => SortAscending
                    ? filtered.OrderBy(g => g.Model.SteamPlaytimeMinutes ?? 0)
                    : filtered.OrderByDescending(g => g.Model.SteamPlaytimeMinutes ?? 0),
                SortField.ReleaseDate => SortAscending
                    ? filtered.OrderBy(g => g.Model.ReleaseDateUtc ?? DateTime.MaxValue)
                    : filtered.OrderByDescending(g => g.Model.ReleaseDateUtc ?? DateTime.MinValue),
                SortField.FriendsCount => SortAscending
                    ? filtered.OrderBy(g => g.Model.FriendsWhoOwn.Count)
                    : filtered.OrderByDescending(g => g.Model.FriendsWhoOwn.Count),
                _ => SortAscending
                    ? filtered.OrderBy(g => g.Name, StringComparer.OrdinalIgnoreCase)
                    : filtered.OrderByDescending(g => g.Name, StringComparer.OrdinalIgnoreCase),
            };
        }

        // Materialized once so the first page and the background fill share one snapshot.
        var sortedList = sorted.ToList();

        _applyFilterGeneration++;
        // Captured after the increment; a later ApplyFilter changes the field and stops this
        // pass's fill.
        var generation = _applyFilterGeneration;

        // The first 15 cards appear at once; with 40 matches, cards 15–29 and then 30–39 are
        // appended on later dispatcher turns.
        FilteredGames = new ObservableCollection<GameCardViewModel>(sortedList.Take(15));
        OnPropertyChanged(nameof(GameCount));
        if (sortedList.Count > 15)
            _ = PopulateRemainingGamesAsync(sortedList, 15, generation);
    }

    private async Task PopulateRemainingGamesAsync(List<GameCardViewModel> all, int startIndex, int generation)
    {
        const int chunkSize = 15;
        while (startIndex < all.Count)
        {
            // Yields at Input priority so pending work of higher priority, such as rendering, runs
            // between chunks, and resumes on the current dispatcher.
            await System.Windows.Threading.Dispatcher.Yield(System.Windows.Threading.DispatcherPriority.Input);
            if (generation != _applyFilterGeneration) return; // a newer call superseded this one

            foreach (var game in all.Skip(startIndex).Take(chunkSize))
                FilteredGames.Add(game);
            startIndex += chunkSize;
        }
    }

    /// <summary>
    /// Rebuilds nothing; it resets the selection to "Toutes" when no game matches the selected
    /// category, collection or tag any more, e.g. after removing the last Coop game.
    /// </summary>
    private void RebuildCategories()
    {
        if (SelectedCategory == "Toutes")
            return;

        bool stillExists;
        if (_filterByFranchise)
        {
            stillExists = _allGames.Any(g => FranchiseCatalog.Matches(g.Name, SelectedCategory));
        }
        else
        {
            stillExists = SelectedCategory switch
            {
                TagMultiplayer => _allGames.Any(g => g.IsMultiplayer),
                TagCoop => _allGames.Any(g => g.IsCoop),
                TagController => _allGames.Any(g => g.SupportsController),
                _ => _allGames.Any(g => g.Categories.Contains(SelectedCategory, StringComparer.OrdinalIgnoreCase)),
            };
        }

        if (!stillExists)
        {
            // The order of these two lines does not matter: with "Toutes" the filter ignores
            // _filterByFranchise.
            SelectedCategory = "Toutes";
            _filterByFranchise = false;
        }
    }

    partial void OnSearchTextChanged(string value) => ApplyFilter();

    partial void OnSelectedCategoryChanged(string value) => ApplyFilter();

    /// <summary>
    /// Every width change is saved at once; the returned task is not awaited.
    /// </summary>
    partial void OnCardWidthChanged(double value) => Settings.SaveCardWidthAsync(value);

    partial void OnCoverColorMixChanged(double value) => Settings.SaveCoverColorMixAsync(value);

    partial void OnCurrentSectionChanged(NavSection value)
    {
        // At most one of the settings, about and servers panels is shown, and the grid only when
        // none is.
        IsSettingsVisible = value == NavSection.Settings;
        IsAboutVisible = value == NavSection.About;
        IsServersVisible = value == NavSection.Servers;
        IsGridSectionVisible = !IsSettingsVisible && !IsAboutVisible && !IsServersVisible;
        SectionTitle = GetSectionTitle(value);
        // Settings are reloaded each time that section opens, without awaiting.
        if (value == NavSection.Settings) _ = Settings.LoadAsync();
        if (value == NavSection.Servers) Servers.Refresh();
        if (value == NavSection.MostPlayed)
        {
            // Most Played forces playtime descending; each assignment that changes a value
            // triggers its own ApplyFilter before the final one.
            SortField = SortField.Playtime;
            SortAscending = false;
        }
        ApplyFilter();
    }

    /// <summary>
    /// Any sort or install filter change rebuilds the visible list.
    /// </summary>
    partial void OnSortFieldChanged(SortField value) => ApplyFilter();
    partial void OnSortAscendingChanged(bool value) => ApplyFilter();
    partial void OnInstallFilterChanged(InstallFilter value) => ApplyFilter();
}
