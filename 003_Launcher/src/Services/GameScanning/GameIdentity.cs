namespace Launcher.Services.GameScanning;

/// <summary>
/// Identity of a library entry. Entries that share an opener exe (every Steam game is steam.exe
/// with <c>-applaunch &lt;id&gt;</c>) differ by their arguments, so both are part of the key.
/// Callers compare keys ignoring case.
/// </summary>
public static class GameIdentity
{
    public static string Key(string? exePath, string? arguments)
    {
        string exe = (exePath ?? "").Trim();
        string args = (arguments ?? "").Trim();
        return args.Length == 0 ? exe : exe + "|" + args;
    }
}
