using System.ComponentModel;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Media.Imaging;
using Launcher.Converters;
using Launcher.Localization;
using Launcher.Services.GameScanning;
using Launcher.ViewModels;
using Shared;
using Shared.StreamDeck;

namespace Launcher.Services;

/// <summary>
/// What the Stream Deck API serves, over the library that MainViewModel holds. The library is read
/// and games are launched on the UI thread, through the context the start hands in.
/// </summary>
public sealed class StreamDeckHost(MainViewModel main, SynchronizationContext uiContext) : IStreamDeckHost
{
    public string AppVersion => UpdateService.CurrentVersion.ToString(3);

    /// <summary>
    /// A game's id: the start of a hash of its identity key (compared ignoring case, as keys are),
    /// so it stays the same across runs and is safe in a URL path.
    /// </summary>
    private static string IdFor(GameEntry game) =>
        Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(GameIdentity.Key(game.ExePath, game.Arguments).ToLowerInvariant())))[..16].ToLowerInvariant();

    public IReadOnlyList<StreamDeckGame> ListGames() =>
        Cards().Select(c => new StreamDeckGame(
            IdFor(c.Model),
            c.Name,
            c.IsInstalled,
            c.IsFavorite,
            c.LastPlayedUtc,
            File.Exists(c.Model.TrainerPath),
            c.HasSteamStore,
            IsRunning(c.Model.ExePath),
            c.Model.MapLinks.Select(l => new StreamDeckMapLink(l.Site, l.Url)).ToList()))
        .ToList();

    /// <summary>The game's icon, else its banner, decoded at that width, with the phosphor tint while it runs.</summary>
    public byte[]? GetIconPng(string id, int size, bool running)
    {
        GameCardViewModel? card = Find(id);
        string? art = new[] { card?.IconPath, card?.BannerPath }.FirstOrDefault(File.Exists);
        BitmapSource? bitmap = art is null ? null : AsyncImageLoader.DecodeAndFreeze(art, size, running);
        if (bitmap is null) return null;

        var encoder = new PngBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap));
        using var stream = new MemoryStream();
        encoder.Save(stream);
        return stream.ToArray();
    }

    public Task<StreamDeckResult> PlayAsync(string id)
    {
        var done = new TaskCompletionSource<StreamDeckResult>();
        uiContext.Post(async _ =>
        {
            try
            {
                GameCardViewModel? card = Find(id);
                LaunchResult? result = card is null ? null : await card.PlayWithResultAsync();
                done.SetResult(result is null
                    ? new StreamDeckResult(false, Strings.Instance.StreamDeckUnknownGame)
                    : new StreamDeckResult(result.Success, result.StatusMessage));
            }
            catch (Exception ex)
            {
                done.SetException(ex);
            }
        }, null);
        return done.Task;
    }

    public StreamDeckResult OpenMap(string id, int index)
    {
        GameCardViewModel? card = Find(id);
        if (card is null) return new StreamDeckResult(false, Strings.Instance.StreamDeckUnknownGame);
        if (index < 0 || index >= card.Model.MapLinks.Count) return new StreamDeckResult(false, Strings.Instance.MapSearchNoneFound);
        GameMapLink link = card.Model.MapLinks[index];
        Open(link.Url);
        return new StreamDeckResult(true, string.Format(Strings.Instance.MapTooltipFormat, link.Site));
    }

    /// <summary>The store page opens in the Steam client, as on the game page.</summary>
    public StreamDeckResult OpenStore(string id)
    {
        GameCardViewModel? card = Find(id);
        if (card is null) return new StreamDeckResult(false, Strings.Instance.StreamDeckUnknownGame);
        if (card.SteamAppId is null) return new StreamDeckResult(false, Strings.Instance.StreamDeckNoSteamStore);
        Open("steam://store/" + card.SteamAppId);
        return new StreamDeckResult(true, Strings.Instance.SteamStoreTooltip);
    }

    public StreamDeckResult LaunchTrainer(string id)
    {
        GameCardViewModel? card = Find(id);
        if (card is null) return new StreamDeckResult(false, Strings.Instance.StreamDeckUnknownGame);
        if (!File.Exists(card.Model.TrainerPath)) return new StreamDeckResult(false, Strings.Instance.StreamDeckNoTrainer);
        Open(card.Model.TrainerPath);
        return new StreamDeckResult(true, Strings.Instance.TrainerTooltip);
    }

    /// <summary>Opens an address, or starts a file from its own folder.</summary>
    public static void Open(string target) =>
        Process.Start(new ProcessStartInfo(target) { UseShellExecute = true, WorkingDirectory = File.Exists(target) ? Path.GetDirectoryName(target)! : "" });

    /// <summary>The library as the UI thread holds it.</summary>
    private List<GameCardViewModel> Cards()
    {
        List<GameCardViewModel> cards = [];
        uiContext.Send(_ => cards = main.AllCards.ToList(), null);
        return cards;
    }

    private GameCardViewModel? Find(string id) => Cards().FirstOrDefault(c => IdFor(c.Model) == id);

    /// <summary>True when a process runs from the game's exe.</summary>
    private static bool IsRunning(string exePath)
    {
        if (!File.Exists(exePath)) return false;
        foreach (Process process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(exePath)))
        {
            using (process)
            {
                try
                {
                    if (string.Equals(process.MainModule?.FileName, exePath, StringComparison.OrdinalIgnoreCase)) return true;
                }
                catch (Exception ex) when (ex is Win32Exception or InvalidOperationException)
                {
                }
            }
        }
        return false;
    }
}
