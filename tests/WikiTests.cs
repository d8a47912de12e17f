/*
 * Checks the wiki client library's page fetching, file downloads, per-game favorites cache, ad
 * configuration files and URL parsing against a local server. xUnit builds a new WikiTests
 * instance for each test, so every test gets its own server, port and data folder, and Dispose
 * removes them afterwards. Each test calls the library's static helpers directly, then checks
 * either the returned models or the files written to local storage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dratavo.Media.Calralia.Common;
using Dratavo.Media.Calralia.Common.Models;
using Dratavo.Media.Common;
using Dratavo.Media.Common.Ads;
using ModernHttpClient;
using PCLStorage;
using Xunit;

public class WikiTests : IDisposable
{
    /// <summary>
    /// Creating the fixture sets STUB_SERVER and STUB_DATA, so both environment variables are in
    /// place before any test body runs.
    /// </summary>
    readonly WikiServerFixture _wiki = new WikiServerFixture();

    public void Dispose()
    {
        // Puts the static network flag back to true before the server stops, so a value left by
        // one test cannot carry over into the next.
        NativeMessageHandler.NetworkAvailable = true;
        _wiki.Dispose();
    }

    class WikiConfig : BaseConfiguration
    {
        static string _next;
        /// <summary>
        /// The field reads _next when an instance is built, so For must set _next right before it
        /// constructs. A later call to For does not change a config that already exists.
        /// </summary>
        readonly string _game = _next;

        public static WikiConfig For(string game)
        {
            _next = game;
            return new WikiConfig();
        }

        public override string Game => _game;
        public override string Title => _game + " Wiki";
        public override string GameTitle => _game;
        public override int[] ToolbarColorRgb => new[] { 0, 0, 0 };
        public override string TrackingId => "UA-0";
    }

    /// <summary>
    /// Builds a minimal Page whose HTML is just its title and whose section list is empty; that is
    /// enough for the cache calls that take a Page.
    /// </summary>
    static Page Favorite(string title) => new Page { title = title, text = new PageText { HTML = title }, sections = new List<Section>() };

    /// <summary>
    /// Reads a downloaded file back as text from the library's local storage folder.
    /// </summary>
    static string Stored(string name) => File.ReadAllText(Path.Combine(FileSystem.Current.LocalStorage.Path, name));

    [Fact]
    public void GetPage_ByUrlAndByTitle_CleansHtmlAndListsSections()
    {
        Assert.True(APIHelper.GetPage("http://minecraft.calralia.com/Creeper", out var page));
        Assert.Equal("Creeper", page.title);
        Assert.StartsWith("<meta name='viewport'", page.text.HTML);
        Assert.Contains("<h1 id='section_0'>Creeper</h1><div class=\"mw-parser-output\">", page.text.HTML);
        Assert.Contains("src=\"http://www.youtube.com/embed/creeper\"", page.text.HTML);
        Assert.Contains("<a href=\"//#Drops\">", page.text.HTML);
        Assert.Equal(new[] { "1 Behavior", "1.1 Explosion", "2 Drops" }, page.sections.Select(s => s.number + " " + s.line));
        Assert.Equal("Explosion", page.sections[1].anchor);

        // The path segment Copper_Shortsword comes back as the title "Copper Shortsword", with the
        // underscore turned into a space.
        Assert.True(APIHelper.GetPage("terraria", "Copper_Shortsword", out page));
        Assert.Equal("Copper Shortsword", page.title);
        Assert.Contains("<table class=\"wikitable\">", page.text.HTML);
        // %26 in the URL is decoded, so the title holds a literal "&".
        Assert.True(APIHelper.GetPage("http://terraria.calralia.com/Tips_%26_Tricks", out page));
        Assert.Equal("Tips & Tricks", page.title);
    }

    [Fact]
    public void DownloadJsCssAndFile_SaveToLocalStorage()
    {
        var config = WikiConfig.For("terraria");
        Assert.True(APIHelper.DownloadJsCss(config.CustomCssUrl, Library.LocalCssFileName));
        Assert.Equal(File.ReadAllText(Path.Combine(_wiki.Server.DataDir, "terraria.wikihost.example", "pages", "MediaWiki:App_local.css")), Stored(Library.LocalCssFileName));
        Assert.True(APIHelper.DownloadJsCss(config.GlobalJsUrl, Library.GlobalJsFileName));
        Assert.Contains("prompt('scroll'", Stored(Library.GlobalJsFileName));
        // A page the server does not have makes the download return false rather than throw.
        Assert.False(APIHelper.DownloadJsCss(config.CustomCssUrl.Replace("App_local", "App_missing"), "missing.css"));

        Assert.True(APIHelper.DownloadFile(config.HomeJsonUrl, "home.json"));
        Assert.Contains("Welcome to the Terraria Wiki", Stored("home.json"));
    }

    [Fact]
    public void PageCache_KeepsFavoritesInOrderPerGame()
    {
        PageCache.Initialize(WikiConfig.For("minecraft"));
        // Creeper is saved twice and both saves report true. After Crafting Table is removed, the
        // list is Creeper, Redstone, so the repeat neither adds a second entry nor moves the first
        // one.
        foreach (var title in new[] { "Creeper", "Crafting Table", "Redstone", "Creeper" })
            Assert.True(PageCache.SavePage(Favorite(title)));
        Assert.True(PageCache.RemovePage(Favorite("Crafting Table")));
        // Removing an entry that is already gone returns false.
        Assert.False(PageCache.RemovePage(Favorite("Crafting Table")));

        // Initializing again for the same game still returns the saved favorites in their original
        // order.
        PageCache.Initialize(WikiConfig.For("minecraft"));
        Assert.Equal(new[] { "Creeper", "Redstone" }, PageCache.GetSavedPages().Select(p => p.title));
        Assert.True(PageCache.IsPageCached(Favorite("Redstone")));
        Assert.False(PageCache.IsPageCached("Crafting_Table"));

        // A different game starts with an empty list, so favorites are kept separately per game.
        PageCache.Initialize(WikiConfig.For("terraria"));
        Assert.Empty(PageCache.GetSavedPages());
    }

    [Fact]
    public void AdConfigFiles_DownloadedThenRead()
    {
        const string cdn = "http://cdn.wikihost.example/mobile/wiki/";
        Assert.True(AdQueueConfig.DownloadConfig(cdn + Library.AdQueueConfigFileName, Library.AdQueueConfigFileName));
        Assert.True(AdQueueConfig.GetConfig(Library.AdQueueConfigFileName, out var queue));
        Assert.Equal(2, queue.GetAdQueuePriority(AdQueueConfigResponse.Vendor.Ymo, "ATF"));
        Assert.True(YieldmoConfig.DownloadConfig(cdn + Library.YieldmoConfigFileName, Library.YieldmoConfigFileName));
        Assert.True(YieldmoConfig.GetConfig(Library.YieldmoConfigFileName, out var yieldmo));
        Assert.Equal("ym-android-atf", yieldmo.AndroidAtfPlacementID);
        Assert.True(RubiconConfig.DownloadConfig(cdn + Library.RubiconConfigFileName, Library.RubiconConfigFileName));
        Assert.True(RubiconConfig.GetConfig(Library.RubiconConfigFileName, out var rubicon));
        Assert.Equal(("rfm-1234", "rfm-android-btf"), (rubicon.RfmAccountID, rubicon.Android.Btf300x250));
        Assert.True(FacebookConfig.DownloadConfig(cdn + Library.FacebookConfigFileName, Library.FacebookConfigFileName));
        Assert.True(FacebookConfig.GetConfig(Library.FacebookConfigFileName, out var facebook));
        Assert.Equal("fb-android-int", facebook.Android.IntId);
        // File.Open with FileShare.None throws if any other handle is still open on the file, so
        // this line shows that GetConfig has released it.
        using (File.Open(Path.Combine(FileSystem.Current.LocalStorage.Path, Library.FacebookConfigFileName), FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }

        // A missing file returns false and sets the out value to null.
        Assert.False(FacebookConfig.GetConfig("missing.json", out facebook));
        Assert.Null(facebook);
    }

    [Fact]
    public void GameAndPageFromUrl()
    {
        // The game is taken from the first label of the host name. The page is the percent-decoded
        // path, so %27 becomes an apostrophe and the slash is kept.
        Assert.Equal("terraria", APIHelper.GetGameFromURL("http://terraria.calralia.com/Copper_Shortsword"));
        Assert.Equal("Guide's_Notes/Old", APIHelper.GetPageFromURL("http://terraria.calralia.com/Guide%27s_Notes/Old"));
    }
}
