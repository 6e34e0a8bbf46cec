/*
 * Exercises the G HUB client, the profile-section copy view model, game launching, the settings
 * commands and the example program. Each runs against a test agent started by TestHome.StartAgent.
 * The three constants are profile ids that the assertions compare with after switching or copying.
 * The agent's starting current profile is Desktop, and it reports three profiles.
 */
using GHubSdk;
using Launcher.Localization;
using Launcher.Services;
using Launcher.ViewModels;
using Shared;
using Xunit;

namespace Tests;

public class GHubTests
{
    private const string Desktop = "11111111-1111-1111-1111-111111111111";
    private const string Apex = "22222222-2222-2222-2222-222222222222";
    private const string Racing = "33333333-3333-3333-3333-333333333333";

    [Fact]
    public async Task ClientSwitchesProfilesAndListsDevicesThroughTheAgent()
    {
        // The agent is disposed by hand further down to test reading with it stopped.
        var agent = TestHome.StartAgent();
        var client = new GHubClient();
        await client.InitializeAsync();

        // A profile name is accepted in any case as well as an id, so "APEX LEGENDS" selects the
        // Apex id.
        await client.SetProfileAsync("APEX LEGENDS");
        Assert.Equal(Apex, (await client.GetCurrentProfileAsync())!.Id);
        await client.SetProfileAsync(Racing);
        Assert.Equal("Racing", (await client.GetCurrentProfileAsync())!.Name);
        // An unknown name throws ArgumentException, while a well-formed id that matches no profile
        // throws InvalidOperationException.
        await Assert.ThrowsAsync<ArgumentException>(() => client.SetProfileAsync("Nope"));
        await Assert.ThrowsAsync<InvalidOperationException>(() => client.SetProfileAsync(Guid.Empty.ToString()));
        // Devices come back in the agent's order: keyboard first, then mouse.
        Assert.Equal(["G915", "G502"], (await client.GetDevicesAsync()).Select(d => d.Name));

        agent.Dispose();
        // With the agent stopped, the client still reports Racing, the last profile set.
        GHubProfileInfo? fromDb = await client.GetCurrentProfileAsync();
        Assert.Equal(Racing, fromDb!.Id);
    }

    [Fact]
    public async Task CopySectionOffersSourcesWithCardsAndCopiesToTargets()
    {
        // Disposed at the end of the test, so the agent stops even when an assertion fails.
        using var agent = TestHome.StartAgent();
        var client = new GHubClient();
        var copy = new CopyProfileSectionViewModel(client);

        await copy.LoadAsync();
        // Only Desktop is offered as a source and only Apex Legends and Racing as targets. Section
        // labels join the attribute and a device signature with a dash; Macros has no signature.
        Assert.Equal(["Desktop"], copy.SourceProfiles.Select(p => p.Name));
        Assert.Equal(["Lighting — kb", "Macros", "PersistedActuation_Keyboard — kb"], copy.Sections.Select(s => s.Label));
        Assert.Equal(["Apex Legends", "Racing"], copy.TargetProfiles.Select(t => t.Name));
        // Only Racing is selected, so the status reports one target and Racing alone gains the
        // Lighting card.
        copy.TargetProfiles[1].IsSelected = true;
        await copy.CopyCommand.ExecuteAsync(null);

        Assert.Equal(string.Format(Strings.Instance.CopyHeadsetSuccessFormat, 1), copy.StatusMessage);
        var cards = await client.GetProfileLinkedCardsAsync();
        GHubProfileCardInfo copied = Assert.Single(cards, c => c.ProfileId == Racing);
        Assert.Equal("Lighting", copied.Attribute);
        Assert.DoesNotContain(cards, c => c.ProfileId == Apex);

        // A section without a device signature copies too.
        copy.SelectedSection = copy.Sections[1];
        // Swaps the target so that Apex alone receives the Macros section.
        copy.TargetProfiles[1].IsSelected = false;
        copy.TargetProfiles[0].IsSelected = true;
        await copy.CopyCommand.ExecuteAsync(null);
        Assert.Equal(string.Format(Strings.Instance.CopyHeadsetSuccessFormat, 1), copy.StatusMessage);
        copied = Assert.Single(await client.GetProfileLinkedCardsAsync(), c => c.ProfileId == Apex);
        Assert.Equal(("Macros", ""), (copied.Attribute, copied.DeviceSignature));
    }

    [Fact]
    public async Task LaunchSwitchesGHubProfileAndStillLaunchesWhenTheAgentIsDown()
    {
        string folder = TestHome.NewFolder("game");
        // GHubProfileGuid makes the launch switch G HUB to Apex before starting the game script.
        var game = new GameEntry { Name = "Apex", ExePath = TestHome.Script(folder, "apex.sh", "/dev/null"), GHubProfileGuid = Apex };
        var client = new GHubClient();
        var service = new GameLaunchService(client, new G13BridgeService(TestHome.NewFolder("g13")));

        // The agent lives only inside this block, so the second launch runs with it stopped.
        using (TestHome.StartAgent())
        {
            LaunchResult result = await service.LaunchAsync(game);
            Assert.Equal(string.Format(Strings.Instance.LaunchedFormat, "Apex"), result.StatusMessage);
            Assert.Equal(Apex, (await client.GetCurrentProfileAsync())!.Id);
        }

        LaunchResult down = await service.LaunchAsync(game);
        // With the agent down, the launch still succeeds and only adds a warning to the status.
        Assert.True(down.Success);
        string warning = Strings.Instance.GhubProfileNotAppliedFormat;
        // Only the text before the format's first placeholder is compared, because the rest is
        // filled in at run time; for "abc {0}" that is "abc ".
        Assert.Contains(warning[..warning.IndexOf('{')], down.StatusMessage);
    }

    [Fact]
    public async Task SettingsTestsGHubAndSyncsG13()
    {
        using var agent = TestHome.StartAgent();
        string g13Folder = TestHome.NewFolder("g13");
        // Only Apex has G13 enabled and a G HUB profile, and Solitaire has neither, so Solitaire
        // must stay out of the G13 index.
        MainViewModel main = await TestHome.LoadMainAsync(
            [new GameEntry { Name = "Apex", GHubProfileGuid = Apex, G13Enabled = true }, new GameEntry { Name = "Solitaire" }],
            g13Folder: g13Folder);

        await main.Settings.TestGHubCommand.ExecuteAsync(null);
        // The status is the connected text with the agent's 3 profiles, followed by the active
        // profile, Desktop.
        Assert.Equal(string.Format(Strings.Instance.GhubConnectedFormat, 3) + string.Format(Strings.Instance.GhubActiveProfileFormat, "Desktop"),
            main.Settings.GhubStatus);

        await main.Settings.SyncG13Command.ExecuteAsync(null);
        Assert.Equal(string.Format(Strings.Instance.G13SyncedFormat, 3, g13Folder), main.Settings.G13Status);
        string index = File.ReadAllText(Path.Combine(g13Folder, "profiles-index.json"));
        // The index entry takes its name from the linked G HUB profile, "Apex Legends", not from
        // the game, and its exe path from the G HUB application. Line endings are normalised so
        // the literal also matches where they differ.
        Assert.Contains("\"name\": \"Apex Legends\",\n      \"exePath\": \"C:\\\\Games\\\\apex.exe\",\n      \"g13Enabled\": true", index.ReplaceLineEndings("\n"));
        Assert.DoesNotContain("Solitaire", index);
    }

    [Fact]
    public void ExampleRunsAgainstTheAgent()
    {
        using var agent = TestHome.StartAgent();
        // The console is redirected to capture what the example prints, and restored in finally
        // even if Main throws.
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            GHubExample.Program.Main([]);
        }
        finally
        {
            Console.SetOut(console);
        }

        string text = output.ToString();
        Assert.Contains("3 profiles:", text);
        Assert.Contains("Current profile: Desktop", text);
        Assert.Contains("Switched to: Apex Legends", text);
        Assert.Contains("Device: G915 (kb)", text);
        Assert.Contains("Application: Apex Legends -> C:\\Games\\apex.exe", text);
        Assert.Contains("Table data: _id INTEGER, _date_created TEXT, file BLOB (1 rows)", text);
        Assert.Contains($"Changed $.profiles/auto_switching/s_last_used_profile: modifié \"{Desktop}\" -> \"{Apex}\"", text);
        // The snapshots and the schema read private copies, and none of them is still held open afterwards.
        Assert.DoesNotContain(Directory.GetFiles("/proc/self/fd"), fd => File.ResolveLinkTarget(fd, false)?.FullName.Contains("GHubExplorer") == true);
    }
}
