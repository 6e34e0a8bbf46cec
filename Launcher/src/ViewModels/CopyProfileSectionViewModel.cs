/*
 * Drives a dialog that copies one actuation page of a G HUB profile onto other profiles. LoadAsync
 * initialises the client, caches all profiles and all profile-linked cards, and offers as sources
 * only profiles that own a card. Selecting a source runs the generated change hook, which rebuilds
 * the target and section lists from those caches, so LoadAsync must run first. CopyAsync sends the
 * source id, section attribute, device signature and checked target ids to the client and reports
 * the outcome in StatusMessage while IsBusy is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GHubSdk;
using Shared;

namespace Launcher.ViewModels;

/// <summary>
/// Une page <c>PersistedActuation*</c> d'un profil (bindings + mode clavier + multi-key),
/// identifiée par son attribut et le signataire du device tenant des boutons.
/// </summary>
public sealed class ProfileSectionOption
{
    public required string Attribute { get; init; }
    public required string DeviceSignature { get; init; }

    /// <summary>
    /// An empty or null signature gives just the attribute; attribute "A" with signature "S" gives
    /// "A — S". This text is also the section sort key.
    /// </summary>
    public string Label =>
        string.IsNullOrEmpty(DeviceSignature) ? Attribute : $"{Attribute} — {DeviceSignature}";

    public override string ToString() => Label;
}

/// <summary>Profil cible sélectionnable pour la copie de section.</summary>
public sealed partial class CopyProfileTargetOption : ObservableObject
{
    public CopyProfileTargetOption(GHubProfileInfo profile)
    {
        Id = profile.Id;
        Name = profile.Name;
    }

    public string Id { get; }
    public string Name { get; }

    [ObservableProperty] private bool isSelected;
}

/// <summary>
/// ViewModel de la fenêtre "Copier section vers d'autres profils".
/// Charge les profils G HUB, propose les pages <c>PersistedActuation*</c> du profil source,
/// puis réécrit la page choisie sur les profils cibles via l'API native.
/// </summary>
public sealed partial class CopyProfileSectionViewModel : ObservableObject
{
    public event EventHandler<bool?>? RequestClose;

    private readonly IGHubClient _ghub;

    [ObservableProperty]
    private ObservableCollection<GHubProfileInfo> sourceProfiles = new();

    [ObservableProperty]
    private GHubProfileInfo? selectedSourceProfile;

    [ObservableProperty]
    private ObservableCollection<ProfileSectionOption> sections = new();

    [ObservableProperty]
    private ProfileSectionOption? selectedSection;

    [ObservableProperty]
    private ObservableCollection<CopyProfileTargetOption> targetProfiles = new();

    [ObservableProperty] private bool isBusy;
    [ObservableProperty] private string statusMessage = "";

    /// <summary>
    /// Filled by LoadAsync; the selection hook filters these caches instead of querying the client
    /// again.
    /// </summary>
    private IReadOnlyList<GHubProfileInfo> _allProfiles = Array.Empty<GHubProfileInfo>();
    private IReadOnlyList<GHubProfileCardInfo> _allCards = Array.Empty<GHubProfileCardInfo>();

    public CopyProfileSectionViewModel(IGHubClient ghub)
    {
        _ghub = ghub;
    }

    public async Task LoadAsync()
    {
        IsBusy = true;
        try
        {
            await _ghub.InitializeAsync();
            _allProfiles = await _ghub.GetProfilesAsync();
            _allCards = await _ghub.GetProfileLinkedCardsAsync();
            // A profile qualifies as a source only if some card references its id; the set
            // collapses profiles that have several cards.
            var sourceIds = _allCards.Select(c => c.ProfileId).ToHashSet();
            SourceProfiles = new ObservableCollection<GHubProfileInfo>(
                _allProfiles.Where(p => sourceIds.Contains(p.Id)).OrderBy(p => p.Name));
            if (SourceProfiles.Count == 0)
            {
                StatusMessage = Localization.Strings.Instance.CopyHeadsetNoSourceMessage;
            }

            // Assigning this fires OnSelectedSourceProfileChanged; with no sources it stays null,
            // so CopyAsync does nothing.
            SelectedSourceProfile = SourceProfiles.FirstOrDefault();
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(Localization.Strings.Instance.CopyHeadsetLoadErrorFormat, ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void SelectAllTargets()
    {
        foreach (var t in TargetProfiles) t.IsSelected = true;
    }

    [RelayCommand]
    private async Task CopyAsync()
    {
        if (SelectedSourceProfile is null || SelectedSection is null) return;

        var targetIds = TargetProfiles.Where(t => t.IsSelected).Select(t => t.Id).ToList();
        if (targetIds.Count == 0) return;

        IsBusy = true;
        StatusMessage = "";
        try
        {
            // One call covers every target, so any failure is reported once; success reports the
            // number requested, e.g. three checked profiles give 3.
            await _ghub.CopyProfileCardAsync(
                SelectedSourceProfile.Id,
                SelectedSection.Attribute,
                SelectedSection.DeviceSignature,
                targetIds);
            StatusMessage = string.Format(
                Localization.Strings.Instance.CopyHeadsetSuccessFormat, targetIds.Count);
        }
        catch (Exception ex)
        {
            StatusMessage = string.Format(Localization.Strings.Instance.CopyHeadsetErrorFormat, ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private void Close()
    {
        RequestClose?.Invoke(this, true);
    }

    partial void OnSelectedSourceProfileChanged(GHubProfileInfo? value)
    {
        // Every cached profile except the source, sorted by name, rebuilt with IsSelected false,
        // so earlier checks are lost when the source changes.
        TargetProfiles = new ObservableCollection<CopyProfileTargetOption>(
            _allProfiles
                .Where(p => value is null || p.Id != value.Id)
                .OrderBy(p => p.Name)
                .Select(p => new CopyProfileTargetOption(p)));

        // DistinctBy keeps the first card for each (attribute, signature) pair before sorting by
        // Label; a null source yields an empty list.
        Sections = new ObservableCollection<ProfileSectionOption>(
            _allCards
                .Where(c => value is not null && c.ProfileId == value.Id)
                .Select(c => new ProfileSectionOption
                {
                    Attribute = c.Attribute,
                    DeviceSignature = c.DeviceSignature,
                })
                .DistinctBy(s => (s.Attribute, s.DeviceSignature))
                .OrderBy(s => s.Label));
        // Null when there are no sections, which keeps CopyAsync inert.
        SelectedSection = Sections.FirstOrDefault();
    }
}
