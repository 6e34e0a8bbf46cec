/*
 * Binds the blacklist view model and fills it once the window's Loaded event fires.
 */
using System.Windows;
using Launcher.ViewModels;

namespace Launcher.Views;

/// <summary>Lists the scan blacklist on open.</summary>
public partial class BlacklistWindow : Window
{
    public BlacklistWindow(BlacklistViewModel blacklist)
    {
        DataContext = blacklist;
        Loaded += async (_, _) => await blacklist.LoadAsync();
        InitializeComponent();
    }
}
