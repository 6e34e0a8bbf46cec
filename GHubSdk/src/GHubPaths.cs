/*
 * Builds the G HUB folder, settings.db and logs paths under the user's local application data
 * folder, recomputed on every access.
 */
namespace GHubSdk;

public static class GHubPaths
{
    public static string LghubFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "LGHUB");

    public static string SettingsDbPath => Path.Combine(LghubFolder, "settings.db");

    public static string LogsFolder => Path.Combine(LghubFolder, "logs");
}
