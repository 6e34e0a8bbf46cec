using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;

namespace Launcher.Services;

// Checks whether a new version is available. There is no running server: the list of releases is published as a single static file,
// which the app downloads and compares to its own version. Because every user always fetches that one fixed URL, publishing a new
// version only means updating the file, with zero work per subscriber.
public sealed class UpdateService
{
    // The manifest's fixed address: every copy already installed reads this address, so updating the file it serves is all it takes.
    const string ManifestUrl = "https://updates.example/versions.json";

    // For a run against a local copy of the manifest (a test server on this machine), this variable replaces the address.
    static string ManifestAddress => Environment.GetEnvironmentVariable("LAUNCHER_UPDATE_MANIFEST_URL") ?? ManifestUrl;

    public readonly record struct ReleaseNote(string Version, List<string> Changes);
    public record UpdateInfo(string LatestVersion, List<ReleaseNote> NewReleaseNotes, string? DownloadUrl);

    public static Version CurrentVersion => System.Reflection.Assembly.GetExecutingAssembly().GetName().Version ?? new Version(0, 0, 0);

    // Compares two dotted versions component by component (2.2 vs 2.2.4 vs 3). Passing the full version (4 components) as-is would never
    // match a public 3-component version, which would count every release as newer forever.
    static int CompareVersions(string a, string b)
    {
        var pa = a.Split('.');
        var pb = b.Split('.');
        var length = Math.Max(pa.Length, pb.Length);
        for (int i = 0; i < length; i++)
        {
            var na = i < pa.Length && int.TryParse(pa[i], out var va) ? va : 0;
            var nb = i < pb.Length && int.TryParse(pb[i], out var vb) ? vb : 0;
            if (na != nb) return na.CompareTo(nb);
        }
        return 0;
    }

    sealed record ReleaseJson(string Version, List<string>? Changes);
    sealed record ManifestJson(string LatestVersion, List<ReleaseJson> Releases, string? DownloadUrl);

    static async Task<(List<ReleaseNote> Notes, string? DownloadUrl)?> FetchManifestAsync()
    {
        try
        {
            using var http = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
            http.DefaultRequestHeaders.UserAgent.ParseAdd("DomysGameLauncher");
            // Cache-busting so we always get fresh content, not an edge-cached copy.
            var url = ManifestAddress + (ManifestAddress.Contains('?') ? "&" : "?") + "t=" + DateTime.UtcNow.Ticks;
            var manifest = await http.GetFromJsonAsync<ManifestJson>(url);
            if (manifest == null) return null;
            var notes = (manifest.Releases ?? [])
                .Where(r => !string.IsNullOrWhiteSpace(r.Version))
                .Select(r => new ReleaseNote(r.Version, r.Changes ?? []))
                .ToList();
            return (notes, manifest.DownloadUrl);
        }
        catch
        {
            return null;
        }
    }

    // Updates are rare and checking every 15 minutes would hammer the source for nothing, so the result is cached for 6 hours. The
    // About section shows that poll result instead of redundant "version up to date" popups.
    static (DateTime CheckedAtUtc, UpdateInfo? Info)? _cache;
    public static DateTime? LastCheckedAtUtc => _cache?.CheckedAtUtc;

    // Every release newer than current, so users who skipped versions see everything since.
    public async Task<UpdateInfo?> CheckForUpdateAsync()
    {
        if (_cache != null && DateTime.UtcNow - _cache.Value.CheckedAtUtc < TimeSpan.FromHours(6)) return _cache.Value.Info;
        // A failed fetch is not cached, so the next check tries again instead of reporting "no update" for 6 hours.
        if (await FetchManifestAsync() is not { } r) return null;
        _cache = (DateTime.UtcNow, ComputeInfo(r.Notes, r.DownloadUrl));
        return _cache.Value.Info;
    }

    private static UpdateInfo? ComputeInfo(List<ReleaseNote> notes, string? downloadUrl)
    {
        var newer = notes.Count == 0
            ? []
            : notes.Where(r => CompareVersions(r.Version, CurrentVersion.ToString(3)) > 0).ToList();
        if (newer.Count == 0) return null;
        var latest = newer.MaxBy(r => Version.TryParse(r.Version, out var v) ? v : new Version()).Version ?? CurrentVersion.ToString(3);
        return new UpdateInfo(latest, newer, downloadUrl);
    }

    public async Task DownloadAndApplyUpdateAsync(UpdateInfo update, Action<double>? onProgress = null)
    {
        if (string.IsNullOrEmpty(update.DownloadUrl)) throw new InvalidOperationException("No download URL");
        var tempZip = Path.Combine(Path.GetTempPath(), "DG3_Update.zip");
        var tempDir = Path.Combine(Path.GetTempPath(), "DG3_Update_Extract");
        var batchFile = Path.Combine(Path.GetTempPath(), "dg3_update.bat");

        // GitHub release assets keep a constant URL across publishes, and the web CDN caches release objects for ~5 minutes, so a fresh
        // tag originally answered 404 until the edge picked the new asset up. Bounded per-attempt backoff (the retry cost is negligible)
        // rides out that propagation window instead of failing: a client that races a fresh release will succeed within a few seconds.
        using var http = new HttpClient { Timeout = TimeSpan.FromMinutes(5) };
        http.DefaultRequestHeaders.UserAgent.ParseAdd("DomysGameLauncher");
        var response = default(HttpResponseMessage);
        for (var attempt = 0; attempt < 4; attempt++)
        {
            if (attempt > 0) await Task.Delay(TimeSpan.FromSeconds(8 * attempt));
            response = await http.GetAsync(update.DownloadUrl);
            if (response.IsSuccessStatusCode) break;
        }
        response!.EnsureSuccessStatusCode();
        var totalBytes = response.Content.Headers.ContentLength ?? -1;
        await using (var source = await response.Content.ReadAsStreamAsync())
        await using (var dest = File.Create(tempZip))
        {
            var buffer = new byte[65536];
            long read = 0;
            int len;
            while ((len = await source.ReadAsync(buffer)) > 0)
            {
                await dest.WriteAsync(buffer.AsMemory(0, len));
                read += len;
                if (totalBytes > 0) onProgress?.Invoke(Math.Min(100.0, read * 100.0 / totalBytes));
            }
            onProgress?.Invoke(100);
        }
        if (Directory.Exists(tempDir)) Directory.Delete(tempDir, true);
        System.IO.Compression.ZipFile.ExtractToDirectory(tempZip, tempDir);
        var exePath = Environment.ProcessPath ?? Path.Combine(AppContext.BaseDirectory, "ControlL.exe");
        var exeName = Path.GetFileName(exePath);
        var appDir = Path.GetDirectoryName(exePath)!;
        var script = $"""
            @echo off
            setlocal
            echo Mise a jour de Nordetix's Game Launcher...
            timeout /t 3 /nobreak >nul
            taskkill /f /im {exeName} >nul 2>&1
            xcopy "{tempDir}\*" "{appDir}\" /s /e /y /q
            rmdir /s /q "{tempDir}" >nul 2>&1
            del /f /q "{tempZip}" >nul 2>&1
            start "" "{exePath}"
            del /f /q "%~f0"
            """;
        await File.WriteAllTextAsync(batchFile, script);
        Process.Start(new ProcessStartInfo { FileName = batchFile, CreateNoWindow = true, WindowStyle = ProcessWindowStyle.Hidden });
    }
}
