namespace Launcher.Services.GameScanning;

/// <summary>
/// Identity of a library entry. Every entry with the same Steam app id is one game, whatever
/// opens it (the Steam executable from a scan, no exe from an account import). Other entries that
/// share an opener exe differ by their arguments, so both are part of the key.
/// Callers compare keys ignoring case.
/// </summary>
public static class GameIdentity
{
    public static string Key(string? exePath, string? arguments)
    {
        string? steamAppId = SteamAppIdParser.Extract(arguments);
        if (steamAppId is not null) return "steam:" + steamAppId;
        string exe = (exePath ?? "").Trim();
        string args = (arguments ?? "").Trim();
        return args.Length == 0 ? exe : exe + "|" + args;
    }
}
