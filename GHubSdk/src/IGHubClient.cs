/*
 * Declares the asynchronous operations a G HUB client offers: initialization, reading profiles,
 * devices, applications and profile-linked cards, switching the current profile, and copying one
 * profile card to several target profiles.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Shared;

namespace GHubSdk;

public interface IGHubClient
{
    Task InitializeAsync();
    Task<IReadOnlyList<GHubProfileInfo>> GetProfilesAsync();
    Task<GHubProfileInfo> GetCurrentProfileAsync();
    Task SetProfileAsync(string profileIdOrName);
    Task<IReadOnlyList<GHubDeviceInfo>> GetDevicesAsync();
    Task<IReadOnlyList<GHubApplicationInfo>> GetApplicationsAsync();
    Task<IReadOnlyList<GHubProfileCardInfo>> GetProfileLinkedCardsAsync();
    Task CopyProfileCardAsync(string sourceProfileId, string attribute, string deviceSignature, IReadOnlyList<string> targetProfileIds);
}
