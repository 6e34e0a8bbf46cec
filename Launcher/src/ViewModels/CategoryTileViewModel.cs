/*
 * Immutable record holding a category key, display label and count.
 */
namespace Launcher.ViewModels
{
    public sealed record CategoryTileViewModel(
        string Key,
        string DisplayName,
        int Count
    );
}
