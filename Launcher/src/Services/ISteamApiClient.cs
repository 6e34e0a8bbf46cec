/*
 * Declares asynchronous, cancellable Steam calls: store details by app id; owned games, one player
 * summary, a friend list and batch player summaries, each called with an API key and SteamID64
 * values; and a raw image download by URL. Nullable results let a call return nothing, and the
 * friend list's string IDs match the input of the batch summary call.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Shared;

namespace Launcher.Services;

public interface ISteamApiClient
{
    Task<SteamStoreDetails?> GetStoreDetailsAsync(string appId, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<SteamOwnedGame>> GetOwnedGamesAsync(string apiKey, string steamId64, CancellationToken cancellationToken = default);
    Task<SteamPlayerSummary?> GetPlayerSummaryAsync(string apiKey, string steamId64, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<string>> GetFriendListAsync(string apiKey, string steamId64, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<SteamPlayerSummary>> GetPlayerSummariesAsync(string apiKey, IReadOnlyList<string> steamIds, CancellationToken cancellationToken = default);
    Task<byte[]?> DownloadImageBytesAsync(string url, CancellationToken cancellationToken = default);
}
