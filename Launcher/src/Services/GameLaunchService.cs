using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using GHubSdk;
using Launcher.Localization;
using Shared;

namespace Launcher.Services;

/// <summary>
/// Lance un jeu : applique d'abord les profils de périphériques demandés (G HUB pour souris/clavier/casque,
/// G13 pour le pad G13), lance le trainer éventuel, puis lance le jeu.
/// </summary>
public sealed class GameLaunchService : IGameLaunchService
{
    private readonly IGHubClient _ghub;
    private readonly IG13Bridge _g13;
    /// <summary>
    /// Set only after InitializeAsync completes. If initialisation fails it stays false, and the
    /// next launch that asks for a profile retries.
    /// </summary>
    private bool _ghubInitialized;

    public GameLaunchService(IGHubClient ghub, IG13Bridge g13)
    {
        _ghub = ghub;
        _g13 = g13;
    }

    public async Task<LaunchResult> LaunchAsync(GameEntry game)
    {
        // When the exe is missing, no profile or trainer is applied. The result is never a
        // success, even when a Steam install was started.
        if (!File.Exists(game.ExePath))
        {
            string? appId = SteamAppIdParser.Extract(game.Arguments);
            if (appId is not null)
            {
                try
                {
                    Process.Start(new ProcessStartInfo { FileName = $"steam://install/{appId}", UseShellExecute = true });
                    return new LaunchResult(false, Strings.Instance.SteamInstallStarted);
                }
                catch (Exception ex)
                {
                    return new LaunchResult(false, string.Format(Strings.Instance.SteamInstallFailedFormat, ex.Message));
                }
            }

            return new LaunchResult(false, string.Format(Strings.Instance.LaunchExeNotFoundFormat, game.ExePath));
        }

        // Application des profils périphériques en parallèle : G HUB et le bridge G13 sont
        // indépendants l'un de l'autre, on peut donc les lancer en même temps.
        Task<string> ghubTask = ApplyGHubProfileAsync(game);
        Task<string> g13Task = ApplyG13ProfileAsync(game);
        // Both helpers catch every exception, so WhenAll does not fault and reading Result
        // afterwards does not block.
        await Task.WhenAll(ghubTask, g13Task);

        // Each helper returns "" when its profile was applied or not requested, otherwise a
        // warning text to append.
        string profileWarning = ghubTask.Result + g13Task.Result;

        // Lancement du trainer. Un trainer introuvable ou bloqué
        // (antivirus/SmartScreen) ne doit pas empêcher de lancer le jeu : on signale l'anomalie dans le statut
        // et on continue. Un chemin vide signifie qu'il n'y a pas de trainer pour ce jeu.
        string trainerWarning = "";
        // The trainer is started before the game and is not waited on.
        if (!string.IsNullOrWhiteSpace(game.TrainerPath) && game.AutoLaunchTrainer)
        {
            if (File.Exists(game.TrainerPath))
            {
                try
                {
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = game.TrainerPath,
                        WorkingDirectory = Path.GetDirectoryName(game.TrainerPath) ?? "",
                        UseShellExecute = true,
                    });
                }
                catch (Exception ex)
                {
                    trainerWarning = string.Format(Strings.Instance.TrainerNotLaunchedFormat, ex.Message);
                }
            }
            else
            {
                trainerWarning = string.Format(Strings.Instance.TrainerNotFoundFormat, game.TrainerPath);
            }
        }

        try
        {
            Process.Start(new ProcessStartInfo
            {
                FileName = game.ExePath,
                Arguments = game.Arguments ?? "",
                WorkingDirectory = Path.GetDirectoryName(game.ExePath) ?? "",
                UseShellExecute = true,
            });
        }
        catch (Exception ex)
        {
            // At this point the profiles may already be applied and the trainer running.
            // LastPlayedUtc is left unchanged.
            return new LaunchResult(false, string.Format(Strings.Instance.LaunchFailedFormat, game.Name, ex.Message));
        }

        // Only the in-memory entry is updated here; nothing is written to disk.
        game.LastPlayedUtc = DateTime.UtcNow;
        return new LaunchResult(true, string.Format(Strings.Instance.LaunchedFormat, game.Name) + profileWarning + trainerWarning);
    }

    /// <summary>
    /// Applique le profil G HUB demandé avant le lancement, sans JAMAIS propager d'erreur : jouer prime sur
    /// avoir bien configuré les boutons.
    /// </summary>
    private async Task<string> ApplyGHubProfileAsync(GameEntry game)
    {
        if (string.IsNullOrWhiteSpace(game.GHubProfileGuid))
        {
            return "";
        }

        try
        {
            await EnsureGHubInitializedAsync();
            await _ghub.SetProfileAsync(game.GHubProfileGuid);
            return "";
        }
        catch (Exception ex)
        {
            return string.Format(Strings.Instance.GhubProfileNotAppliedFormat, ex.Message);
        }
    }

    /// <summary>Active le profil G13 dédié au jeu, sans JAMAIS propager d'erreur — même
    /// raison que <see cref="ApplyGHubProfileAsync"/> : le manque de G13 ne doit pas empêcher de jouer.</summary>
    private async Task<string> ApplyG13ProfileAsync(GameEntry game)
    {
        if (!game.G13Enabled)
        {
            return "";
        }

        try
        {
            await _g13.ActivateAsync(game, G13BridgeService.ProfileIdFor(game), game.Name);
            return "";
        }
        catch (Exception ex)
        {
            return string.Format(Strings.Instance.G13ProfileNotAppliedFormat, ex.Message);
        }
    }

    /// <summary>
    /// G HUB exige une initialisation explicite avant tout appel de profil. Elle n'est faite qu'une fois,
    /// et seulement quand un jeu a demandé un profil.
    /// </summary>
    private async Task EnsureGHubInitializedAsync()
    {
        if (_ghubInitialized)
        {
            return;
        }

        await _ghub.InitializeAsync();
        _ghubInitialized = true;
    }
}
