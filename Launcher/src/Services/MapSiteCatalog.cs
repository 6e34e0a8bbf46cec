using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using Shared;

namespace Launcher.Services;

/// <summary>
/// Finds a game's interactive maps on MapGenie, Wand and GameMappers. Each site's catalogue is the
/// list of its pages, read from its sitemap (a sitemap index is followed to its sitemaps). A game
/// has a map on a site when its name, reduced to a slug, is a path segment of one of the site's
/// pages; the link is that page's address up to that segment.
/// </summary>
public sealed partial class MapSiteCatalog : IMapSiteCatalog
{
    /// <summary>Site values as the editor and the game page know them, with the real sites.</summary>
    public static readonly IReadOnlyDictionary<string, string> DefaultSites = new Dictionary<string, string>
    {
        ["MapGenie"] = "https://mapgenie.io",
        ["Wand"] = "https://www.wand.com",
        ["GameMappers"] = "https://www.gamemappers.com",
    };

    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(20) };
    private readonly IReadOnlyDictionary<string, string> _sites;
    /// <summary>Pages per site; a site is here only once its sitemap was read.</summary>
    private readonly Dictionary<string, List<Uri>> _catalogues = [];
    private readonly SemaphoreSlim _loadLock = new(1, 1);

    public MapSiteCatalog(IReadOnlyDictionary<string, string>? sites = null)
    {
        _sites = sites ?? DefaultSites;
    }

    /// <summary>Loads the catalogues not loaded yet; a site that can't be reached is tried again next time.</summary>
    public async Task PreloadAsync(CancellationToken cancellationToken = default)
    {
        await _loadLock.WaitAsync(cancellationToken);
        try
        {
            foreach ((string site, string baseUrl) in _sites)
            {
                if (_catalogues.ContainsKey(site)) continue;
                try
                {
                    var pages = new List<Uri>();
                    await ReadSitemapAsync(new Uri(baseUrl.TrimEnd('/') + "/sitemap.xml"), pages, cancellationToken);
                    _catalogues[site] = pages;
                }
                catch (Exception ex) when (ex is HttpRequestException or XmlException
                                               || (ex is TaskCanceledException && !cancellationToken.IsCancellationRequested))
                {
                }
            }
        }
        finally
        {
            _loadLock.Release();
        }
    }

    public async Task<IReadOnlyList<GameMapLink>> FindMapLinksAsync(string gameName, CancellationToken cancellationToken = default)
    {
        await PreloadAsync(cancellationToken);
        string slug = Slug(gameName);
        var links = new List<GameMapLink>();
        if (slug.Length == 0) return links;

        foreach ((string site, List<Uri> pages) in _catalogues)
        {
            foreach (Uri page in pages)
            {
                string[] segments = page.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
                int index = Array.FindIndex(segments, s => string.Equals(s, slug, StringComparison.OrdinalIgnoreCase));
                if (index < 0) continue;
                links.Add(new GameMapLink
                {
                    Site = site,
                    Url = page.GetLeftPart(UriPartial.Authority) + "/" + string.Join("/", segments.Take(index + 1)),
                });
                break;
            }
        }
        return links;
    }

    /// <summary>
    /// Adds the pages of a sitemaps.org urlset; a sitemapindex is followed to each sitemap it
    /// lists. Relative addresses are taken from the sitemap's own address.
    /// </summary>
    private static async Task ReadSitemapAsync(Uri sitemap, List<Uri> pages, CancellationToken cancellationToken)
    {
        string xml = await Http.GetStringAsync(sitemap, cancellationToken);
        XElement root = XDocument.Parse(xml).Root!;
        IEnumerable<Uri> locs = root.Descendants().Where(e => e.Name.LocalName == "loc").Select(e => new Uri(sitemap, e.Value.Trim()));
        if (root.Name.LocalName == "sitemapindex")
        {
            foreach (Uri child in locs.ToList())
            {
                await ReadSitemapAsync(child, pages, cancellationToken);
            }
        }
        else
        {
            pages.AddRange(locs);
        }
    }

    /// <summary>"Assassin's Creed II" becomes "assassin-s-creed-ii".</summary>
    private static string Slug(string name) => NonSlugRun().Replace(name.ToLowerInvariant(), "-").Trim('-');

    [GeneratedRegex("[^a-z0-9]+")]
    private static partial Regex NonSlugRun();
}
