/*
 * Tests the Steam import, store enrichment, playtime and friends sync, and the profile display
 * against the local web server, using the accounts and keys it knows. SteamGame builds library
 * games that are identified as Steam titles only by their -applaunch argument. The import and
 * enrichment view models are built directly on a SteamApiClient. Sync and profile go through
 * MainViewModel, loaded with the key and id in AppSettings.
 */
using Launcher.Localization;
using Launcher.Services;
using Launcher.ViewModels;
using Shared;
using Xunit;

namespace Tests;

public class SteamTests
{
    private const string Me = "76561190000000001";

    private static GameEntry SteamGame(string name, int appId, string description = "") =>
        new() { Name = name, Arguments = $"-applaunch {appId}", Categories = ["Steam"], Description = description };

    [Fact]
    public async Task ImportOffersOnlyOwnedGamesNotInTheLibrary()
    {
        MainViewModel main = await TestHome.LoadMainAsync([SteamGame("Half-Life 2", 220)],
            new AppSettings { SteamApiKey = "TESTKEY", SteamId64 = Me });
        var import = new SteamImportViewModel(new SteamApiClient(TestHome.Web.BaseUrl, TestHome.Web.BaseUrl),
            main.Settings.SteamApiKey, main.Settings.SteamId64, main.AllGameModels);
        List<GameEntry>? imported = null;
        import.ImportRequested += (_, games) => imported = games;

        // Only app 70 gets images on the server, so only the first imported game can have a cover
        // and a banner.
        TestHome.SteamImages(70, "library_600x900.jpg", "library_hero.jpg");

        await import.ScanAsync();
        Assert.Equal(["Half-Life", "Portal"], import.Results.Select(r => r.Name));
        await import.ImportCommand.ExecuteAsync(null);

        Assert.Equal(2, imported!.Count);
        GameEntry game = imported[0];
        Assert.Equal("-applaunch 70", game.Arguments);
        Assert.Equal(["Steam"], game.Categories);
        Assert.Equal(600, game.SteamPlaytimeMinutes);
        // The cover is downloaded into the data folder under a name built from the app id.
        Assert.Equal(Path.Combine(DataLocationService.DataRoot, "icons", "steam_70_cover.jpg"), game.IconPath);
        // 1,000 bytes is the size SteamImages writes, so the banner is the file the server sent.
        Assert.Equal(1000, new FileInfo(game.BannerPath).Length);
        // The second game has no images on the server and keeps empty paths instead of failing the
        // import.
        Assert.Equal(("", ""), (imported[1].IconPath, imported[1].BannerPath));
    }

    [Fact]
    public async Task WrongKeyIsRefusedAndShownAsAFailedImport()
    {
        var import = new SteamImportViewModel(new SteamApiClient(TestHome.Web.BaseUrl, TestHome.Web.BaseUrl), "WRONG", Me, []);
        await import.ScanAsync();
        Assert.Empty(import.Results);
        // The server refuses the WRONG key, and the HTTP status appears in the status text.
        Assert.Contains("403", import.StatusText);
    }

    [Fact]
    public async Task EnrichFillsStoreDetailsAndMapsGenresOntoKnownCategories()
    {
        GameEntry hl2 = SteamGame("Half-Life 2", 220);
        hl2.SupportsWindows = false;
        GameEntry portal = SteamGame("Portal", 400, "Mine");
        var enrich = new SteamEnrichViewModel(new SteamApiClient(TestHome.Web.BaseUrl, TestHome.Web.BaseUrl), [hl2, portal], ["action", "Steam"]);
        int applied = 0;
        enrich.Applied += (_, _) => applied++;

        await enrich.ScanAsync();
        Assert.Equal(2, enrich.Results.Count);
        // Portal's own description is kept, which leaves only images to change, hence the
        // images-only preview.
        Assert.Equal(Strings.Instance.SteamEnrichImagesOnlyLabel, enrich.Results[1].PreviewText);
        await enrich.ApplyCommand.ExecuteAsync(null);

        Assert.Equal("Gordon is back.", hl2.Description);
        Assert.Equal("Valve", hl2.Developer);
        Assert.Equal("16 Nov, 2004", hl2.ReleaseDate);
        // The store's text date is kept as written and is also parsed into a UTC date.
        Assert.Equal(new DateTime(2004, 11, 16, 0, 0, 0, DateTimeKind.Utc), hl2.ReleaseDateUtc);
        Assert.True(hl2.SupportsWindows);
        Assert.False(hl2.SupportsMac);
        Assert.True(hl2.SupportsLinux);
        // Steam stays. A genre matching the known category is stored with that category's
        // spelling, "action", and Shooter, which is not yet known, is appended.
        Assert.Equal(["Steam", "action", "Shooter"], hl2.Categories);
        Assert.Equal("Mine", portal.Description);
        // Applied fires once for the whole apply, not once per game.
        Assert.Equal(1, applied);
    }

    [Fact]
    public async Task SyncPlaytimeUpdatesMatchingGamesAndSaves()
    {
        MainViewModel main = await TestHome.LoadMainAsync([SteamGame("Half-Life 2", 220), SteamGame("Other", 12345)],
            new AppSettings { SteamApiKey = "TESTKEY", SteamId64 = Me });

        await main.Settings.SyncPlaytimeCommand.ExecuteAsync(null);

        // Only app 220 matches an owned game, so one game is reported as synced.
        Assert.Equal(string.Format(Strings.Instance.SteamSyncSuccessFormat, 1), main.Settings.SteamSyncStatusText);
        var saved = await TestHome.WaitForLibraryAsync(g => g[0].SteamPlaytimeMinutes == 135);
        Assert.Null(saved[1].SteamPlaytimeMinutes);
    }

    [Fact]
    public async Task SyncFriendsFillsWhoOwnsEachGame()
    {
        MainViewModel main = await TestHome.LoadMainAsync([SteamGame("Half-Life 2", 220), SteamGame("Portal", 400)],
            new AppSettings { SteamApiKey = "TESTKEY", SteamId64 = Me });

        await main.Settings.SyncFriendsCommand.ExecuteAsync(null);

        Assert.Equal(string.Format(Strings.Instance.FriendsSyncSuccessFormat, 2, 2), main.Settings.FriendsSyncStatusText);
        var saved = await TestHome.WaitForLibraryAsync(g => g[0].FriendsWhoOwn.Count == 1);
        Assert.Equal("Alice", saved[0].FriendsWhoOwn[0].PersonaName);
        Assert.EndsWith("76561190000000002.jpg", saved[0].FriendsWhoOwn[0].AvatarUrl);
        // Portal gets an empty list, not an error, when no friend owns it.
        Assert.Empty(saved[1].FriendsWhoOwn);
    }

    [Fact]
    public async Task SyncFriendsReportsAPrivateListAndMissingCredentials()
    {
        MainViewModel main = await TestHome.LoadMainAsync([], new AppSettings { SteamApiKey = "BOBKEY", SteamId64 = "76561190000000003" });
        await main.Settings.SyncFriendsCommand.ExecuteAsync(null);
        // This account's friend list is private, and the sync reports that with its own message.
        Assert.Equal(Strings.Instance.FriendsSyncPrivateList, main.Settings.FriendsSyncStatusText);

        // A key made only of whitespace counts as missing for both syncs.
        main.Settings.SteamApiKey = " ";
        await main.Settings.SyncFriendsCommand.ExecuteAsync(null);
        await main.Settings.SyncPlaytimeCommand.ExecuteAsync(null);
        Assert.Equal(Strings.Instance.SteamIntegrationStatusMissingKey, main.Settings.FriendsSyncStatusText);
        Assert.Equal(Strings.Instance.SteamIntegrationStatusMissingKey, main.Settings.SteamSyncStatusText);
    }

    [Fact]
    public async Task LoadShowsTheSteamProfile()
    {
        MainViewModel main = await TestHome.LoadMainAsync([], new AppSettings { SteamApiKey = "TESTKEY", SteamId64 = Me });
        // The profile loads in the background after LoadAsync, so the test waits for IsLoaded.
        await TestHome.WaitUntilAsync(() => main.SteamProfile.IsLoaded);
        Assert.Equal("Raldavio", main.SteamProfile.PersonaName);
        Assert.Equal(Strings.Instance.SteamStatusOnline, main.SteamProfile.StatusText);
        Assert.Equal("#57C25E", main.SteamProfile.StatusDotHex);

        main = await TestHome.LoadMainAsync([], new AppSettings { SteamApiKey = "TESTKEY", SteamId64 = "76561190000000002" });
        await TestHome.WaitUntilAsync(() => main.SteamProfile.IsLoaded);
        Assert.Equal(string.Format(Strings.Instance.SteamStatusInGameFormat, "Portal"), main.SteamProfile.StatusText);
    }
}
