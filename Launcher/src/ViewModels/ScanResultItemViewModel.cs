/*
 * Wraps a discovered game for a scan-results list, exposing its name, path, source and icon for
 * binding, plus a selection flag that starts true.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Launcher.Services.GameScanning;

namespace Launcher.ViewModels;

public sealed partial class ScanResultItemViewModel : ObservableObject
{
    public DiscoveredGame Game { get; }
    public string Name => Game.Name;
    public string ExePath => Game.ExePath;
    public string Source => Game.Source;
    public string? IconPath => Game.IconPath;

    [ObservableProperty] private bool isSelected = true;

    public ScanResultItemViewModel(DiscoveredGame game)
    {
        Game = game;
    }
}
