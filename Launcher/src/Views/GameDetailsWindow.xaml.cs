using System.Windows;
using Launcher.ViewModels;

namespace Launcher.Views;

/// <summary>The game's friends who own it.</summary>
public partial class GameDetailsWindow : Window
{
    public GameDetailsWindow(GameDetailsViewModel details)
    {
        DataContext = details;
        InitializeComponent();
    }
}
