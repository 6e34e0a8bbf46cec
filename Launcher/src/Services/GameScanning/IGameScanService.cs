/*
 * Declares one asynchronous scan that takes the keys of games already known and an optional text
 * progress callback, and yields the discovered games.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Launcher.Services.GameScanning;

public interface IGameScanService
{
    Task<List<DiscoveredGame>> ScanAllAsync(
        IReadOnlyCollection<string> alreadyKnownGameKeys,
        Action<string>? onProgress = null);
}
