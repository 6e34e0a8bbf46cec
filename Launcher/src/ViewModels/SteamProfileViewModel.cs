using CommunityToolkit.Mvvm.ComponentModel;
using Launcher.Localization;
using Launcher.Services;

namespace Launcher.ViewModels;

public sealed partial class SteamProfileViewModel : ObservableObject
{
    [ObservableProperty]
    private string personaName = "";

    [ObservableProperty]
    private string avatarSmallUrl = "";

    [ObservableProperty]
    private string avatarMediumUrl = "";

    [ObservableProperty]
    private string avatarFullUrl = "";

    [ObservableProperty]
    private string statusText = "";

    [ObservableProperty]
    private string statusDotHex = "#7A7A82";

    [ObservableProperty]
    private bool isLoaded;

    public void ApplyFrom(SteamPlayerSummary summary)
    {
        // Profile fields are copied before the status is worked out, whichever branch runs.
        PersonaName = summary.PersonaName;
        AvatarSmallUrl = summary.AvatarSmallUrl;
        AvatarMediumUrl = summary.AvatarMediumUrl;
        AvatarFullUrl = summary.AvatarFullUrl;

        // Priorité 1 : si le jeu actuel est connu et non vide, la présence est évidente (en jeu)
        if (!string.IsNullOrWhiteSpace(summary.GameExtraInfo))
        {
            StatusText = string.Format(Strings.Instance.SteamStatusInGameFormat, summary.GameExtraInfo);
            StatusDotHex = "#57C25E"; // Vert pour "en ligne/en jeu"
        }
        else
        {
            // Priorité 2 : sinon on dérive la couleur depuis personastate (0=Offline, 1=Online, 2=Busy, 3=Away...)
            (string key, string colorHex) = summary.PersonaState switch
            {
                0 => (Strings.Instance.SteamStatusOffline, "#7A7A82"), // Gris
                1 => (Strings.Instance.SteamStatusOnline, "#57C25E"),  // Vert
                2 => (Strings.Instance.SteamStatusBusy, "#E0574B"),    // Rouge Dark/Ne pas déranger
                3 => (Strings.Instance.SteamStatusAway, "#E0B84B"),    // Jaune
                4 => (Strings.Instance.SteamStatusAway, "#E0B84B"),    // Jaune
                5 => (Strings.Instance.SteamStatusOnline, "#57C25E"),  // Vert
                6 => (Strings.Instance.SteamStatusOnline, "#57C25E"),  // Vert
                _ => (Strings.Instance.SteamStatusOffline, "#7A7A82")
            };
            StatusText = key;
            StatusDotHex = colorHex;
        }

        // Set last so the view only shows the profile once name, avatars and status are all
        // filled.
        IsLoaded = true;
    }
}
