using GHubSdk;
using GHubSdk.SettingsDb;

namespace GHubExample;

/// <summary>
/// The GHubSdk library in a few lines: reads G HUB's profiles, devices and applications, switches
/// the active profile by name, then shows settings.db's schema and what the switch changed.
/// Usage: dotnet run --project examples/GHubExample -- [profile name]
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        GHub.Initialize();

        var profiles = GHub.GetProfiles();
        Console.WriteLine($"{profiles.Count} profiles:");
        foreach (var profile in profiles)
            Console.WriteLine($"  {profile.Name} ({profile.Id}){(profile.IsActive ? " [active]" : "")}");

        var current = GHub.GetCurrentProfile();
        Console.WriteLine($"Current profile: {current?.Name ?? "(none)"}");

        var before = GHubConfigReader.GetRoot(SettingsDbLoader.LoadSnapshot(GHubPaths.SettingsDbPath));
        string target = args.Length > 0 ? args[0] : profiles.First(p => p.Id != current?.Id).Name;
        GHub.SetProfile(target);
        Console.WriteLine($"Switched to: {GHub.GetCurrentProfile()?.Name}");
        var after = GHubConfigReader.GetRoot(SettingsDbLoader.LoadSnapshot(GHubPaths.SettingsDbPath));

        foreach (var device in GHub.GetDevices())
            Console.WriteLine($"Device: {device.Name} ({device.Id})");
        foreach (var application in GHub.GetApplications())
            Console.WriteLine($"Application: {application.Name} -> {application.ExePath}");

        foreach (var table in SchemaExplorer.Describe(GHubPaths.SettingsDbPath))
            Console.WriteLine($"Table {table.Name}: {string.Join(", ", table.Columns.Select(c => $"{c.Name} {c.DeclaredType}"))} ({table.RowCount} rows)");

        foreach (var diff in JsonDiff.Compare(before, after))
            Console.WriteLine($"Changed {diff.Path}: {diff.ChangeType} {diff.OldValue} -> {diff.NewValue}");
    }
}
