using System.Windows;
using Launcher.ViewModels;

namespace Launcher.Views;

/// <summary>Scans the Steam library on open; the view model asks to close.</summary>
public partial class SteamImportWindow : Window
{
    public SteamImportWindow(SteamImportViewModel import)
    {
        DataContext = import;
        import.CloseRequested += (_, _) => Close();
        Loaded += async (_, _) => await import.ScanAsync();
        InitializeComponent();
    }
}
