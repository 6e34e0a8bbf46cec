/*
 * Backs the settings screen. Each observable field feeds a bound label or flag, and each relay
 * command runs one action and reports its outcome through its own status string. Persisted
 * preferences live in one in-memory AppSettings snapshot: LoadAsync replaces it, and every save
 * mutates it and hands the whole object to the settings service. A save that runs before LoadAsync
 * therefore passes a fresh default AppSettings. Game data is read and changed through the owning
 * MainViewModel, which also persists card changes after the Steam syncs.
 */
namespace Launcher.ViewModels;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GHubSdk;
using Launcher.Localization;
using Launcher.Services;
using Launcher.Services.GameScanning;
using Shared;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Win32;

public sealed partial class SettingsViewModel : ObservableObject
{
    private readonly IAppSettingsService _settingsService;
    private readonly IGHubClient _ghub;
    private readonly IGameLibraryService _library;
    private readonly ISteamApiClient _steamApi;
    private readonly UpdateService _updateService;
    private readonly MainViewModel _owner;
    /// <summary>
    /// Raised only while LoadAsync copies the Steam key and id in, so the change hooks don't save
    /// back the values that were just read.
    /// </summary>
    private bool _loadingSteamFields;
    /// <summary>
    /// Holds the last UpdateInfo reported by a check. A manual check clears it when nothing newer
    /// is found.
    /// </summary>
    private UpdateService.UpdateInfo? _pendingUpdate;

    private readonly IG13Bridge _g13Bridge;
    /// <summary>
    /// Starts as a default object until LoadAsync replaces it. CardWidth and CoverColorMix read
    /// from it, so they show defaults before loading.
    /// </summary>
    private AppSettings _currentSettings = new();

    /// <summary>
    /// Fixed palette shown to the user. The first entry's hex matches the default of
    /// selectedAccentHex.
    /// </summary>
    public ObservableCollection<AccentOption> AccentOptions { get; } =
    [
        new("Vert",   "#2EC866"),
        new("Bleu",   "#3B82F6"),
        new("Violet", "#A855F7"),
        new("Rouge",  "#EF4444"),
        new("Orange", "#F97316"),
        new("Rose",   "#EC4899"),
    ];

    [ObservableProperty]
    private string selectedAccentHex = "#2EC866";

    [ObservableProperty]
    private string selectedLanguage = "fr";

    [ObservableProperty]
    private string dataFolderPath = "";

    [ObservableProperty]
    private int gameCount;

    [ObservableProperty] private int iconFileCount;
    /// <summary>
    /// The initial text matches what RefreshStats shows when the icons folder doesn't exist.
    /// </summary>
    [ObservableProperty] private string iconCacheSizeDisplay = "0 Mo";
    [ObservableProperty] private string ghubStatus = Strings.Instance.GhubNotTested;
    [ObservableProperty] private string g13Status = Strings.Instance.G13NotSynced;
    [ObservableProperty] private string refreshImagesStatus = "";
    [ObservableProperty] private string importExportStatus = "";
    [ObservableProperty] private string appVersion = "";
    [ObservableProperty] private string dataLocationStatus = "";
    [ObservableProperty] private bool isMigrating;
    [ObservableProperty] private string steamApiKey = "";
    [ObservableProperty] private string steamId64 = "";
    [ObservableProperty] private string steamSyncStatusText = "";
    [ObservableProperty] private bool isSyncingPlaytime;
    [ObservableProperty] private string friendsSyncStatusText = "";
    [ObservableProperty] private bool isSyncingFriends;
    [ObservableProperty] private int friendsSyncCurrent;
    [ObservableProperty] private int friendsSyncTotal;
    [ObservableProperty] private string updateStatusText = "";
    [ObservableProperty] private bool isCheckingUpdate;

    public SettingsViewModel(IAppSettingsService settingsService, IGHubClient ghub, IGameLibraryService library, ISteamApiClient steamApi,
        UpdateService updateService, IG13Bridge g13Bridge, MainViewModel owner)
    {
        _g13Bridge = g13Bridge;
        _settingsService = settingsService;
        _ghub = ghub;
        _library = library;
        _steamApi = steamApi;
        _updateService = updateService;
        _owner = owner;
        // RefreshStats builds the icons path from this value, so it must be set before any stats
        // refresh.
        DataFolderPath = DataLocationService.DataRoot;
        AppVersion = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "?";
        // Started without awaiting so construction doesn't wait on the network. Its result reaches
        // UpdateStatusText later, on whatever completes the task.
        CheckForUpdateSilentlyAsync();
    }

    /// <summary>
    /// Writes status only when an update is found: no prompt, and no text when the result is null.
    /// UpdateService keeps its result in a static six-hour cache, so this may answer from memory
    /// without fetching the manifest.
    /// </summary>
    private async Task CheckForUpdateSilentlyAsync()
    {
        var info = await _updateService.CheckForUpdateAsync();
        if (info != null)
        {
            _pendingUpdate = info;
            UpdateStatusText = string.Format(Strings.Instance.UpdateAvailableFormat, info.LatestVersion);
        }
    }

    /// <summary>
    /// Keeps IsCheckingUpdate raised across the whole sequence. That sequence is check, prompt,
    /// download, and handing off to the update script. Any exception from the download, including a
    /// non-success status after the service's retries, ends in the failed-status text. Within six
    /// hours of an earlier successful fetch, the service returns the cached answer instead of
    /// asking the server again.
    /// </summary>
    [RelayCommand]
    private async Task CheckForUpdateAsync()
    {
        IsCheckingUpdate = true;
        UpdateStatusText = Strings.Instance.UpdateCheckingText;
        try
        {
            var info = await _updateService.CheckForUpdateAsync();
            if (info == null)
            {
                _pendingUpdate = null;
                // Shown when CheckForUpdateAsync returns null. Its version number uses the same
                // three components that UpdateService compares against.
                UpdateStatusText = string.Format(Strings.Instance.UpdateUpToDateFormat, UpdateService.CurrentVersion.ToString(3));
                return;
            }
            _pendingUpdate = info;
            var result = MessageBox.Show(
                string.Format(Strings.Instance.UpdateAvailableFormat, info.LatestVersion),
                Strings.Instance.UpdatesTitle, MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result != MessageBoxResult.Yes) return;
            UpdateStatusText = Strings.Instance.UpdateDownloadingText;
            await _updateService.DownloadAndApplyUpdateAsync(info);
            // By this point the service has started a batch script. That script waits three
            // seconds, force-ends the process by exe name, then copies the extracted files over
            // the app folder. Shutting down lets that copy replace the running files.
            System.Windows.Application.Current.Shutdown();
        }
        catch (Exception ex)
        {
            UpdateStatusText = string.Format(Strings.Instance.UpdateFailedFormat, ex.Message);
        }
        finally
        {
            IsCheckingUpdate = false;
        }
    }

    /// <summary>
    /// Read straight from the snapshot, so they reflect the last LoadAsync or save.
    /// </summary>
    public double CardWidth => _currentSettings.CardWidth;
    public double CoverColorMix => _currentSettings.CoverColorMix;

    /// <summary>
    /// Sets the Steam fields inside the _loadingSteamFields window. The generated
    /// OnSteamApiKeyChanged and OnSteamId64Changed hooks then return early. Accent and language
    /// have no change hooks here, so they need no guard.
    /// </summary>
    public async Task LoadAsync()
    {
        _currentSettings = await _settingsService.LoadAsync();
        SelectedAccentHex = _currentSettings.AccentColorHex;
        SelectedLanguage = _currentSettings.Language;
        _loadingSteamFields = true;
        SteamApiKey = _currentSettings.SteamApiKey;
        SteamId64 = _currentSettings.SteamId64;
        _loadingSteamFields = false;
        RefreshStats();
    }

    /// <summary>
    /// Saves on every change of the bound value. The save task is discarded so the generated setter
    /// can stay synchronous.
    /// </summary>
    partial void OnSteamApiKeyChanged(string value)
    {
        if (_loadingSteamFields) return;
        _currentSettings.SteamApiKey = value;
        _ = _settingsService.SaveAsync(_currentSettings);
    }

    partial void OnSteamId64Changed(string value)
    {
        if (_loadingSteamFields) return;
        _currentSettings.SteamId64 = value;
        _ = _settingsService.SaveAsync(_currentSettings);
    }

    [RelayCommand]
    private async Task SyncPlaytimeAsync()
    {
        // Both the API key and the id are required, and whitespace-only values count as missing.
        if (string.IsNullOrWhiteSpace(SteamApiKey) || string.IsNullOrWhiteSpace(SteamId64))
        {
            SteamSyncStatusText = Strings.Instance.SteamIntegrationStatusMissingKey;
            return;
        }
        IsSyncingPlaytime = true;
        SteamSyncStatusText = Strings.Instance.SteamSyncInProgress;
        try
        {
            var owned = await _steamApi.GetOwnedGamesAsync(SteamApiKey, SteamId64);
            // ToDictionary throws on a repeated AppId. That exception lands in the catch below as
            // a failed sync.
            var byAppId = owned.ToDictionary(g => g.AppId, g => g.PlaytimeMinutes);
            int updated = 0;
            foreach (var model in _owner.AllGameModels)
            {
                // Only games whose arguments yield an app id are matched. For example, if Extract
                // returns "440" and the owned list has 440 with 120 minutes, that model gets 120
                // and updated becomes 1. Games missing from the owned list keep their previous
                // playtime.
                var appId = SteamAppIdParser.Extract(model.Arguments);
                if (appId != null && byAppId.TryGetValue(appId, out var minutes))
                {
                    model.SteamPlaytimeMinutes = minutes;
                    updated++;
                }
            }
            // One refresh and persist after the loop, rather than one per game.
            _owner.RefreshAllCardsAndPersist();
            SteamSyncStatusText = string.Format(Strings.Instance.SteamSyncSuccessFormat, updated);
        }
        catch (Exception ex)
        {
            SteamSyncStatusText = string.Format(Strings.Instance.SteamSyncFailedFormat, ex.Message);
        }
        finally
        {
            IsSyncingPlaytime = false;
        }
    }

    // The GetOwnedGames endpoint only ever returns one account's library, there's no API call to ask what a friend owns. So this syncs per
    // friend: one GetOwnedGames call per friend on your friends list, building an appId -> friends-who-own map that the cards read from.
    [RelayCommand]
    private async Task SyncFriendsAsync()
    {
        if (string.IsNullOrWhiteSpace(SteamApiKey) || string.IsNullOrWhiteSpace(SteamId64))
        {
            FriendsSyncStatusText = Strings.Instance.SteamIntegrationStatusMissingKey;
            return;
        }
        IsSyncingFriends = true;
        FriendsSyncStatusText = Strings.Instance.FriendsSyncFetchingList;
        try
        {
            var friendIds = await _steamApi.GetFriendListAsync(SteamApiKey, SteamId64);
            if (friendIds.Count == 0)
            {
                FriendsSyncStatusText = Strings.Instance.FriendsSyncNoneFound;
                return;
            }
            // Profiles are looked up by SteamId with ordinal comparison. A repeated id keeps the
            // last profile seen.
            var profiles = await _steamApi.GetPlayerSummariesAsync(SteamApiKey, friendIds);
            var profileById = new Dictionary<string, SteamPlayerSummary>(StringComparer.Ordinal);
            foreach (var p in profiles) profileById[p.SteamId] = p;

            var ownersByAppId = new Dictionary<string, List<FriendOwnershipInfo>>();
            // The total and current counters drive a bound progress display, and the current
            // counter also decides when to delay.
            FriendsSyncTotal = friendIds.Count;
            FriendsSyncCurrent = 0;
            foreach (var friendId in friendIds)
            {
                FriendsSyncCurrent++;
                // Falls back to the raw id when no profile came back for that friend.
                var name = profileById.TryGetValue(friendId, out var p) ? p.PersonaName : friendId;
                FriendsSyncStatusText = string.Format(Strings.Instance.FriendsSyncProgressFormat, FriendsSyncCurrent, FriendsSyncTotal, name);
                // A small delay between consecutive GetOwnedGames calls (not before the first) keeps the sync under Steam's rate limit.
                if (FriendsSyncCurrent > 1) await Task.Delay(200);
                IReadOnlyList<SteamOwnedGame> owned;
                try
                {
                    owned = await _steamApi.GetOwnedGamesAsync(SteamApiKey, friendId);
                }
                catch
                {
                    continue; // a friend with a private profile (or a transient error) just doesn't count for this sync
                }
                // One ownership object is built per friend and shared by every list for that
                // friend's games.
                var ownership = new FriendOwnershipInfo
                {
                    SteamId = friendId,
                    PersonaName = name,
                    AvatarUrl = profileById.TryGetValue(friendId, out var profile) ? profile.AvatarSmallUrl : "",
                };
                foreach (var game in owned)
                {
                    // Creates the list on the first owner seen for an app id. For example, A
                    // owning 440, and B owning 440 and 570, gives {440:[A,B], 570:[B]}.
                    if (!ownersByAppId.TryGetValue(game.AppId, out var list))
                        ownersByAppId[game.AppId] = list = [];
                    list.Add(ownership);
                }
            }

            int updated = 0;
            foreach (var model in _owner.AllGameModels)
            {
                var appId = SteamAppIdParser.Extract(model.Arguments);
                if (appId == null) continue;
                // Every game with an app id is overwritten, with an empty list when no friend owns
                // it, so owners from an earlier sync don't linger. Games without an app id are
                // left untouched and not counted.
                model.FriendsWhoOwn = ownersByAppId.TryGetValue(appId, out var list) ? list : [];
                model.FriendsLastSyncedUtc = DateTime.UtcNow;
                updated++;
            }
            _owner.RefreshAllCardsAndPersist();
            // The first number counts updated games. The second counts all friends on the list,
            // including friends skipped because their library couldn't be read.
            FriendsSyncStatusText = string.Format(Strings.Instance.FriendsSyncSuccessFormat, updated, friendIds.Count);
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.Unauthorized)
        {
            // Steam answers 401 when the user's own friends list is private, there's no API call that works around it.
            FriendsSyncStatusText = Strings.Instance.FriendsSyncPrivateList;
        }
        catch (Exception ex)
        {
            FriendsSyncStatusText = string.Format(Strings.Instance.SteamSyncFailedFormat, ex.Message);
        }
        finally
        {
            IsSyncingFriends = false;
        }
    }

    public async Task SaveCardWidthAsync(double width)
    {
        _currentSettings.CardWidth = width;
        await _settingsService.SaveAsync(_currentSettings);
    }

    public async Task SaveCoverColorMixAsync(double value)
    {
        // Keeps the mix in the 0 to 1 range, so 1.3 is stored as 1.0 and -0.2 as 0.0.
        _currentSettings.CoverColorMix = Math.Clamp(value, 0.0, 1.0);
        await _settingsService.SaveAsync(_currentSettings);
    }

    public async Task SaveCustomCollectionAsync(string name, List<string> keywords)
    {
        // Acts as an upsert by case-insensitive name. The old entry is removed and the new one
        // appended, so a redefined collection moves to the end of the list.
        _currentSettings.CustomCollections.RemoveAll(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        _currentSettings.CustomCollections.Add(new CustomCollectionEntry { Name = name, Keywords = keywords });
        // Saving a collection with the name of a hidden one also unhides it.
        _currentSettings.HiddenCollections.RemoveAll(h => h.Equals(name, StringComparison.OrdinalIgnoreCase));
        await _settingsService.SaveAsync(_currentSettings);
    }

    public async Task HideCollectionAsync(string name)
    {
        _currentSettings.CustomCollections.RemoveAll(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        // The case-insensitive check keeps a single hidden entry, so hiding "RPG" after "rpg" adds
        // nothing.
        if (!_currentSettings.HiddenCollections.Contains(name, StringComparer.OrdinalIgnoreCase))
            _currentSettings.HiddenCollections.Add(name);
        await _settingsService.SaveAsync(_currentSettings);
    }

    public void RefreshStats()
    {
        // The game count comes from the owner's in-memory library.
        GameCount = _owner.GameCount;
        var iconsFolder = Path.Combine(DataFolderPath, "icons");
        if (!Directory.Exists(iconsFolder))
        {
            IconFileCount = 0;
            IconCacheSizeDisplay = "0 Mo";
            return;
        }
        // GetFiles without a search option counts only files directly in the icons folder, not in
        // subfolders.
        var files = Directory.GetFiles(iconsFolder);
        IconFileCount = files.Length;
        var totalBytes = files.Sum(f => new FileInfo(f).Length);
        IconCacheSizeDisplay = FormatSize(totalBytes);
    }

    /// <summary>
    /// Uses megabytes from 1 MiB upward and kilobytes below that. For example, 1,572,864 bytes
    /// gives "1.5 Mo" and 512,000 bytes gives "500.0 Ko". The decimal separator follows the current
    /// culture.
    /// </summary>
    private static string FormatSize(long bytes)
    {
        var mb = bytes / 1024.0 / 1024.0;
        return mb >= 1.0 ? $"{mb:0.0} Mo" : $"{bytes / 1024.0:0.0} Ko";
    }

    [RelayCommand]
    private async Task SelectAccentAsync(AccentOption option)
    {
        // The theme is applied before saving, so the color changes even if the save is slow.
        SelectedAccentHex = option.Hex;
        ThemeManager.ApplyAccentColor(option.Hex);
        _currentSettings.AccentColorHex = option.Hex;
        await _settingsService.SaveAsync(_currentSettings);
    }

    [RelayCommand]
    private async Task SelectLanguageAsync(string language)
    {
        SelectedLanguage = language;
        // Switching Strings.Instance.Language changes the text that later reads of localized
        // strings return.
        Strings.Instance.Language = language;
        _currentSettings.Language = language;
        await _settingsService.SaveAsync(_currentSettings);
    }

    [RelayCommand]
    private void OpenDataFolder()
    {
        // Returns quietly when the folder is missing. Otherwise shell execution opens the folder
        // in the system file browser.
        if (!Directory.Exists(DataFolderPath)) return;
        Process.Start(new ProcessStartInfo { FileName = DataFolderPath, UseShellExecute = true });
    }

    // Moves the whole data folder (settings + cached images) to a folder the user picks, then restarts so the app runs from the new location.
    [RelayCommand]
    private async Task MigrateDataLocationAsync()
    {
        var dialog = new OpenFolderDialog { Title = Strings.Instance.DataLocationPickerTitle };
        if (dialog.ShowDialog() != true) return;
        var newRoot = dialog.FolderName;

        var confirm = MessageBox.Show(
            string.Format(Strings.Instance.DataLocationConfirmFormat, DataFolderPath, newRoot),
            Strings.Instance.ConfirmTitle, MessageBoxButton.YesNo, MessageBoxImage.Warning);
        if (confirm != MessageBoxResult.Yes) return;

        IsMigrating = true;
        DataLocationStatus = Strings.Instance.DataLocationMigrating;

        // The outcome comes back as a result object. On failure, its message goes into the status
        // text and the current location stays in use.
        var result = await DataLocationService.MigrateToAsync(newRoot);
        IsMigrating = false;
        if (!result.Success)
        {
            DataLocationStatus = string.Format(Strings.Instance.DataLocationFailedFormat, result.Message);
            return;
        }

        // Re-read from the service so the stats below count icons where the service now reports
        // the data root.
        DataFolderPath = DataLocationService.DataRoot;
        RefreshStats();
        MessageBox.Show(Strings.Instance.DataLocationRestartPrompt, Strings.Instance.ConfirmTitle,
            MessageBoxButton.OK, MessageBoxImage.Information);

        // Restart from the same exe this instance launched with.
        var exe = Process.GetCurrentProcess().MainModule?.FileName;
        // If the module path is unavailable, the app still shuts down but doesn't relaunch.
        if (exe != null) Process.Start(exe);
        System.Windows.Application.Current.Shutdown();
    }

    [RelayCommand]
    private void RefreshImages()
    {
        // The count of banners the owner refreshed picks between the updated text and the
        // nothing-to-do text. The stats are recounted afterwards because new images change the
        // icon files.
        int refreshed = _owner.RefreshMissingBanners();
        RefreshImagesStatus = refreshed > 0 ? string.Format(Strings.Instance.RefreshImagesUpdatedFormat, refreshed) : Strings.Instance.RefreshImagesNone;
        RefreshStats();
    }

    [RelayCommand]
    private async Task TestGHubAsync()
    {
        GhubStatus = Strings.Instance.GhubTesting;
        try
        {
            // Initialization runs before any query. The active-profile text is appended only when
            // a current profile comes back.
            await _ghub.InitializeAsync();
            var profiles = await _ghub.GetProfilesAsync();
            var activeProfile = await _ghub.GetCurrentProfileAsync();
            GhubStatus = string.Format(Strings.Instance.GhubConnectedFormat, profiles.Count) +
                (activeProfile != null ? string.Format(Strings.Instance.GhubActiveProfileFormat, activeProfile.Name) : "");
        }
        catch (Exception ex)
        {
            GhubStatus = string.Format(Strings.Instance.GhubUnreachableFormat, ex.Message);
        }
    }

    // Syncs the G HUB profiles and applications, together with the game library, into the G13 bridge folder.
    [RelayCommand]
    private async Task SyncG13Async()
    {
        G13Status = Strings.Instance.G13SyncingText;
        try
        {
            await _ghub.InitializeAsync();
            var profiles = await _ghub.GetProfilesAsync();
            var applications = await _ghub.GetApplicationsAsync();
            var library = await _library.LoadAsync();
            await _g13Bridge.SyncProfilesAsync(profiles, applications, library);
            // Reports how many profiles were passed along and the bridge folder they were synced
            // into.
            G13Status = string.Format(Strings.Instance.G13SyncedFormat, profiles.Count, _g13Bridge.Folder);
        }
        catch (Exception ex)
        {
            G13Status = string.Format(Strings.Instance.G13SyncFailedFormat, ex.Message);
        }
    }

    [RelayCommand]
    private async Task ExportAsync()
    {
        var dialog = new SaveFileDialog
        {
            Filter = Strings.Instance.JsonFileFilter,
            FileName = "nordetix-game-launcher-export.json"
        };
        if (dialog.ShowDialog() != true) return;
        try
        {
            // Exports the library as loaded from the library service, written as indented JSON.
            // File.Create overwrites a file that already exists at the chosen path.
            var games = await _library.LoadAsync();
            await using var stream = File.Create(dialog.FileName);
            await JsonSerializer.SerializeAsync(stream, games, new JsonSerializerOptions { WriteIndented = true });
            ImportExportStatus = string.Format(Strings.Instance.ExportSuccessFormat, games.Count, dialog.FileName);
        }
        catch (Exception ex)
        {
            ImportExportStatus = string.Format(Strings.Instance.ExportFailedFormat, ex.Message);
        }
    }

    [RelayCommand]
    private async Task ImportAsync()
    {
        var dialog = new OpenFileDialog { Filter = Strings.Instance.JsonFileFilter };
        if (dialog.ShowDialog() != true) return;
        try
        {
            await using var stream = File.OpenRead(dialog.FileName);
            // A file whose JSON is the literal null is treated as an empty list, which imports
            // nothing.
            var imported = await JsonSerializer.DeserializeAsync<List<GameEntry>>(stream) ?? [];
            // Only games not already in the library make it through: the import adds to the library instead of replacing it.
            var knownKeys = new HashSet<string>(_owner.KnownGameKeys, StringComparer.OrdinalIgnoreCase);
            // Identity is the key built from the exe path and arguments, compared
            // case-insensitively against the owner's known keys.
            var toAdd = imported.Where(g => !knownKeys.Contains(GameIdentity.Key(g.ExePath, g.Arguments))).ToList();
            _owner.AddGames(toAdd);
            RefreshStats();
            // Reports the added count and the skipped count. For example, 10 imported entries with
            // 3 already known report 7 added and 3 skipped.
            ImportExportStatus = string.Format(Strings.Instance.ImportSuccessFormat, toAdd.Count, imported.Count - toAdd.Count);
        }
        catch (Exception ex)
        {
            ImportExportStatus = string.Format(Strings.Instance.ImportFailedFormat, ex.Message);
        }
    }
}
