using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Launcher.Services;

/// <summary>
/// Résout l'emplacement des données du launcher, qui peut être déplacé par l'utilisateur
/// (typiquement vers un lecteur moins sollicité, pour limiter les accès disque lourds).
///
/// Le dossier par défaut (%LocalAppData%\DomyGameLauncher) ne peut pas disparaître — c'est
/// le launcher lui-même qui tourne dessus pour charger ses DLL. Un minuscule fichier pointeur
/// permanent (datalocation.txt) y est donc conservé, et contient le chemin du vrai dossier de
/// données si l'utilisateur l'a déplacé (sinon il est absent et le dossier par défaut est utilisé).
/// </summary>
public static class DataLocationService
{
    /// <summary>
    /// Default data folder under local app data. It always keeps the pointer file, even after a
    /// move, because DataRoot reads the pointer only from here.
    /// </summary>
    private static readonly string DefaultRoot = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "NordetixGameLauncher");
    /// <summary>
    /// Holds one folder path, trimmed on read. If the file is missing or empty, or names a folder
    /// that does not exist, DataRoot uses DefaultRoot.
    /// </summary>
    private static readonly string PointerFilePath = Path.Combine(DefaultRoot, "datalocation.txt");

    /// <summary>Les 5 éléments de données du launcher — les seuls à être déplacés lors d'une migration
    /// (c'est toute l'empreinte disque que le launcher laisse sur le PC, hormis son exécutable).</summary>
    private static readonly string[] DataItems =
        ["games.json", "settings.json", "scan_blacklist.json", "icons", "Trainers"];

    /// <summary>
    /// Null until the first DataRoot read. After that, only a successful MigrateToAsync changes it,
    /// so edits to the pointer file are not seen until the process restarts.
    /// </summary>
    private static string? _cachedRoot;

    /// <summary>Dossier des données. Lu au premier appel puis mis en cache.</summary>
    public static string DataRoot
    {
        get
        {
            if (_cachedRoot is not null)
            {
                return _cachedRoot;
            }

            if (File.Exists(PointerFilePath))
            {
                string? custom = File.ReadAllText(PointerFilePath).Trim();
                // A pointer to a folder that is gone, such as an unplugged drive, is ignored
                // instead of failing. DefaultRoot is then returned and cached.
                if (!string.IsNullOrWhiteSpace(custom) && Directory.Exists(custom))
                {
                    _cachedRoot = custom;
                    return _cachedRoot;
                }
            }

            _cachedRoot = DefaultRoot;
            return _cachedRoot;
        }
    }

    /// <summary>
    /// Copie tous les éléments de données vers <paramref name="newRoot"/>, met à jour les chemins
    /// internes qui y pointaient (icônes, bannières, trainers), puis bascule le pointeur. Les copies
    /// sont faites AVANT la mise à jour du pointeur : un crash au milieu laisse l'ancien dossier intact.
    /// </summary>
    public static async Task<MigrationResult> MigrateToAsync(string newRoot)
    {
        string oldRoot = DataRoot;
        string fullOld = Path.GetFullPath(oldRoot);
        string fullNew = Path.GetFullPath(newRoot);

        // Both paths are normalised first, so "D:\Games\..\Data" and "d:\data" count as the same
        // folder. Moving to the current folder succeeds with nothing copied.
        if (string.Equals(fullOld, fullNew, StringComparison.OrdinalIgnoreCase))
        {
            return new MigrationResult(true, "");
        }

        try
        {
            Directory.CreateDirectory(fullNew);
            foreach (string item in DataItems)
            {
                string srcItem = Path.Combine(fullOld, item);
                string dstItem = Path.Combine(fullNew, item);
                if (File.Exists(srcItem))
                {
                    // overwrite: true means files of the same name already in the target folder
                    // are replaced by the launcher's copies.
                    File.Copy(srcItem, dstItem, overwrite: true);
                }
                else if (Directory.Exists(srcItem))
                {
                    CopyDirectory(srcItem, dstItem);
                }
            }

            // Only the copied games.json under fullNew is rewritten. The old one stays untouched,
            // so a failure here still leaves the old folder usable.
            await RebaseGameEntryPathsAsync(fullOld, fullNew);

            // Pointeur en dernier : garantit que le launcher ne voit le nouveau dossier
            // qu'une fois toutes les copies terminées.
            Directory.CreateDirectory(DefaultRoot);
            // An exception before this write leaves the pointer unchanged. Whatever was already
            // copied into fullNew stays there.
            await File.WriteAllTextAsync(PointerFilePath, fullNew);

            // Suppression de l'ancien emplacement. À ce stade le launcher a déjà basculé sur le
            // nouveau dossier : une erreur ici (fichier encore verrouillé, antivirus, arbo partielle)
            // ne doit plus être signalée comme un échec pour l'utilisateur. Best-effort — on ignore
            // les erreurs.
            foreach (string item in DataItems)
            {
                string oldPath = Path.Combine(fullOld, item);
                try
                {
                    if (File.Exists(oldPath))
                    {
                        File.Delete(oldPath);
                    }
                    else if (Directory.Exists(oldPath))
                    {
                        Directory.Delete(oldPath, recursive: true);
                    }
                }
                catch
                {
                }
            }

            // Met à jour le cache pour que DataRoot renvoie le nouvel emplacement.
            _cachedRoot = fullNew;
            return new MigrationResult(true, "");
        }
        catch (Exception ex)
        {
            // Si crash, l'ancien dossier reste en place et utilisé : aucun impact côté utilisateur.
            return new MigrationResult(false, ex.Message);
        }
    }

    /// <summary>
    /// games.json stocke des chemins absolus (icônes, bannières, trainers).
    /// Sans cette étape, ils resteraient pointés vers l'ancien dossier après migration.
    /// </summary>
    private static async Task RebaseGameEntryPathsAsync(string oldRoot, string newRoot)
    {
        string gamesPath = Path.Combine(newRoot, "games.json");
        if (!File.Exists(gamesPath))
        {
            return;
        }

        JsonSerializerOptions options = new() { WriteIndented = true };
        string json = await File.ReadAllTextAsync(gamesPath);
        // A file holding the JSON literal null gives an empty list, and the file is then rewritten
        // as "[]".
        List<Shared.GameEntry> games = JsonSerializer.Deserialize<List<Shared.GameEntry>>(json, options) ?? [];

        string oldIcons = Path.Combine(oldRoot, "icons");
        string newIcons = Path.Combine(newRoot, "icons");
        string oldTrainers = Path.Combine(oldRoot, "Trainers");
        string newTrainers = Path.Combine(newRoot, "Trainers");

        foreach (Shared.GameEntry game in games)
        {
            // Les chemins vers des ressources externes (exe du jeu, trainer tiers hors de Trainers/,
            // etc.) ne sont jamais sous oldRoot : RebasePath les laisse intacts.
            game.IconPath = RebasePath(game.IconPath, oldIcons, newIcons);
            game.BannerPath = RebasePath(game.BannerPath, oldIcons, newIcons);
            game.TrainerPath = RebasePath(game.TrainerPath, oldTrainers, newTrainers);
        }

        await File.WriteAllTextAsync(gamesPath, JsonSerializer.Serialize(games, options));
    }

    private static string RebasePath(string path, string oldBase, string newBase)
    {
        // An empty or blank path means no resource is set. It is returned as is, before
        // GetFullPath, which throws on an empty string.
        if (string.IsNullOrWhiteSpace(path))
        {
            return path;
        }

        string fullOldBase = Path.GetFullPath(oldBase);
        string fullPath = Path.GetFullPath(path);
        // Example: with old base "C:\A\icons", "C:\A\icons\x.png" becomes "D:\B\icons\x.png" when
        // the new base is "D:\B\icons".
        if (!fullPath.StartsWith(fullOldBase, StringComparison.OrdinalIgnoreCase))
        {
            return path;
        }

        string relative = Path.GetRelativePath(fullOldBase, fullPath);
        return Path.Combine(newBase, relative);
    }

    /// <summary>
    /// Recursive merge into destDir. Existing files with the same name are overwritten, and extra
    /// files already in the target are kept.
    /// </summary>
    private static void CopyDirectory(string sourceDir, string destDir)
    {
        Directory.CreateDirectory(destDir);
        foreach (string file in Directory.GetFiles(sourceDir))
        {
            File.Copy(file, Path.Combine(destDir, Path.GetFileName(file)), overwrite: true);
        }

        foreach (string subDir in Directory.GetDirectories(sourceDir))
        {
            CopyDirectory(subDir, Path.Combine(destDir, Path.GetFileName(subDir)));
        }
    }
}
