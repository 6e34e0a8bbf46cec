/*
 * Checks the server list, the language switch, the saving of card width and the update check at
 * start through MainViewModel and its Settings and Servers view models. TestHome writes the
 * library and settings files before each load. Saves are checked by polling games.json or by
 * reloading the settings.
 */
using Launcher.Localization;
using Launcher.Services;
using Launcher.ViewModels;
using Shared;
using Xunit;

namespace Tests;

public class SettingsAndServersTests
{
    [Fact]
    public async Task ServersAreFilledFromTheCatalogueAddedEditedAndRemoved()
    {
        MainViewModel main = await TestHome.LoadMainAsync(
            [new GameEntry { Name = "valheim" }, new GameEntry { Name = "Rust" }, new GameEntry { Name = "Solitaire" }]);
        ServersViewModel servers = main.Servers;
        main.SelectSection(NavSection.Servers);
        Assert.True(servers.IsEmpty);

        servers.ScanCatalogCommand.Execute(null);
        Assert.Equal(string.Format(Strings.Instance.ServersScanFoundFormat, 2), servers.ScanStatusText);
        // Solitaire is not in the server catalogue, so only two games get server data.
        Assert.Equal(["Rust", "valheim"], servers.FilteredServerGames.Select(s => s.Name));
        var saved = await TestHome.WaitForLibraryAsync(g => g[0].Server != null);
        // valheim is stored first in games.json, so g[0] is the game that receives the catalogue's
        // port and server app id.
        Assert.Equal(2456, saved[0].Server!.DefaultPort);
        Assert.Equal("896660", saved[0].Server!.ServerAppId);
        ServerGameViewModel valheim = servers.FilteredServerGames.Single(s => s.Name == "valheim");
        valheim.PortText = "3000";
        valheim.RemoveCommand.Execute(null);
        servers.ScanCatalogCommand.Execute(null);
        // Removing valheim's server dropped the 3000 typed earlier, so the rescan brings back the
        // catalogue port.
        Assert.Equal("2456", servers.FilteredServerGames.Single(s => s.Name == "valheim").PortText);

        servers.ShowInstalledTab = true;
        servers.SelectedGameToAdd = servers.AddableGames.Single();
        servers.AddServerEntryCommand.Execute(null);
        // Adding a game switches the view off the installed tab and selects the new entry.
        Assert.False(servers.ShowInstalledTab);
        ServerGameViewModel solitaire = servers.SelectedServerGame!;
        Assert.Equal("Solitaire", solitaire.Name);
        Assert.Empty(servers.AddableGames);

        solitaire.PortText = "27015";
        await TestHome.WaitForLibraryAsync(g => g[2].Server?.DefaultPort == 27015);
        solitaire.PortText = "27a";
        // Text that is not a number sets the stored port to null instead of keeping 27015.
        await TestHome.WaitForLibraryAsync(g => g[2].Server is { DefaultPort: null });
        solitaire.ServerInstalled = true;
        // Marking the server installed moves it out of the default tab and into the installed tab.
        Assert.DoesNotContain(solitaire, servers.FilteredServerGames);
        servers.ShowInstalledTab = true;
        Assert.Equal(["Solitaire"], servers.FilteredServerGames.Select(s => s.Name));

        servers.SelectedServerGame!.RemoveCommand.Execute(null);
        await TestHome.WaitForLibraryAsync(g => g[2].Server is null);
        Assert.Equal(["Solitaire"], servers.AddableGames.Select(g => g.Name));
        Assert.Empty(servers.FilteredServerGames);
    }

    [Fact]
    public async Task LanguageSwitchUpdatesTextsAndIsSaved()
    {
        MainViewModel main = await TestHome.LoadMainAsync([]);
        await main.Settings.SelectLanguageCommand.ExecuteAsync("en");
        try
        {
            Assert.Equal("en", Strings.Instance.Language);
            Assert.Equal("Library", main.SectionTitle);
            Assert.Equal("en", (await new AppSettingsService().LoadAsync()).Language);
        }
        finally
        {
            // Strings.Instance is shared by the whole run, so French is restored even when an
            // assertion fails.
            await main.Settings.SelectLanguageCommand.ExecuteAsync("fr");
        }
    }

    [Fact]
    public async Task RapidCardSizeChangesAllSaveAndTheLastOneStays()
    {
        MainViewModel main = await TestHome.LoadMainAsync([]);
        // Twenty-three widths, from 80 to 190 in steps of 5, are set one after another. The loop
        // below waits up to five seconds for the saved file to hold the last one.
        for (int width = 80; width <= 190; width += 5) main.CardWidth = width;

        for (int i = 0; i < 100 && (await new AppSettingsService().LoadAsync()).CardWidth != 190; i++) await Task.Delay(50);
        Assert.Equal(190, (await new AppSettingsService().LoadAsync()).CardWidth);
    }

    [Fact]
    public async Task UpdateCheckAtStartShowsANewerRelease()
    {
        // There is no LoadAsync call: building MainViewModel is enough to start the update check.
        MainViewModel main = TestHome.CreateMain();
        await TestHome.WaitUntilAsync(() => main.Settings.UpdateStatusText != "");
        Assert.Equal(string.Format(Strings.Instance.UpdateAvailableFormat, "99.0.0"), main.Settings.UpdateStatusText);
    }
}
