using System.Windows;
using Launcher.ViewModels;

namespace Launcher.Views;

/// <summary>Scans the library for maps on open; the view model asks to close.</summary>
public partial class MapScanWindow : Window
{
    public MapScanWindow(MapScanViewModel scan)
    {
        DataContext = scan;
        scan.CloseRequested += (_, _) => Close();
        Loaded += async (_, _) => await scan.ScanAsync();
        InitializeComponent();
    }
}
