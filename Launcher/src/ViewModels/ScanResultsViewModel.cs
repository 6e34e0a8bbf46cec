/*
 * Runs a game scan, turns each discovered game into a checkable row, and hands the checked rows to
 * the owner as new game entries through events. ScanAsync has to run first to fill Results, and it
 * sets IsScanning around the scan so the view can show that work is in progress. Import raises
 * ImportRequested and then CloseRequested. Blacklist records an item through the blacklist service
 * before dropping it from the list.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Launcher.Localization;
using Launcher.Services.GameScanning;
using Shared;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Launcher.ViewModels;

/// <summary>
/// Backs the "Import Games" dialog: holds the list of discovered games
/// (with an include-checkbox each), the action to import them.
/// </summary>
public sealed partial class ScanResultsViewModel : ObservableObject
{
    private readonly IGameScanService _scanService;
    private readonly IScanBlacklistService _blacklistService;
    /// <summary>
    /// Passed unchanged to the scan service on every ScanAsync call.
    /// </summary>
    private readonly IReadOnlyCollection<string> _alreadyKnownGameKeys;

    [ObservableProperty]
    private bool isScanning;

    /// <summary>Raised with the checked games when the user clicks Import.</summary>
    public event EventHandler<List<GameEntry>> ImportRequested;

    /// <summary>Raised when the view should close (Import or Cancel).</summary>
    public event EventHandler CloseRequested;

    [ObservableProperty]
    private ObservableCollection<ScanResultItemViewModel> results = [];

    [ObservableProperty]
    private string statusText = "";

    public ScanResultsViewModel(IGameScanService scanService, IScanBlacklistService blacklistService, IReadOnlyCollection<string> alreadyKnownGameKeys)
    {
        _scanService = scanService;
        _blacklistService = blacklistService;
        _alreadyKnownGameKeys = alreadyKnownGameKeys;
    }

    /// <summary>Runs the scan and populates <see cref="Results"/>.</summary>
    public async Task ScanAsync()
    {
        IsScanning = true;
        StatusText = Strings.Instance.ScanInProgress;

        // Progress lines are collected here and shown after the scan finishes; for example, lines
        // "A" and "B" give "summary  (A | B)", and no lines give "summary  ()".
        List<string> progressLines = [];

        try
        {
            List<DiscoveredGame> found = await _scanService.ScanAllAsync(
                _alreadyKnownGameKeys,
                line => progressLines.Add(line));

            // A new collection is assigned instead of clearing the old one, so the Results change
            // notification fires and bindings switch to the new rows.
            Results = new ObservableCollection<ScanResultItemViewModel>(found.Select(g => new ScanResultItemViewModel(g)));

            string summary = found.Count == 0
                ? Strings.Instance.ScanNoNewGames
                : string.Format(Strings.Instance.ScanFoundGamesFormat, found.Count);
            StatusText = summary + "  (" + string.Join(" | ", progressLines) + ")";
        }
        catch (Exception ex)
        {
            // On failure Results keeps its previous rows, and only the status shows the error
            // message.
            StatusText = string.Format(Strings.Instance.ScanErrorFormat, ex.Message);
        }
        finally
        {
            // Runs on success and on error, so the scanning flag never stays set.
            IsScanning = false;
        }
    }

    [RelayCommand]
    private void SelectAll()
    {
        foreach (ScanResultItemViewModel r in Results)
            r.IsSelected = true;
    }

    [RelayCommand]
    private void SelectNone()
    {
        foreach (ScanResultItemViewModel r in Results)
            r.IsSelected = false;
    }
    
    [RelayCommand]
    private void Import()
    {
        // Unchecked rows are skipped. A null icon, banner or notes value becomes an empty string,
        // and each entry gets exactly one category: the row's Source.
        List<GameEntry> selected = Results
            .Where(r => r.IsSelected)
            .Select(r => new GameEntry
            {
                Name = r.Name,
                ExePath = r.ExePath,
                IconPath = r.IconPath ?? "",
                BannerPath = r.Game.BannerPath ?? "",
                Categories = [r.Source],   // tagged with where it was found
                Arguments = r.Game.Arguments,
                Notes = r.Game.Notes ?? "",
            })
            .ToList();

        // The import handler runs before the close handler, so the owner receives the games before
        // the view closes.
        ImportRequested?.Invoke(this, selected);
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private void Cancel() => CloseRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>Remove one bogus result from the scan list, and remember it for future scans.</summary>
    [RelayCommand]
    private async Task Blacklist(ScanResultItemViewModel item)
    {
        // The blacklist entry is saved first, so if AddAsync throws, the row stays in the list and
        // the status text is unchanged.
        await _blacklistService.AddAsync(item.ExePath, item.Name, item.Game.Arguments);
        Results.Remove(item);
        StatusText = string.Format(Strings.Instance.ScanBlacklistedFormat, item.Name);
    }
}
