/*
 * Drives a Steam library import dialog in two steps. ScanAsync fetches the owned games through the
 * client using the stored key and SteamID64. It drops games whose app id already appears in the
 * existing entries' arguments, and fills Results with the rest ordered by playtime. The user
 * toggles IsSelected per row or through the select commands. ImportAsync then downloads cover and
 * banner art for each selected game, builds GameEntry objects, and hands them out through
 * ImportRequested before raising CloseRequested.
 */
using System.Collections.ObjectModel;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Launcher.Localization;
using Launcher.Services;
using Shared;

namespace Launcher.ViewModels;

public sealed partial class SteamImportViewModel : ObservableObject
{
    private readonly ISteamApiClient _client;
    private readonly string _apiKey;
    private readonly string _steamId64;
    /// <summary>
    /// Read only by ScanAsync, to skip games whose app id is already present in these entries'
    /// arguments.
    /// </summary>
    private readonly IReadOnlyList<GameEntry> _existingGames;

    /// <summary>
    /// Each scan replaces this collection rather than clearing it, so the generated setter raises
    /// change notification and bound views switch to the new list.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<SteamImportItemViewModel> results = new();

    [ObservableProperty]
    private bool isScanning;

    [ObservableProperty]
    private bool isImporting;

    [ObservableProperty]
    private string statusText = "";

    /// <summary>
    /// ImportCurrent and ImportTotal give 1-based progress: with three selected games the status
    /// reads 1/3, then 2/3, then 3/3.
    /// </summary>
    [ObservableProperty]
    private int importCurrent;

    [ObservableProperty]
    private int importTotal;

    public event EventHandler? CloseRequested;
    /// <summary>
    /// Raised once per import with the built entries, before CloseRequested, so the listener
    /// receives the games while the dialog is still open.
    /// </summary>
    public event EventHandler<List<GameEntry>>? ImportRequested;

    public SteamImportViewModel(
        ISteamApiClient client,
        string apiKey,
        string steamId64,
        IReadOnlyList<GameEntry> existingGames)
    {
        _client = client;
        _apiKey = apiKey;
        _steamId64 = steamId64;
        _existingGames = existingGames;
    }

    /// <summary>
    /// Lance le scan : appelle l'API Steam, filtre les jeux déjà en librairie, peuple Results.
    /// </summary>
    public async Task ScanAsync()
    {
        IsScanning = true;
        StatusText = Strings.Instance.SteamImportInProgress;

        try
        {
            var owned = await _client.GetOwnedGamesAsync(_apiKey, _steamId64);

            // Entries whose arguments yield no app id are removed by the null filter, so the set
            // holds only ids; the null-forgiving operator only silences the nullable element type.
            var knownAppIds = _existingGames
                .Select(g => SteamAppIdParser.Extract(g.Arguments))
                .Where(id => id is not null)
                .ToHashSet()!;

            // Only games absent from the set remain, most played first: 300 minutes sorts ahead of
            // 45.
            var newOnly = owned
                .Where(g => !knownAppIds.Contains(g.AppId))
                .OrderByDescending(g => g.PlaytimeMinutes)
                .ToList();

            Results = new(newOnly.Select(g => new SteamImportItemViewModel(g)));
            StatusText = Results.Count == 0
                ? Strings.Instance.SteamImportNoneFound
                : string.Format(Strings.Instance.SteamImportFoundFormat, Results.Count);
        }
        catch (Exception ex)
        {
            // Any failure, including the API call, becomes a formatted status message instead of
            // propagating, and Results keeps its previous content because it is assigned only
            // after success.
            StatusText = string.Format(Strings.Instance.SteamImportFailedFormat, ex.Message);
        }
        finally
        {
            // Reset in finally so the scanning state clears on both success and failure.
            IsScanning = false;
        }
    }

    [RelayCommand]
    private void SelectAll()
    {
        foreach (var item in Results) item.IsSelected = true;
    }

    [RelayCommand]
    private void SelectNone()
    {
        foreach (var item in Results) item.IsSelected = false;
    }

    [RelayCommand]
    private async Task ImportAsync()
    {
        var toImport = new List<GameEntry>();
        var iconsDir = Path.Combine(DataLocationService.DataRoot, "icons");
        Directory.CreateDirectory(iconsDir);

        // The selection is copied before the loop, so toggling rows during the downloads changes
        // neither the imported set nor the total.
        var selected = Results.Where(r => r.IsSelected).ToList();
        IsImporting = true;
        ImportTotal = selected.Count;
        ImportCurrent = 0;

        foreach (var item in selected)
        {
            // Incremented before the downloads, so the status names the item currently being
            // fetched.
            ImportCurrent++;
            StatusText = string.Format(Strings.Instance.SteamImportProgressFormat, ImportCurrent, ImportTotal);

            // Image verticale (library_600x900.jpg) -> icône de la carte grille
            var iconPath = await DownloadSteamArtworkAsync(iconsDir, item.Game.AppId, "library_600x900.jpg", "cover");
            // Image horizontale (library_hero.jpg) -> bannière HeroCard
            var bannerPath = await DownloadSteamArtworkAsync(iconsDir, item.Game.AppId, "library_hero.jpg", "banner");

            // A failed download leaves IconPath or BannerPath as an empty string; the app id is
            // kept only inside Arguments.
            toImport.Add(new GameEntry
            {
                Name = item.Game.Name,
                ExePath = "", // URI-only : pas d'exe
                IconPath = iconPath,
                BannerPath = bannerPath,
                Arguments = $"-applaunch {item.Game.AppId}",
                Categories = new List<string> { "Steam" },
                SteamPlaytimeMinutes = item.Game.PlaytimeMinutes
            });
        }

        IsImporting = false;
        ImportRequested?.Invoke(this, toImport);
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    [RelayCommand]
    private void Cancel()
    {
        CloseRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Télécharge un artwork Steam depuis le CDN Cloudflare (pas de clé) et l'écrit dans iconsDir.
    /// Retourne le chemin absolu, ou une chaîne vide en cas d'échec.
    /// </summary>
    private async Task<string> DownloadSteamArtworkAsync(string iconsDir, string appId, string cdnFileName, string localSuffix)
    {
        // Builds the address from the client's image base, for example app 440 with the hero file
        // gives .../steam/apps/440/library_hero.jpg.
        var cdnUrl = $"{SteamApiClient.ImageAddress}/steam/apps/{appId}/{cdnFileName}";

        var bytes = await _client.DownloadImageBytesAsync(cdnUrl);
        // A null result means no image was obtained, and the caller stores the empty path.
        if (bytes is null) return "";

        // The local name depends only on the app id and the suffix, so re-importing the same game
        // overwrites its earlier file.
        var destPath = Path.Combine(iconsDir, $"steam_{appId}_{localSuffix}.jpg");
        await File.WriteAllBytesAsync(destPath, bytes);
        return destPath;
    }
}
