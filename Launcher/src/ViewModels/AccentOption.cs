namespace Launcher.ViewModels;

/// <summary>
/// One accent colour choice: its display name and its #RRGGBB value.
/// </summary>
public sealed record AccentOption(string Name, string Hex);
