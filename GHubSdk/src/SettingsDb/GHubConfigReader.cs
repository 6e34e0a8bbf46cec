/*
 * Turns a settings.db snapshot into profile, application and card lists by reading a single JSON
 * document, the 'file' column of the first row of table 'data'. Every reader starts from GetRoot,
 * which throws when that document is missing. Each reader returns an empty list when its section
 * is absent, and missing string fields become "".
 */
using Shared;
using System.Text.Json.Nodes;

namespace GHubSdk.SettingsDb;

/// <summary>
/// Lit les paramètres structurés de settings.db.
/// </summary>
public static class GHubConfigReader
{
    public static JsonNode GetRoot(SettingsDbSnapshot snapshot)
    {
        if (!snapshot.Tables.TryGetValue("data", out var table) || table.Rows.Count == 0)
        {
            throw new InvalidOperationException("settings.db: table 'data' vide ou absente.");
        }

        // Only the first row is read, and any further rows in 'data' are ignored.
        return table.Rows[0].ParsedJsonColumns.TryGetValue("file", out var root) && root is not null
            ? root
            : throw new InvalidOperationException("settings.db: colonne JSON 'file' introuvable ou vide.");
    }

    public static IReadOnlyList<GHubApplicationInfo> GetApplications(SettingsDbSnapshot snapshot)
    {
        if (GetRoot(snapshot)["applications"]?["applications"] is not JsonArray apps)
        {
            return Array.Empty<GHubApplicationInfo>();
        }

        return apps.OfType<JsonObject>()
            .Select(obj => new GHubApplicationInfo
            {
                ApplicationId = obj["applicationId"]?.GetValue<string>() ?? "",
                Name = obj["name"]?.GetValue<string>() ?? "",
                ExePath = obj["applicationPath"]?.GetValue<string>(),
            })
            .ToList();
    }

    public static IReadOnlyList<GHubProfileInfo> GetProfiles(SettingsDbSnapshot snapshot)
    {
        var root = GetRoot(snapshot);
        if (root["profiles"]?["profiles"] is not JsonArray profiles)
        {
            return Array.Empty<GHubProfileInfo>();
        }

        // Sans applicationId connu, le nom est lu directement sur le profil.
        var applicationNames = GetApplications(snapshot)
            .ToDictionary(a => a.ApplicationId, a => a.Name);

        // This is one root key whose name contains slashes, not a nested path. When it is absent,
        // activeId is null, and since ids default to "" no profile is marked active.
        var activeId = root["profiles/auto_switching/s_last_used_profile"]?.GetValue<string>();

        return profiles.OfType<JsonObject>()
            .Select(obj =>
            {
                var id = obj["id"]?.GetValue<string>() ?? "";
                var applicationId = obj["applicationId"]?.GetValue<string>();
                // A profile linked to a known application takes that application's name over its
                // own, so applicationId "x" listed with name "Game" gives Name "Game" whatever the
                // profile's name field says. Duplicate applicationId values make the ToDictionary
                // call above throw.
                var name = applicationId is not null && applicationNames.TryGetValue(applicationId, out var resolved)
                    ? resolved
                    : (obj["name"]?.GetValue<string>() ?? "");
                return new GHubProfileInfo
                {
                    Id = id,
                    ApplicationId = applicationId,
                    Name = name,
                    IsActive = id == activeId,
                };
            })
            .ToList();
    }

    /// <summary>
    /// Rebuilds the full list from the snapshot and returns the first profile flagged active, or
    /// null when none is.
    /// </summary>
    public static GHubProfileInfo? GetCurrentProfile(SettingsDbSnapshot snapshot) =>
        GetProfiles(snapshot).FirstOrDefault(p => p.IsActive);

    /// <summary>
    /// Les cartes (sections de réglages) rattachées à un profil. Le champ "attribute"
    /// est le nom technique du réglage ; "deviceSignature" relie le réglage à un appareil.
    /// </summary>
    public static IReadOnlyList<GHubProfileCardInfo> GetProfileLinkedCards(SettingsDbSnapshot snapshot)
    {
        if (GetRoot(snapshot)["cards"]?["cards"] is not JsonArray cards)
        {
            return Array.Empty<GHubProfileCardInfo>();
        }

        // Cards with a missing or empty profileId are skipped, which is what lets the
        // null-forgiving read of profileId below hold.
        return cards.OfType<JsonObject>()
            .Where(c => !string.IsNullOrEmpty(c["profileId"]?.GetValue<string>()))
            .Select(c => new GHubProfileCardInfo
            {
                CardId = c["id"]?.GetValue<string>() ?? "",
                ProfileId = c["profileId"]!.GetValue<string>(),
                Attribute = c["attribute"]?.GetValue<string>() ?? "",
                DeviceSignature = c["deviceSignature"]?.GetValue<string>() ?? "",
            })
            .ToList();
    }
}
