namespace Shared.StreamDeck;

/// <summary>
/// Ce que l'application accepte de faire / de fournir au plugin Stream Deck.
/// C'est une FAÇADE, volontairement : le serveur n'expose que quatre actions
/// — lancer, carte, fiche, trainer — sur la bibliothèque de jeux.
/// </summary>
public interface IStreamDeckHost
{
    /// <summary>
    /// Reported by the ping route so the plugin can identify the application.
    /// </summary>
    string AppVersion { get; }

    /// <summary>Bibliothèque de jeux telle que l'application la connaît.</summary>
    IReadOnlyList<StreamDeckGame> ListGames();

    /// <summary>Image PNG du jeu, null si on n'a rien pour ce jeu.</summary>
    byte[]? GetIconPng(string id, int size, bool running);

    /// <summary>
    /// Only launching is asynchronous; the other actions return their result directly. A result
    /// that is not Ok is sent back as 409.
    /// </summary>
    Task<StreamDeckResult> PlayAsync(string id);
    StreamDeckResult OpenMap(string id, int index);
    StreamDeckResult OpenStore(string id);
    StreamDeckResult LaunchTrainer(string id);
}
