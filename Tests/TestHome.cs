using System.Runtime.CompilerServices;
using Launcher.Services;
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

    [ModuleInitializer]
    public static void Init()
    {
        Root = Directory.CreateTempSubdirectory("launcher-tests-").FullName;
        Directory.CreateDirectory(Path.Combine(Root, "data"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));
        Environment.SetEnvironmentVariable("HOME", Root);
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
    /// Lays out a Steam install under HOME (~/.steam/steam) once: a second library listed in
    /// libraryfolders.vdf holding Portal 2 (620), with its cover and hero in librarycache.
    /// </summary>
    public static string Steam()
    {
        string steam = Path.Combine(Root, ".steam", "steam");
        if (Directory.Exists(steam)) return steam;
        string library = Path.Combine(Root, "SteamLibrary");
        Directory.CreateDirectory(Path.Combine(steam, "steamapps"));
        Directory.CreateDirectory(Path.Combine(library, "steamapps"));
        File.WriteAllText(Path.Combine(steam, "steamapps", "libraryfolders.vdf"),
            "\"libraryfolders\"\n{\n\t\"0\"\n\t{\n\t\t\"path\"\t\t\"" + steam + "\"\n\t}\n\t\"1\"\n\t{\n\t\t\"path\"\t\t\"" + library + "\"\n\t}\n}\n");
        File.WriteAllText(Path.Combine(library, "steamapps", "appmanifest_620.acf"),
            "\"AppState\"\n{\n\t\"appid\"\t\t\"620\"\n\t\"name\"\t\t\"Portal 2\"\n\t\"installdir\"\t\t\"Portal 2\"\n}\n");
        string cache = Directory.CreateDirectory(Path.Combine(steam, "appcache", "librarycache")).FullName;
        File.WriteAllBytes(Path.Combine(cache, "620_library_600x900.jpg"), [0xFF, 0xD8, 1]);
        Directory.CreateDirectory(Path.Combine(cache, "620", "abc"));
        File.WriteAllBytes(Path.Combine(cache, "620", "abc", "library_hero.jpg"), [0xFF, 0xD8, 2]);
        return steam;
    }
}
