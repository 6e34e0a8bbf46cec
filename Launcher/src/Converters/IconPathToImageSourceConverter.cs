/*
 * Binding converter that turns an existing file path into a frozen bitmap, decoded on the calling
 * thread at the width given as the converter parameter. Bitmaps are cached per path and width for
 * the life of the process.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace Launcher.Converters;

public sealed class IconPathToImageSourceConverter : IValueConverter
{
    /// <summary>
    /// Has no lock, so it relies on being used from a single thread; failed loads are not cached.
    /// </summary>
    private static readonly Dictionary<string, BitmapImage> Cache = new(StringComparer.OrdinalIgnoreCase);

    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not string path || string.IsNullOrWhiteSpace(path) || !File.Exists(path))
        {
            return null;
        }

        var width = 0;
        // A missing or non-numeric parameter leaves width at 0, which decodes at full size.
        if (parameter is string param && int.TryParse(param, out var parsed))
        {
            width = parsed;
        }

        var key = $"{path}|{width}";
        if (Cache.TryGetValue(key, out var cached))
        {
            return cached;
        }

        try
        {
            var bitmap = new BitmapImage();
            bitmap.BeginInit();
            // OnLoad reads the whole file at EndInit, so the file is not held open afterwards.
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            if (width > 0)
            {
                bitmap.DecodePixelWidth = width;
            }

            bitmap.UriSource = new Uri(path, UriKind.Absolute);
            bitmap.EndInit();
            bitmap.Freeze();

            Cache[key] = bitmap;
            return bitmap;
        }
        catch
        {
            return null;
        }
    }

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        throw new NotSupportedException();
    }
}
