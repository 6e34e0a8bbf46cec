/*
 * Answers profile, device and application queries either from a fresh settings.db snapshot or over
 * a short-lived connection to the G HUB agent, and each call opens and disposes its own
 * GHubRpcClient. InitializeAsync must succeed before any other method, yet it only checks that
 * settings.db exists, so the agent is first contacted by a later call. Names and IDs are resolved
 * against the snapshot. Switching the profile, listing devices and copying cards go through the
 * agent and throw InvalidOperationException when it reports a failure.
 */
using System.Net.WebSockets;
using System.Text.Json.Nodes;
using GHubSdk.Rpc;
using GHubSdk.SettingsDb;
using Shared;

namespace GHubSdk;

/// <summary>
/// Implémentation de <see cref="IGHubClient"/>. La lecture du profil actif passe par
/// l'agent G HUB (voir <see cref="GHubRpcClient"/>) et retombe sur settings.db
/// si l'agent est injoignable.
/// </summary>
public sealed class GHubClient : IGHubClient
{
    /// <summary>
    /// Passed both to ConnectAsync and to every SendAsync made by this class.
    /// </summary>
    private static readonly TimeSpan RpcTimeout = TimeSpan.FromSeconds(5);
    /// <summary>
    /// Set only by InitializeAsync and never cleared; EnsureInitialized checks it at the start of
    /// every other public method.
    /// </summary>
    private bool _initialized;

    public Task InitializeAsync()
    {
        if (!File.Exists(GHubPaths.SettingsDbPath))
        {
            throw new FileNotFoundException($"G HUB ne semble pas installé (settings.db introuvable): {GHubPaths.SettingsDbPath}");
        }

        _initialized = true;
        return Task.CompletedTask;
    }

    public Task<IReadOnlyList<GHubProfileInfo>> GetProfilesAsync()
    {
        EnsureInitialized();
        return Task.FromResult<IReadOnlyList<GHubProfileInfo>>(
            GHubConfigReader.GetProfiles(LoadSettingsSnapshot()));
    }

    public async Task<GHubProfileInfo?> GetCurrentProfileAsync()
    {
        EnsureInitialized();
        try
        {
            await using var rpc = new GHubRpcClient();
            await rpc.ConnectAsync(RpcTimeout);

            // On croise l'ID retourné par l'agent avec la liste issue de settings.db.
            var response = await rpc.SendAsync("/profile/active", "GET", null, RpcTimeout);
            // This exception is not caught by the fallback below, which handles only
            // WebSocketException and TimeoutException, so an agent refusal reaches the caller.
            if (!response.IsSuccess)
            {
                throw new InvalidOperationException($"G HUB a refusé la requête: {response.ResultWhat}");
            }

            // With no id in the payload, activeId is null, and since profile ids default to ""
            // nothing matches. The same null comes back when the agent names a profile that is not
            // in settings.db.
            var activeId = response.Payload?["id"]?.GetValue<string>();
            var profiles = GHubConfigReader.GetProfiles(LoadSettingsSnapshot());
            return profiles.FirstOrDefault(p => p.Id == activeId);
        }
        catch (Exception ex) when (ex is WebSocketException or TimeoutException)
        {
            // Agent injoignable — dernière valeur connue dans settings.db.
            return GHubConfigReader.GetCurrentProfile(LoadSettingsSnapshot());
        }
    }

    public async Task SetProfileAsync(string profileIdOrName)
    {
        EnsureInitialized();

        var targetId = profileIdOrName;
        // A GUID string is sent unchanged, without checking it against settings.db. Anything else
        // is treated as a profile name, matched case-insensitively with the first match winning,
        // so "gaming" finds a profile named "Gaming".
        if (!Guid.TryParse(profileIdOrName, out _))
        {
            var match = GHubConfigReader.GetProfiles(LoadSettingsSnapshot())
                                        .FirstOrDefault(p => string.Equals(p.Name, profileIdOrName, StringComparison.OrdinalIgnoreCase));
            if (match is null)
            {
                throw new ArgumentException(
                    $"Aucun profil G HUB nommé '{profileIdOrName}' trouvé.",
                    nameof(profileIdOrName));
            }
            targetId = match.Id;
        }

        await using var rpc = new GHubRpcClient();
        await rpc.ConnectAsync(RpcTimeout);

        var payload = new JsonObject { ["id"] = targetId };
        var response = await rpc.SendAsync("/profile/active", "SET", payload, RpcTimeout);
        if (!response.IsSuccess)
        {
            throw new InvalidOperationException($"G HUB a refusé le changement de profil: {response.ResultWhat}");
        }
    }

    public async Task<IReadOnlyList<GHubDeviceInfo>> GetDevicesAsync()
    {
        EnsureInitialized();
        await using var rpc = new GHubRpcClient();
        await rpc.ConnectAsync(RpcTimeout);

        var response = await rpc.SendAsync("/devices/list", "GET", null, RpcTimeout);
        if (!response.IsSuccess)
        {
            throw new InvalidOperationException($"G HUB a refusé la requête: {response.ResultWhat}");
        }

        // A missing or non-array deviceInfos gives an empty list, entries that are not objects are
        // dropped, and a missing id or displayName becomes "".
        return (response.Payload?["deviceInfos"] as JsonArray ?? [])
            .OfType<JsonObject>()
            .Select(d => new GHubDeviceInfo
            {
                Id = d["id"]?.GetValue<string>() ?? "",
                Name = d["displayName"]?.GetValue<string>() ?? "",
            })
            .ToList();
    }

    public Task<IReadOnlyList<GHubApplicationInfo>> GetApplicationsAsync()
    {
        EnsureInitialized();
        return Task.FromResult<IReadOnlyList<GHubApplicationInfo>>(
            GHubConfigReader.GetApplications(LoadSettingsSnapshot()));
    }

    /// <summary>
    /// Liste les cartes actuellement liées à un profil — les sections de réglages
    /// de ce profil, lues dans settings.db.
    /// </summary>
    public Task<IReadOnlyList<GHubProfileCardInfo>> GetProfileLinkedCardsAsync()
    {
        EnsureInitialized();
        return Task.FromResult<IReadOnlyList<GHubProfileCardInfo>>(
            GHubConfigReader.GetProfileLinkedCards(LoadSettingsSnapshot()));
    }

    /// <summary>
    /// Recopie une section de réglages (attribut + signature d'appareil) du profil
    /// source vers un ou plusieurs profils cibles, via l'agent G HUB.
    /// </summary>
    public async Task CopyProfileCardAsync(
        string sourceProfileId,
        string attribute,
        string deviceSignature,
        IReadOnlyList<string> targetProfileIds)
    {
        EnsureInitialized();

        // One snapshot is read here and used for every target, so cards written by the loop below
        // are never seen when later targets are matched.
        var cardsArray = GHubConfigReader.GetRoot(LoadSettingsSnapshot())["cards"]?["cards"]
                           as JsonArray
                       ?? throw new InvalidOperationException("settings.db: liste de cartes introuvable.");
        var sourceCard = cardsArray.OfType<JsonObject>()
                                   .FirstOrDefault(c => CardMatches(c, sourceProfileId))
                         ?? throw new InvalidOperationException("Le profil source n'a pas cette section de réglages.");

        await using var rpc = new GHubRpcClient();
        await rpc.ConnectAsync(RpcTimeout);

        // An empty target list still opens the connection but sends nothing. Requests go out one
        // at a time, and a refusal throws at once, leaving the targets already sent changed.
        foreach (var targetProfileId in targetProfileIds)
        {
            // The source profile is skipped even if it is listed as a target.
            if (targetProfileId == sourceProfileId)
            {
                continue;
            }

            var existing = cardsArray.OfType<JsonObject>().FirstOrDefault(c => CardMatches(c, targetProfileId));

            // Each target gets a deep copy of the source card with only id and profileId replaced.
            // The id comes from the target's own matching card when it has one, otherwise from a
            // new GUID.
            var payload = sourceCard.DeepClone().AsObject();
            payload["id"] = existing?["id"]?.GetValue<string>() ?? Guid.NewGuid().ToString();
            payload["profileId"] = targetProfileId;

            var response = await rpc.SendAsync("/card", "SET", payload, RpcTimeout);
            if (!response.IsSuccess)
            {
                throw new InvalidOperationException($"G HUB a refusé la copie vers le profil {targetProfileId}: {response.ResultWhat}");
            }
        }

        // A card is identified by attribute, device signature and profile together; a missing
        // device signature reads as "", as GHubConfigReader reads it.
        bool CardMatches(JsonObject card, string profileId) =>
            card["attribute"]?.GetValue<string>() == attribute
            && (card["deviceSignature"]?.GetValue<string>() ?? "") == deviceSignature
            && card["profileId"]?.GetValue<string>() == profileId;
    }

    /// <summary>
    /// Re-reads settings.db on every call, so each method sees the file as it is at that moment;
    /// label is handed to the loader unchanged.
    /// </summary>
    public SettingsDbSnapshot LoadSettingsSnapshot(string? label = null) =>
        SettingsDbLoader.LoadSnapshot(GHubPaths.SettingsDbPath, label);

    private void EnsureInitialized()
    {
        if (!_initialized)
        {
            throw new InvalidOperationException("Appeler GHub.Initialize() avant toute autre méthode.");
        }
    }
}
