using System.Windows;
using Launcher.ViewModels;

namespace Launcher.Views;

/// <summary>Looks up the library's Steam games in the store on open; the view model asks to close.</summary>
public partial class SteamEnrichWindow : Window
{
    public SteamEnrichWindow(SteamEnrichViewModel enrich)
    {
        DataContext = enrich;
        enrich.CloseRequested += (_, _) => Close();
        Loaded += async (_, _) => await enrich.ScanAsync();
        InitializeComponent();
    }
}
