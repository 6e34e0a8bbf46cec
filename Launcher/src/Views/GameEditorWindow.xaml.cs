/*
 * Wraps a game editor view model, titled by whether the game is new. Editor stays public so the
 * caller can read the edited values after ShowDialog.
 */
using System.Windows;
using Launcher.Localization;
using Launcher.ViewModels;

namespace Launcher.Views;

/// <summary>The game editor; the view model's RequestClose gives the dialog result.</summary>
public partial class GameEditorWindow : Window
{
    public AddEditGameViewModel Editor { get; }

    public GameEditorWindow(AddEditGameViewModel editor, bool isNew)
    {
        Editor = editor;
        DataContext = editor;
        Title = isNew ? Strings.Instance.AddGameButton : Strings.Instance.EditTooltip;
        // Setting DialogResult closes a window shown with ShowDialog.
        editor.RequestClose += (_, result) => DialogResult = result;
        InitializeComponent();
    }
}
