/*
 * Runs a local HTTP API for the Stream Deck plugin, forwarding each request to an IStreamDeckHost.
 * Start binds a listener and launches LoopAsync in the background. LoopAsync accepts connections
 * and hands each one to HandleAsync, which checks IsTrusted first and then routes by method and
 * path. Every reply except PNG icons goes through WriteJsonAsync. Dispose cancels the token and
 * closes the listener, which ends the loop.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Shared.StreamDeck;

/// <summary>
/// Serveur HTTP local que le plugin Stream Deck appelle pour proposer les jeux
/// et les actions. On n'écoute QUE sur 127.0.0.1, et on exige un header de
/// confiance — sinon n'importe quel site web ouvert pourrait piloter la
/// bibliothèque de jeux pendant que l'application tourne.
/// </summary>
public sealed class StreamDeckApiServer : IDisposable
{
    public const int DefaultPort = 48615;

    /// <summary>
    /// camelCase turns properties such as LastPlayedUtc into lastPlayedUtc in every JSON body,
    /// including StreamDeckResult.
    /// </summary>
    static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

    private readonly IStreamDeckHost _host;
    private HttpListener? _listener;
    private CancellationTokenSource? _cts;

    public int Port { get; private set; }

    public StreamDeckApiServer(IStreamDeckHost host) => _host = host;

    /// <summary>Démarre l'API sur le premier port libre parmi les dix qui
    /// suivent <paramref name="firstPort"/> ; renvoie 0 si aucun n'est libre.</summary>
    public int Start(int firstPort = DefaultPort)
    {
        // The range includes firstPort itself: with the default, ports 48615 through 48624 are
        // tried, ten in all.
        for (int port = firstPort; port < firstPort + 10; port++)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            try { listener.Start(); }
            catch (Exception ex) when (ex is HttpListenerException or InvalidOperationException) { listener.Close(); continue; }
            _listener = listener;
            _cts = new CancellationTokenSource();
            Port = port;
            // The loop is not awaited and runs for the server's lifetime, stopped only by the
            // token or by closing the listener.
            _ = Task.Run(() => LoopAsync(listener, _cts.Token));
            return port;
        }
        return 0;
    }

    public void Dispose()
    {
        // Closing the listener makes a pending GetContextAsync throw, which is what breaks
        // LoopAsync out of its wait.
        _cts?.Cancel();
        try { _listener?.Close(); } catch (ObjectDisposedException) { }
    }

    // =====================================================================
    //  Boucle
    // =====================================================================

    private async Task LoopAsync(HttpListener listener, CancellationToken ct)
    {
        while (!ct.IsCancellationRequested && listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await listener.GetContextAsync(); }
            catch (Exception) { break; }   // listener fermé
            // Each request runs on its own task, so a slow PlayAsync does not hold up accepting
            // the next connection.
            _ = Task.Run(() => HandleAsync(ctx));
        }
    }

    private async Task HandleAsync(HttpListenerContext ctx)
    {
        try
        {
            var req = ctx.Request;

            // The trust check comes before routing, so a rejected caller gets 403 even for unknown
            // paths.
            if (!IsTrusted(req))
            {
                await WriteJsonAsync(ctx, 403, new { error = "refusé" });
                return;
            }

            // Trimming lets "/api/ping/" match "/api/ping".
            var path = req.Url!.AbsolutePath.TrimEnd('/');
            var post = req.HttpMethod == "POST";
            if (!post && req.HttpMethod != "GET")
            {
                await WriteJsonAsync(ctx, 405, new { error = "méthode non autorisée" });
                return;
            }

            if (!post && path == "/api/ping")
            {
                await WriteJsonAsync(ctx, 200, new { app = "RaldavioGameLauncher", version = _host.AppVersion });
                return;
            }

            if (!post && path == "/api/games")
            {
                // With sort=recent, a game with no LastPlayedUtc counts as DateTime.MinValue and
                // sorts after every played game. Ties are broken by name, ignoring case.
                var recent = req.QueryString["sort"] == "recent";
                var games = _host.ListGames();
                var ordered = recent
                    ? games.OrderByDescending(g => g.LastPlayedUtc ?? DateTime.MinValue).ThenBy(g => g.Name, StringComparer.OrdinalIgnoreCase)
                    : games.OrderBy(g => g.Name, StringComparer.OrdinalIgnoreCase);
                await WriteJsonAsync(ctx, 200, ordered.ToList());
                return;
            }

            // /api/games/{id}/{action}
            var segments = path.Split('/', StringSplitOptions.RemoveEmptyEntries);
            // For example, "/api/games/abc/icon" splits into api, games, abc and icon. Any
            // segments after the fourth are ignored.
            if (segments.Length >= 4 && segments[0] == "api" && segments[1] == "games")
            {
                var id = segments[2];
                var action = segments[3];

                if (!post && action == "icon")
                {
                    // A missing or unparsable size leaves 0, so the size falls back to 144. So
                    // does an out-of-range value such as 1000, while 64 is kept.
                    int.TryParse(req.QueryString["size"], out var size);
                    var png = _host.GetIconPng(id, size is >= 16 and <= 512 ? size : 144,
                                               req.QueryString["style"] == "running");
                    if (png == null) { await WriteJsonAsync(ctx, 404, new { error = "pas d'image" }); return; }
                    // PNG bytes are written directly instead of through WriteJsonAsync, with their
                    // own content type and length.
                    ctx.Response.StatusCode = 200;
                    ctx.Response.ContentType = "image/png";
                    ctx.Response.ContentLength64 = png.Length;
                    await ctx.Response.OutputStream.WriteAsync(png);
                    ctx.Response.Close();
                    return;
                }

                // A GET with any action other than icon skips this block and ends in the final
                // 404.
                if (post)
                {
                    StreamDeckResult result;
                    switch (action)
                    {
                        case "play":
                            result = await _host.PlayAsync(id);
                            break;
                        case "map":
                            // A missing or invalid i query value gives index 0.
                            int.TryParse(req.QueryString["i"], out var index);
                            result = _host.OpenMap(id, index);
                            break;
                        case "store":
                            result = _host.OpenStore(id);
                            break;
                        case "trainer":
                            result = _host.LaunchTrainer(id);
                            break;
                        default:
                            await WriteJsonAsync(ctx, 404, new { error = "action inconnue" });
                            return;
                    }
                    // A failed action still returns the full result as its body, with status 409.
                    await WriteJsonAsync(ctx, result.Ok ? 200 : 409, result);
                    return;
                }
            }

            await WriteJsonAsync(ctx, 404, new { error = "route inconnue" });
        }
        catch (Exception ex)
        {
            // Writing the error can itself fail if the response was already closed, so that
            // failure is swallowed.
            try { await WriteJsonAsync(ctx, 500, new { error = ex.Message }); } catch (Exception) { }
        }
    }

    /// <summary>Seul le plugin Stream Deck (processus local) passe ici : il se
    /// reconnaît à l'en-tête X-DGL et au refus de toute origine de navigateur.</summary>
    private bool IsTrusted(HttpListenerRequest req)
    {
        if (!IPAddress.IsLoopback(req.RemoteEndPoint.Address)) return false;
        if (req.Headers["Origin"] != null) return false;          // jamais une page web
        if (req.Headers["X-DGL"] != "1") return false;            // jamais un outil tiers
        // The port is stripped, so "localhost:48615" gives "localhost". A missing Host header
        // gives an empty string, which is refused.
        var host = (req.Headers["Host"] ?? "").Split(':')[0];
        return host is "127.0.0.1" or "localhost";
    }

    private static async Task WriteJsonAsync(HttpListenerContext ctx, int status, object body)
    {
        // ContentLength64 uses the UTF-8 byte count, not the string length, because accented text
        // such as "refusé" takes more bytes than characters.
        var bytes = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(body, Json));
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = "application/json; charset=utf-8";
        ctx.Response.ContentLength64 = bytes.Length;
        await ctx.Response.OutputStream.WriteAsync(bytes);
        ctx.Response.Close();
    }
}
