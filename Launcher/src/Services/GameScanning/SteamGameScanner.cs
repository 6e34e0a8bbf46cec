using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace Launcher.Services.GameScanning;

/// <summary>
/// Finds the games installed by the Steam client: every library listed in
/// steamapps/libraryfolders.vdf, and each appmanifest_*.acf in it. A Steam game is launched
/// through the Steam executable with <c>-applaunch &lt;appid&gt;</c>.
/// </summary>
public sealed class SteamGameScanner : IGameScanner
{
    public string SourceName => "Steam";

    /// <summary>
    /// The SteamPath that the Steam client records in the registry, else the usual install
    /// folders; null when none holds Steam.
    /// </summary>
    public static string? FindSteamInstallPath()
    {
        var candidates = new List<string?>();
        if (OperatingSystem.IsWindows())
        {
            candidates.Add(Registry.GetValue(@"HKEY_CURRENT_USER\Software\Valve\Steam", "SteamPath", null) as string);
        }
        string programFilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
        if (programFilesX86.Length > 0) candidates.Add(Path.Combine(programFilesX86, "Steam"));
        string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        if (home.Length > 0)
        {
            candidates.Add(Path.Combine(home, ".steam", "steam"));
            candidates.Add(Path.Combine(home, ".local", "share", "Steam"));
        }

        return candidates.FirstOrDefault(c => !string.IsNullOrWhiteSpace(c) && Directory.Exists(Path.Combine(c, "steamapps")));
    }

    public Task<List<DiscoveredGame>> ScanAsync() => Task.Run(() =>
    {
        var games = new List<DiscoveredGame>();
        string? steamPath = FindSteamInstallPath();
        if (steamPath is null) return games;

        string steamExe = Path.Combine(steamPath, "steam.exe");
        foreach (string library in LibraryFolders(steamPath))
        {
            string steamApps = Path.Combine(library, "steamapps");
            if (!Directory.Exists(steamApps)) continue;
            foreach (string manifest in Directory.EnumerateFiles(steamApps, "appmanifest_*.acf"))
            {
                string text = File.ReadAllText(manifest);
                string? appId = VdfValues(text, "appid").FirstOrDefault();
                string? name = VdfValues(text, "name").FirstOrDefault();
                if (appId is null || name is null) continue;
                games.Add(new DiscoveredGame(name, steamExe, SourceName,
                    IconPath: GameIconResolver.ResolveIcon(null, steamPath, appId),
                    Arguments: $"-applaunch {appId}",
                    BannerPath: GameIconResolver.ResolveBanner(steamPath, appId)));
            }
        }
        return games;
    });

    /// <summary>The Steam folder itself, then every "path" of libraryfolders.vdf, each folder once.</summary>
    private static IEnumerable<string> LibraryFolders(string steamPath)
    {
        var folders = new List<string> { steamPath };
        string vdf = Path.Combine(steamPath, "steamapps", "libraryfolders.vdf");
        if (File.Exists(vdf))
        {
            folders.AddRange(VdfValues(File.ReadAllText(vdf), "path"));
        }
        return folders.DistinctBy(SameFolderKey, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// One text for every way of naming a folder: the full path, a link taken to its target,
    /// separators made alike (the registry writes "c:/program files (x86)/steam", the vdf "C:\Program Files (x86)\Steam").
    /// </summary>
    private static string SameFolderKey(string path)
    {
        string full = Path.GetFullPath(path);
        if (Directory.Exists(full) && new DirectoryInfo(full).ResolveLinkTarget(returnFinalTarget: true) is { } target)
        {
            full = target.FullName;
        }
        return full.Replace('\\', '/').TrimEnd('/');
    }

    /// <summary>Every value written as <c>"key" "value"</c>, in order; VDF escapes backslashes and quotes with a backslash.</summary>
    private static IEnumerable<string> VdfValues(string text, string key) =>
        Regex.Matches(text, $"\"{key}\"\\s+\"((?:[^\"\\\\]|\\\\.)*)\"", RegexOptions.IgnoreCase)
            .Select(m => Regex.Replace(m.Groups[1].Value, @"\\(.)", "$1"));
}
