/*
 * Declares one named scan source that asynchronously yields its discovered games.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Launcher.Services.GameScanning;

public interface IGameScanner
{
    string SourceName { get; }

    Task<List<DiscoveredGame>> ScanAsync();
}
