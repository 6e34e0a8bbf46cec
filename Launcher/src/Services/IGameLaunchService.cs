using System.Threading.Tasks;
using Shared;

namespace Launcher.Services;

/// <summary>
/// Success is false for every path except a started game, including a started Steam install.
/// </summary>
public sealed record LaunchResult(bool Success, string StatusMessage);

/// <summary>
/// Starts a game and reports the outcome as a LaunchResult.
/// </summary>
public interface IGameLaunchService
{
    /// <summary>Applique les profils de périphériques puis lance le jeu ; si l'exécutable est absent, lance l'installation Steam quand un ID Steam figure dans les arguments.</summary>
    Task<LaunchResult> LaunchAsync(GameEntry game);
}
