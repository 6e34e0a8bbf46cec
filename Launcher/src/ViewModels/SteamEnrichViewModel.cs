/*
 * Finds games whose launch arguments contain a Steam app ID, fetches store details for each, and
 * lists them as selectable rows. Applying then writes descriptions, downloaded artwork, developer,
 * release date, platform flags and genre categories onto the selected GameEntry objects. ScanAsync
 * must run first, because ApplyAsync works only on the rows it put into Results. Both loops share
 * the cancellation source that Cancel triggers. The Applied event lets the owner save changes in
 * batches and once more at the end, just before CloseRequested.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Launcher.Localization;
using Launcher.Services;
using Shared;

namespace Launcher.ViewModels;

public sealed partial class SteamEnrichViewModel : ObservableObject
{
    private const int PersistEveryNItems = 20;

    private readonly ISteamApiClient _client;
    private readonly IReadOnlyList<GameEntry> _games;
    private readonly IReadOnlyList<string> _knownCategories;
    /// <summary>
    /// Replaced at the start of each scan and each apply, so Cancel always targets the run that
    /// started most recently.
    /// </summary>
    private CancellationTokenSource? _cts;

    public SteamEnrichViewModel(
        ISteamApiClient client,
        IReadOnlyList<GameEntry> games,
        IReadOnlyList<string> knownCategories)
    {
        _client = client;
        _games = games;
        _knownCategories = knownCategories;
    }

    [ObservableProperty]
    private ObservableCollection<SteamEnrichItemViewModel> results = new();

    [ObservableProperty]
    private bool isScanning;

    [ObservableProperty]
    private bool isApplying;

    public bool IsBusy => IsScanning || IsApplying;

    [ObservableProperty]
    private string statusText = "";

    [ObservableProperty]
    private int scanCurrent;

    [ObservableProperty]
    private int scanTotal;

    [ObservableProperty]
    private int applyCurrent;

    [ObservableProperty]
    private int applyTotal;

    public event EventHandler? CloseRequested;
    public event EventHandler? Applied;

    public async Task ScanAsync()
    {
        IsScanning = true;
        Results = new ObservableCollection<SteamEnrichItemViewModel>();
        _cts = new CancellationTokenSource();
        var ct = _cts.Token;

        // Games whose arguments yield no app ID are dropped here, so ScanTotal counts only the
        // candidates.
        var candidates = _games
            .Select(g => (game: g, appId: SteamAppIdParser.Extract(g.Arguments)))
            .Where(x => x.appId != null)
            .ToList();

        ScanTotal = candidates.Count;
        ScanCurrent = 0;

        foreach (var (game, appId) in candidates)
        {
            if (ct.IsCancellationRequested) break;

            ScanCurrent++;
            StatusText = string.Format(Strings.Instance.SteamEnrichProgressFormat, ScanCurrent, ScanTotal);

            // Waits 300 ms between store requests but not before the first one. A cancel during
            // the wait ends the loop at once.
            if (ScanCurrent > 1)
            {
                try { await Task.Delay(300, ct); }
                catch (TaskCanceledException) { break; }
            }

            SteamStoreDetails? details = null;
            // If the lookup throws, details stays null and the row is still added. Apply can then
            // only download artwork for it.
            try { details = await _client.GetStoreDetailsAsync(appId!, ct); }
            catch { }

            // A Steam description is proposed only when the game has none of its own. Otherwise
            // the row carries an empty string, and ApplyAsync leaves the existing description
            // alone.
            var newDesc = string.IsNullOrWhiteSpace(game.Description)
                ? details?.Description ?? ""
                : "";

            Results.Add(new SteamEnrichItemViewModel(game, appId!, newDesc, details));
        }

        StatusText = Results.Count == 0
            ? Strings.Instance.SteamEnrichNoneFound
            : string.Format(Strings.Instance.SteamEnrichFoundFormat, Results.Count);

        IsScanning = false;
    }

    [RelayCommand]
    private void SelectAll()
    {
        foreach (SteamEnrichItemViewModel item in Results)
            item.IsSelected = true;
    }

    [RelayCommand]
    private void SelectNone()
    {
        foreach (SteamEnrichItemViewModel item in Results)
            item.IsSelected = false;
    }

    [RelayCommand]
    private async Task ApplyAsync()
    {
        var iconsDir = Path.Combine(DataLocationService.DataRoot, "icons");
        // Creating the directory does nothing if it already exists.
        Directory.CreateDirectory(iconsDir);

        var selected = Results.Where(r => r.IsSelected).ToList();
        IsApplying = true;
        ApplyTotal = selected.Count;
        ApplyCurrent = 0;

        _cts = new CancellationTokenSource();
        var ct = _cts.Token;
        int sinceLastPersist = 0;

        try
        {
            foreach (SteamEnrichItemViewModel item in selected)
            {
                if (ct.IsCancellationRequested) break;

                ApplyCurrent++;
                StatusText = string.Format(Strings.Instance.SteamEnrichApplyProgressFormat, ApplyCurrent, ApplyTotal);

                try
                {
                    if (!string.IsNullOrWhiteSpace(item.NewDescription))
                        item.Game.Description = item.NewDescription;

                    var cover = await DownloadSteamArtworkAsync(iconsDir, item.AppId, "library_600x900.jpg", "cover");
                    if (!string.IsNullOrWhiteSpace(cover))
                        item.Game.IconPath = cover;

                    var banner = await DownloadSteamArtworkAsync(iconsDir, item.AppId, "library_hero.jpg", "banner");
                    if (!string.IsNullOrWhiteSpace(banner))
                        item.Game.BannerPath = banner;

                    // Without store details, only the description and artwork can change.
                    if (item.Details != null)
                    {
                        if (!string.IsNullOrWhiteSpace(item.Details.Developer))
                            item.Game.Developer = item.Details.Developer;
                        if (!string.IsNullOrWhiteSpace(item.Details.ReleaseDate))
                        {
                            item.Game.ReleaseDate = item.Details.ReleaseDate;
                            item.Game.ReleaseDateUtc = item.Details.ReleaseDateUtc;
                        }
                        // The platform flags are copied even when they are false, which overwrites
                        // earlier values.
                        item.Game.SupportsWindows = item.Details.SupportsWindows;
                        item.Game.SupportsMac = item.Details.SupportsMac;
                        item.Game.SupportsLinux = item.Details.SupportsLinux;
                        AutoAssignCategories(item.Game, item.Details.Genres);
                    }
                }
                catch { }

                // Raises Applied after every 20 processed items. With 45 selected, it fires after
                // item 20 and item 40, and then once more after the loop.
                if (++sinceLastPersist >= PersistEveryNItems)
                {
                    sinceLastPersist = 0;
                    Applied?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        finally
        {
            IsApplying = false;
        }

        Applied?.Invoke(this, EventArgs.Empty);
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Adds genres as categories until the game has 3. A game that already has 3 gets none. A genre
    /// that matches an existing category, ignoring case, is skipped.
    /// </summary>
    private void AutoAssignCategories(GameEntry game, IReadOnlyList<string> genres)
    {
        foreach (var genre in genres)
        {
            if (game.Categories.Count >= 3) break;
            if (string.IsNullOrWhiteSpace(genre)) continue;
            if (game.Categories.Any(c => c.Equals(genre, StringComparison.OrdinalIgnoreCase))) continue;

            var match = _knownCategories.FirstOrDefault(
                c => c.Equals(genre, StringComparison.OrdinalIgnoreCase));
            // A known category's own spelling is reused, so the genre "action" is added as
            // "Action" if "Action" is known.
            game.Categories.Add(match ?? genre);
        }
    }

    [RelayCommand]
    private void Cancel()
    {
        // The same command stops a running scan or apply, and closes the dialog when nothing is
        // running.
        if (IsScanning || IsApplying)
            _cts?.Cancel();
        else
            CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// IsBusy is computed from the two flags, so bindings must be told to re-read it whenever
    /// either flag changes.
    /// </summary>
    partial void OnIsScanningChanged(bool value) => OnPropertyChanged(nameof(IsBusy));
    partial void OnIsApplyingChanged(bool value) => OnPropertyChanged(nameof(IsBusy));

    /// <summary>Downloads a Steam CDN artwork image directly.</summary>
    private async Task<string> DownloadSteamArtworkAsync(
        string iconsDir, string appId, string cdnFileName, string localSuffix)
    {
        var url = $"{SteamApiClient.ImageAddress}/steam/apps/{appId}/{cdnFileName}";

        byte[]? bytes = await _client.DownloadImageBytesAsync(url);
        // An empty result tells ApplyAsync to keep the game's current image path.
        if (bytes == null) return "";

        // The local name depends only on the app ID and suffix, so running apply again overwrites
        // the same files, for example steam_440_cover.jpg.
        var destPath = Path.Combine(iconsDir, $"steam_{appId}_{localSuffix}.jpg");
        await File.WriteAllBytesAsync(destPath, bytes);
        return destPath;
    }
}
