using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Launcher.Localization;
using Launcher.Services.GameScanning;
using Shared;

namespace Launcher.ViewModels;

/// <summary>
/// ViewModel de la boîte de dialogue "Blacklist de scan".
/// Affiche les jeux / exes exclus du scan automatique pour ne pas être
/// re-proposés à l'utilisateur. L'utilisateur peut retirer une entrée
/// depuis cette UI.
/// </summary>
public sealed partial class BlacklistViewModel : ObservableObject
{
    /// <summary>
    /// Comes in through the constructor; every load and removal goes through it.
    /// </summary>
    private readonly IScanBlacklistService _blacklistService;

    [ObservableProperty]
    private ObservableCollection<BlacklistEntry> entries = new();

    [ObservableProperty]
    private string statusText = "";

    public BlacklistViewModel(IScanBlacklistService blacklistService)
    {
        _blacklistService = blacklistService;
    }

    public async Task LoadAsync()
    {
        var loaded = await _blacklistService.LoadEntriesAsync();
        // Trié case-insensitive pour lisibilité.
        Entries = new ObservableCollection<BlacklistEntry>(
            loaded.OrderBy(e => e.Name, StringComparer.OrdinalIgnoreCase));
        // Status only carries the empty message after a load; a non-empty list clears any earlier
        // text.
        StatusText = Entries.Count == 0 ? Strings.Instance.BlacklistEmptyMessage : "";
    }

    [RelayCommand]
    private async Task Remove(BlacklistEntry entry)
    {
        // The service is updated before the in-memory list, so if the await throws, the entry
        // stays visible and the status is unchanged.
        await _blacklistService.RemoveAsync(entry);
        Entries.Remove(entry);
        // Removing the last entry does not bring back the empty message; that only happens on the
        // next load.
        StatusText = string.Format(Strings.Instance.BlacklistRemovedFormat, entry.Name);
    }
}
