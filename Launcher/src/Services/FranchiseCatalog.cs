using System;
using System.Collections.Generic;
using System.Linq;

namespace Launcher.Services;

/// <summary>
/// Catalogue embarqué des franchises (même philosophie que <see cref="DedicatedServerCatalog"/> :
/// une table statique maintenue dans le code). Chaque franchise rassemble les jeux dont le nom
/// contient l'un de ses mots-clés.
/// </summary>
public static class FranchiseCatalog
{
    /// <summary>Franchises intégrées — s'appliquent à tous les utilisateurs, elles s'ajoutent aux
    /// franchises personnalisées.</summary>
    private static readonly (string Name, string[] Keywords)[] BuiltIn =
    [
        ("Resident Evil", ["resident evil", "biohazard"]),
        ("GTA", ["grand theft auto", "gta"]),
        ("Half-Life", ["half-life", "half life"]),
        // Mots-clés volontairement basés sur des titres de jeux — Valve publie quantité d'autres
        // produits sous des noms sans rapport (Steamworks, Proton, etc.) qu'on n'affirme pas.
        ("Valve", ["portal", "half-life", "half life", "left 4 dead", "team fortress", "counter-strike", "counter strike", "dota"]),
        ("Star Wars", ["star wars", "jedi", "kotor"]),
        ("Titanic", ["titanic"]),
    ];

    /// <summary>Franchises personnalisées — non distribuées parce que c'est justement une
    /// préférence de l'utilisateur, pas une évidence universelle.</summary>
    private static readonly List<(string Name, string[] Keywords)> Custom = [];

    /// <summary>Noms des franchises intégrées que l'utilisateur a masquées — distinct de
    /// <see cref="AddCustom"/>, qui ne sert qu'aux franchises qu'il crée lui-même.</summary>
    private static readonly HashSet<string> Hidden = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Hidden only filters this list of names. Custom names come after the built-in ones, in the
    /// order they were added.
    /// </summary>
    public static IReadOnlyList<string> Names => BuiltIn.Concat(Custom).Select(f => f.Name).Where(n => !Hidden.Contains(n)).ToList();

    public static bool Matches(string gameName, string franchise)
    {
        // Built-in franchises are checked before custom ones, and only the first name that matches
        // is used. Hidden franchises still match. Keywords are plain substrings, so "Half-Life 2"
        // belongs to both "Half-Life" and "Valve".
        foreach ((string name, string[] keywords) in BuiltIn.Concat(Custom))
        {
            if (!name.Equals(franchise, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            return keywords.Any(k => gameName.Contains(k, StringComparison.OrdinalIgnoreCase));
        }

        return false;
    }

    /// <summary>
    /// Replaces every custom franchise. Entries with a blank name or no keywords are dropped, and
    /// keywords are not trimmed here.
    /// </summary>
    public static void LoadCustom(IEnumerable<CustomCollectionEntry> saved)
    {
        Custom.Clear();
        Custom.AddRange(saved
            .Where(e => !string.IsNullOrWhiteSpace(e.Name) && e.Keywords.Count > 0)
            .Select(e => (e.Name, e.Keywords.ToArray())));
    }

    public static void LoadHidden(IEnumerable<string> names)
    {
        Hidden.Clear();
        foreach (string name in names)
        {
            Hidden.Add(name);
        }
    }

    public static void AddCustom(string name, IEnumerable<string> keywords)
    {
        string[] cleaned = keywords
            .Where(k => !string.IsNullOrWhiteSpace(k))
            .Select(k => k.Trim())
            .ToArray();

        if (string.IsNullOrWhiteSpace(name) || cleaned.Length == 0)
        {
            return;
        }

        // Adding a name again replaces its earlier keywords and also removes it from Hidden.
        Custom.RemoveAll(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        Custom.Add((name, cleaned));
        Hidden.Remove(name);
    }

    public static void Hide(string name)
    {
        // A custom franchise is deleted outright. For a built-in one, the Hidden set is the only
        // record.
        Custom.RemoveAll(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase));
        Hidden.Add(name);
    }
}
