using Launcher.Localization;

namespace Launcher.ViewModels;

/// <summary>Entry in the per-game G Hub profile picker. <see cref="Id"/> is null for the
/// "None" sentinel.</summary>
public sealed record ProfileOption(string? Id, string DisplayName)
{
    /// <summary>
    /// Each access builds a new record; value equality still makes two None options compare equal.
    /// </summary>
    public static ProfileOption None => new(null, Strings.Instance.NoneProfileLabel);
    /// <summary>
    /// Pickers that fall back to ToString show the display name, not the record dump.
    /// </summary>
    public override string ToString() => DisplayName;
}
