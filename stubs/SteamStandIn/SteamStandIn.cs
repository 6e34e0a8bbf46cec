// STAND-IN: not Steam. A small local replacement for Steam's Web API (api.steampowered.com), store
// (store.steampowered.com) and image server (cdn.cloudflare.steamstatic.com), for running and
// testing the launcher without Steam. It answers only the routes the launcher calls, computing each
// answer from a data file of accounts and store apps, and serves plain files (images under
// steam/apps/<id>/, sitemaps, an update manifest) from the folder "files" beside that data file.
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Stubs;

public sealed class SteamStandIn : IDisposable
{
    public sealed record Account(string Key, string SteamId, string Persona, int State, string? Game, bool Private,
        List<OwnedGame> Owned, List<string> Friends);
    public sealed record OwnedGame(long AppId, string Name, int Minutes);
    public sealed record StoreApp(long AppId, string Name, string Description, List<string> Developers, string Date,
        bool Windows, bool Mac, bool Linux, List<string> Genres);
    public sealed record Data(List<Account> Accounts, List<StoreApp> Apps);

    private readonly HttpListener _listener = new();
    private readonly Data _data;
    private readonly string _filesRoot;

    /// <summary>http://127.0.0.1:port, the base for the Web API, the store and the image server.</summary>
    public string BaseUrl { get; }

    private SteamStandIn(int port, string dataFile)
    {
        _data = JsonSerializer.Deserialize<Data>(File.ReadAllText(dataFile), new JsonSerializerOptions(JsonSerializerDefaults.Web))!;
        _filesRoot = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(dataFile))!, "files"));
        BaseUrl = $"http://127.0.0.1:{port}";
        _listener.Prefixes.Add(BaseUrl + "/");
    }

    public static SteamStandIn Start(int port, string dataFile)
    {
        var standIn = new SteamStandIn(port, dataFile);
        standIn._listener.Start();
        _ = Task.Run(standIn.LoopAsync);
        return standIn;
    }

    /// <summary>dotnet run --project stubs/SteamStandIn -- [port] [data file]</summary>
    public static void Main(string[] args)
    {
        int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
        string data = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "data", "steam.json");
        using SteamStandIn standIn = Start(port, data);
        Console.WriteLine($"Steam stand-in on {standIn.BaseUrl} (data: {data}); Ctrl+C stops it.");
        Thread.Sleep(Timeout.Infinite);
    }

    public void Dispose() => _listener.Close();

    private async Task LoopAsync()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext ctx;
            try { ctx = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            _ = Task.Run(() => Handle(ctx));
        }
    }

    private void Handle(HttpListenerContext ctx)
    {
        try
        {
            var q = ctx.Request.QueryString;
            string path = ctx.Request.Url!.AbsolutePath.TrimEnd('/');
            if (path == "/api/appdetails")
            {
                Reply(ctx, 200, AppDetails(q["appids"] ?? ""));
                return;
            }
            if (path == "/api/storesearch")
            {
                string term = q["term"] ?? "";
                Reply(ctx, 200, new JsonObject
                {
                    ["items"] = new JsonArray(_data.Apps.Where(a => a.Name.Contains(term, StringComparison.OrdinalIgnoreCase))
                        .Select(a => (JsonNode)new JsonObject { ["type"] = "app", ["name"] = a.Name, ["id"] = a.AppId }).ToArray()),
                });
                return;
            }
            if (path.StartsWith("/IPlayerService/") || path.StartsWith("/ISteamUser/"))
            {
                // Steam refuses an unknown Web API key with 403 Forbidden.
                if (!_data.Accounts.Any(a => a.Key == q["key"])) { Reply(ctx, 403, "Forbidden"); return; }
                Account? account = _data.Accounts.FirstOrDefault(a => a.SteamId == q["steamid"]);
                switch (path)
                {
                    // Only the v1 spelling of each method is routed here, whereas Steam also
                    // accepts zero-padded versions such as v0001; those fall through to the file
                    // lookup and get 404.
                    case "/IPlayerService/GetOwnedGames/v1":
                        Reply(ctx, 200, OwnedGames(account));
                        return;
                    case "/ISteamUser/GetPlayerSummaries/v2":
                        Reply(ctx, 200, Summaries((q["steamids"] ?? "").Split(',')));
                        return;
                    case "/ISteamUser/GetFriendList/v1":
                        // A private friend list is answered 401 Unauthorized.
                        if (account is null || account.Private) { Reply(ctx, 401, "Unauthorized"); return; }
                        // Friends here lack Steam's friend_since time, and the relationship
                        // argument is never read.
                        Reply(ctx, 200, new JsonObject
                        {
                            ["friendslist"] = new JsonObject
                            {
                                ["friends"] = new JsonArray(account.Friends
                                    .Select(f => (JsonNode)new JsonObject { ["steamid"] = f, ["relationship"] = "friend" }).ToArray()),
                            },
                        });
                        return;
                }
            }
            ServeFile(ctx, path);
        }
        catch (Exception ex)
        {
            Reply(ctx, 500, ex.Message);
        }
    }

    /// <summary>A private library answers an empty "response", as Steam does.</summary>
    private static JsonObject OwnedGames(Account? account)
    {
        var response = new JsonObject();
        if (account is { Private: false })
        {
            // Names are always included and include_appinfo is ignored, whereas Steam adds game
            // names only when include_appinfo is set.
            response["game_count"] = account.Owned.Count;
            response["games"] = new JsonArray(account.Owned.Select(g => (JsonNode)new JsonObject
            {
                ["appid"] = g.AppId,
                ["name"] = g.Name,
                ["playtime_forever"] = g.Minutes,
            }).ToArray());
        }
        return new JsonObject { ["response"] = response };
    }

    /// <summary>Accounts not in the data are left out; avatars are files this stand-in serves.</summary>
    private JsonObject Summaries(IEnumerable<string> ids)
    {
        var players = new JsonArray();
        foreach (Account a in ids.Select(id => _data.Accounts.FirstOrDefault(a => a.SteamId == id)).OfType<Account>())
        {
            var player = new JsonObject
            {
                ["steamid"] = a.SteamId,
                ["personaname"] = a.Persona,
                ["personastate"] = a.State,
                ["avatar"] = $"{BaseUrl}/avatars/{a.SteamId}.jpg",
                ["avatarmedium"] = $"{BaseUrl}/avatars/{a.SteamId}_medium.jpg",
                ["avatarfull"] = $"{BaseUrl}/avatars/{a.SteamId}_full.jpg",
            };
            if (a.Game is not null) player["gameextrainfo"] = a.Game;
            players.Add(player);
        }
        return new JsonObject { ["response"] = new JsonObject { ["players"] = players } };
    }

    private JsonObject AppDetails(string appId)
    {
        StoreApp? app = _data.Apps.FirstOrDefault(a => a.AppId.ToString() == appId);
        if (app is null) return new JsonObject { [appId] = new JsonObject { ["success"] = false } };
        // Steam always gives a header_image URL for a found app, while here it is null unless
        // header.jpg exists under files; coming_soon is also fixed at false, where Steam sets it
        // for unreleased apps.
        string header = $"steam/apps/{appId}/header.jpg";
        return new JsonObject
        {
            [appId] = new JsonObject
            {
                ["success"] = true,
                ["data"] = new JsonObject
                {
                    ["steam_appid"] = app.AppId,
                    ["name"] = app.Name,
                    ["header_image"] = File.Exists(Path.Combine(_filesRoot, header)) ? $"{BaseUrl}/{header}" : null,
                    ["short_description"] = app.Description,
                    ["developers"] = new JsonArray(app.Developers.Select(d => (JsonNode)JsonValue.Create(d)!).ToArray()),
                    ["release_date"] = new JsonObject { ["coming_soon"] = false, ["date"] = app.Date },
                    ["platforms"] = new JsonObject { ["windows"] = app.Windows, ["mac"] = app.Mac, ["linux"] = app.Linux },
                    ["genres"] = new JsonArray(app.Genres.Select((g, i) => (JsonNode)new JsonObject
                    {
                        // Genre ids here are positions counted from 1, whereas Steam gives each
                        // genre its own fixed id whatever its order.
                        ["id"] = (i + 1).ToString(),
                        ["description"] = g,
                    }).ToArray()),
                },
            },
        };
    }

    /// <summary>Any other GET is a file under "files"; nothing outside that folder is served.</summary>
    private void ServeFile(HttpListenerContext ctx, string path)
    {
        string file = Path.GetFullPath(Path.Combine(_filesRoot, Uri.UnescapeDataString(path).TrimStart('/')));
        if (!file.StartsWith(_filesRoot + Path.DirectorySeparatorChar) || !File.Exists(file))
        {
            Reply(ctx, 404, "Not Found");
            return;
        }
        byte[] bytes = File.ReadAllBytes(file);
        // No Content-Type is set, whereas Steam's image server labels its JPEG files image/jpeg.
        ctx.Response.StatusCode = 200;
        ctx.Response.ContentLength64 = bytes.Length;
        ctx.Response.OutputStream.Write(bytes);
        ctx.Response.Close();
    }

    private static void Reply(HttpListenerContext ctx, int status, object body)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(body is JsonNode node ? node.ToJsonString() : body.ToString()!);
        ctx.Response.StatusCode = status;
        ctx.Response.ContentType = body is JsonNode ? "application/json; charset=utf-8" : "text/plain";
        ctx.Response.ContentLength64 = bytes.Length;
        ctx.Response.OutputStream.Write(bytes);
        ctx.Response.Close();
    }
}
