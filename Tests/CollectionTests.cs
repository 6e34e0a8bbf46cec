/*
 * Tests custom and hidden collections through MainViewModel, AppSettingsService and
 * FranchiseCatalog. FranchiseCatalog holds shared static state, so each test resets its custom and
 * hidden lists in finally, leaving them empty for the tests after it.
 */
using Launcher.Services;
using Launcher.ViewModels;
using Shared;
using Xunit;

namespace Tests;

public class CollectionTests
{
    [Fact]
    public async Task CustomCollectionIsShownFiltersAndIsRestoredAtStart()
    {
        MainViewModel main = await TestHome.LoadMainAsync(
            [new GameEntry { Name = "Fallout 4" }, new GameEntry { Name = "Fallout: New Vegas" }, new GameEntry { Name = "Skyrim" }]);
        try
        {
            // Three games match, two through "fallout" and Skyrim through the padded " skyrim ",
            // which gives the tile's count of 3.
            await main.AddCustomCollectionAsync("Bethesda", ["fallout", " skyrim ", " "]);

            Assert.Contains(main.CollectionTiles, t => t.Key == "Bethesda" && t.Count == 3);
            main.NavigateToCategory("Bethesda", true);
            Assert.Equal(3, main.FilteredGames.Count);
            // A new AppSettingsService reads back what the view model saved, showing the
            // collection was stored and not only kept in memory.
            AppSettings saved = await new AppSettingsService().LoadAsync();
            CustomCollectionEntry entry = Assert.Single(saved.CustomCollections);
            Assert.Equal("Bethesda", entry.Name);

            // The start restores the saved collections before the library loads.
            FranchiseCatalog.LoadCustom([]);
            Assert.DoesNotContain("Bethesda", FranchiseCatalog.Names);
            FranchiseCatalog.LoadCustom(saved.CustomCollections);
            Assert.True(FranchiseCatalog.Matches("Skyrim Special Edition", "Bethesda"));
        }
        finally
        {
            FranchiseCatalog.LoadCustom([]);
        }
    }

    [Fact]
    public async Task HidingACollectionRemovesItsTileClearsItsFilterAndIsSaved()
    {
        MainViewModel main = await TestHome.LoadMainAsync([new GameEntry { Name = "Half-Life 2" }, new GameEntry { Name = "Doom" }]);
        try
        {
            // Half-Life is already a collection in the catalog without being added here, and of
            // the two games only "Half-Life 2" matches it.
            main.NavigateToCategory("Half-Life", true);
            Assert.Single(main.FilteredGames);

            await main.HideCollectionAsync("Half-Life");

            Assert.DoesNotContain(main.CollectionTiles, t => t.Key == "Half-Life");
            // Hiding the selected collection resets the filter to "Toutes", so both games are
            // listed again.
            Assert.Equal("Toutes", main.SelectedCategory);
            Assert.Equal(2, main.FilteredGames.Count);
            Assert.Equal(["Half-Life"], (await new AppSettingsService().LoadAsync()).HiddenCollections);

            // Added again, it is shown after a new start too.
            await main.AddCustomCollectionAsync("half-life", ["half-life"]);
            AppSettings saved = await new AppSettingsService().LoadAsync();
            FranchiseCatalog.LoadCustom(saved.CustomCollections);
            FranchiseCatalog.LoadHidden(saved.HiddenCollections);
            MainViewModel restarted = TestHome.CreateMain();
            await restarted.LoadAsync();
            Assert.Contains(restarted.CollectionTiles, t => t.Key == "half-life" && t.Count == 1);
        }
        finally
        {
            FranchiseCatalog.LoadCustom([]);
            FranchiseCatalog.LoadHidden([]);
        }
    }
}
