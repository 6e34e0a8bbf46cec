// STAND-IN: not Logitech G HUB. A plain local replacement for the G HUB program's agent, so the
// GHubSdk's RPC calls can run without G HUB: a WebSocket server on ws://127.0.0.1:9010
// (subprotocol "json") that answers the verbs and paths the SDK sends, working on the settings.db
// that GHubPaths.SettingsDbPath names. When that file does not exist it is created from a seed
// JSON file (profiles, applications, cards, active profile, devices), as G HUB itself would.
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json.Nodes;
using GHubSdk;
using Microsoft.Data.Sqlite;

namespace Stubs;

public sealed class GHubAgentStandIn : IDisposable
{
    private const string ActiveKey = "profiles/auto_switching/s_last_used_profile";

    private readonly HttpListener _listener = new();
    private readonly JsonArray _devices;
    private readonly string _connectionString = new SqliteConnectionStringBuilder { DataSource = GHubPaths.SettingsDbPath, Pooling = false }.ToString();

    private GHubAgentStandIn(string seedFile)
    {
        JsonNode seed = JsonNode.Parse(File.ReadAllText(seedFile))!;
        _devices = seed["devices"]?.AsArray() ?? [];
        if (!File.Exists(GHubPaths.SettingsDbPath)) CreateSettingsDb(seed);
        _listener.Prefixes.Add("http://127.0.0.1:9010/");
    }

    public static GHubAgentStandIn Start(string seedFile)
    {
        var agent = new GHubAgentStandIn(seedFile);
        agent._listener.Start();
        _ = Task.Run(agent.LoopAsync);
        return agent;
    }

    /// <summary>dotnet run --project stubs/GHubAgentStandIn -- [seed file]</summary>
    public static void Main(string[] args)
    {
        string seed = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "seed.json");
        using GHubAgentStandIn agent = Start(seed);
        Console.WriteLine($"G HUB agent stand-in on ws://127.0.0.1:9010 over {GHubPaths.SettingsDbPath}; Ctrl+C stops it.");
        Thread.Sleep(Timeout.Infinite);
    }

    public void Dispose() => _listener.Close();

    /// <summary>One row in table data whose column file holds the whole configuration as JSON.</summary>
    private void CreateSettingsDb(JsonNode seed)
    {
        var root = new JsonObject
        {
            ["profiles"] = new JsonObject { ["profiles"] = seed["profiles"]?.DeepClone() ?? new JsonArray() },
            ["applications"] = new JsonObject { ["applications"] = seed["applications"]?.DeepClone() ?? new JsonArray() },
            ["cards"] = new JsonObject { ["cards"] = seed["cards"]?.DeepClone() ?? new JsonArray() },
            [ActiveKey] = seed["activeProfile"]?.DeepClone(),
        };
        Directory.CreateDirectory(Path.GetDirectoryName(GHubPaths.SettingsDbPath)!);
        using var connection = new SqliteConnection(_connectionString);
        connection.Open();
        using SqliteCommand create = connection.CreateCommand();
        create.CommandText = "CREATE TABLE data (_id INTEGER PRIMARY KEY, _date_created TEXT, file BLOB);";
        create.ExecuteNonQuery();
        using SqliteCommand insert = connection.CreateCommand();
        insert.CommandText = "INSERT INTO data (_id, _date_created, file) VALUES (1, $created, $file);";
        insert.Parameters.AddWithValue("$created", DateTime.UtcNow.ToString("O"));
        insert.Parameters.AddWithValue("$file", Encoding.UTF8.GetBytes(root.ToJsonString()));
        insert.ExecuteNonQuery();
    }

    private JsonObject ReadRoot()
    {
        using var connection = new SqliteConnection(_connectionString);
        connection.Open();
        using SqliteCommand read = connection.CreateCommand();
        read.CommandText = "SELECT file FROM data ORDER BY _id LIMIT 1;";
        object value = read.ExecuteScalar()!;
        return JsonNode.Parse(value is byte[] bytes ? Encoding.UTF8.GetString(bytes) : (string)value)!.AsObject();
    }

    private void WriteRoot(JsonObject root)
    {
        using var connection = new SqliteConnection(_connectionString);
        connection.Open();
        using SqliteCommand write = connection.CreateCommand();
        write.CommandText = "UPDATE data SET file = $file WHERE _id = (SELECT _id FROM data ORDER BY _id LIMIT 1);";
        write.Parameters.AddWithValue("$file", Encoding.UTF8.GetBytes(root.ToJsonString()));
        write.ExecuteNonQuery();
    }

    private async Task LoopAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => ServeAsync(ctx));
        }
    }

    private async Task ServeAsync(HttpListenerContext ctx)
    {
        if (!ctx.Request.IsWebSocketRequest)
        {
            ctx.Response.StatusCode = 400;
            ctx.Response.Close();
            return;
        }

        using WebSocket socket = (await ctx.AcceptWebSocketAsync("json")).WebSocket;
        var buffer = new byte[16384];
        try
        {
            while (socket.State == WebSocketState.Open)
            {
                using var message = new MemoryStream();
                WebSocketReceiveResult received;
                do
                {
                    received = await socket.ReceiveAsync(buffer, CancellationToken.None);
                    if (received.MessageType == WebSocketMessageType.Close)
                    {
                        await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
                        return;
                    }
                    message.Write(buffer, 0, received.Count);
                }
                while (!received.EndOfMessage);

                JsonObject request = JsonNode.Parse(message.ToArray())!.AsObject();
                byte[] reply = Encoding.UTF8.GetBytes(Answer(request).ToJsonString());
                await socket.SendAsync(reply, WebSocketMessageType.Text, endOfMessage: true, CancellationToken.None);
            }
        }
        catch (WebSocketException)
        {
            // The client went away without closing.
        }
    }

    /// <summary>The reply envelope: msgId, path, verb, result (code, what) and payload.</summary>
    private JsonObject Answer(JsonObject request)
    {
        string path = request["path"]?.GetValue<string>() ?? "";
        string verb = request["verb"]?.GetValue<string>() ?? "";
        JsonNode? payload = request["payload"];
        (string code, string? what, JsonNode? answer) = (verb, path) switch
        {
            ("GET", "/profile/active") => ("SUCCESS", null, new JsonObject { ["id"] = ReadRoot()[ActiveKey]?.DeepClone() }),
            ("SET", "/profile/active") => SetActive(payload?["id"]?.GetValue<string>()),
            ("SET", "/card") => SetCard(payload as JsonObject),
            ("GET", "/devices/list") => ("SUCCESS", null, new JsonObject { ["deviceInfos"] = _devices.DeepClone() }),
            _ => ("NO_SUCH_PATH", $"{verb} {path} is not served by this stand-in", null),
        };

        var reply = new JsonObject
        {
            ["msgId"] = Guid.NewGuid().ToString(),
            ["path"] = path,
            ["verb"] = verb,
            ["result"] = new JsonObject { ["code"] = code, ["what"] = what },
        };
        if (answer is not null) reply["payload"] = answer;
        return reply;
    }

    private (string, string?, JsonNode?) SetActive(string? id)
    {
        JsonObject root = ReadRoot();
        bool known = root["profiles"]?["profiles"] is JsonArray profiles
                     && profiles.OfType<JsonObject>().Any(p => p["id"]?.GetValue<string>() == id);
        if (!known) return ("INVALID_ARG", $"no profile with id {id}", null);
        root[ActiveKey] = id;
        WriteRoot(root);
        return ("SUCCESS", null, new JsonObject { ["id"] = id });
    }

    /// <summary>Inserts the card, or replaces the card with the same id.</summary>
    private (string, string?, JsonNode?) SetCard(JsonObject? card)
    {
        string? id = card?["id"]?.GetValue<string>();
        if (card is null || string.IsNullOrEmpty(id)) return ("INVALID_ARG", "a card needs an id", null);
        JsonObject root = ReadRoot();
        JsonArray cards = root["cards"]?["cards"] as JsonArray ?? throw new InvalidOperationException("no cards list");
        int index = cards.Select((c, i) => (c, i)).FirstOrDefault(x => x.c?["id"]?.GetValue<string>() == id, (null, -1)).i;
        if (index >= 0) cards[index] = card.DeepClone();
        else cards.Add(card.DeepClone());
        WriteRoot(root);
        return ("SUCCESS", null, card.DeepClone());
    }
}
