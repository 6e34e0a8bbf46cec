/*
 * Keeps the blacklist service it is given only to open a blacklist editor as a child dialog. Each
 * opening gets a fresh BlacklistViewModel, which reloads the list when shown.
 */
using System.Windows;
using Launcher.Services.GameScanning;
using Launcher.ViewModels;

namespace Launcher.Views;

/// <summary>Scans for installed games on open; the view model asks to close.</summary>
public partial class ScanResultsWindow : Window
{
    private readonly IScanBlacklistService _blacklist;

    public ScanResultsWindow(ScanResultsViewModel scan, IScanBlacklistService blacklist)
    {
        _blacklist = blacklist;
        DataContext = scan;
        scan.CloseRequested += (_, _) => Close();
        Loaded += async (_, _) => await scan.ScanAsync();
        InitializeComponent();
    }

    private void OnManageBlacklistClick(object sender, RoutedEventArgs e) =>
        new BlacklistWindow(new BlacklistViewModel(_blacklist)) { Owner = this }.ShowDialog();
}
