using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Launcher.Services;
using Shared;

namespace Launcher.ViewModels;

// owns the set + view-models behind the top-level Servers tab. this is the canonical place to
// create/edit/delete a server: a Server is an optional sub-object (Server) on a regular game or
// app entry, so every list here is a live view of main's library, filtered on Server being set
public sealed partial class ServersViewModel : ObservableObject
{
    private readonly MainViewModel _owner;

    public ServersViewModel(MainViewModel owner) => _owner = owner;

    // populate the view-model list from main's library
    public void Refresh()
    {
        // Captured before ServerGames is replaced, since the old selected wrapper does not survive
        // the rebuild.
        string? selectedName = SelectedServerGame?.Name;
        IReadOnlyList<GameEntry> requestedModels = _owner.AllGameModels;

        List<ServerGameViewModel> servers = requestedModels
            .Where(g => g.Server != null)
            .Select(g => new ServerGameViewModel(g, PersistAndRefilter, RemoveEntry))
            .OrderBy(g => g.Name, StringComparer.OrdinalIgnoreCase)
            .ToList();

        ServerGames = new ObservableCollection<ServerGameViewModel>(servers);
        // IsEmpty counts all server entries, not just those on the active tab.
        IsEmpty = ServerGames.Count == 0;
        RefreshFilteredList(selectedName);

        AddableGames = new ObservableCollection<GameEntry>(
            requestedModels.Where(g => g.Server == null).OrderBy(g => g.Name, StringComparer.OrdinalIgnoreCase));
        // The previous pick may have just gained a Server and left AddableGames, so the selection
        // is cleared.
        SelectedGameToAdd = null;
    }

    // applies the active tab filter without touching the persisted library
    private void RefreshFilteredList(string? preferredSelectionName = null)
    {
        preferredSelectionName ??= SelectedServerGame?.Name;

        List<ServerGameViewModel> filtered = ServerGames
            .Where(g => g.ServerInstalled == ShowInstalledTab)
            .ToList();

        FilteredServerGames = new ObservableCollection<ServerGameViewModel>(filtered);
        // Selection is kept by name, not reference, because the wrappers are recreated on every
        // Refresh; if the name is gone from the active tab, the first row is selected, or null on
        // an empty tab.
        SelectedServerGame = FilteredServerGames.FirstOrDefault(g => g.Name == preferredSelectionName)
                             ?? FilteredServerGames.FirstOrDefault();
    }

    private void PersistAndRefilter()
    {
        // The save is not awaited, so the refilter runs straight away and does not wait for the
        // save to finish.
        _owner.PersistLibraryAsync();
        RefreshFilteredList();
    }

    private void RemoveEntry(ServerGameViewModel item)
    {
        // entries without a Server leave the Servers tab on Refresh
        // and become selectable here again via AddableGames
        _owner.PersistLibraryAsync();
        Refresh();
    }

    [RelayCommand]
    private void AddServerEntry()
    {
        if (SelectedGameToAdd == null)
            return;

        GameEntry addedGame = SelectedGameToAdd;
        addedGame.Server = new ServerInfo();

        _owner.RefreshAllCardsAndPersist();
        // Setting this fires OnShowInstalledTabChanged, which refilters once before Refresh
        // rebuilds the lists again.
        ShowInstalledTab = false; // server isn't installed yet; land on Available so the new row is visible
        Refresh();
        // Refresh rebuilt every wrapper, so the new row is found by its underlying GameEntry
        // reference rather than by the old view-model; with the tab switched to Available it lands
        // in FilteredServerGames unless its wrapper reports ServerInstalled as true.
        SelectedServerGame = FilteredServerGames.FirstOrDefault(g => ReferenceEquals(g.Game, addedGame));
    }

    [RelayCommand]
    private void ScanCatalog()
    {
        // fills Server from the catalog on entries that don't have one yet
        int applied = 0;
        foreach (GameEntry game in _owner.AllGameModels)
        {
            if (game.Server != null)
                continue;
            ServerInfo? seed = DedicatedServerCatalog.Find(game.Name);
            if (seed == null)
                continue;
            game.Server = seed.Copy();
            applied++;
        }

        // Nothing is saved when the catalogue matched no entry, but the lists and status text are
        // still refreshed.
        if (applied > 0)
            _owner.RefreshAllCardsAndPersist();
        Refresh();

        ScanStatusText = applied > 0
            ? string.Format(Localization.Strings.Instance.ServersScanFoundFormat, applied)
            : Localization.Strings.Instance.ServersScanNoneFound;
    }

    [ObservableProperty]
    private ObservableCollection<ServerGameViewModel> serverGames = new();

    [ObservableProperty]
    private ObservableCollection<ServerGameViewModel> filteredServerGames = new();

    [ObservableProperty]
    private ServerGameViewModel? selectedServerGame;

    [ObservableProperty]
    private string scanStatusText = "";

    [ObservableProperty]
    private bool isEmpty;

    [ObservableProperty]
    private bool showInstalledTab;

    [ObservableProperty]
    private ObservableCollection<GameEntry> addableGames = new();

    [ObservableProperty]
    private GameEntry? selectedGameToAdd;

    partial void OnShowInstalledTabChanged(bool value) => RefreshFilteredList();
}
