namespace Shared;

/// <summary>
/// Pont de synchronisation des profils de macros G13 avec les jeux.
/// </summary>
public interface IG13Bridge
{
    /// <summary>Dossier où sont rangés les profils G13.</summary>
    string Folder { get; }

    /// <summary>Synchronise les profils G Hub avec les applications et les
    /// jeux donnés, dans <see cref="Folder"/>.</summary>
    Task SyncProfilesAsync(IEnumerable<GHubProfileInfo> profiles,
                           IEnumerable<GHubApplicationInfo> applications,
                           IEnumerable<GameEntry> games);

    /// <summary>Profils G13 présents dans <see cref="Folder"/>.</summary>
    IReadOnlyList<G13ProfileEntry> ReadG13Profiles();

    /// <summary>Active le profil G13 indiqué pour le jeu.</summary>
    Task ActivateAsync(GameEntry game, string profileId, string profileName);
}
