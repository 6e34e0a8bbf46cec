/*
 * Supplies a static, process-wide list of French game-genre labels as plain strings, with no keys
 * or counts attached.
 */
namespace Launcher.ViewModels
{
    /// <summary>
    /// Catégories de jeux par défaut (27 valeurs). Utilisées comme
    /// fallback quand aucune catégorie réelle n'a été trouvée.
    /// </summary>
    public static class DefaultCategories
    {
        /// <summary>
        /// Order is as written here, not alphabetical, ending with the catch-all "Autre"; readonly
        /// fixes the array reference, not its elements.
        /// </summary>
        public static readonly string[] Values =
        {
            "Action",
            "Aventure",
            "RPG",
            "Stratégie (RTS)",
            "Tir (FPS/TPS)",
            "Horreur",
            "Survie",
            "Zombie",
            "Simulation",
            "Sport",
            "Course",
            "Combat",
            "Hack and Slash",
            "Plateforme",
            "Puzzle / Réflexion",
            "MOBA",
            "Battle Royale",
            "Bac à sable",
            "Open World",
            "City & Settlement Builders",
            "Roguelike",
            "Metroidvania",
            "Party Game",
            "Visual Novel",
            "Rythme",
            "Éducatif",
            "Autre",
        };
    }
}
