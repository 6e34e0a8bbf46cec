using System.IO;
using System.Text.Json;

// Load/Save JSON pour AppSettings. Schéma tolérant aux absences.

namespace Launcher.Services;

public sealed class AppSettingsService : IAppSettingsService
{
    private static string FilePath => Path.Combine(DataLocationService.DataRoot, "settings.json");

    /// <summary>
    /// Saves are started in the background from several places (card width, colour mix...): one
    /// file access at a time keeps two of them, or a read, from colliding on the file.
    /// </summary>
    private static readonly SemaphoreSlim FileLock = new(1, 1);

    public async Task<AppSettings> LoadAsync()
    {
        await FileLock.WaitAsync();
        try { return await ReadAsync(); }
        finally { FileLock.Release(); }
    }

    public async Task SaveAsync(AppSettings settings)
    {
        await FileLock.WaitAsync();
        try { await WriteAsync(settings); }
        finally { FileLock.Release(); }
    }

    /// <summary>
    /// Charge les réglages depuis le disque, ou retourne un AppSettings par défaut si le fichier est absent/corrompu.
    /// </summary>
    private static async Task<AppSettings> ReadAsync()
    {
        // A missing file is the normal first-run case and returns defaults without error.
        if (!File.Exists(FilePath))
        {
            return new AppSettings();
        }

        try
        {
            await using var stream = File.OpenRead(FilePath);
            var settings = await JsonSerializer.DeserializeAsync<AppSettings>(stream);
            return settings ?? new AppSettings();
        }
        catch
        {
            return new AppSettings();
        }
    }

    /// <summary>
    /// Sauvegarde les réglages sur le disque en JSON formaté.
    /// </summary>
    private static async Task WriteAsync(AppSettings settings)
    {
        // The data folder may not exist yet on first save.
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        // File.Create truncates, so the previous settings are replaced entirely by this write.
        await using var stream = File.Create(FilePath);
        var options = new JsonSerializerOptions { WriteIndented = true };
        await JsonSerializer.SerializeAsync(stream, settings, options);
    }
}
