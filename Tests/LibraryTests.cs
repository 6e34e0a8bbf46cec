/*
 * Drives MainViewModel over a four-game library that TestHome writes to games.json, first for
 * browsing and then for editing. The first test goes through search, category and collection
 * tiles, sort fields and direction, install filters and sections, and reads each result through
 * Names. The second adds, edits, removes, favourites and launches games. After each change it
 * polls games.json with WaitForLibraryAsync, because saving is not finished when the call returns.
 */
using Launcher.ViewModels;
using Shared;
using Xunit;

namespace Tests;

public class LibraryTests
{
    /// <summary>
    /// Keeps the order of FilteredGames, so each Assert.Equal on it checks the sorting as well as
    /// which games pass the filters.
    /// </summary>
    private static string[] Names(MainViewModel vm) => vm.FilteredGames.Select(g => g.Name).ToArray();

    /// <summary>
    /// Only Half-Life 2 gets an executable that exists, and Resident Evil 4 points at a missing
    /// path. That gives the install filters one installed game and three that are not installed.
    /// Zork's lower-case "action" shows whether categories are grouped without regard to case.
    /// </summary>
    private static List<GameEntry> Library(string installedExe) =>
    [
        new() { Name = "Resident Evil 4", ExePath = "/nowhere/re4.exe", Categories = ["Action", "Horreur"] },
        new() { Name = "Portal", Categories = ["Puzzle"], IsCoop = true, SteamPlaytimeMinutes = 50, IsFavorite = true,
            ReleaseDateUtc = new DateTime(2007, 10, 10), FriendsWhoOwn = [new(), new()] },
        new() { Name = "Half-Life 2", ExePath = installedExe, Categories = ["Action"], IsMultiplayer = true, SteamPlaytimeMinutes = 300,
            ReleaseDateUtc = new DateTime(2004, 11, 16), LastPlayedUtc = new DateTime(2020, 1, 1), Server = new ServerInfo { MaxPlayers = 32 },
            FriendsWhoOwn = [new() { PersonaName = "Alice" }] },
        new() { Name = "Zork", Categories = ["action"] },
    ];

    [Fact]
    public async Task BrowsingFiltersAndSortsTheLibrary()
    {
        string exe = TestHome.Script(TestHome.NewFolder("game"), "hl2.sh", "/dev/null");
        MainViewModel vm = await TestHome.LoadMainAsync(Library(exe));

        // With nothing chosen, the grid is in ascending name order and the first card is selected.
        Assert.Equal(["Half-Life 2", "Portal", "Resident Evil 4", "Zork"], Names(vm));
        Assert.Equal(4, vm.GameCount);
        Assert.Equal("Half-Life 2", vm.SelectedGame!.Name);

        // Upper-case "PORT" still finds Portal, so search ignores case.
        vm.SearchText = "PORT";
        Assert.Equal(["Portal"], Names(vm));
        vm.SearchText = "";

        Assert.Equal(["Multi-joueurs", "Coop", "Action", "Horreur", "Puzzle"], vm.CategoryTiles.Select(t => t.Key));
        // Action counts three because Zork's lower-case "action" is counted with it.
        Assert.Equal(3, vm.CategoryTiles[2].Count);
        vm.NavigateToCategory("Action", false);
        Assert.Equal(["Half-Life 2", "Resident Evil 4", "Zork"], Names(vm));
        vm.NavigateToCategory("Coop", false);
        Assert.Equal(["Portal"], Names(vm));
        // The Valve collection holds Half-Life 2 and Portal. The true argument of
        // NavigateToCategory opens a collection, not a category.
        Assert.Contains(vm.CollectionTiles, t => t.Key == "Valve" && t.Count == 2);
        vm.NavigateToCategory("Valve", true);
        Assert.Equal(["Half-Life 2", "Portal"], Names(vm));

        vm.SelectSection(NavSection.Library);
        vm.SelectSortField(SortField.ReleaseDate);
        // The dated games come first, 2004 before 2007, and the two undated games follow in name
        // order.
        Assert.Equal(["Half-Life 2", "Portal", "Resident Evil 4", "Zork"], Names(vm));
        vm.SelectSortField(SortField.FriendsCount);
        vm.ToggleSortDirection();
        // After the toggle the order is descending: Portal has two friends and Half-Life 2 has
        // one. Only the first two are checked because the other two games have no friends.
        Assert.Equal(["Portal", "Half-Life 2"], Names(vm)[..2]);
        vm.SelectSortField(SortField.Name);
        // The descending direction is kept after switching to Name, so the order runs from Z to H.
        Assert.Equal(["Zork", "Resident Evil 4", "Portal", "Half-Life 2"], Names(vm));

        vm.SelectInstallFilter(InstallFilter.InstalledOnly);
        // Resident Evil 4's missing path counts as not installed.
        Assert.Equal(["Half-Life 2"], Names(vm));
        vm.SelectInstallFilter(InstallFilter.NotInstalledOnly);
        Assert.Equal(3, vm.FilteredGames.Count);
        vm.SelectInstallFilter(InstallFilter.All);

        vm.SelectSection(NavSection.MostPlayed);
        // Most played keeps only games with Steam playtime, longest first: 300 minutes before 50.
        Assert.Equal(["Half-Life 2", "Portal"], Names(vm));
        vm.SelectSection(NavSection.Favorites);
        Assert.Equal(["Portal"], Names(vm));
        vm.SelectSection(NavSection.Settings);
        Assert.True(vm.IsSettingsVisible);
        Assert.False(vm.IsGridSectionVisible);
    }

    [Fact]
    public async Task AddEditRemoveFavouriteAndPlayAreSaved()
    {
        string folder = TestHome.NewFolder("game");
        string exe = TestHome.Script(folder, "hl2.sh", Path.Combine(folder, "hl2-ran"));
        MainViewModel vm = await TestHome.LoadMainAsync(Library(exe));

        // A null model makes the editor create a new game. Only Category1 is set, so the saved
        // Categories should hold just Action.
        var editor = new AddEditGameViewModel(null, [], vm.DistinctCategories) { Name = "New Game", ExePath = exe, Category1 = "Action" };
        bool? accepted = null;
        editor.RequestClose += (_, result) => accepted = result;
        editor.SaveCommand.Execute(null);
        Assert.True(accepted);
        vm.AddGame(editor.ToGameEntry());
        await TestHome.WaitForLibraryAsync(g => g.Any(e => e.Name == "New Game" && e.Categories.SequenceEqual(["Action"])));

        GameCardViewModel hl2 = vm.AllCards.Single(c => c.Name == "Half-Life 2");
        var edit = new AddEditGameViewModel(hl2.Model, [], vm.DistinctCategories) { Name = "Half-Life 2: Episode One", IsCoop = true };
        edit.ApplyTo(hl2.Model);
        vm.NotifyGameEdited(hl2);
        var saved = await TestHome.WaitForLibraryAsync(g => g.Any(e => e.Name == "Half-Life 2: Episode One"));
        GameEntry episode = saved.Single(e => e.Name == "Half-Life 2: Episode One");
        Assert.True(episode.IsCoop);
        // Playtime, friends, server and last-played date are not editor fields, so they must come
        // through the edit unchanged.
        Assert.Equal(300, episode.SteamPlaytimeMinutes);
        Assert.Equal("Alice", episode.FriendsWhoOwn.Single().PersonaName);
        Assert.Equal(32, episode.Server!.MaxPlayers);
        Assert.Equal(new DateTime(2020, 1, 1), episode.LastPlayedUtc);

        vm.RemoveGame(vm.AllCards.Single(c => c.Name == "Zork"));
        await TestHome.WaitForLibraryAsync(g => g.Count == 4 && g.All(e => e.Name != "Zork"));

        // Setting IsFavorite on the card is enough to get it saved; no other call is made.
        vm.AllCards.Single(c => c.Name == "Resident Evil 4").IsFavorite = true;
        await TestHome.WaitForLibraryAsync(g => g.Single(e => e.Name == "Resident Evil 4").IsFavorite);

        // Recent holds the games launched from here, Steam playtime or not, newest first; Portal (Steam playtime only) is left out.
        await vm.AllCards.Single(c => c.Name == "New Game").PlayCommand.ExecuteAsync(null);
        // New Game shares Half-Life 2's script, so launching it writes hl2-ran.
        await TestHome.WaitForFileAsync(Path.Combine(folder, "hl2-ran"));
        await TestHome.WaitForLibraryAsync(g => g.Single(e => e.Name == "New Game").LastPlayedUtc > DateTime.UtcNow.AddMinutes(-1));
        vm.SelectSection(NavSection.Recent);
        Assert.Equal(["New Game", "Half-Life 2: Episode One"], Names(vm));
    }
}
