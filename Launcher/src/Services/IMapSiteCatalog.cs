/*
 * Declares a lookup of map links by game name and a separate preload step, both asynchronous and
 * cancellable through an optional token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Shared;

namespace Launcher.Services;

public interface IMapSiteCatalog
{
    Task<IReadOnlyList<GameMapLink>> FindMapLinksAsync(string gameName, CancellationToken cancellationToken = default);

    Task PreloadAsync(CancellationToken cancellationToken = default);
}
