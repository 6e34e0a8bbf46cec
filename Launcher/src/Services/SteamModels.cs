namespace Launcher.Services;

/// <summary>
/// One game of a Steam account's library, with its total playtime in minutes.
/// </summary>
public sealed record SteamOwnedGame(string AppId, string Name, int PlaytimeMinutes);

/// <summary>
/// A Steam account's public profile; PersonaState follows Steam's codes (0 offline, 1 online...)
/// and GameExtraInfo names the game being played, if any.
/// </summary>
public sealed record SteamPlayerSummary(
    string SteamId,
    string PersonaName,
    string AvatarSmallUrl,
    string AvatarMediumUrl,
    string AvatarFullUrl,
    int PersonaState,
    string? GameExtraInfo);

/// <summary>
/// What the store tells about an app; ReleaseDateUtc is null when the store's date text does not
/// parse.
/// </summary>
public sealed record SteamStoreDetails(
    string Description,
    string Developer,
    string ReleaseDate,
    DateTime? ReleaseDateUtc,
    bool SupportsWindows,
    bool SupportsMac,
    bool SupportsLinux,
    IReadOnlyList<string> Genres);
