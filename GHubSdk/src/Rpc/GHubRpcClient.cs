/*
 * Sends one JSON request at a time over a single WebSocket and waits for the message that answers
 * it. A request is an object with path, verb and an optional payload. Incoming messages are then
 * read and parsed, and skipped until one carries a msgId plus the same path and verb. ConnectAsync
 * must succeed before SendAsync, and DisposeAsync closes and releases the socket.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace GHubSdk.Rpc;

public sealed record GHubRpcResponse(string ResultCode, string? ResultWhat, JsonNode? Payload)
{
    /// <summary>
    /// Only the exact code "SUCCESS" counts as success; a reply without a result code gets
    /// "UNKNOWN" and so fails this check.
    /// </summary>
    public bool IsSuccess => ResultCode == "SUCCESS";
}

// Client WebSocket minimal pour l'API RPC locale de Logitech G HUB (ws://127.0.0.1:9010,
// sous-protocole "json").
public sealed class GHubRpcClient : IAsyncDisposable
{
    private static readonly Uri Endpoint = new("ws://127.0.0.1:9010");
    private readonly ClientWebSocket _socket = new();

    public async Task ConnectAsync(TimeSpan timeout)
    {
        // The subprotocol has to be registered before ConnectAsync, since socket options can no
        // longer be changed once the handshake has started.
        _socket.Options.AddSubProtocol("json");
        using var cts = new CancellationTokenSource(timeout);
        await _socket.ConnectAsync(Endpoint, cts.Token);
    }

    public async Task<GHubRpcResponse> SendAsync(string path, string verb, JsonNode? payload, TimeSpan timeout)
    {
        JsonObject message = new()
        {
            ["path"] = path,
            ["verb"] = verb,
        };
        // When there is no payload, the key is left out entirely rather than sent as a JSON null.
        if (payload != null) message["payload"] = payload;

        byte[] outBytes = Encoding.UTF8.GetBytes(message.ToJsonString());

        using var sendCts = new CancellationTokenSource(timeout);
        await _socket.SendAsync(outBytes, WebSocketMessageType.Text, endOfMessage: true, sendCts.Token);

        // Le WebSocket peut aussi recevoir des messages non sollicités (événements G HUB) :
        // on boucle en filtrant sur path/verb jusqu'à trouver la réponse.
        byte[] buffer = new byte[16384];
        // One timeout covers the whole wait, including skipped messages: with 5 s, an unrelated
        // event at 2 s leaves about 3 s for the next receive.
        DateTime deadline = DateTime.UtcNow + timeout;
        while (DateTime.UtcNow < deadline)
        {
            // If the deadline passes during a receive, this token cancels it and the cancellation
            // exception propagates instead of the TimeoutException below.
            using var receiveCts = new CancellationTokenSource(deadline - DateTime.UtcNow);
            using MemoryStream messageStream = new();
            WebSocketReceiveResult wsResult;
            // A message may come in several frames; each read takes up to 16 KiB and appends it
            // until EndOfMessage.
            do
            {
                wsResult = await _socket.ReceiveAsync(buffer, receiveCts.Token);
                if (wsResult.MessageType == WebSocketMessageType.Close)
                    throw new IOException("G HUB a fermé la connexion WebSocket.");
                messageStream.Write(buffer, 0, wsResult.Count);
            }
            while (!wsResult.EndOfMessage);

            // GetBuffer can be larger than the data written, so only Length bytes are decoded.
            string raw = Encoding.UTF8.GetString(messageStream.GetBuffer(), 0, (int)messageStream.Length);
            // Valid JSON that is not an object gives a null envelope and is then skipped; text
            // that is not JSON at all throws from Parse.
            JsonObject? envelope = JsonNode.Parse(raw) as JsonObject;
            string? msgId = envelope?["msgId"]?.GetValue<string>();
            string? replyPath = envelope?["path"]?.GetValue<string>();
            string? replyVerb = envelope?["verb"]?.GetValue<string>();

            if (string.IsNullOrEmpty(msgId) || replyPath != path || replyVerb != verb)
                continue; // autre message (événement async ou réponse d'une autre commande)

            // A non-empty msgId means the envelope exists, so the null-forgiving operator holds
            // here.
            JsonNode? resultNode = envelope!["result"];
            string code = resultNode?["code"]?.GetValue<string>() ?? "UNKNOWN";
            string? what = resultNode?["what"]?.GetValue<string>();
            return new GHubRpcResponse(code, what, envelope["payload"]);
        }

        throw new TimeoutException($"Pas de réponse de G HUB pour {verb} {path} dans le délai imparti.");
    }

    public async ValueTask DisposeAsync()
    {
        try
        {
            // Closing is attempted only on an open socket, so disposing after a failed connect or
            // a server close still reaches Dispose.
            if (_socket.State == WebSocketState.Open)
                await _socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
        }
        catch
        {
            // On ne propage pas l'erreur de fermeture.
        }
        _socket.Dispose();
    }
}
