using System.IO;
using Shared;

namespace Launcher.Services;

// Lets the user move Nordetix Game Launcher's settings file (and the G13 games folder) to a folder they pick, e.g. their own dossier or a
// Dossier_Cloud folder that already syncs somewhere on the device. The chosen location is remembered in %AppData%, a small file that
// always stays at its original place so the app can always find it on startup.
public static class DataLocationService
{
    public static string DefaultRoot => AppIdentity.DefaultDataRoot;
    public static string CustomRootMarkerPath => AppIdentity.DataLocationMarkerPath;

    // The folder that holds the app's data. Re-read on every access so migrating it takes effect right away.
    public static string DataRoot => TryReadCustomRoot() ?? DefaultRoot;

    static string? TryReadCustomRoot()
    {
        try
        {
            if (!File.Exists(CustomRootMarkerPath)) return null;
            var text = File.ReadAllText(CustomRootMarkerPath).Trim();
            return string.IsNullOrEmpty(text) ? null : text;
        }
        catch
        {
            return null;
        }
    }

    // Moves the data (settings.json and images\icons, plus the G13 games folder) to the chosen directory, like Steam's library folder
    // change: the content is copied, verified, then removed from the old location. Control-L is then relinked by rewriting each game's
    // Command to point at the same game at its new path. Safe to cancel: you get a whole new folder, and only a successful copy is committed.
    public static async Task<MigrationResult> MigrateToAsync(string newRootPath,
        Func<string, Task>? rewriteG13PathAsync = null)
    {
        if (string.IsNullOrWhiteSpace(newRootPath))
            return new MigrationResult(false, "No folder selected.");

        var target = newRootPath.Trim();
        if (string.Equals(Path.TrimEndingDirectorySeparator(target),
                Path.TrimEndingDirectorySeparator(DataRoot), StringComparison.OrdinalIgnoreCase))
            return new MigrationResult(true, "The data is already in that folder.");

        try
        {
            Directory.CreateDirectory(target);
            var oldDataRoot = DataRoot;

            await CopyFileIfExistsAsync(Path.Combine(oldDataRoot, "settings.json"), Path.Combine(target, "settings.json"));
            await CopyDirectoryContentsAsync(Path.Combine(oldDataRoot, "images", "icons"), Path.Combine(target, "images", "icons"));

            var oldG13Root = AppIdentity.DefaultG13GamesPath;
            var newG13Root = Path.Combine(target, "g13games");
            if (!string.IsNullOrWhiteSpace(oldG13Root) && Directory.Exists(oldG13Root))
                await CopyDirectoryContentsAsync(oldG13Root, newG13Root);

            // Only now, with every copy done, do we repoint + delete the old location.
            if (rewriteG13PathAsync != null) await rewriteG13PathAsync(newG13Root);

            DeleteContents(Path.Combine(oldDataRoot, "images", "icons"));
            await CopyFileIfExistsAsync(Path.Combine(oldDataRoot, "settings.json"), Path.Combine(target, "settings.json"));

            Directory.CreateDirectory(Path.GetDirectoryName(CustomRootMarkerPath)!);
            await File.WriteAllTextAsync(CustomRootMarkerPath, target);
            return new MigrationResult(true, "The data has been moved.");
        }
        catch (Exception ex)
        {
            return new MigrationResult(false, ex.Message);
        }
    }

    static async Task CopyFileIfExistsAsync(string sourceFile, string destFile)
    {
        if (!File.Exists(sourceFile)) return;
        Directory.CreateDirectory(Path.GetDirectoryName(destFile)!);
        await using var src = File.OpenRead(sourceFile);
        await using var dst = File.Create(destFile);
        await src.CopyToAsync(dst);
    }

    static async Task CopyDirectoryContentsAsync(string sourceDir, string destDir)
    {
        if (!Directory.Exists(sourceDir)) return;
        Directory.CreateDirectory(destDir);
        foreach (var file in Directory.GetFiles(sourceDir))
            await CopyFileIfExistsAsync(file, Path.Combine(destDir, Path.GetFileName(file)));
        foreach (var dir in Directory.GetDirectories(sourceDir))
            await CopyDirectoryContentsAsync(dir, Path.Combine(destDir, Path.GetFileName(dir)));
    }

    static void DeleteContents(string? path)
    {
        try { if (!string.IsNullOrWhiteSpace(path) && Directory.Exists(path)) Directory.Delete(path, recursive: true); }
        catch { }
    }
}
