/*
 * Runs the game scanner over a Steam install that TestHome lays out under HOME. It then covers the
 * Steam import, the scan blacklist, and the map-site search done by the game editor and by the
 * bulk map scan. Map lookups go to the local web server at TestHome.Web, through the three site
 * addresses that Catalog gives. The scan test builds ScanResultsViewModel several times, each time
 * with the known game keys it should skip.
 */
using Launcher.Localization;
using Launcher.Services;
using Launcher.Services.GameScanning;
using Launcher.ViewModels;
using Shared;
using Xunit;

namespace Tests;

public class ScanAndMapTests
{
    /// <summary>MapGenie and Wand on the web stand-in; GameMappers has no sitemap there.</summary>
    private static MapSiteCatalog Catalog() => new(new Dictionary<string, string>
    {
        ["MapGenie"] = TestHome.Web.BaseUrl + "/maps/mapgenie",
        ["Wand"] = TestHome.Web.BaseUrl + "/maps/wand",
        ["GameMappers"] = TestHome.Web.BaseUrl + "/maps/gamemappers",
    });

    [Fact]
    public async Task ScanFindsSteamGamesAndHonoursLibraryAndBlacklist()
    {
        string steam = TestHome.Steam();
        var blacklist = new ScanBlacklistService();
        var scanService = new GameScanService([new SteamGameScanner()], blacklist);

        // No known keys are given, so every installed game is offered.
        var scan = new ScanResultsViewModel(scanService, blacklist, []);
        await scan.ScanAsync();
        // Half-Life 2's folder is reached through the ~/.steam/steam link and named again by libraryfolders.vdf.
        Assert.Equal(["Half-Life 2", "Portal 2"], scan.Results.Select(r => r.Name));

        // Half-Life 2 imported from the Steam account (no exe) is not offered again now it is installed.
        MainViewModel main = await TestHome.LoadMainAsync([]);
        var import = new SteamImportViewModel(new SteamApiClient(TestHome.Web.BaseUrl, TestHome.Web.BaseUrl), "TESTKEY", "76561190000000001", []);
        import.ImportRequested += (_, games) => main.AddGames(games);
        await import.ScanAsync();
        await import.ImportCommand.ExecuteAsync(null);
        await TestHome.WaitForLibraryAsync(g => g.Count == 3);
        scan = new ScanResultsViewModel(scanService, blacklist, main.KnownGameKeys);
        await scan.ScanAsync();
        ScanResultItemViewModel portal = Assert.Single(scan.Results);
        Assert.Equal("Portal 2", portal.Name);
        Assert.Equal("Steam", portal.Source);
        // Portal 2 is started through the Steam client with -applaunch and its app id, not through
        // a game executable. Its cover comes from librarycache.
        Assert.Equal(Path.Combine(steam, "steam.exe"), portal.ExePath);
        Assert.Equal("-applaunch 620", portal.Game.Arguments);
        Assert.EndsWith("620_library_600x900.jpg", portal.IconPath);

        List<GameEntry>? imported = null;
        scan.ImportRequested += (_, games) => imported = games;
        scan.ImportCommand.Execute(null);
        GameEntry entry = Assert.Single(imported!);
        Assert.Equal(["Steam"], entry.Categories);
        // The banner is the hero image found one folder deeper, under 620/abc.
        Assert.EndsWith("library_hero.jpg", entry.BannerPath);

        // A key made from upper-case arguments still hides Portal 2, so the case of the arguments
        // does not tell games apart.
        var known = new ScanResultsViewModel(scanService, blacklist, [.. main.KnownGameKeys, GameIdentity.Key(portal.ExePath, "-APPLAUNCH 620")]);
        await known.ScanAsync();
        Assert.Empty(known.Results);

        await scan.BlacklistCommand.ExecuteAsync(portal);
        Assert.Empty(scan.Results);
        // Blacklisting the same result a second time still leaves a single blacklist entry, as the
        // Single assertion below confirms.
        await scan.BlacklistCommand.ExecuteAsync(portal);
        await scan.ScanAsync();
        Assert.Empty(scan.Results);

        var list = new BlacklistViewModel(blacklist);
        await list.LoadAsync();
        BlacklistEntry listed = Assert.Single(list.Entries);
        Assert.Equal("Portal 2", listed.Name);
        await list.RemoveCommand.ExecuteAsync(listed);
        await scan.ScanAsync();
        // Once the entry is removed, the next scan offers Portal 2 again.
        Assert.Single(scan.Results);
        await list.LoadAsync();
        Assert.Equal(Strings.Instance.BlacklistEmptyMessage, list.StatusText);
    }

    [Fact]
    public async Task EditorSearchesMapsForANewGame()
    {
        var editor = new AddEditGameViewModel(null, [], [], Catalog()) { Name = "Elden Ring" };
        // Setting Name alone starts the map search, and the status reports two sites found.
        await TestHome.WaitUntilAsync(() => editor.MapSearchStatus == string.Format(Strings.Instance.MapSearchFoundFormat, 2));
        Assert.Equal("https://mapgenie.io/elden-ring", editor.MapGenieUrl);
        Assert.Equal("https://www.wand.com/games/elden-ring", editor.WandUrl);
        Assert.Equal("", editor.GameMappersUrl);

        var none = new AddEditGameViewModel(null, [], [], Catalog()) { Name = "Elden" };
        // The status checked is the one for the last name set.
        none.Name = "Unknown Game";
        await TestHome.WaitUntilAsync(() => none.MapSearchStatus == Strings.Instance.MapSearchNoneFound);
        Assert.Equal("", none.MapGenieUrl);
    }

    [Fact]
    public async Task MapScanAddsOnlyNewLinksOfSelectedGames()
    {
        var elden = new GameEntry { Name = "ELDEN RING", MapLinks = [new() { Site = "MapGenie", Url = "https://mine" }] };
        var hollow = new GameEntry { Name = "Hollow Knight" };
        var other = new GameEntry { Name = "Nothing" };
        var scan = new MapScanViewModel(Catalog(), [elden, hollow, other]);
        bool applied = false;
        scan.Applied += (_, _) => applied = true;

        await scan.ScanAsync();
        // There are two results: ELDEN RING, matched despite its capitals, and Hollow Knight.
        // Nothing has no map and is left out.
        Assert.Equal(2, scan.Results.Count);
        Assert.Equal("Wand", scan.Results[0].NewSitesSummary);
        // The MapGenie link already stored is reported separately from the new Wand link.
        Assert.Equal("MapGenie", scan.Results[0].AlreadySavedSummary);
        Assert.True(scan.Results[1].IsSelected);
        // Results start selected; unticking Hollow Knight keeps its links from being added.
        scan.Results[1].IsSelected = false;
        scan.ApplyCommand.Execute(null);

        Assert.True(applied);
        // The new Wand link is appended after the existing one, which is not replaced.
        Assert.Equal(["https://mine", "https://www.wand.com/games/elden-ring"], elden.MapLinks.Select(l => l.Url));
        Assert.Empty(hollow.MapLinks);
    }
}
