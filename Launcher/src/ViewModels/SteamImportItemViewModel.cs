using CommunityToolkit.Mvvm.ComponentModel;
using Launcher.Localization;
using Launcher.Services;

namespace Launcher.ViewModels;

/// <summary>
/// One row in the import dialog. Holds a <see cref="SteamOwnedGame"/> plus a
/// user-controlled <see cref="IsSelected"/> flag.
/// </summary>
public sealed partial class SteamImportItemViewModel : ObservableObject
{
    public SteamImportItemViewModel(SteamOwnedGame game)
    {
        Game = game;
    }

    public SteamOwnedGame Game { get; }

    [ObservableProperty]
    private bool isSelected = true;

    public string Name => Game.Name;

    /// <summary>
    /// Splits minutes into hours and remainder, e.g. 135 minutes gives 2 and 15; under an hour only
    /// minutes are shown.
    /// </summary>
    public string PlaytimeDisplay
    {
        get
        {
            int hours = Game.PlaytimeMinutes / 60;
            int minutes = Game.PlaytimeMinutes % 60;
            return hours > 0
                ? string.Format(Strings.Instance.PlaytimeHoursFormat, hours, minutes)
                : string.Format(Strings.Instance.PlaytimeMinutesFormat, minutes);
        }
    }
}
