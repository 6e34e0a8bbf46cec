/*
 * Binding converter that derives an image height from a bound width at a 1.25 ratio, for example
 * 168 gives 210; any non-double input gives 210.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Launcher.Converters;

public sealed class WidthToImageHeightConverter : IValueConverter
{
    /// <summary>
    /// Shared instance for use without declaring a resource.
    /// </summary>
    public static readonly WidthToImageHeightConverter Instance = new();

    private const double Ratio = 1.25;

    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is double width)
        {
            return width * Ratio;
        }

        return 210.0;
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
