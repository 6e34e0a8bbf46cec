/*
 * Tests the launch service, the trainer file manager, the game editor's validation, Steam art
 * lookup, moving the data folder and the G13 bridge. The tests work on temporary folders and
 * scripts made by TestHome. Strings.Instance is shared, so a test that switches to "en" switches
 * back to "fr" at its end.
 */
using GHubSdk;
using Launcher.Localization;
using Launcher.Services;
using Launcher.Services.GameScanning;
using Launcher.ViewModels;
using Shared;
using Xunit;

namespace Tests;

public class LaunchAndLibraryTests
{
    [Fact]
    public async Task MissingExeWithSteamIdTakesTheSteamInstallBranch()
    {
        // French is set because the assertion below compares against the literal French prefix of
        // the message.
        Strings.Instance.Language = "fr";
        var service = new GameLaunchService(new GHubClient(), new G13BridgeService(TestHome.NewFolder("g13")));
        // The exe path does not exist and the arguments carry a Steam app id (620), so the launch
        // reports the game as not installed instead of reporting the missing exe.
        var game = new GameEntry { Name = "Portal 2", ExePath = "/nowhere/steam.exe", Arguments = "-applaunch 620" };

        LaunchResult result = await service.LaunchAsync(game);

        Assert.False(result.Success);
        Assert.StartsWith("Jeu non installé", result.StatusMessage);
        // A failed launch leaves LastPlayedUtc unset.
        Assert.Null(game.LastPlayedUtc);
    }

    [Fact]
    public async Task MissingExeWithoutSteamIdReportsTheExe()
    {
        var service = new GameLaunchService(new GHubClient(), new G13BridgeService(TestHome.NewFolder("g13")));
        // Without -applaunch, the message names the missing exe by its path.
        LaunchResult result = await service.LaunchAsync(new GameEntry { Name = "X", ExePath = "/nowhere/x.exe" });

        Assert.False(result.Success);
        Assert.Equal(string.Format(Strings.Instance.LaunchExeNotFoundFormat, "/nowhere/x.exe"), result.StatusMessage);
    }

    [Fact]
    public async Task LaunchStartsTrainerAndGameAndActivatesG13()
    {
        string folder = TestHome.NewFolder("game");
        string g13Folder = TestHome.NewFolder("g13");
        var game = new GameEntry
        {
            Name = "Doom",
            ExePath = TestHome.Script(folder, "doom.sh", Path.Combine(folder, "game-ran")),
            TrainerPath = TestHome.Script(folder, "trainer.sh", Path.Combine(folder, "trainer-ran")),
            G13Enabled = true,
        };
        var service = new GameLaunchService(new GHubClient(), new G13BridgeService(g13Folder));

        LaunchResult result = await service.LaunchAsync(game);

        Assert.True(result.Success, result.StatusMessage);
        Assert.NotNull(game.LastPlayedUtc);
        await TestHome.WaitForFileAsync(Path.Combine(folder, "game-ran"));
        await TestHome.WaitForFileAsync(Path.Combine(folder, "trainer-ran"));
        // The G13 bridge writes active.json with the profile id "game:" plus the game's name.
        string active = File.ReadAllText(Path.Combine(g13Folder, "active.json"));
        Assert.Contains("\"profileId\": \"game:Doom\"", active);
    }

    [Fact]
    public async Task MissingTrainerIsReportedButTheGameStillStarts()
    {
        string folder = TestHome.NewFolder("game");
        var game = new GameEntry
        {
            Name = "Quake",
            ExePath = TestHome.Script(folder, "quake.sh", Path.Combine(folder, "game-ran")),
            TrainerPath = Path.Combine(folder, "gone.exe"),
        };
        var service = new GameLaunchService(new GHubClient(), new G13BridgeService(TestHome.NewFolder("g13")));

        LaunchResult result = await service.LaunchAsync(game);

        Assert.True(result.Success);
        // The missing-trainer message ends the status, while Success stays true and the game still
        // runs.
        Assert.EndsWith(string.Format(Strings.Instance.TrainerNotFoundFormat, game.TrainerPath), result.StatusMessage);
        await TestHome.WaitForFileAsync(Path.Combine(folder, "game-ran"));
    }

    [Fact]
    public void EditorMovesTrainerAndFindsItForANewGameOfThatName()
    {
        string downloads = TestHome.NewFolder("downloads");
        // The source name differs from the game name, so the move both relocates and renames the
        // file.
        string source = Path.Combine(downloads, "FLiNG Trainer.exe");
        File.WriteAllText(source, "trainer");

        string moved = TrainerFileManager.MoveForGame(source, "Elden Ring: Nightreign");

        // The trainer is moved, not copied, so the source no longer exists and the content arrives
        // intact.
        Assert.False(File.Exists(source));
        Assert.Equal(Path.Combine(DataLocationService.DataRoot, "Trainers"), Path.GetDirectoryName(moved));
        Assert.Equal("trainer", File.ReadAllText(moved));

        // A new game's editor finds the stored trainer through a case-insensitive match on the
        // whole name. "Elden Ring", only a prefix of it, finds nothing and leaves TrainerPath
        // empty.
        var editor = new AddEditGameViewModel(null, [], []) { Name = "elden ring: nightreign" };
        Assert.Equal(moved, editor.TrainerPath);
        var other = new AddEditGameViewModel(null, [], []) { Name = "Elden Ring" };
        Assert.Equal("", other.TrainerPath);
    }

    [Fact]
    public void EditorSaveRequiresNameAndExistingExe()
    {
        Strings.Instance.Language = "en";
        var editor = new AddEditGameViewModel(null, [], []);
        bool? closed = null;
        editor.RequestClose += (_, accepted) => closed = accepted;

        // Name is checked first, then whether the exe exists. RequestClose stays unraised until
        // both checks pass, and is then raised with true.
        editor.SaveCommand.Execute(null);
        Assert.Equal(Strings.Instance.ValidationNameRequired, editor.ValidationMessage);

        editor.Name = "Game";
        editor.ExePath = "/nowhere/game.exe";
        editor.SaveCommand.Execute(null);
        Assert.Equal(Strings.Instance.ValidationExeRequired, editor.ValidationMessage);
        Assert.Null(closed);

        editor.ExePath = TestHome.Script(TestHome.NewFolder("game"), "game.sh", "/dev/null");
        editor.SaveCommand.Execute(null);
        Assert.True(closed);
        Strings.Instance.Language = "fr";
    }

    [Fact]
    public async Task SteamArtIsFoundForBannersAndMissingImages()
    {
        string steam = TestHome.Steam();
        // TestHome.Steam creates a Steam folder that FindSteamInstallPath must then find.
        Assert.Equal(steam, SteamGameScanner.FindSteamInstallPath());
        var portal = new GameEntry { Name = "Portal 2", ExePath = Path.Combine(steam, "steam.exe"), Arguments = "-applaunch 620" };
        var other = new GameEntry { Name = "Other", Arguments = "-applaunch 999999" };

        // An entry saved with "Arguments": null is skipped, not a stop to the whole pass.
        Assert.Equal(1, GameImageRefresher.RefreshMissingBanners([new GameEntry { Name = "No arguments", Arguments = null! }, portal, other]));
        // Only Portal 2 gets a banner, from the local library cache. App 999999 has no art, so
        // Other keeps an empty BannerPath and the count is 1.
        Assert.EndsWith("library_hero.jpg", portal.BannerPath);
        Assert.Equal("", other.BannerPath);

        portal.BannerPath = "";
        // With the banner cleared, the search returns one fix: the cover from
        // appcache/librarycache and the hero image from a subfolder named after the app id.
        var fixes = await GameImageRefresher.FindMissingImagesAsync([portal]);
        var fix = Assert.Single(fixes);
        Assert.Equal(Path.Combine(steam, "appcache", "librarycache", "620_library_600x900.jpg"), fix.IconPath);
        Assert.EndsWith(Path.Combine("620", "abc", "library_hero.jpg"), fix.BannerPath);

        // No local art: downloaded from the image server, by app id or by the store search on the name.
        TestHome.SteamImages(70, "library_600x900.jpg", "library_hero.jpg");
        TestHome.SteamImages(550, "header.jpg");
        // Half-Life carries app id 70 with both images on the server. Left 4 Dead 2 has no
        // arguments, so its id 550 comes from the name search, and although only a header image is
        // served it still yields both files.
        fixes = await GameImageRefresher.FindMissingImagesAsync([new GameEntry { Name = "Half-Life", Arguments = "-applaunch 70" }, new GameEntry { Name = "Left 4 Dead 2" }]);
        // Downloaded files are named steam_ plus the app id plus _cover or _banner, in the order
        // of the input games.
        Assert.Equal(["steam_70_cover.jpg", "steam_70_banner.jpg", "steam_550_cover.jpg", "steam_550_banner.jpg"],
            fixes.SelectMany(f => new[] { Path.GetFileName(f.IconPath), Path.GetFileName(f.BannerPath) }));
    }

    [Fact]
    public async Task MigrationMovesDataRebasesPathsAndSwitchesDataRoot()
    {
        // The current data root is the old location that the test migrates away from.
        string oldRoot = DataLocationService.DataRoot;
        Directory.CreateDirectory(Path.Combine(oldRoot, "icons"));
        Directory.CreateDirectory(Path.Combine(oldRoot, "Trainers"));
        File.WriteAllText(Path.Combine(oldRoot, "icons", "a.png"), "icon");
        File.WriteAllText(Path.Combine(oldRoot, "Trainers", "A.exe"), "trainer");
        // ExePath lies outside the data root, so it must stay as it is while the icon and trainer
        // paths are rebased.
        await new GameLibraryService().SaveAsync([new GameEntry
        {
            Name = "A",
            ExePath = "/games/a.exe",
            IconPath = Path.Combine(oldRoot, "icons", "a.png"),
            TrainerPath = Path.Combine(oldRoot, "Trainers", "A.exe"),
        }]);
        string newRoot = Path.Combine(TestHome.NewFolder("moved"), "data");

        MigrationResult result = await DataLocationService.MigrateToAsync(newRoot);

        Assert.True(result.Success, result.Message);
        Assert.Equal(newRoot, DataLocationService.DataRoot);
        // After the move, the library file no longer exists under the old root.
        Assert.False(File.Exists(Path.Combine(oldRoot, "games.json")));
        GameEntry game = Assert.Single(await new GameLibraryService().LoadAsync());
        Assert.Equal(Path.Combine(newRoot, "icons", "a.png"), game.IconPath);
        Assert.Equal(Path.Combine(newRoot, "Trainers", "A.exe"), game.TrainerPath);
        Assert.Equal("/games/a.exe", game.ExePath);
        Assert.Equal("trainer", File.ReadAllText(game.TrainerPath));
        File.Delete(Path.Combine(newRoot, "games.json"));
    }

    [Fact]
    public async Task G13SyncWritesTheIndexThatReadG13ProfilesReads()
    {
        string folder = TestHome.NewFolder("g13");
        var bridge = new G13BridgeService(folder);
        GHubProfileInfo[] profiles = [new() { Id = "P1", Name = "Profile one", ApplicationId = "A1" }, new() { Id = "P2", Name = "Zed" }];
        GHubApplicationInfo[] apps = [new() { ApplicationId = "A1", Name = "Apex", ExePath = "/games/apex.exe" }];
        // Doom's name has surrounding spaces, and the index id "game:Doom" below shows they are
        // trimmed.
        GameEntry[] games = [new() { Name = "Apex", GHubProfileGuid = "p1", G13Enabled = true }, new() { Name = " Doom ", G13Enabled = true }];

        await bridge.SyncProfilesAsync(profiles, apps, games);
        string index = File.ReadAllText(Path.Combine(folder, "profiles-index.json"));
        Assert.Contains("\"id\": \"game:Doom\"", index);

        // ReadG13Profiles reads the G13 software's own list, sorted by name, dropping empty ids.
        File.WriteAllText(Path.Combine(folder, "g13-profiles.json"),
            """{ "profiles": [ { "id": "z", "name": "zulu" }, { "id": "", "name": "none" }, { "id": "a", "name": "Alpha", "exePath": "/a.exe" } ] }""");
        var read = bridge.ReadG13Profiles();
        Assert.Equal(["Alpha", "zulu"], read.Select(p => p.Name));
        Assert.Equal("/a.exe", read[0].ExePath);

        File.WriteAllText(Path.Combine(folder, "g13-profiles.json"), "{ broken");
        // Unparsable JSON yields an empty list rather than an exception.
        Assert.Empty(bridge.ReadG13Profiles());
    }
}
