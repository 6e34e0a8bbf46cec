using System.Threading.Tasks;
using Shared;

namespace Launcher.Services;

/// <summary>
/// Starts a game and reports the outcome as a LaunchResult.
/// </summary>
public interface IGameLaunchService
{
    Task<LaunchResult> LaunchAsync(GameEntry game);
}
