namespace Launcher.Services;

public sealed class CustomCollectionEntry
{
    /// <summary>
    /// Collection name used as the identifier of the entry.
    /// </summary>
    public string Name { get; set; } = "";
    /// <summary>
    /// Keywords that define the collection's contents; an empty list is the default after loading.
    /// </summary>
    public List<string> Keywords { get; set; } = new();
}

/// <summary>
/// Every property has a default, so keys missing from the JSON file keep these values when
/// deserialized.
/// </summary>
public sealed class AppSettings
{
    /// <summary>
    /// Teinte d'accent hex #RRGGBB (défaut vert).
    /// </summary>
    public string AccentColorHex { get; set; } = "#65FF72";

    /// <summary>
    /// Code langue actif ("fr" par défaut).
    /// </summary>
    public string Language { get; set; } = "fr";

    /// <summary>
    /// Largeur en pixels de la carte en mode Grille.
    /// </summary>
    public double CardWidth { get; set; } = 105.0d;

    /// <summary>
    /// Coefficient de couverture du dégradé réactif de la carte en mode Grille (0.0 à 1.0).
    /// </summary>
    public double CoverColorMix { get; set; } = 0.6d;

    /// <summary>
    /// Sources de collection dynamiques et smart-sets personnalisés.
    /// </summary>
    public List<CustomCollectionEntry> CustomCollections { get; set; } = new();

    /// <summary>
    /// Noms des collections passées en masqué.
    /// </summary>
    public List<string> HiddenCollections { get; set; } = new();

    /// <summary>
    /// Clé Web API Steam saisie par l'utilisateur.
    /// "" si absente.
    /// </summary>
    public string SteamApiKey { get; set; } = "";

    /// <summary>
    /// SteamID64. "" si absent.
    /// </summary>
    public string SteamId64 { get; set; } = "";
}
