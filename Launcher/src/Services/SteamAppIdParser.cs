using System.Text.RegularExpressions;

namespace Launcher.Services;

/// <summary>
/// Finds the Steam app id in a game's launch arguments. Same philosophy as
/// <see cref="DedicatedServerCatalog"/>: the patterns are a static table kept in code.
/// </summary>
public static class SteamAppIdParser
{
    private static readonly Regex[] Patterns =
    [
        new(@"-applaunch\s+(\d+)", RegexOptions.IgnoreCase),
        new(@"steam://rungameid/(\d+)", RegexOptions.IgnoreCase),
        new(@"steam://run/(\d+)", RegexOptions.IgnoreCase),
    ];

    /// <summary>The first pattern that matches wins; null when none does.</summary>
    public static string? Extract(string? arguments)
    {
        if (string.IsNullOrWhiteSpace(arguments)) return null;
        foreach (Regex pattern in Patterns)
        {
            Match match = pattern.Match(arguments);
            if (match.Success) return match.Groups[1].Value;
        }
        return null;
    }
}
