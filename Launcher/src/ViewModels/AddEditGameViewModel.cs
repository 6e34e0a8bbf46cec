/*
 * View model behind a game add/edit form: the constructor builds the option lists and, for an
 * existing entry, copies its fields into observable properties. ToGameEntry and ApplyTo turn the
 * edited state back into a GameEntry, and ApplyTo reuses ToGameEntry so both normalise fields the
 * same way. For a new game, each change to Name may fill an empty trainer path and start a
 * debounced map-link search that fills the three known map-site URLs. Save checks the name and
 * executable, then raises RequestClose with true; Cancel raises it with false.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Launcher.Localization;
using Launcher.Services;
using Launcher.Services.GameScanning;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using Shared;

namespace Launcher.ViewModels;

public sealed partial class AddEditGameViewModel : ObservableObject
{
    /// <summary>
    /// Holds links whose Site is none of the three edited sites; BuildMapLinks puts them first, so
    /// they survive an edit unchanged.
    /// </summary>
    private readonly List<GameMapLink> _otherMapLinks = [];
    private readonly IMapSiteCatalog? _mapCatalog;
    /// <summary>
    /// True only when the constructor got no existing entry; it gates the auto-fill in
    /// OnNameChanged.
    /// </summary>
    private readonly bool _isNewGame;
    /// <summary>
    /// Token source of the newest pending map search; each name change cancels the previous one, so
    /// only the last name typed can fill the URLs.
    /// </summary>
    private CancellationTokenSource? _mapSearchCts;

    [ObservableProperty] private string name = "";
    [ObservableProperty] private string exePath = "";
    [ObservableProperty] private string iconPath = "";
    [ObservableProperty] private string bannerPath = "";
    [ObservableProperty] private string trainerPath = "";
    [ObservableProperty] private bool autoLaunchTrainer = true;
    [ObservableProperty] private string mapGenieUrl = "";
    [ObservableProperty] private string wandUrl = "";
    [ObservableProperty] private string gameMappersUrl = "";
    [ObservableProperty] private string arguments = "";
    [ObservableProperty] private string notes = "";
    [ObservableProperty] private string description = "";
    [ObservableProperty] private bool isFavorite;
    [ObservableProperty] private string category1 = "";
    [ObservableProperty] private string category2 = "";
    [ObservableProperty] private string category3 = "";
    [ObservableProperty] private bool g13Enabled;
    /// <summary>
    /// The constructor replaces this value with the Auto instance it actually puts into
    /// G13ProfileOptions.
    /// </summary>
    [ObservableProperty] private ProfileOption selectedG13Profile =
        new(null, Strings.Instance.G13ProfileAuto);
    public ObservableCollection<ProfileOption> G13ProfileOptions { get; } = [];
    [ObservableProperty] private bool isMultiplayer;
    [ObservableProperty] private bool isCoop;
    [ObservableProperty] private bool supportsController;
    [ObservableProperty] private ProfileOption selectedProfile = ProfileOption.None;
    [ObservableProperty] private string validationMessage = "";
    [ObservableProperty] private string mapSearchStatus = "";

    public ObservableCollection<ProfileOption> ProfileOptions { get; }

    public ObservableCollection<string> CategoryOptions { get; }

    public event EventHandler<bool?>? RequestClose;

    public AddEditGameViewModel(GameEntry? existing,
        IReadOnlyList<GHubProfileInfo> availableProfiles,
        IReadOnlyList<string> existingCategories,
        IMapSiteCatalog? mapCatalog = null,
        IReadOnlyList<G13ProfileEntry>? g13Profiles = null)
    {
        // The Auto choice has a null Id, so selecting it saves G13ProfileId as null.
        var g13Auto = new ProfileOption(null, Strings.Instance.G13ProfileAuto);
        G13ProfileOptions.Add(g13Auto);
        foreach (var p in g13Profiles ?? [])
            G13ProfileOptions.Add(new ProfileOption(p.Id, p.Name));
        selectedG13Profile = g13Auto;

        _mapCatalog = mapCatalog;
        _isNewGame = existing is null;
        var profiles = availableProfiles
            .OrderBy(p => p.Name, StringComparer.OrdinalIgnoreCase)
            .Select(p => new ProfileOption(p.Id, p.Name));
        // None always comes first, followed by the G HUB profiles sorted by name, ignoring case.
        var list = new List<ProfileOption> { ProfileOption.None };
        list.AddRange(profiles);
        ProfileOptions = new ObservableCollection<ProfileOption>(list);

        // Defaults come before existing categories, and Distinct keeps the first occurrence, so
        // for "RPG" and "rpg" the default's casing is the one listed.
        var known = DefaultCategories.Values
            .Concat(existingCategories)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(c => c, StringComparer.OrdinalIgnoreCase);
        CategoryOptions = new ObservableCollection<string>(known);

        if (existing is not null)
        {
            Name = existing.Name;
            ExePath = existing.ExePath;
            IconPath = existing.IconPath;
            BannerPath = existing.BannerPath;
            TrainerPath = existing.TrainerPath;
            AutoLaunchTrainer = existing.AutoLaunchTrainer;

            // Only the first link for each known site is edited; any further links for those sites
            // are also left out of _otherMapLinks, so they are not written back.
            MapGenieUrl = existing.MapLinks.FirstOrDefault(l => l.Site == "MapGenie")?.Url ?? "";
            WandUrl = existing.MapLinks.FirstOrDefault(l => l.Site == "Wand")?.Url ?? "";
            GameMappersUrl = existing.MapLinks.FirstOrDefault(l => l.Site == "GameMappers")?.Url ?? "";
            _otherMapLinks = existing.MapLinks
                .Where(l => l.Site is not ("MapGenie" or "Wand" or "GameMappers"))
                .ToList();

            Arguments = existing.Arguments;
            Notes = existing.Notes;
            Description = existing.Description;
            var cats = existing.Categories;
            // Only the first three categories can be edited; any beyond the third are not part of
            // the saved list.
            Category1 = cats.ElementAtOrDefault(0) ?? "";
            Category2 = cats.ElementAtOrDefault(1) ?? "";
            Category3 = cats.ElementAtOrDefault(2) ?? "";
            IsFavorite = existing.IsFavorite;
            G13Enabled = existing.G13Enabled;
            // Matches by Id; a blank stored id falls back to Auto, and an unknown id gets its own
            // option labelled with the id, so saving keeps that id.
            SelectedG13Profile = G13ProfileOptions.FirstOrDefault(p => p.Id == existing.G13ProfileId)
                ?? (string.IsNullOrWhiteSpace(existing.G13ProfileId) ? g13Auto
                    : AddMissingG13Option(existing.G13ProfileId!));
            IsMultiplayer = existing.IsMultiplayer;
            IsCoop = existing.IsCoop;
            SupportsController = existing.SupportsController;
            // An unmatched GUID selects None, so saving writes None's Id instead of the stored
            // GUID.
            SelectedProfile = ProfileOptions.FirstOrDefault(p => p.Id == existing.GHubProfileGuid)
                              ?? ProfileOption.None;
        }
    }

    /// <summary>
    /// Builds a new entry from the edited fields only. Blank categories are dropped and duplicates
    /// are removed ignoring case, keeping the first, so "Action", "action", "" becomes ["Action"].
    /// A blank G13 id is saved as null.
    /// </summary>
    public GameEntry ToGameEntry() => new()
    {
        Name = Name,
        ExePath = ExePath,
        IconPath = IconPath,
        BannerPath = BannerPath,
        TrainerPath = TrainerPath,
        AutoLaunchTrainer = AutoLaunchTrainer,
        MapLinks = BuildMapLinks(),
        Arguments = Arguments,
        Notes = Notes,
        Description = Description,
        Categories = new[] { Category1, Category2, Category3 }
            .Where(c => !string.IsNullOrWhiteSpace(c))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList(),
        IsFavorite = IsFavorite,
        IsMultiplayer = IsMultiplayer,
        IsCoop = IsCoop,
        SupportsController = SupportsController,
        GHubProfileGuid = SelectedProfile.Id,
        G13Enabled = G13Enabled,
        G13ProfileId = string.IsNullOrWhiteSpace(SelectedG13Profile.Id) ? null : SelectedG13Profile.Id
    };

    /// <summary>
    /// Copies the edited fields onto an existing entry; what the editor does not show (playtime,
    /// friends, server, last played...) stays as it was.
    /// </summary>
    public void ApplyTo(GameEntry game)
    {
        GameEntry edited = ToGameEntry();
        game.Name = edited.Name;
        game.ExePath = edited.ExePath;
        game.IconPath = edited.IconPath;
        game.BannerPath = edited.BannerPath;
        game.TrainerPath = edited.TrainerPath;
        game.AutoLaunchTrainer = edited.AutoLaunchTrainer;
        game.MapLinks = edited.MapLinks;
        game.Arguments = edited.Arguments;
        game.Notes = edited.Notes;
        game.Description = edited.Description;
        game.Categories = edited.Categories;
        game.IsFavorite = edited.IsFavorite;
        game.IsMultiplayer = edited.IsMultiplayer;
        game.IsCoop = edited.IsCoop;
        game.SupportsController = edited.SupportsController;
        game.GHubProfileGuid = edited.GHubProfileGuid;
        game.G13Enabled = edited.G13Enabled;
        game.G13ProfileId = edited.G13ProfileId;
    }

    /// <summary>
    /// Uses the id as both the Id and the display label, because no profile name is known for it.
    /// </summary>
    private ProfileOption AddMissingG13Option(string id)
    {
        var option = new ProfileOption(id, id);
        G13ProfileOptions.Add(option);
        return option;
    }

    private List<GameMapLink> BuildMapLinks()
    {
        // Other-site links come first, then MapGenie, Wand and GameMappers in that fixed order,
        // each only if its URL is not blank.
        var links = new List<GameMapLink>(_otherMapLinks);
        if (!string.IsNullOrWhiteSpace(MapGenieUrl)) links.Add(new GameMapLink { Site = "MapGenie", Url = MapGenieUrl });
        if (!string.IsNullOrWhiteSpace(WandUrl)) links.Add(new GameMapLink { Site = "Wand", Url = WandUrl });
        if (!string.IsNullOrWhiteSpace(GameMappersUrl)) links.Add(new GameMapLink { Site = "GameMappers", Url = GameMappersUrl });
        return links;
    }

    /// <summary>
    /// Runs on every change to Name, including the change BrowseExe makes, and does nothing for
    /// existing entries.
    /// </summary>
    partial void OnNameChanged(string value)
    {
        if (!_isNewGame)
            return;

        // Fills the trainer path only while it is empty, so a trainer the user chose is never
        // replaced.
        if (string.IsNullOrWhiteSpace(TrainerPath))
        {
            var found = TrainerFileManager.FindExistingForGame(value);
            if (found is not null)
                TrainerPath = found;
        }

        if (_mapCatalog is null)
            return;
        // The search is skipped once any URL is set, including URLs filled by an earlier search,
        // so later name edits do not search again.
        if (!string.IsNullOrWhiteSpace(MapGenieUrl) || !string.IsNullOrWhiteSpace(WandUrl) || !string.IsNullOrWhiteSpace(GameMappersUrl))
            return;

        // The task is discarded on purpose; DebouncedSearchMapsAsync catches its own exceptions.
        _mapSearchCts?.Cancel();
        var cts = new CancellationTokenSource();
        _mapSearchCts = cts;
        _ = DebouncedSearchMapsAsync(value, cts.Token);
    }

    private async Task DebouncedSearchMapsAsync(string name, CancellationToken token)
    {
        try
        {
            // Debounce: a name change within 800 ms cancels this delay, and the resulting
            // OperationCanceledException ends this attempt silently.
            await Task.Delay(800, token);
            // The blank check comes after the delay, so a name cleared by typing still cancels the
            // earlier search without starting a new one.
            if (string.IsNullOrWhiteSpace(name))
                return;

            MapSearchStatus = Strings.Instance.MapSearchInProgress;
            // The token is checked again after the call, in case the catalog returns normally
            // after a cancellation.
            var links = await _mapCatalog!.FindMapLinksAsync(name, token);
            if (token.IsCancellationRequested)
                return;

            foreach (var link in links)
            {
                // Sites other than the three known ones are ignored; if several links share a
                // site, the last one wins.
                switch (link.Site)
                {
                    case "MapGenie": MapGenieUrl = link.Url; break;
                    case "Wand": WandUrl = link.Url; break;
                    case "GameMappers": GameMappersUrl = link.Url; break;
                }
            }

            // The count covers every link returned, including links for sites the switch ignored.
            MapSearchStatus = links.Count > 0
                ? string.Format(Strings.Instance.MapSearchFoundFormat, links.Count)
                : Strings.Instance.MapSearchNoneFound;
        }
        catch (OperationCanceledException)
        {
        }
        catch
        {
            // Other failures only set a status message; cancellation shows nothing.
            MapSearchStatus = Strings.Instance.MapSearchFailed;
        }
    }

    [RelayCommand]
    private void BrowseExe()
    {
        // Name is taken from the file name only while it is blank, e.g. "C:\Games\Foo.exe" gives
        // "Foo", which for a new game then triggers OnNameChanged.
        var dlg = new OpenFileDialog { Filter = Strings.Instance.ExeFileFilter };
        if (dlg.ShowDialog() == true)
        {
            ExePath = dlg.FileName;
            if (string.IsNullOrWhiteSpace(Name))
                Name = Path.GetFileNameWithoutExtension(dlg.FileName);
            // The icon is resolved from the executable only while no icon path is set.
            if (string.IsNullOrWhiteSpace(IconPath))
            {
                var icon = GameIconResolver.ResolveIcon(dlg.FileName);
                if (icon is not null)
                    IconPath = icon;
            }
        }
    }

    [RelayCommand]
    private void BrowseIcon()
    {
        var dlg = new OpenFileDialog { Filter = Strings.Instance.ImageFileFilter };
        if (dlg.ShowDialog() == true)
            IconPath = dlg.FileName;
    }

    [RelayCommand]
    private void BrowseBanner()
    {
        var dlg = new OpenFileDialog { Filter = Strings.Instance.ImageFileFilter };
        if (dlg.ShowDialog() == true)
            BannerPath = dlg.FileName;
    }

    [RelayCommand]
    private void BrowseTrainer()
    {
        var dlg = new OpenFileDialog { Filter = Strings.Instance.ExeFileFilter };
        if (dlg.ShowDialog() != true)
            return;

        // The trainer is moved into a folder for the game; with no name yet, the trainer's own
        // file name is used, e.g. "FooTrainer".
        var gameForFolder = string.IsNullOrWhiteSpace(Name)
            ? Path.GetFileNameWithoutExtension(dlg.FileName)
            : Name;
        // TrainerPath takes the path returned by MoveForGame, not the path picked in the dialog.
        TrainerPath = TrainerFileManager.MoveForGame(dlg.FileName, gameForFolder);
    }

    [RelayCommand]
    private void Save()
    {
        // The name is checked first, so an empty name is reported even when the executable is also
        // missing.
        if (string.IsNullOrWhiteSpace(Name))
        {
            ValidationMessage = Strings.Instance.ValidationNameRequired;
            return;
        }

        // The executable must exist on disk at save time, not just be filled in.
        if (string.IsNullOrWhiteSpace(ExePath) || !File.Exists(ExePath))
        {
            ValidationMessage = Strings.Instance.ValidationExeRequired;
            return;
        }

        // True marks acceptance; ValidationMessage is left as it was on success.
        RequestClose?.Invoke(this, true);
    }

    [RelayCommand]
    private void Cancel() => RequestClose?.Invoke(this, false);
}
