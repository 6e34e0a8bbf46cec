/*
 * Filters the library by install state: every game, only installed games, or only games that are
 * not installed.
 */
namespace Launcher.ViewModels;

public enum InstallFilter
{
    All,
    InstalledOnly,
    NotInstalledOnly,
}
