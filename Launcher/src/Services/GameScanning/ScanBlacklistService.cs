using System.Text.Json;

namespace Launcher.Services.GameScanning;

/// <summary>
/// Keeps the blacklisted games in scan_blacklist.json under the current DataRoot. Entries are
/// identified by their <see cref="BlacklistEntry.Key"/>, compared ignoring case.
/// </summary>
public sealed class ScanBlacklistService : IScanBlacklistService
{
    private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true };

    private static string FilePath => Path.Combine(DataLocationService.DataRoot, "scan_blacklist.json");

    public async Task<List<BlacklistEntry>> LoadEntriesAsync()
    {
        if (!File.Exists(FilePath))
        {
            return [];
        }

        await using FileStream stream = File.OpenRead(FilePath);
        return await JsonSerializer.DeserializeAsync<List<BlacklistEntry>>(stream, JsonOptions) ?? [];
    }

    /// <summary>An entry whose key is already there is not added twice.</summary>
    public async Task AddAsync(string exePath, string name, string? arguments)
    {
        List<BlacklistEntry> entries = await LoadEntriesAsync();
        var entry = new BlacklistEntry(exePath, name, arguments ?? "");
        if (entries.Any(e => SameKey(e, entry)))
        {
            return;
        }

        entries.Add(entry);
        await SaveAsync(entries);
    }

    public async Task RemoveAsync(BlacklistEntry entry)
    {
        List<BlacklistEntry> entries = await LoadEntriesAsync();
        entries.RemoveAll(e => SameKey(e, entry));
        await SaveAsync(entries);
    }

    private static bool SameKey(BlacklistEntry a, BlacklistEntry b) =>
        string.Equals(a.Key, b.Key, StringComparison.OrdinalIgnoreCase);

    private static async Task SaveAsync(List<BlacklistEntry> entries)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
        await using FileStream stream = File.Create(FilePath);
        await JsonSerializer.SerializeAsync(stream, entries, JsonOptions);
    }
}
