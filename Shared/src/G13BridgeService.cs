/*
 * Keeps a shared folder of JSON files for G13 profiles and the active game. ReadG13Profiles loads
 * a sorted list from "g13-profiles.json" and returns an empty list on any failure.
 * SyncProfilesAsync merges G Hub profiles, their applications and the game list into
 * "profiles-index.json". ActivateAsync records the chosen game and profile in "active.json". Both
 * writers go through WriteAtomicAsync, which serializes with camelCase names and replaces the
 * target file only after a temporary copy is fully written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Shared;

/// <summary>
/// G13Enabled is filled only by SyncProfilesAsync, and entries from ReadG13Profiles leave it false.
/// </summary>
public sealed class G13ProfileEntry
{
    public string Id { get; set; } = "";
    public string Name { get; set; } = "";
    public string? ExePath { get; set; }
    public bool G13Enabled { get; set; }
}

public sealed class G13BridgeService : IG13Bridge
{
    public string Folder { get; }

    public G13BridgeService(string? folder = null)
    {
        // A folder given by the caller replaces the default, which sits under the machine-wide
        // common application data folder.
        Folder = folder ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RaldavioG13");
    }

    /// <summary>
    /// Picks the first non-blank value in this order: G13ProfileId, then GHubProfileGuid, then
    /// "game:" plus the trimmed name. For example, a game named " Doom " with neither id set gives
    /// "game:Doom".
    /// </summary>
    public static string ProfileIdFor(GameEntry game)
    {
        if (string.IsNullOrWhiteSpace(game.G13ProfileId))
        {
            if (!string.IsNullOrWhiteSpace(game.GHubProfileGuid))
                return game.GHubProfileGuid!;
            return "game:" + game.Name.Trim();
        }
        return game.G13ProfileId!;
    }

    public IReadOnlyList<G13ProfileEntry> ReadG13Profiles()
    {
        try
        {
            var indexPath = Path.Combine(Folder, "g13-profiles.json");
            // A missing file gives an empty list, and so does a file without a "profiles"
            // property.
            if (!File.Exists(indexPath)) return Array.Empty<G13ProfileEntry>();

            using var doc = JsonDocument.Parse(File.ReadAllText(indexPath));
            if (!doc.RootElement.TryGetProperty("profiles", out var profiles)) return Array.Empty<G13ProfileEntry>();

            // An element without "id" or "name" makes GetProperty throw, so the catch below
            // empties the whole result. Entries with an empty id are dropped, and the rest are
            // sorted by name, ignoring case.
            return profiles.EnumerateArray()
                .Select(e => new G13ProfileEntry
                {
                    Id = e.GetProperty("id").GetString() ?? "",
                    Name = e.GetProperty("name").GetString() ?? "",
                    ExePath = e.TryGetProperty("exePath", out var ep) ? ep.GetString() : null
                })
                .Where(p => p.Id.Length > 0)
                .OrderBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
        catch
        {
            // Parse and I/O errors are swallowed here, so callers cannot tell a bad file from an
            // absent one.
            return Array.Empty<G13ProfileEntry>();
        }
    }

    public async Task SyncProfilesAsync(
        IEnumerable<GHubProfileInfo> profiles,
        IEnumerable<GHubApplicationInfo> applications,
        IEnumerable<GameEntry> games)
    {
        // When applications share an id, only the first one is kept.
        var appsById = applications.GroupBy(a => a.ApplicationId).ToDictionary(g => g.Key, g => g.First());
        var gameList = games.ToList();
        var index = new List<G13ProfileEntry>();

        foreach (var profile in profiles)
        {
            var app = profile.ApplicationId != null && appsById.TryGetValue(profile.ApplicationId, out var a) ? a : null;
            // A profile counts as enabled if any G13-enabled game has a GHubProfileGuid equal to
            // the profile id, ignoring case.
            bool enabled = gameList.Any(g => g.G13Enabled && string.Equals(g.GHubProfileGuid, profile.Id, StringComparison.OrdinalIgnoreCase));
            index.Add(new G13ProfileEntry
            {
                Id = profile.Id,
                Name = app?.Name is { Length: > 0 } n ? n : profile.Name,
                ExePath = app?.ExePath,
                G13Enabled = enabled
            });
        }

        // Enabled games with no G Hub profile get their own entries, with ids from ProfileIdFor.
        foreach (var game in gameList.Where(g => g.G13Enabled && string.IsNullOrWhiteSpace(g.GHubProfileGuid)))
        {
            index.Add(new G13ProfileEntry
            {
                Id = ProfileIdFor(game),
                Name = game.Name,
                ExePath = game.ExePath,
                G13Enabled = true
            });
        }

        await WriteAtomicAsync("profiles-index.json", new
        {
            version = 1,
            updatedUtc = DateTime.UtcNow,
            profiles = index.OrderBy(e => e.Name, StringComparer.OrdinalIgnoreCase).ToList()
        });
    }

    public Task ActivateAsync(GameEntry game, string profileId, string profileName)
    {
        // The stamp changes on every call, so activating the same profile twice still writes
        // different content.
        return WriteAtomicAsync("active.json", new
        {
            version = 1,
            stamp = DateTime.UtcNow.Ticks,
            profileId,
            profileName,
            gameName = game.Name,
            exePath = game.ExePath,
            activatedUtc = DateTime.UtcNow
        });
    }

    /// <summary>
    /// camelCase turns G13ProfileEntry properties into id, name, exePath and g13Enabled, which are
    /// the keys ReadG13Profiles reads.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    private async Task WriteAtomicAsync<T>(string fileName, T content)
    {
        Directory.CreateDirectory(Folder);
        var path = Path.Combine(Folder, fileName);
        var tmp = path + ".tmp";
        // The JSON goes to a ".tmp" file first, and the move then replaces the target with a
        // finished file instead of rewriting it in place.
        await File.WriteAllTextAsync(tmp, JsonSerializer.Serialize(content, JsonOptions));
        File.Move(tmp, path, overwrite: true);
    }
}
