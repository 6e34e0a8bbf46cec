/*
 * Wraps one library entry for display as a game card, exposing its fields and derived display
 * strings, and lets the user toggle favorite and launch the game. Most properties read straight
 * through to the shared GameEntry, so when something else changes that entry, RefreshFromModel
 * must be called to raise change notifications. A favorite toggle writes back into the entry and
 * asks the owning MainViewModel to save the library. A launch goes through the launch service; on
 * success the card re-notifies launch-dependent properties, saves the library, then tells the
 * owner to refresh.
 */
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Launcher.Localization;
using Launcher.Services;
using Shared;

namespace Launcher.ViewModels;

public sealed partial class GameCardViewModel(GameEntry model, MainViewModel owner, IGameLaunchService launchService) : ObservableObject
{
    private readonly MainViewModel _owner = owner;
    private readonly IGameLaunchService _launchService = launchService;

    public GameEntry Model { get; } = model;
    public string Name => Model.Name;
    public string IconPath => Model.IconPath;
    /// <summary>
    /// Falls back to the icon path when the banner path is empty or whitespace.
    /// </summary>
    public string BannerPath => string.IsNullOrWhiteSpace(Model.BannerPath) ? Model.IconPath : Model.BannerPath;
    public IReadOnlyList<string> Categories => Model.Categories;

    /// <summary>
    /// Translates each category through Strings.Instance and builds a new list on every read.
    /// </summary>
    public IReadOnlyList<string> DisplayCategories =>
        Model.Categories.Select(Strings.Instance.TranslateCategory).ToList();

    public string CategoriesDisplay => string.Join(" · ", DisplayCategories);
    public string Notes => Model.Notes;
    public bool HasGHubProfile => !string.IsNullOrWhiteSpace(Model.GHubProfileGuid);
    public bool IsMultiplayer => Model.IsMultiplayer;
    public bool IsCoop => Model.IsCoop;
    public bool SupportsController => Model.SupportsController;

    public string GHubProfileDisplay => _owner.ResolveProfileName(Model.GHubProfileGuid);

    public string Arguments => Model.Arguments;
    public string Description => Model.Description;

    /// <summary>
    /// Parsed from the launch arguments on every read; null means no app id was found, which
    /// HasSteamStore depends on.
    /// </summary>
    public string? SteamAppId => SteamAppIdParser.Extract(Model.Arguments);

    public bool HasSteamStore => SteamAppId != null;
    public bool HasPlaytime => Model.SteamPlaytimeMinutes is > 0;

    public string PlaytimeDisplay
    {
        get
        {
            // A null playtime counts as zero. For example, 135 minutes gives hours 2 and minutes
            // 15 with the hours format, while 45 gives hours 0 and the minutes-only format.
            int total = Model.SteamPlaytimeMinutes ?? 0;
            int hours = total / 60;
            int minutes = total % 60;
            return hours > 0
                ? string.Format(Strings.Instance.PlaytimeHoursFormat, hours, minutes)
                : string.Format(Strings.Instance.PlaytimeMinutesFormat, minutes);
        }
    }

    public DateTime? LastPlayedUtc => Model.LastPlayedUtc;

    public string StatusDisplay
    {
        get
        {
            // Three states: no exe path set means not installed, and a set path that File.Exists
            // does not find on disk means missing; the disk is checked on each read.
            if (!string.IsNullOrWhiteSpace(Model.ExePath))
            {
                return File.Exists(Model.ExePath)
                    ? Strings.Instance.StatusInstalled
                    : Strings.Instance.StatusMissing;
            }

            return Strings.Instance.StatusNotInstalled;
        }
    }

    public bool IsInstalled => !string.IsNullOrWhiteSpace(Model.ExePath) && File.Exists(Model.ExePath);
    public string Developer => Model.Developer;
    public string ReleaseDate => Model.ReleaseDate;
    public bool HasDeveloperOrReleaseDate => !string.IsNullOrWhiteSpace(Developer) || !string.IsNullOrWhiteSpace(ReleaseDate);
    /// <summary>
    /// Joins only the non-blank parts, so a developer with no release date shows no stray
    /// separator.
    /// </summary>
    public string DeveloperReleaseDisplay => string.Join(" · ", new[] { Developer, ReleaseDate }.Where(s => !string.IsNullOrWhiteSpace(s)));
    public bool SupportsWindows => Model.SupportsWindows;
    public bool SupportsMac => Model.SupportsMac;
    public bool SupportsLinux => Model.SupportsLinux;

    public IReadOnlyList<FriendOwnershipInfo> FriendsWhoOwn => Model.FriendsWhoOwn;
    public bool HasFriendsWhoOwn => Model.FriendsWhoOwn.Count > 0;
    public string FriendsCountDisplay => string.Format(Strings.Instance.FriendsCountFormat, Model.FriendsWhoOwn.Count);
    public string FriendsNamesDisplay => string.Join(", ", Model.FriendsWhoOwn.Select(f => f.PersonaName));

    [ObservableProperty]
    private string statusText = "";

    [ObservableProperty]
    private bool isBusy;

    [ObservableProperty]
    private bool isFavorite = model.IsFavorite;

    /// <summary>
    /// Runs when IsFavorite changes; the save is started without awaiting, so the setter returns at
    /// once.
    /// </summary>
    partial void OnIsFavoriteChanged(bool value)
    {
        Model.IsFavorite = value;
        _ = _owner.PersistLibraryAsync();
    }

    public void RefreshFromModel()
    {
        // Assigning only on a difference avoids triggering OnIsFavoriteChanged and an extra save
        // when the value already matches.
        if (IsFavorite != Model.IsFavorite)
        {
            IsFavorite = Model.IsFavorite;
        }
        // Every pass-through and derived property must be listed here; any left out will show
        // stale values after the entry changes.
        OnPropertyChanged(nameof(Name));
        OnPropertyChanged(nameof(IconPath));
        OnPropertyChanged(nameof(BannerPath));
        OnPropertyChanged(nameof(Categories));
        OnPropertyChanged(nameof(DisplayCategories));
        OnPropertyChanged(nameof(CategoriesDisplay));
        OnPropertyChanged(nameof(Notes));
        OnPropertyChanged(nameof(Description));
        OnPropertyChanged(nameof(HasGHubProfile));
        OnPropertyChanged(nameof(IsMultiplayer));
        OnPropertyChanged(nameof(IsCoop));
        OnPropertyChanged(nameof(SupportsController));
        OnPropertyChanged(nameof(GHubProfileDisplay));
        OnPropertyChanged(nameof(Arguments));
        OnPropertyChanged(nameof(SteamAppId));
        OnPropertyChanged(nameof(HasSteamStore));
        OnPropertyChanged(nameof(HasPlaytime));
        OnPropertyChanged(nameof(PlaytimeDisplay));
        OnPropertyChanged(nameof(StatusDisplay));
        OnPropertyChanged(nameof(IsInstalled));
        OnPropertyChanged(nameof(LastPlayedUtc));
        OnPropertyChanged(nameof(Developer));
        OnPropertyChanged(nameof(ReleaseDate));
        OnPropertyChanged(nameof(HasDeveloperOrReleaseDate));
        OnPropertyChanged(nameof(DeveloperReleaseDisplay));
        OnPropertyChanged(nameof(SupportsWindows));
        OnPropertyChanged(nameof(SupportsMac));
        OnPropertyChanged(nameof(SupportsLinux));
        OnPropertyChanged(nameof(FriendsWhoOwn));
        OnPropertyChanged(nameof(HasFriendsWhoOwn));
        OnPropertyChanged(nameof(FriendsCountDisplay));
        OnPropertyChanged(nameof(FriendsNamesDisplay));
    }

    [RelayCommand]
    private Task PlayAsync()
    {
        return PlayWithResultAsync();
    }

    /// <summary>
    /// Returns the LaunchResult so callers other than the command can inspect success and the
    /// message.
    /// </summary>
    public async Task<LaunchResult> PlayWithResultAsync()
    {
        // IsBusy is reset in the finally block, so the card leaves the busy state even if
        // LaunchAsync throws; the exception still propagates.
        IsBusy = true;
        StatusText = Strings.Instance.LaunchingStatus;

        try
        {
            LaunchResult result = await _launchService.LaunchAsync(Model);
            StatusText = result.StatusMessage;
            if (result.Success)
            {
                // On success only LastPlayedUtc and StatusDisplay are re-notified, and the library
                // save is awaited before the owner refreshes.
                OnPropertyChanged(nameof(LastPlayedUtc));
                OnPropertyChanged(nameof(StatusDisplay));
                await _owner.PersistLibraryAsync();
                _owner.RefreshAfterLaunch();
            }

            return result;
        }
        finally
        {
            IsBusy = false;
        }
    }
}
