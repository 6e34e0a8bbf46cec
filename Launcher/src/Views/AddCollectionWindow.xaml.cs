/*
 * Collects a collection name and its keywords. Save shows a validation message until both are
 * filled in, then sets DialogResult, so the caller reads CollectionName and Keywords only after
 * ShowDialog returns true.
 */
using System.Windows;
using Launcher.Localization;

namespace Launcher.Views;

/// <summary>Asks for a collection's name and its comma-separated keywords.</summary>
public partial class AddCollectionWindow : Window
{
    public string CollectionName => NameBox.Text.Trim();

    /// <summary>
    /// Splits on commas, trims each piece and drops the empty ones, so "a, ,b" gives ["a", "b"].
    /// </summary>
    public List<string> Keywords => KeywordsBox.Text.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

    public AddCollectionWindow()
    {
        InitializeComponent();
    }

    private void OnSaveClick(object sender, RoutedEventArgs e)
    {
        if (CollectionName.Length == 0)
            ValidationText.Text = Strings.Instance.ValidationCollectionNameRequired;
        else if (Keywords.Count == 0)
            ValidationText.Text = Strings.Instance.ValidationCollectionKeywordsRequired;
        else
            DialogResult = true;
    }
}
