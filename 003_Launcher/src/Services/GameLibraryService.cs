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

    public async Task<List<GameEntry>> LoadAsync()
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

    public async Task SaveAsync(IEnumerable<GameEntry> games)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(LibraryPath)!);
        // File.Create truncates any existing games.json before the new content is written.
        await using FileStream stream = File.Create(LibraryPath);
        await JsonSerializer.SerializeAsync(stream, games.ToList(), JsonOptions);
    }
}
