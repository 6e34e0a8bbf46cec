/*
 * Scans a list of games against a map-site catalog and lets the user choose which newly found
 * links to merge into each game. ScanAsync preloads the catalog, then queries it by game name one
 * game at a time. For each game it splits the found links by site into already saved and new, and
 * adds one item per game with any match to Results. Items start selected only when they bring new
 * links. Apply appends each selected item's new links after its existing ones, then raises Applied
 * and CloseRequested in that order.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Launcher.Localization;
using Launcher.Services;
using Shared;

namespace Launcher.ViewModels;

public sealed partial class MapScanItemViewModel : ObservableObject
{
    public GameEntry Game { get; }
    public IReadOnlyList<GameMapLink> AlreadySavedLinks { get; }
    public IReadOnlyList<GameMapLink> NewLinks { get; }

    public string Name => Game.Name;
    public bool HasNewLinks => NewLinks.Count > 0;
    public bool IsAlreadyUpToDate => NewLinks.Count == 0;

    public string NewSitesSummary => NewLinks.Count == 0
        ? ""
        : string.Join(", ", NewLinks.Select(l => l.Site));

    public string AlreadySavedSummary => AlreadySavedLinks.Count == 0
        ? ""
        : string.Join(", ", AlreadySavedLinks.Select(l => l.Site));

    [ObservableProperty] private bool isSelected;

    public MapScanItemViewModel(
        GameEntry game,
        IReadOnlyList<GameMapLink> newLinks,
        IReadOnlyList<GameMapLink> alreadySavedLinks)
    {
        Game = game;
        NewLinks = newLinks;
        AlreadySavedLinks = alreadySavedLinks;
        // Writes the backing field directly, so no change notification fires during construction;
        // up-to-date games start unselected and Apply leaves them alone by default.
        isSelected = newLinks.Count > 0;
    }
}

public sealed partial class MapScanViewModel : ObservableObject
{
    private readonly IMapSiteCatalog _catalog;
    private readonly IReadOnlyList<GameEntry> _games;

    [ObservableProperty] private ObservableCollection<MapScanItemViewModel> results = new();
    [ObservableProperty] private bool isScanning;
    [ObservableProperty] private bool isLoadingCatalog;
    [ObservableProperty] private string statusText = "";
    [ObservableProperty] private int scanCurrent;
    [ObservableProperty] private int scanTotal;

    public event EventHandler? CloseRequested;
    public event EventHandler? Applied;

    public MapScanViewModel(IMapSiteCatalog catalog, IReadOnlyList<GameEntry> games)
    {
        _catalog = catalog;
        _games = games;
    }

    public async Task ScanAsync()
    {
        IsScanning = true;
        // Assigns a new collection rather than clearing the old one, so views see the swap through
        // the property change and the Adds below go to the fresh instance.
        Results = new ObservableCollection<MapScanItemViewModel>();

        IsLoadingCatalog = true;
        StatusText = Strings.Instance.MapScanLoadingCatalogs;
        await _catalog.PreloadAsync(CancellationToken.None);
        IsLoadingCatalog = false;

        // Copies the games so the loop count and ScanTotal stay fixed for the whole scan.
        var games = _games.ToList();
        ScanTotal = games.Count;
        ScanCurrent = 0;

        for (int i = 0; i < games.Count; i++)
        {
            var game = games[i];
            ScanCurrent = i + 1;
            StatusText = string.Format(Strings.Instance.MapScanProgressFormat, ScanCurrent, ScanTotal);
            IReadOnlyList<GameMapLink> found;
            try
            {
                found = await _catalog.FindMapLinksAsync(game.Name, CancellationToken.None);
            }
            catch
            {
                // Skip silently.
                continue;
            }
            // Games with no hits are left out of Results entirely, so Results holds only games
            // with at least one match.
            if (found.Count == 0)
                continue;

            // Matching is by Site alone: a found link whose site is already saved counts as
            // already saved, whatever its other data.
            var existingSites = game.MapLinks.Select(l => l.Site).ToHashSet();
            var newLinks = found.Where(l => !existingSites.Contains(l.Site)).ToList();
            var alreadySaved = found.Where(l => existingSites.Contains(l.Site)).ToList();

            Results.Add(new MapScanItemViewModel(game, newLinks, alreadySaved));
        }

        // With 10 games where 3 matched and 1 of those has new sites, the found message is
        // formatted with 1 and 3.
        var newLinksCount = Results.Count(r => r.HasNewLinks);
        StatusText = Results.Count == 0
            ? Strings.Instance.MapScanNoneFound
            : string.Format(Strings.Instance.MapScanFoundFormat, newLinksCount, Results.Count);
        IsScanning = false;
    }

    [RelayCommand]
    private void SelectAll()
    {
        // Up-to-date items are skipped because selecting them would add nothing on Apply.
        foreach (var r in Results)
            if (r.HasNewLinks)
                r.IsSelected = true;
    }

    [RelayCommand]
    private void SelectNone()
    {
        foreach (var r in Results)
            r.IsSelected = false;
    }

    [RelayCommand]
    private void Apply()
    {
        foreach (var r in Results.Where(r => r.IsSelected))
        {
            // Preserve order: existing links first, then the newly added ones.
            var merged = new List<GameMapLink>(r.Game.MapLinks);
            // The new list is built and then assigned, so the game's previous list object is not
            // modified in place.
            merged.AddRange(r.NewLinks);
            r.Game.MapLinks = merged;
        }
        // Applied is raised before CloseRequested, so its handlers run before any close handling.
        Applied?.Invoke(this, EventArgs.Empty);
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private void Cancel() => CloseRequested?.Invoke(this, EventArgs.Empty);
}
