/*
 * Lists the sections the launcher's navigation can show, from the library views to settings,
 * servers and about.
 */
namespace Launcher.ViewModels;

public enum NavSection
{
    Library,
    Favorites,
    Recent,
    MostPlayed,
    Settings,
    Servers,
    About,
}
