/*
 * Loads an image file into a WPF Image off the UI thread, optionally re-tinted to a green
 * monochrome look, and caches the results. Setting Path or Phosphor calls Reload, which clears the
 * Source, builds a key from path, decode width and phosphor flag, then either applies a cached
 * bitmap or joins or starts a background decode kept in Pending. When the decode ends, a
 * thread-pool continuation moves the result into Cache, drops the Pending entry and posts back to
 * the element's dispatcher. Cache and Pending are only touched under Lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Launcher.Converters;

public static class AsyncImageLoader
{
    /// <summary>
    /// Finished bitmaps are kept for the life of the process; a failed decode is never stored, so
    /// the next Reload tries the file again.
    /// </summary>
    private static readonly Dictionary<string, BitmapSource> Cache = new Dictionary<string, BitmapSource>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// In-flight decodes by key, so several Images asking for the same key share one Task instead
    /// of decoding the file twice.
    /// </summary>
    private static readonly Dictionary<string, Task<BitmapSource?>> Pending =
        new Dictionary<string, Task<BitmapSource?>>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Needed because the continuation touches both dictionaries from a thread-pool thread while
    /// Reload runs on the UI thread.
    /// </summary>
    private static readonly object Lock = new();

    public static readonly DependencyProperty PathProperty = DependencyProperty.RegisterAttached(
        "Path",
        typeof(string),
        typeof(AsyncImageLoader),
        new PropertyMetadata(null, OnPathChanged));

    /// <summary>
    /// Has no change callback, so it is only read when Path or Phosphor changes; set it before
    /// them. The default 0 means full size.
    /// </summary>
    public static readonly DependencyProperty DecodeWidthProperty = DependencyProperty.RegisterAttached(
        "DecodeWidth",
        typeof(int),
        typeof(AsyncImageLoader),
        new PropertyMetadata(0));

    public static readonly DependencyProperty PhosphorProperty = DependencyProperty.RegisterAttached(
        "Phosphor",
        typeof(bool),
        typeof(AsyncImageLoader),
        new PropertyMetadata(false, OnPhosphorChanged));

    public static void SetPath(DependencyObject element, string? value) => element.SetValue(PathProperty, value);
    public static string? GetPath(DependencyObject element) => (string?)element.GetValue(PathProperty);

    public static void SetDecodeWidth(DependencyObject element, int value) => element.SetValue(DecodeWidthProperty, value);
    public static int GetDecodeWidth(DependencyObject element) => (int)element.GetValue(DecodeWidthProperty);

    public static void SetPhosphor(DependencyObject element, bool value) => element.SetValue(PhosphorProperty, value);
    public static bool GetPhosphor(DependencyObject element) => (bool)element.GetValue(PhosphorProperty);

    private static void OnPhosphorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is Image image) Reload(image);
    }

    private static void OnPathChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not Image image) return;
        Reload(image);
    }

    private static void Reload(Image image)
    {
        // Cleared first so the previous image does not linger while loading, and stays blank if
        // the path is empty or missing.
        image.Source = null;
        var path = GetPath(image);
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return;
        var w = GetDecodeWidth(image);
        var phosphor = GetPhosphor(image);
        // Example key: "C:\art\a.png|200|True"; the case-insensitive comparer lets differently
        // cased paths share one entry.
        var cacheKey = path + "|" + w + "|" + phosphor;

        Task<BitmapSource?> task;
        lock (Lock)
        {
            if (Cache.TryGetValue(cacheKey, out var cached))
            {
                image.Source = cached;
                return;
            }
            if (!Pending.TryGetValue(cacheKey, out task!))
            {
                task = Task.Run(() => DecodeAndFreeze(path, w, phosphor));
                Pending[cacheKey] = task;
            }
        }

        var dispatcher = image.Dispatcher;
        // Each Reload adds its own continuation, so every Image waiting on a shared task gets the
        // result.
        _ = task.ContinueWith(t =>
        {
            // A faulted or cancelled task yields null.
            var result = t.Status == TaskStatus.RanToCompletion ? t.Result : null;
            lock (Lock)
            {
                if (result != null) Cache[cacheKey] = result;
                Pending.Remove(cacheKey);
            }
            // Image has thread affinity, so Source is only set through its dispatcher.
            dispatcher.BeginInvoke(new Action(() =>
            {
                // Apply only if the element still asks for the same image + effect
                if (GetPath(image) == path && GetPhosphor(image) == phosphor)
                    image.Source = result; // null => WPF shows a blank, not a crash
            }));
        }, TaskScheduler.Default);
    }

    internal static BitmapSource? DecodeAndFreeze(string path, int decodeWidth, bool phosphor)
    {
        // All decoding/IO/pixel work strictly on the background thread; never touch a UI
        // element from here. Any failure (corrupt/locked file, OOM) => return null.
        try
        {
            var bmp = new BitmapImage();
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                bmp.BeginInit();
                // OnLoad is required here because the stream is disposed right after EndInit.
                bmp.CacheOption = BitmapCacheOption.OnLoad; // reads all bytes; frees the file lock
                // With only the width set, WPF scales the height to keep the aspect ratio.
                if (decodeWidth > 0) bmp.DecodePixelWidth = decodeWidth;
                bmp.StreamSource = stream;
                bmp.EndInit();
            }
            bmp.Freeze(); // thread-safe: no UI thread affinity

            if (!phosphor) return bmp;

            // Phosphor terminal look: drop colour and re-tint the art into green. sRGB->gray
            // luma weighting, keeping the image's own luminance (shading/relief survives) and
            // mapping it into a dark->bright green. Baked at decode time, so zero per-frame cost.
            var conv = new FormatConvertedBitmap(bmp, PixelFormats.Bgra32, null, 0);
            // Bgra32 is 4 bytes per pixel, so a 100-pixel-wide image has 400-byte rows.
            int stride = conv.PixelWidth * 4;
            var px = new byte[stride * conv.PixelHeight];
            conv.CopyPixels(px, stride, 0);
            // Only B, G and R are rewritten; alpha at i+3 is kept.
            for (int i = 0; i < px.Length; i += 4)
            {
                byte b = px[i], g = px[i + 1];
                // Example: white (255,255,255) gives luma 255, then B 30, G 190 and R 56; black
                // gives B 0, G 7, R 0.
                byte luma = (byte)Math.Clamp(px[i + 2] * 0.2126 + g * 0.7152 + b * 0.0722, 0, 255);
                px[i]     = (byte)(luma * 0.12);          // B  (kills any blue cast)
                px[i + 1] = (byte)Math.Min(210, luma * 0.72 + 7); // G  dominant, lifted off pure black
                px[i + 2] = (byte)(luma * 0.22);          // R  whisper of R => dark amber/phosphor
            }
            var outBmp = BitmapSource.Create(conv.PixelWidth, conv.PixelHeight, conv.DpiX, conv.DpiY,
                                             PixelFormats.Bgra32, null, px, stride);
            outBmp.Freeze();
            return outBmp;
        }
        catch
        {
            return null;
        }
    }
}
