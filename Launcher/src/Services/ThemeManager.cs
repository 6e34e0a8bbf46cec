using System.Windows;
using System.Windows.Media;

namespace Launcher.Services;

/// <summary>
/// Sets the application's accent brush that the views use through DynamicResource, so a new
/// colour shows at once.
/// </summary>
public static class ThemeManager
{
    public const string AccentBrushKey = "AccentBrush";

    public static void ApplyAccentColor(string hex)
    {
        var brush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));
        brush.Freeze();
        Application.Current.Resources[AccentBrushKey] = brush;
    }
}
