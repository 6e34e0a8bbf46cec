/*
 * A selectable row for one game that has a Steam app ID, pairing the game with the description and
 * store details that may be written onto it; PreviewText shows a shortened description, or a
 * localized images-only label when there is no new text.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Launcher.Services;
using Shared;

namespace Launcher.ViewModels;

public sealed partial class SteamEnrichItemViewModel : ObservableObject
{
    public SteamEnrichItemViewModel(GameEntry game, string appId, string newDescription, SteamStoreDetails? details)
    {
        Game = game;
        AppId = appId;
        NewDescription = newDescription;
        Details = details;
    }

    public GameEntry Game { get; }
    public string AppId { get; }
    public string NewDescription { get; }
    public SteamStoreDetails? Details { get; }

    public string Name => Game.Name;

    public string PreviewText
    {
        get
        {
            if (string.IsNullOrWhiteSpace(NewDescription))
                return Launcher.Localization.Strings.Instance.SteamEnrichImagesOnlyLabel;
            // Descriptions longer than 140 characters are cut to their first 140 and get "..."
            // appended, so a 200-character text displays as 143 characters.
            return NewDescription.Length <= 140 ? NewDescription : NewDescription[..140] + "...";
        }
    }

    [ObservableProperty]
    private bool isSelected = true;
}
