using System.Windows;
using Launcher.ViewModels;

namespace Launcher.Views;

/// <summary>Loads the G HUB profiles on open; the view model asks to close.</summary>
public partial class CopyProfileSectionWindow : Window
{
    public CopyProfileSectionWindow(CopyProfileSectionViewModel copy)
    {
        DataContext = copy;
        copy.RequestClose += (_, _) => Close();
        Loaded += async (_, _) => await copy.LoadAsync();
        InitializeComponent();
    }
}
