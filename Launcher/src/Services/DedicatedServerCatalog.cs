/*
 * Holds a fixed, in-code table of dedicated server data, keyed by the game's local name, and
 * returns that data by name. The dictionary is built once with an ordinal, case-insensitive
 * comparer, so "rust" and "RUST" both reach the "Rust" entry, but spacing and punctuation must
 * match exactly. Each value is a ServerInfo filled by object initializer; entries such as
 * "Grounded", "HumanitZ", "Ready or Not" and "StarRupture" leave out ServerAppId, and some also
 * leave out ModSource or DefaultPort, so those properties keep whatever default ServerInfo gives
 * them. Entries is exposed only as IReadOnlyDictionary, and Find is a thin null-returning wrapper
 * over it, so callers never need to catch a missing-key error.
 */
using System.Collections.Generic;
using Shared;

namespace Launcher.Services;

/// <summary>
/// Catalogue embarqué des serveurs dédiés (même philosophie que <see cref="SteamAppIdParser"/> :
/// une table statique maintenue en dur).
/// </summary>
public static class DedicatedServerCatalog
{
    /// <summary>
    /// Index : nom local du jeu (comparaison insensible à la casse).
    /// </summary>
    public static IReadOnlyDictionary<string, ServerInfo> Entries { get; } =
        new Dictionary<string, ServerInfo>(StringComparer.OrdinalIgnoreCase)
        {
            ["7 Days to Die"] = new() { ServerAppId = "294420", SupportsWorkshop = false, MaxPlayers = 16, SupportsMods = true, ModSource = "Nexus", DefaultPort = 26900 },
            ["ARK: Survival Evolved"] = new() { ServerAppId = "376030", SupportsWorkshop = true, MaxPlayers = 70, SupportsMods = true, ModSource = "Workshop", DefaultPort = 7777 },
            ["ARK: Survival Ascended"] = new() { ServerAppId = "2430930", SupportsWorkshop = true, MaxPlayers = 70, SupportsMods = true, ModSource = "Workshop", DefaultPort = 7777 },
            ["Arma 3"] = new() { ServerAppId = "233780", SupportsWorkshop = true, MaxPlayers = 128, SupportsMods = true, ModSource = "Workshop", DefaultPort = 2302 },
            ["Barotrauma"] = new() { ServerAppId = "1026340", SupportsWorkshop = true, MaxPlayers = 16, SupportsMods = true, ModSource = "Workshop", DefaultPort = 27015 },
            ["Conan Exiles"] = new() { ServerAppId = "443030", SupportsWorkshop = true, MaxPlayers = 40, SupportsMods = true, ModSource = "Workshop", DefaultPort = 7777 },
            ["Counter-Strike 2"] = new() { ServerAppId = "730", SupportsWorkshop = true, MaxPlayers = 64, SupportsMods = true, ModSource = "Workshop", DefaultPort = 27015 },
            ["Core Keeper"] = new() { ServerAppId = "1963720", SupportsWorkshop = false, MaxPlayers = 8, SupportsMods = true, ModSource = "Workshop", DefaultPort = 27015 },
            ["DayZ"] = new() { ServerAppId = "223350", SupportsWorkshop = true, MaxPlayers = 60, SupportsMods = true, ModSource = "Workshop", DefaultPort = 2302 },
            ["Don't Starve Together"] = new() { ServerAppId = "343050", SupportsWorkshop = true, MaxPlayers = 16, SupportsMods = true, ModSource = "Workshop", DefaultPort = 10999 },
            ["Empyrion - Galactic Survival"] = new() { ServerAppId = "530870", SupportsWorkshop = true, MaxPlayers = 16, SupportsMods = true, ModSource = "Workshop", DefaultPort = 30000 },
            ["Enshrouded"] = new() { ServerAppId = "2278520", SupportsWorkshop = false, MaxPlayers = 16, SupportsMods = false, DefaultPort = 15637 },
            ["Factorio"] = new() { ServerAppId = "427520", SupportsWorkshop = false, MaxPlayers = 65, SupportsMods = true, ModSource = "Autre", DefaultPort = 34197 },
            ["Garry's Mod"] = new() { ServerAppId = "4020", SupportsWorkshop = true, MaxPlayers = 32, SupportsMods = true, ModSource = "Workshop", DefaultPort = 27015 },
            ["Grounded"] = new() { SupportsWorkshop = false, MaxPlayers = 4, SupportsMods = false, Notes = "Pas de serveur dédié officiel, co-op hébergé par un joueur uniquement." },
            ["Hell Let Loose"] = new() { ServerAppId = "686810", SupportsWorkshop = false, MaxPlayers = 100, SupportsMods = false, DefaultPort = 7777 },
            ["HumanitZ"] = new() { SupportsWorkshop = false, MaxPlayers = 8, SupportsMods = false, DefaultPort = 7777 },
            ["Icarus"] = new() { ServerAppId = "2089300", SupportsWorkshop = false, MaxPlayers = 8, SupportsMods = false, DefaultPort = 17777 },
            ["Insurgency: Sandstorm"] = new() { ServerAppId = "581330", SupportsWorkshop = true, MaxPlayers = 32, SupportsMods = true, ModSource = "Workshop", DefaultPort = 27102 },
            ["Killing Floor 2"] = new() { ServerAppId = "232130", SupportsWorkshop = true, MaxPlayers = 12, SupportsMods = true, ModSource = "Workshop", DefaultPort = 7777 },
            ["Left 4 Dead 2"] = new() { ServerAppId = "222860", SupportsWorkshop = true, MaxPlayers = 8, SupportsMods = true, ModSource = "Workshop", DefaultPort = 27015 },
            ["Mordhau"] = new() { ServerAppId = "659000", SupportsWorkshop = true, MaxPlayers = 64, SupportsMods = true, ModSource = "Workshop", DefaultPort = 7777 },
            ["Necesse"] = new() { ServerAppId = "1169370", SupportsWorkshop = true, MaxPlayers = 8, SupportsMods = true, ModSource = "Workshop", DefaultPort = 14159 },
            ["Palworld"] = new() { ServerAppId = "2394010", SupportsWorkshop = false, MaxPlayers = 32, SupportsMods = true, ModSource = "Nexus", DefaultPort = 8211 },
            ["Project Zomboid"] = new() { ServerAppId = "380870", SupportsWorkshop = true, MaxPlayers = 32, SupportsMods = true, ModSource = "Workshop", DefaultPort = 16261 },
            ["Ready or Not"] = new() { SupportsWorkshop = false, MaxPlayers = 8, SupportsMods = false, DefaultPort = 7777 },
            ["Rust"] = new() { ServerAppId = "258550", SupportsWorkshop = true, MaxPlayers = 100, SupportsMods = true, ModSource = "Workshop", DefaultPort = 28015 },
            ["Satisfactory"] = new() { ServerAppId = "1690800", SupportsWorkshop = false, MaxPlayers = 4, SupportsMods = true, ModSource = "Thunderstore", DefaultPort = 7777 },
            ["Sons of the Forest"] = new() { ServerAppId = "2465200", SupportsWorkshop = false, MaxPlayers = 8, SupportsMods = false, DefaultPort = 8766 },
            ["Space Engineers"] = new() { ServerAppId = "298740", SupportsWorkshop = true, MaxPlayers = 16, SupportsMods = true, ModSource = "Workshop", DefaultPort = 27016 },
            ["Squad"] = new() { ServerAppId = "403240", SupportsWorkshop = true, MaxPlayers = 100, SupportsMods = true, ModSource = "Workshop", DefaultPort = 27165 },
            ["StarRupture"] = new() { SupportsWorkshop = false, MaxPlayers = 8, SupportsMods = false },
            ["Team Fortress 2"] = new() { ServerAppId = "232250", SupportsWorkshop = true, MaxPlayers = 32, SupportsMods = true, ModSource = "Workshop", DefaultPort = 27015 },
            ["Terraria"] = new() { ServerAppId = "105600", SupportsWorkshop = false, MaxPlayers = 16, SupportsMods = true, ModSource = "Autre", DefaultPort = 7777 },
            ["The Forest"] = new() { ServerAppId = "556450", SupportsWorkshop = true, MaxPlayers = 8, SupportsMods = true, ModSource = "Workshop", DefaultPort = 27015 },
            ["Unturned"] = new() { ServerAppId = "1110390", SupportsWorkshop = true, MaxPlayers = 24, SupportsMods = true, ModSource = "Workshop", DefaultPort = 27015 },
            ["V Rising"] = new() { ServerAppId = "1829350", SupportsWorkshop = false, MaxPlayers = 40, SupportsMods = true, ModSource = "Thunderstore", DefaultPort = 9876 },
            ["Valheim"] = new() { ServerAppId = "896660", SupportsWorkshop = false, MaxPlayers = 10, SupportsMods = true, ModSource = "Thunderstore", DefaultPort = 2456 },
            ["Wreckfest"] = new() { ServerAppId = "599120", SupportsWorkshop = false, MaxPlayers = 24, SupportsMods = false, DefaultPort = 33800 },
        };

    /// <summary>
    /// Looks the name up in Entries with TryGetValue and returns the stored ServerInfo, or null
    /// when there is no key for it; nothing is matched by substring or keyword. For example,
    /// "valheim" returns the Valheim entry through the case-insensitive comparer, while "Valheim
    /// Dedicated" returns null. A null gameName is not guarded here, so the dictionary lookup
    /// throws ArgumentNullException instead of returning null. The returned object is the one
    /// stored in the table, so a caller that changes its properties changes the catalog for every
    /// later lookup.
    /// </summary>
    public static ServerInfo? Find(string gameName)
        => Entries.TryGetValue(gameName, out ServerInfo? info) ? info : null;
}
