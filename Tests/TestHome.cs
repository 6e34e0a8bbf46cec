using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using GHubSdk;
using Launcher.Services;
using Launcher.ViewModels;
using Shared;
using Stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

/// <summary>
/// Gives the whole test run a fresh home before anything reads a folder: LocalApplicationData
/// (XDG_DATA_HOME) and the user profile (HOME) point into one temporary folder.
/// </summary>
public static class TestHome
{
    public static string Root { get; private set; } = "";

    /// <summary>The web stand-in (Steam Web API, store, plain files from Data/web/files).</summary>
    public static SteamStandIn Web { get; private set; } = null!;

    [ModuleInitializer]
    public static void Init()
    {
        Root = Directory.CreateTempSubdirectory("launcher-tests-").FullName;
        Directory.CreateDirectory(Path.Combine(Root, "data"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
        Environment.SetEnvironmentVariable("HOME", Root);
        AppDomain.CurrentDomain.ProcessExit += (_, _) => Directory.Delete(Root, recursive: true);
        Web = SteamStandIn.Start(FreePort(), Path.Combine(AppContext.BaseDirectory, "Data", "web", "steam.json"));
        // Every update check of the run reads the manifest that the web stand-in serves.
        Environment.SetEnvironmentVariable("LAUNCHER_UPDATE_MANIFEST_URL", Web.BaseUrl + "/versions.json");
        // And every Steam address (Web API, store, image server) is the web stand-in.
        Environment.SetEnvironmentVariable("LAUNCHER_STEAM_URL", Web.BaseUrl);
    }

    /// <summary>Images of a Steam app that the web stand-in serves at the image server's paths (JPEG start, 1,000 bytes).</summary>
    public static void SteamImages(int appId, params string[] files)
    {
        string folder = Directory.CreateDirectory(Path.Combine(AppContext.BaseDirectory, "Data", "web", "files", "steam", "apps", appId.ToString())).FullName;
        foreach (string file in files) File.WriteAllBytes(Path.Combine(folder, file), [0xFF, 0xD8, .. new byte[998]]);
    }

    /// <summary>The G HUB agent stand-in over a settings.db made afresh from Data/ghub-seed.json.</summary>
    public static GHubAgentStandIn StartAgent()
    {
        if (File.Exists(GHubPaths.SettingsDbPath)) File.Delete(GHubPaths.SettingsDbPath);
        return GHubAgentStandIn.Start(Path.Combine(AppContext.BaseDirectory, "Data", "ghub-seed.json"));
    }

    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>The real services and MainViewModel, built as the start builds them.</summary>
    public static MainViewModel CreateMain(string? g13Folder = null)
    {
        var ghub = new GHubClient();
        var g13 = new G13BridgeService(g13Folder ?? NewFolder("g13"));
        return new MainViewModel(new GameLibraryService(), new GameLaunchService(ghub, g13), ghub, new AppSettingsService(),
            new SteamApiClient(Web.BaseUrl, Web.BaseUrl), new UpdateService(), g13);
    }

    /// <summary>Writes games.json and settings.json, then loads a MainViewModel over them.</summary>
    public static async Task<MainViewModel> LoadMainAsync(IEnumerable<GameEntry> games, AppSettings? settings = null, string? g13Folder = null)
    {
        await new GameLibraryService().SaveAsync(games);
        await new AppSettingsService().SaveAsync(settings ?? new AppSettings());
        MainViewModel vm = CreateMain(g13Folder);
        await vm.LoadAsync();
        return vm;
    }

    /// <summary>games.json once it satisfies the condition (saves run in the background).</summary>
    public static async Task<List<GameEntry>> WaitForLibraryAsync(Func<List<GameEntry>, bool> condition)
    {
        List<GameEntry> games = [];
        for (int i = 0; i < 100; i++)
        {
            try
            {
                games = await new GameLibraryService().LoadAsync();
                if (condition(games)) return games;
            }
            catch (Exception ex) when (ex is IOException or System.Text.Json.JsonException) { }
            await Task.Delay(50);
        }
        Assert.Fail("games.json never reached the expected state");
        return games;
    }

    public static async Task WaitUntilAsync(Func<bool> condition)
    {
        for (int i = 0; i < 100 && !condition(); i++) await Task.Delay(50);
        Assert.True(condition());
    }

    /// <summary>A fresh folder under the test home.</summary>
    public static string NewFolder(string name) =>
        Directory.CreateDirectory(Path.Combine(Root, name + "-" + Guid.NewGuid().ToString("N")[..8])).FullName;

    /// <summary>
    /// An executable shell script standing for a game or trainer: when started it writes
    /// <paramref name="marker"/>.
    /// </summary>
    public static string Script(string folder, string name, string marker)
    {
        string path = Path.Combine(folder, name);
        File.WriteAllText(path, $"#!/bin/sh\ntouch '{marker}'\n");
        File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        return path;
    }

    public static async Task WaitForFileAsync(string path)
    {
        for (int i = 0; i < 100 && !File.Exists(path); i++) await Task.Delay(50);
        Assert.True(File.Exists(path), path + " was not written");
    }

    /// <summary>
    /// Lays out a Steam install under HOME once, as on Linux: ~/.local/share/Steam holding Half-Life 2
    /// (220), ~/.steam/steam a link to it, and libraryfolders.vdf naming that folder and a second
    /// library holding Portal 2 (620), with its cover and hero in librarycache.
    /// </summary>
    public static string Steam()
    {
        string steam = Path.Combine(Root, ".steam", "steam");
        if (Directory.Exists(steam)) return steam;
        string main = Path.Combine(Root, ".local", "share", "Steam");
        string library = Path.Combine(Root, "SteamLibrary");
        Directory.CreateDirectory(Path.Combine(main, "steamapps"));
        Directory.CreateDirectory(Path.Combine(library, "steamapps"));
        Directory.CreateDirectory(Path.GetDirectoryName(steam)!);
        Directory.CreateSymbolicLink(steam, main);
        File.WriteAllText(Path.Combine(steam, "steamapps", "libraryfolders.vdf"),
            "\"libraryfolders\"\n{\n\t\"0\"\n\t{\n\t\t\"path\"\t\t\"" + main + "\"\n\t}\n\t\"1\"\n\t{\n\t\t\"path\"\t\t\"" + library + "\"\n\t}\n}\n");
        File.WriteAllText(Path.Combine(main, "steamapps", "appmanifest_220.acf"), "\"AppState\"\n{\n\t\"appid\"\t\t\"220\"\n\t\"name\"\t\t\"Half-Life 2\"\n}\n");
        File.WriteAllText(Path.Combine(library, "steamapps", "appmanifest_620.acf"),
            "\"AppState\"\n{\n\t\"appid\"\t\t\"620\"\n\t\"name\"\t\t\"Portal 2\"\n\t\"installdir\"\t\t\"Portal 2\"\n}\n");
        string cache = Directory.CreateDirectory(Path.Combine(steam, "appcache", "librarycache")).FullName;
        File.WriteAllBytes(Path.Combine(cache, "620_library_600x900.jpg"), [0xFF, 0xD8, 1]);
        Directory.CreateDirectory(Path.Combine(cache, "620", "abc"));
        File.WriteAllBytes(Path.Combine(cache, "620", "abc", "library_hero.jpg"), [0xFF, 0xD8, 2]);
        return steam;
    }
}
