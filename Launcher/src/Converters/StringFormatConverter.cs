using System.Globalization;
using System.Windows.Data;

namespace Launcher.Converters;

/// <summary>
/// Formats a localized format string (the first value, e.g. Strings.GamesCountFormat) with the
/// other values, so a language switch re-formats the text.
/// </summary>
public sealed class StringFormatConverter : IMultiValueConverter
{
    public object Convert(object[] values, Type targetType, object? parameter, CultureInfo culture) =>
        values.Length > 0 && values[0] is string format ? string.Format(format, values[1..]) : "";

    public object[] ConvertBack(object value, Type[] targetTypes, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
