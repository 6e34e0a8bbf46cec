using System;
using System.IO;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Launcher.Localization;
using Launcher.Services;
using Shared;

namespace Launcher.ViewModels;

/// <summary>
/// One row in the "Server Games" list. Wraps a game that carries a <see cref="ServerInfo"/> —
/// i.e. one that's also a dedicated-server tool. Every change to a detail field is written straight
/// back to <see cref="Game"/> (via <see cref="Save"/>) and reported to the owner through the
/// field-changed callback.
/// </summary>
public sealed partial class ServerGameViewModel : ObservableObject
{
    private readonly Action _onFieldChanged;
    private readonly Action<ServerGameViewModel> _onRemove;
    /// <summary>
    /// Set only inside the constructor; Save checks it to skip write-back while fields are being
    /// filled.
    /// </summary>
    private readonly bool _isLoading;

    public GameEntry Game { get; }

    public string Name => Game.Name;

    public bool IsInstalled => File.Exists(Game.ExePath);

    public string InstalledDisplay => IsInstalled ? Strings.Instance.StatusInstalled : Strings.Instance.StatusNotInstalled;

    /// <summary>The game client's own Steam App ID, read out of its launch arguments.</summary>
    public string GameAppId => SteamAppIdParser.Extract(Game.Arguments) ?? "—";

    // The app's ServerInfo record, held flat so the editor can bind straight to each field.
    [ObservableProperty] private string serverAppId;
    [ObservableProperty] private bool serverInstalled;
    [ObservableProperty] private bool supportsWorkshop;
    [ObservableProperty] private int maxPlayers;
    [ObservableProperty] private bool supportsMods;
    [ObservableProperty] private string modSource;
    [ObservableProperty] private string portText;
    [ObservableProperty] private string recommendedSpecs;
    [ObservableProperty] private string setupGuideUrl;
    [ObservableProperty] private string notes;

    public ServerGameViewModel(GameEntry game, Action onFieldChanged, Action<ServerGameViewModel> onRemove)
    {
        Game = game;
        _onFieldChanged = onFieldChanged;
        _onRemove = onRemove;

        // Suppress Save() while we copy the existing values in, so loading a profile doesn't write it back.
        _isLoading = true;

        // Reads Server without a null check, so the game passed in must carry server info.
        ServerInfo server = game.Server;

        // Backing fields are assigned directly, so no change callback runs here; the loading flag
        // is a second guard.
        serverAppId = server.ServerAppId;
        serverInstalled = server.ServerInstalled;
        supportsWorkshop = server.SupportsWorkshop;
        maxPlayers = server.MaxPlayers;
        supportsMods = server.SupportsMods;
        modSource = server.ModSource;

        // A missing port shows as an empty box, and Save turns that back into null.
        portText = server.DefaultPort?.ToString() ?? "";

        recommendedSpecs = server.RecommendedSpecs;
        setupGuideUrl = server.SetupGuideUrl;
        notes = server.Notes;

        _isLoading = false;
    }

    /// <summary>
    /// Every editable field saves the whole record on each change, not only the field that changed.
    /// </summary>
    partial void OnServerAppIdChanged(string value) => Save();
    partial void OnServerInstalledChanged(bool value) => Save();
    partial void OnSupportsWorkshopChanged(bool value) => Save();
    partial void OnMaxPlayersChanged(int value) => Save();
    partial void OnSupportsModsChanged(bool value) => Save();
    partial void OnModSourceChanged(string value) => Save();
    partial void OnPortTextChanged(string value) => Save();
    partial void OnRecommendedSpecsChanged(string value) => Save();
    partial void OnSetupGuideUrlChanged(string value) => Save();
    partial void OnNotesChanged(string value) => Save();

    /// <summary>Push the current field values back onto the underlying game record.</summary>
    private void Save()
    {
        // Skips write-back while the constructor fills the fields.
        if (_isLoading) return;

        ServerInfo server = Game.Server;

        // Defensive: if server info was removed we can't save changes.
        if (server == null) return;

        server.ServerAppId = ServerAppId;
        server.ServerInstalled = ServerInstalled;
        server.SupportsWorkshop = SupportsWorkshop;
        server.MaxPlayers = MaxPlayers;
        server.SupportsMods = SupportsMods;
        server.ModSource = ModSource;
        // Text that is not a whole number, such as "" or "27a", stores null rather than an old or
        // partial value.
        server.DefaultPort = int.TryParse(PortText, out int p) ? p : null;
        server.RecommendedSpecs = RecommendedSpecs;
        server.SetupGuideUrl = SetupGuideUrl;
        server.Notes = Notes;

        // Runs only after every field is written, so the owner sees a complete record.
        _onFieldChanged();
    }

    /// <summary>Demote this game back to a plain game — drop its server info.</summary>
    [RelayCommand]
    private void Remove()
    {
        // Clearing Server first means any later Save on this row writes nothing before the owner
        // removes it.
        Game.Server = null;
        _onRemove(this);
    }
}
