/*
 * Builds a fixed snapshot of one game's friend owners for a details view: rows sorted by persona
 * name, plus a count summary. Values are copied at construction and never updated afterward.
 */
using System.Collections.ObjectModel;
using Launcher.Localization;
using Shared;

namespace Launcher.ViewModels;

public sealed class FriendRowViewModel(FriendOwnershipInfo info)
{
    public string PersonaName { get; } = info.PersonaName;
    public string AvatarUrl { get; } = info.AvatarUrl;
}

public sealed class GameDetailsViewModel
{
    public string GameName { get; }
    public ObservableCollection<FriendRowViewModel> Friends { get; }

    public bool HasFriends => Friends.Count > 0;

    public string FriendsSummary { get; }

    public GameDetailsViewModel(GameEntry game)
    {
        GameName = game.Name;
        // Ordinal case-insensitive sorting keeps the order independent of culture.
        Friends = new ObservableCollection<FriendRowViewModel>(
            game.FriendsWhoOwn
                .OrderBy(f => f.PersonaName, StringComparer.OrdinalIgnoreCase)
                .Select(f => new FriendRowViewModel(f)));
        FriendsSummary = string.Format(Strings.Instance.FriendsCountFormat, game.FriendsWhoOwn.Count);
    }
}
