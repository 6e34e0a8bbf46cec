using System.Text.RegularExpressions;
using Shared;

namespace Launcher.Services.GameScanning;

/// <summary>
/// One-click "fix" behind the toolbar image button. Two passes:
///
///  1. <see cref="RefreshMissingBanners"/> — entries with no banner get one from the local steamapps
///     manifest + librarycache (for Steam games the user launches with an <c>-applaunch &lt;id&gt;</c> argument).
///  2. <see cref="FindMissingImagesAsync"/> — entries missing their tile icon OR banner, where we can work
///     out a Steam app id: first from <c>-applaunch</c>/steam:// in the arguments/path or an "AppID" in the
///     notes, then by matching the game's name against Steam's store search. The found images are DOWNLOADED
///     ONLY — the caller previews and hands them to the editor's "Apply" (which is undoable) rather than
///     writing files behind its back.
/// </summary>
public static partial class GameImageRefresher
{
    /// <summary>Pass 1: fills in <see cref="GameEntry.BannerPath"/> from local Steam assets. Returns the
    /// number changed. Synchronous, file I/O only.</summary>
    public static int RefreshMissingBanners(IEnumerable<GameEntry> games)
    {
        var steamPath = SteamGameScanner.FindSteamInstallPath();
        // Without a Steam install there is no local art, so nothing changes and the result is 0.
        if (steamPath == null) return 0;
        int fixedCount = 0;
        foreach (var game in games)
        {
            if (!string.IsNullOrWhiteSpace(game.BannerPath)) continue;
            var match = AppLaunchArgPattern().Match(game.Arguments ?? "");
            if (!match.Success) continue;
            var banner = GameIconResolver.ResolveBanner(steamPath, match.Groups[1].Value);
            if (banner != null) { game.BannerPath = banner; fixedCount++; }
        }
        return fixedCount;
    }

    [GeneratedRegex(@"-applaunch\s+(\d+)", RegexOptions.IgnoreCase)]
    private static partial Regex AppLaunchArgPattern();

    // ---------------------------------------------------------------------- pass 2: full art fill

    /// <summary>A proposed art fix for one entry: the affected game plus the freshly downloaded icon and/or
    /// banner paths (null when that half wasn't missing). Nothing here is written to disk or stored on the
    /// game — the caller previews these and applies them via the settings editor, which supports undo.</summary>
    public sealed record ImageFix(GameEntry Game, string? IconPath, string? BannerPath);

    /// <summary>Entries whose icon OR banner is missing, paired with the images to download — ONLY ones
    /// where a Steam app id could be pinned down (no bogus guesses for random games). DOES NOT mutate the
    /// entries or write game_meta.json; the caller previews/applies. Network; results may skip a game whose
    /// download failed.</summary>
    public static Task<List<ImageFix>> FindMissingImagesAsync(IReadOnlyList<GameEntry> games)
        => Task.Run(async () =>
        {
            var fixes = new List<ImageFix>();
            var steamPath = SteamGameScanner.FindSteamInstallPath();
            var iconsDir = Path.Combine(DataLocationService.DataRoot, "icons");

            foreach (var game in games)
            {
                // An icon whose file name starts with "exe_" counts as missing, so such icons get
                // replaced just like absent or deleted files.
                var needIcon = string.IsNullOrWhiteSpace(game.IconPath) || !File.Exists(game.IconPath)
                               || Path.GetFileName(game.IconPath).StartsWith("exe_", StringComparison.OrdinalIgnoreCase);
                var needBanner = string.IsNullOrWhiteSpace(game.BannerPath) || !File.Exists(game.BannerPath);
                if (!needIcon && !needBanner) continue;

                // The search only runs when the entry's own data yields no id, so a known id
                // always takes precedence over a name match.
                var appId = AppIdFromEntry(game) ?? await SearchAppIdAsync(game.Name);
                if (appId == null) continue;              // no id → don't guess

                string? icon = null, banner = null;
                if (needIcon)
                {
                    // Local manifest + hash-cached cover art (no network) first, then a CDN cover download.
                    icon = steamPath is null ? null : GameIconResolver.ResolveIcon(null, steamPath, appId);
                    icon ??= await DownloadAsync(iconsDir, appId, "cover", "library_600x900.jpg", "header.jpg", "capsule_616x353.jpg");
                }
                if (needBanner)
                {
                    // Unlike the icon path, steamPath may be null here, and that null is passed on
                    // to the resolver.
                    banner = GameIconResolver.ResolveBanner(steamPath, appId);      // hash-cached hero
                    banner ??= await DownloadAsync(iconsDir, appId, "banner", "library_hero.jpg", "header.jpg");
                }
                // A game whose downloads all failed is left out entirely instead of getting an
                // empty fix.
                if (icon != null || banner != null)
                    fixes.Add(new ImageFix(game, icon, banner));      // proposal only — preview + apply via editor
            }
            return fixes;
        });

    /// <summary>Downloads the first CDN candidate that is a real JPEG, then Steam's own appdetails
    /// <c>header_image</c> as a fallback (catches games whose cover files aren't on the CDN). Returns the
    /// saved path, or null. <paramref name="cdnFiles"/> are tried in order — callers pick per role
    /// (cover prefers the portrait library art; banner prefers the hero).</summary>
    private static async Task<string?> DownloadAsync(string iconsDir, string appId, string suffix, params string[] cdnFiles)
    {
        foreach (var file in cdnFiles)
        {
            try
            {
                var bytes = await Http.GetByteArrayAsync($"{SteamApiClient.ImageAddress}/steam/apps/{appId}/{file}");
                // Content that is not a JPEG is skipped without an exception, and the next
                // candidate name is tried.
                if (!IsJpeg(bytes)) continue;                       // 403/html page → try the next name
                Directory.CreateDirectory(iconsDir);
                // Both the CDN file and the appdetails fallback save to the same name per app id
                // and role, so a later run overwrites the earlier image.
                var dest = Path.Combine(iconsDir, $"steam_{appId}_{suffix}.jpg");
                await File.WriteAllBytesAsync(dest, bytes);
                return dest;
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or IOException) { }
        }
        try
        {
            var json = await Http.GetStringAsync($"{SteamApiClient.StoreAddress}/api/appdetails?appids={appId}&filters=basic");
            using var doc = System.Text.Json.JsonDocument.Parse(json);
            // Each missing level (the app id key, "data", "header_image") throws
            // KeyNotFoundException, which the filter below catches, so the method returns null.
            var header = doc.RootElement.GetProperty(appId).GetProperty("data").GetProperty("header_image").GetString();
            if (!string.IsNullOrEmpty(header))
            {
                var bytes = await Http.GetByteArrayAsync(header);
                if (IsJpeg(bytes))
                {
                    Directory.CreateDirectory(iconsDir);
                    var dest = Path.Combine(iconsDir, $"steam_{appId}_{suffix}.jpg");
                    await File.WriteAllBytesAsync(dest, bytes);
                    return dest;
                }
            }
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or IOException
                                       or System.Text.Json.JsonException or KeyNotFoundException or InvalidOperationException) { }
        return null;
    }

    /// <summary>A Steam app id pinned from the entry's own data: an <c>-applaunch &lt;id&gt;</c> argument,
    /// a <c>steam://rungameid/&lt;id&gt;</c> (or <c>steam://run/&lt;id&gt;</c>) in the arguments or path,
    /// or an "AppID &lt;n&gt;" in the notes — first match wins.</summary>
    private static string? AppIdFromEntry(GameEntry g)
    {
        foreach (var (re, text) in new[] { (AppLaunchArgPattern(), g.Arguments), (SteamUrlPattern(), g.Arguments),
                                            (SteamUrlPattern(), g.ExePath), (NotesAppIdPattern(), g.Notes) })
        {
            // A null Arguments, ExePath or Notes is matched as empty text and simply fails.
            var m = re.Match(text ?? "");
            if (m.Success) return m.Groups[1].Value;
        }
        return null;
    }
    [GeneratedRegex(@"steam://(?:rungameid|run)/(\d+)", RegexOptions.IgnoreCase)]
    private static partial Regex SteamUrlPattern();

    [GeneratedRegex(@"AppID\s*(\d+)", RegexOptions.IgnoreCase)]
    private static partial Regex NotesAppIdPattern();

    /// <summary>
    /// Keeps letters and digits only, then lowercases: "Half-Life: 2" becomes "halflife2", so
    /// punctuation and spacing never block a match.
    /// </summary>
    private static string Norm(string s) => new string(s.Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();

    /// <summary>Resolves a game name to a Steam app id via Steam's own storesearch, accepting only a
    /// normalized exact or prefix match so a random title never pins to a wrong id.</summary>
    private static async Task<string?> SearchAppIdAsync(string name)
    {
        var want = Norm(name);
        // Names that normalize to under 3 characters are never searched, so an entry named "Go" or
        // "!!" gets no store lookup at all.
        if (want.Length < 3) return null;
        try
        {
            var json = await Http.GetStringAsync(SteamApiClient.StoreAddress + "/api/storesearch/?term=" + Uri.EscapeDataString(name) + "&l=english&cc=us");
            using var doc = System.Text.Json.JsonDocument.Parse(json);
            if (!doc.RootElement.TryGetProperty("items", out var items)) return null;
            foreach (var item in items.EnumerateArray())
            {
                if (item.GetProperty("type").GetString() != "app") continue;
                var got = Norm(item.GetProperty("name").GetString() ?? "");
                // Prefix matches need both normalized names at least 5 characters long, so
                // "portal" can match "portal2", but a 3-character query only accepts an exact hit.
                if (got == want || (got.Length >= 5 && want.Length >= 5 && (got.StartsWith(want) || want.StartsWith(got))))
                    return item.GetProperty("id").GetInt64().ToString();
            }
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or System.Text.Json.JsonException or KeyNotFoundException) { }
        return null;
    }

    // ---------------------------------------------------------------------- download helpers

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(15) };
    /// <summary>
    /// A body under 1000 bytes or one not starting with the JPEG SOI marker FF D8 is rejected, so a
    /// short error page saved under a .jpg name never passes as art.
    /// </summary>
    private static bool IsJpeg(byte[] b) => b.Length >= 1000 && b[0] == 0xFF && b[1] == 0xD8;
}
