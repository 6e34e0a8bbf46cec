namespace Launcher.Services.GameScanning;

/// <summary>Runs all registered <see cref="IGameScanner"/>s, aggregates + filters the results, and reports
/// progress — the entry point the "Scan games" feature drives.</summary>
public sealed class GameScanService : IGameScanService
{
    private readonly IReadOnlyList<IGameScanner> _scanners;
    private readonly IScanBlacklistService _blacklist;

    public GameScanService(IEnumerable<IGameScanner> scanners, IScanBlacklistService blacklist)
    {
        // The scanners are copied once, so they run in registration order on every scan.
        _scanners = scanners.ToList();
        _blacklist = blacklist;
    }

    public async Task<List<DiscoveredGame>> ScanAllAsync(IReadOnlyCollection<string> alreadyKnownGameKeys,
        Action<string>? onProgress = null)
    {
        // The key set is case-insensitive, so paths that differ only in letter case count as one
        // game.
        var known = new HashSet<string>(alreadyKnownGameKeys, StringComparer.OrdinalIgnoreCase);
        // GameIdentity.Key (not the bare ExePath) — Lutris entries share one opener exe and only the
        // launch URL (Arguments) tells them apart; a bare-exe key blacklisted/matched them wrongly.
        var blacklisted = (await _blacklist.LoadEntriesAsync()).Select(e => e.Key).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var results = new List<DiscoveredGame>();
        foreach (var scanner in _scanners)
        {
            try
            {
                var found = await scanner.ScanAsync();
                // Each kept key joins the known set, so a game reported again, by this scanner or
                // a later one, is added only once.
                var fresh = found.Where(g => known.Add(GameIdentity.Key(g.ExePath, g.Arguments)))
                                 .Where(g => !blacklisted.Contains(GameIdentity.Key(g.ExePath, g.Arguments)))
                                 .ToList();
                // The progress text gives the raw count and the count after filtering, so the user
                // can see how many were skipped.
                onProgress?.Invoke(string.Format(Launcher.Localization.Strings.Instance.ScanProgressDetectedFormat, scanner.SourceName, found.Count, fresh.Count));
                results.AddRange(fresh);
            }
            catch (Exception ex)
            {
                onProgress?.Invoke(string.Format(Launcher.Localization.Strings.Instance.ScanProgressErrorFormat, scanner.SourceName, ex.Message));
            }
        }
        return results;
    }

}
