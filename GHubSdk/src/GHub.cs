using Shared;

namespace GHubSdk;

/// <summary>
/// API statique — appeler <see cref="Initialize"/> d'abord.
/// </summary>
public static class GHub
{
    /// <summary>
    /// Null until Initialize runs; every other member goes through Client and throws until then.
    /// </summary>
    private static IGHubClient? _client;

    /// <summary>
    /// Blocks on the client's async initialization, so a missing settings.db surfaces here as
    /// FileNotFoundException. Calling it again replaces the client.
    /// </summary>
    public static void Initialize(IGHubClient? client = null)
    {
        _client = client ?? new GHubClient();
        _client.InitializeAsync().GetAwaiter().GetResult();
    }

    public static IReadOnlyList<GHubProfileInfo> GetProfiles() =>
        Client.GetProfilesAsync().GetAwaiter().GetResult();

    public static GHubProfileInfo? GetCurrentProfile() =>
        Client.GetCurrentProfileAsync().GetAwaiter().GetResult();

    /// <summary>Change le profil actif par son ID (GUID).</summary>
    public static void SetProfile(Guid profileId) =>
        SetProfile(profileId.ToString());

    /// <summary>Change le profil actif par son ID ou son nom — un nom introuvable lève <see cref="ArgumentException"/>.</summary>
    public static void SetProfile(string profileIdOrName) =>
        Client.SetProfileAsync(profileIdOrName).GetAwaiter().GetResult();

    public static IReadOnlyList<GHubDeviceInfo> GetDevices() =>
        Client.GetDevicesAsync().GetAwaiter().GetResult();

    public static IReadOnlyList<GHubApplicationInfo> GetApplications() =>
        Client.GetApplicationsAsync().GetAwaiter().GetResult();

    /// <summary>
    /// Single guard for all public calls, so forgetting Initialize fails with a clear message
    /// instead of a NullReferenceException.
    /// </summary>
    private static IGHubClient Client => _client
        ?? throw new InvalidOperationException("Appeler GHub.Initialize() en premier.");
}
