using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace Launcher.Services.GameScanning;

/// <summary>
/// Finds a game's art: the icon of its exe, saved as a PNG under DataRoot/icons, or the cover and
/// hero images that the Steam client keeps locally in appcache/librarycache.
/// </summary>
public static class GameIconResolver
{
    /// <summary>
    /// Given an existing exe, its icon saved as <c>exe_&lt;name&gt;.png</c> (GameImageRefresher
    /// treats these as placeholders to replace later); given a Steam folder and an app id, Steam's
    /// local cover art; else null.
    /// </summary>
    public static string? ResolveIcon(string? exePath, string? steamPath = null, string? appId = null)
    {
        if (!string.IsNullOrWhiteSpace(exePath) && File.Exists(exePath))
        {
            return SaveExeIcon(exePath);
        }

        return FindSteamArt(steamPath, appId, "library_600x900");
    }

    /// <summary>The hero image Steam keeps locally for that app, else null.</summary>
    public static string? ResolveBanner(string? steamPath, string appId) =>
        FindSteamArt(steamPath, appId, "library_hero");

    /// <summary>
    /// Steam keeps an app's art either as <c>&lt;id&gt;_&lt;kind&gt;.jpg</c> in librarycache or in a
    /// folder per app (possibly one level deeper, in a hash-named folder).
    /// </summary>
    private static string? FindSteamArt(string? steamPath, string? appId, string kind)
    {
        if (string.IsNullOrWhiteSpace(steamPath) || string.IsNullOrWhiteSpace(appId)) return null;
        string cache = Path.Combine(steamPath, "appcache", "librarycache");
        if (!Directory.Exists(cache)) return null;

        string flat = Path.Combine(cache, $"{appId}_{kind}.jpg");
        if (File.Exists(flat)) return flat;

        string appFolder = Path.Combine(cache, appId);
        return Directory.Exists(appFolder)
            ? Directory.EnumerateFiles(appFolder, kind + ".*", SearchOption.AllDirectories).FirstOrDefault()
            : null;
    }

    /// <summary>Null when the exe has no icon or the file can't be written.</summary>
    private static string? SaveExeIcon(string exePath)
    {
        // ExtractIcon answers 0 for a file without icons and 1 for a file that is not an exe.
        IntPtr hIcon = ExtractIcon(IntPtr.Zero, exePath, 0);
        if (hIcon == IntPtr.Zero || hIcon == 1) return null;
        try
        {
            var source = Imaging.CreateBitmapSourceFromHIcon(hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            string iconsDir = Path.Combine(DataLocationService.DataRoot, "icons");
            Directory.CreateDirectory(iconsDir);
            string dest = Path.Combine(iconsDir, $"exe_{Path.GetFileNameWithoutExtension(exePath)}.png");
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(source));
            using var stream = File.Create(dest);
            encoder.Save(stream);
            return dest;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
        finally
        {
            DestroyIcon(hIcon);
        }
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr ExtractIcon(IntPtr hInst, string fileName, int iconIndex);

    [DllImport("user32.dll")]
    private static extern bool DestroyIcon(IntPtr hIcon);
}
