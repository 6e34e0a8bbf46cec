/*
 * Lists the fields the game list can be sorted by: name, playtime, release date or friend count.
 */
namespace Launcher.ViewModels;

public enum SortField
{
    Name,
    Playtime,
    ReleaseDate,
    FriendsCount,
}
