using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Shared;

namespace Launcher.Services;

/// <summary>
/// Reads and writes games.json under the current DataRoot.
/// </summary>
public sealed class GameLibraryService : IGameLibraryService
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    /// <summary>
    /// Résolution à l'exécution (lecteur/dossier configurables en cours d'utilisation)
    /// et non un champ calculé une fois à l'initialisation.
    /// </summary>
    private static string LibraryPath => Path.Combine(DataLocationService.DataRoot, "games.json");

    /// <summary>
    /// The library is saved in the background after each change: one file access at a time keeps
    /// two saves, or a save and a load, from colliding on the file.
    /// </summary>
    private static readonly SemaphoreSlim FileLock = new(1, 1);

    public async Task<List<GameEntry>> LoadAsync()
    {
        await FileLock.WaitAsync();
        try { return await ReadAsync(); }
        finally { FileLock.Release(); }
    }

    public async Task SaveAsync(IEnumerable<GameEntry> games)
    {
        await FileLock.WaitAsync();
        try { await WriteAsync(games); }
        finally { FileLock.Release(); }
    }

    private static async Task<List<GameEntry>> ReadAsync()
    {
        if (!File.Exists(LibraryPath))
        {
            return [];
        }

        await using FileStream stream = File.OpenRead(LibraryPath);
        // JSON null gives an empty list. Malformed JSON throws JsonException to the caller.
        List<GameEntry>? games = await JsonSerializer.DeserializeAsync<List<GameEntry>>(stream, JsonOptions);
        return games ?? [];
    }

    private static async Task WriteAsync(IEnumerable<GameEntry> games)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(LibraryPath)!);
        // File.Create truncates any existing games.json before the new content is written.
        await using FileStream stream = File.Create(LibraryPath);
        await JsonSerializer.SerializeAsync(stream, games.ToList(), JsonOptions);
    }
}
