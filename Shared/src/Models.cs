/*
 * Plain mutable data classes for the game library and for G Hub data. GameEntry holds a game's
 * paths, metadata, friends, server details and the ids that G13BridgeService uses to pick and
 * match profiles. GHubProfileInfo is linked to GHubApplicationInfo through ApplicationId.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace Shared;

public sealed class GameMapLink
{
    public string Site { get; set; } = "";
    public string Url { get; set; } = "";
}

public sealed class FriendOwnershipInfo
{
    public string SteamId { get; set; } = "";
    public string PersonaName { get; set; } = "";
    public string AvatarUrl { get; set; } = "";
}

public sealed class ServerInfo
{
    public bool ServerInstalled { get; set; }
    public string ServerAppId { get; set; } = "";
    public string RecommendedSpecs { get; set; } = "";
    public bool SupportsWorkshop { get; set; }
    public int MaxPlayers { get; set; }
    public bool SupportsMods { get; set; }
    public string ModSource { get; set; } = "";
    public int? DefaultPort { get; set; }
    public string SetupGuideUrl { get; set; } = "";
    public string Notes { get; set; } = "";

    /// <summary>
    /// Every field is a value or a string, so a member-wise copy is a full one.
    /// </summary>
    public ServerInfo Copy() => (ServerInfo)MemberwiseClone();
}

/// <summary>
/// Collection properties start out as empty lists instead of null. Server stays null when no server
/// details are known.
/// </summary>
public sealed class GameEntry
{
    public string Name { get; set; } = "";
    public string ExePath { get; set; } = "";
    public string IconPath { get; set; } = "";
    public string BannerPath { get; set; } = "";
    public string TrainerPath { get; set; } = "";
    /// <summary>
    /// Trainer auto-launch and Windows support both default to true, and every other flag defaults
    /// to false.
    /// </summary>
    public bool AutoLaunchTrainer { get; set; } = true;
    public List<GameMapLink> MapLinks { get; set; } = [];
    public string Arguments { get; set; } = "";
    /// <summary>
    /// Matched against GHubProfileInfo.Id, ignoring case, when the profile index is built.
    /// </summary>
    public string? GHubProfileGuid { get; set; }
    public bool G13Enabled { get; set; }
    /// <summary>
    /// When non-blank, this takes precedence over GHubProfileGuid and the name in ProfileIdFor.
    /// </summary>
    public string? G13ProfileId { get; set; }
    public string Notes { get; set; } = "";
    public string Description { get; set; } = "";
    public List<string> Categories { get; set; } = [];
    public string Developer { get; set; } = "";
    public string ReleaseDate { get; set; } = "";
    public bool IsFavorite { get; set; }
    public bool SupportsWindows { get; set; } = true;
    public bool SupportsMac { get; set; }
    public bool SupportsLinux { get; set; }
    public bool IsMultiplayer { get; set; }
    public bool IsCoop { get; set; }
    public bool SupportsController { get; set; }
    public DateTime? LastPlayedUtc { get; set; }
    public int? SteamPlaytimeMinutes { get; set; }
    public DateTime? ReleaseDateUtc { get; set; }
    public List<FriendOwnershipInfo> FriendsWhoOwn { get; set; } = [];
    public DateTime? FriendsLastSyncedUtc { get; set; }
    public ServerInfo? Server { get; set; }
}

public sealed class GHubProfileInfo
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public bool IsActive { get; set; }
    /// <summary>
    /// A null value, or one with no matching application, makes the index fall back to this
    /// profile's own Name and leave ExePath unset.
    /// </summary>
    public string? ApplicationId { get; set; }

    public override string ToString() => Name;
}

public sealed class GHubApplicationInfo
{
    public string ApplicationId { get; set; } = "";
    public string Name { get; set; } = "";
    public string? ExePath { get; set; }
}

public sealed class GHubDeviceInfo
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
}

public sealed class GHubProfileCardInfo
{
    public string CardId { get; set; } = "";
    public string ProfileId { get; set; } = "";
    public string Attribute { get; set; } = "";
    public string DeviceSignature { get; set; } = "";
}
