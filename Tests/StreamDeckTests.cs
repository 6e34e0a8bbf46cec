/*
 * Starts the Stream Deck HTTP API on a local port over a loaded MainViewModel and calls it the way
 * a client would, sending the X-DGL header on every request. It checks the game list and its sorts
 * and a real launch. It also checks the refusals, which come back as 409 with a localized message,
 * an unknown action, and a client without the header.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Launcher.Localization;
using Launcher.Services;
using Launcher.ViewModels;
using Shared;
using Shared.StreamDeck;
using Xunit;

namespace Tests;

public class StreamDeckTests
{
    [Fact]
    public async Task ApiServesTheLibraryAndItsActions()
    {
        string folder = TestHome.NewFolder("game");
        string exe = TestHome.Script(folder, "quake.sh", Path.Combine(folder, "quake-ran"));
        MainViewModel main = await TestHome.LoadMainAsync(
        [
            new GameEntry { Name = "quake", ExePath = exe, LastPlayedUtc = new DateTime(2020, 1, 1) },
            new GameEntry { Name = "Zelda", LastPlayedUtc = new DateTime(2024, 1, 1), MapLinks = [new() { Site = "MapGenie", Url = "https://maps/zelda" }] },
            new GameEntry { Name = "Doom", Arguments = "-applaunch 2280", TrainerPath = Path.Combine(folder, "gone.exe") },
        ]);
        using var server = new StreamDeckApiServer(new StreamDeckHost(main, new SynchronizationContext()));
        // Start chooses the port and returns it.
        int port = server.Start();
        using var http = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}") };
        http.DefaultRequestHeaders.Add("X-DGL", "1");

        JsonElement ping = await http.GetFromJsonAsync<JsonElement>("/api/ping");
        Assert.Equal("1.0.0", ping.GetProperty("version").GetString());

        var byName = (await http.GetFromJsonAsync<JsonElement[]>("/api/games"))!;
        // Name order ignores case: quake sorts between Doom and Zelda.
        Assert.Equal(["Doom", "quake", "Zelda"], byName.Select(g => g.GetProperty("name").GetString()));
        Assert.True(byName[0].GetProperty("hasStore").GetBoolean());
        // Doom has a trainer path, but the file does not exist, so hasTrainer is false. Its
        // -applaunch argument is what gives hasStore.
        Assert.False(byName[0].GetProperty("hasTrainer").GetBoolean());
        Assert.True(byName[1].GetProperty("installed").GetBoolean());
        var recent = (await http.GetFromJsonAsync<JsonElement[]>("/api/games?sort=recent"))!;
        // Recent sorts by last-played date, newest first, with Doom, never played, last.
        Assert.Equal(["Zelda", "quake", "Doom"], recent.Select(g => g.GetProperty("name").GetString()));
        string Id(string name) => byName.Single(g => g.GetProperty("name").GetString() == name).GetProperty("id").GetString()!;
        // Ids stay the same between two list requests.
        Assert.Equal(Id("quake"), (await http.GetFromJsonAsync<JsonElement[]>("/api/games"))![1].GetProperty("id").GetString());

        HttpResponseMessage play = await http.PostAsync($"/api/games/{Id("quake")}/play", null);
        Assert.Equal(HttpStatusCode.OK, play.StatusCode);
        await TestHome.WaitForFileAsync(Path.Combine(folder, "quake-ran"));
        // Playing through the API also records the launch time in games.json.
        await TestHome.WaitForLibraryAsync(g => g.Single(e => e.Name == "quake").LastPlayedUtc > DateTime.UtcNow.AddMinutes(-1));

        async Task Refused(string path, string message)
        {
            HttpResponseMessage response = await http.PostAsync(path, null);
            Assert.Equal(HttpStatusCode.Conflict, response.StatusCode);
            Assert.Equal(message, (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("message").GetString());
        }
        await Refused($"/api/games/{Id("Zelda")}/map?i=1", Strings.Instance.MapSearchNoneFound);
        // Zelda has no -applaunch argument, so there is no store page to open.
        await Refused($"/api/games/{Id("Zelda")}/store", Strings.Instance.StreamDeckNoSteamStore);
        await Refused($"/api/games/{Id("Doom")}/trainer", Strings.Instance.StreamDeckNoTrainer);
        await Refused("/api/games/0000000000000000/play", Strings.Instance.StreamDeckUnknownGame);

        // An action name the API does not know returns 404, not 409.
        Assert.Equal(HttpStatusCode.NotFound, (await http.PostAsync($"/api/games/{Id("Zelda")}/dance", null)).StatusCode);
        using var stranger = new HttpClient();
        // A client without the X-DGL header is refused with 403.
        Assert.Equal(HttpStatusCode.Forbidden, (await stranger.GetAsync($"http://127.0.0.1:{port}/api/ping")).StatusCode);
    }
}
