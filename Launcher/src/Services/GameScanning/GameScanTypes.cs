namespace Launcher.Services.GameScanning;

/// <summary>One game found by a scanner, in a shape that's easy to turn into our own model later.</summary>
public sealed record DiscoveredGame(string Name, string ExePath, string Source, string? IconPath = null,
    string Arguments = "", string? Notes = null, string? BannerPath = null);

/// <summary>A package/AppID/desktop-entry the user said they don't want scanned again.</summary>
public sealed record BlacklistEntry(string ExePath, string Name, string Arguments = "")
{
    /// <summary>Identity that disambiguates games which share an opener exe (Lutris entries all launch
    /// through one <c>lutris:rungameid/&lt;id&gt;</c> script) — matches the scanner's already-tracked gate.</summary>
    public string Key => GameIdentity.Key(ExePath, Arguments);
}
