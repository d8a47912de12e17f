/*
 * Runs the wiki apps end to end through the Device harness: each test launches a MainActivity,
 * then taps items, picks menu entries, follows links or answers prompts, and asserts on the text
 * snapshot that Device.Screen returns. Device and NavigationActivity.HomePageResponse are static
 * and shared, so the constructor and Dispose reset them, keeping one test's screens, network
 * setting or injected home page from reaching the next. A WikiServerFixture serves the wiki data;
 * one test replaces it with a server over an edited copy of that data. Do is the common step: it
 * runs an action, snapshots the screen and fails on any "crash:" line.
 */
using System;
using System.IO;
using System.Linq;
using Android.Content;
using AndroidStub;
using Dratavo.Media.Calralia.Common;
using Dratavo.Media.Calralia.Common.Android;
using Dratavo.Media.Calralia.Common.Models;
using Dratavo.Media.Common;
using Newtonsoft.Json.Linq;
using PCLStorage;
using Xunit;
using Minecraft = Dratavo.Media.Calralia.Minecraft.Android.MainActivity;
using Terraria = Dratavo.Media.Calralia.Terraria.Android.MainActivity;

// Each app started from its MainActivity on the Android stand-in against the wiki stand-in.
public class AppTests : IDisposable
{
    /// <summary>
    /// Not readonly because the ad fallback test swaps in a different server; Dispose disposes
    /// whichever one is current.
    /// </summary>
    WikiServerFixture _wiki;
    /// <summary>
    /// Temporary copy of the server data, set only by the ad fallback test; Dispose deletes it
    /// recursively when it isn't null.
    /// </summary>
    string _dataCopy;

    /// <summary>
    /// Forwards a data directory to the base constructor so a test can serve a tree other than the
    /// default one.
    /// </summary>
    class OtherWiki : WikiServerFixture
    {
        public OtherWiki(string dataDir) : base(dataDir) { }
    }

    public AppTests()
    {
        // Clearing the injected home response makes Start fetch the home page from the served
        // config unless a test sets one itself.
        Device.Reset();
        NavigationActivity.HomePageResponse = null;
        _wiki = new WikiServerFixture();
    }

    public void Dispose()
    {
        // Teardown runs in a fixed order: the device first, then the server, then any copied data
        // directory.
        Device.Reset();
        _wiki.Dispose();
        if (_dataCopy != null)
            Directory.Delete(_dataCopy, true);
    }

    /// <summary>
    /// With no type given, the default app's MainActivity is launched; a non-null intent is how the
    /// deep link test passes its URL.
    /// </summary>
    static string Start(Type app = null, Intent intent = null)
    {
        return Do(() => Device.Launch(app ?? typeof(Minecraft), intent));
    }

    /// <summary>
    /// Every step goes through here, so a crash fails the test at the step that caused it, and the
    /// returned snapshot is what the assertions inspect.
    /// </summary>
    static string Do(Action action)
    {
        action();
        var screen = Device.Screen();
        Assert.DoesNotContain("crash:", screen);
        return screen;
    }

    // The home screen, then the Creeper page from its popular link.
    static string OpenCreeper()
    {
        // On the home list, item 0 is the welcome/upsell entry and item 1 is the popular link to
        // Creeper, as the home test asserts.
        Start();
        return Do(() => Device.Tap("recyclerView", 1));
    }

    /// <summary>
    /// Minimal menu item carrying only the favorite toggle id; the setters ignore their input and
    /// return the item, so the fragment can update icon and title without effect.
    /// </summary>
    class ToggleFavorite : Java.Lang.Object, Android.Views.IMenuItem
    {
        public int ItemId => Resource.Id.actionToggleFavorite;
        public Android.Views.IMenuItem SetIcon(int iconRes) => this;
        public Android.Views.IMenuItem SetTitle(string title) => this;
    }

    /// <summary>
    /// Counts snapshot lines that begin with a prefix, e.g. two stacked table popups give 2 lines
    /// starting with "dialog view:".
    /// </summary>
    static int Count(string screen, string start) => screen.Split('\n').Count(l => l.StartsWith(start));

    /// <summary>
    /// Checks for a file of that name directly under the local storage root.
    /// </summary>
    static bool Stored(string name) => File.Exists(Path.Combine(FileSystem.Current.LocalStorage.Path, name));

    /// <summary>
    /// Initializes PageCache with the library configuration, then returns saved titles in the
    /// cache's own order, which the favorites test compares exactly.
    /// </summary>
    static string[] Favorites()
    {
        PageCache.Initialize(Library.Configuration);
        return PageCache.GetSavedPages().Select(p => p.title).ToArray();
    }

    [Fact]
    public void Start_ShowsHomeFromConfigAndCachesIt()
    {
        // The home list comes from the served config: header image, welcome item with upsell at 0,
        // popular link at 1 and the news link at 4.
        var screen = Start();

        Assert.Contains("activity: " + typeof(Minecraft).FullName, screen);
        Assert.Contains("view headerImage: http://cdn.wikiapps.example/mobile/wiki/minecraft/header.png", screen);
        Assert.Contains("item recyclerView[0]: calralia | Welcome to the Minecraft Wiki | The Minecraft wiki in your pocket", screen);
        Assert.Contains("| http://cdn.wikiapps.example/mobile/wiki/minecraft/upsell.png", screen);
        Assert.Contains("item recyclerView[1]: http://minecraft.calralia.com/images/Creeper.png | Creeper", screen);
        Assert.Contains("item recyclerView[4]: http://cdn.wikiapps.example/mobile/wiki/minecraft/header.png | Minecraft news", screen);
        // Start must also store the home response, which the offline test depends on.
        Assert.True(HomeCache.GetHomePageResponse(out var cached));
        Assert.Equal("Welcome to the Minecraft Wiki", cached.TitleText);
        // The four regular CSS and JS files are downloaded on start, while the dev CSS appears
        // only after debug mode is enabled.
        Assert.All(new[] { Library.LocalCssFileName, Library.GlobalCssFileName, Library.LocalJsFileName, Library.GlobalJsFileName }, f => Assert.True(Stored(f)));
        Assert.False(Stored(Library.LocalCssDevFileName));
        Assert.Equal("/1234/wiki.app/android", Dratavo.Media.Common.Android.Ads.AdManager.Instance.AdConfig.DfpConfig.AdUnitId);
    }

    [Fact]
    public void Start_HomeWithoutUpsellOrOtherLinks()
    {
        // Reads the same appconfig.json the server serves and clears the upsell and other links
        // before injecting it, so Start uses this object instead of fetching.
        var home = Newtonsoft.Json.JsonConvert.DeserializeObject<HomePageResponse>(File.ReadAllText(Path.Combine(_wiki.Server.DataDir, "cdn.wikiapps.example", "mobile", "wiki", "minecraft", "appconfig.json")));
        home.Upsell = null;
        home.OtherLinks = null;
        NavigationActivity.HomePageResponse = home;

        var screen = Start();
        // Without other links the list stops after item 2, and tapping the banner sends no intent
        // because there is no upsell.
        Assert.Contains("item recyclerView[2]: http://minecraft.calralia.com/images/Crafting_Table.png | Crafting Table", screen);
        Assert.DoesNotContain("recyclerView[3]", screen);
        Assert.DoesNotContain("intent:", Do(() => Device.Tap("upsellBanner")));
    }

    [Fact]
    public void StartOffline_WithCachedHome_ShowsItAndNoConnectionDialog()
    {
        // The first start fills the home cache; the reset and cleared injection then leave that
        // cache as the only source for the offline start.
        Start();
        Device.Reset();
        NavigationActivity.HomePageResponse = null;
        Device.Network = false;

        var screen = Start();

        Assert.Contains("Welcome to the Minecraft Wiki", screen);
        Assert.Contains("dialog: No Connection Detected | We were unable to connect to the internet.", screen);
        // Tapping OK dismisses the dialog and leaves the cached home on screen.
        Assert.DoesNotContain("dialog:", Do(() => Device.TapButton("OK")));
    }

    [Fact]
    public void StartOffline_WithNothingCached_RetryLoadsHome()
    {
        // The second app is started offline with no earlier start in this test, so it has no
        // cached home and must show the disconnected view.
        Device.Network = false;

        var screen = Start(typeof(Terraria));

        Assert.Contains("view disconnectedTitle: Terraria Wiki needs an internet connection to get started.", screen);
        Assert.DoesNotContain("recyclerView", screen);
        Device.Network = true;
        // Retry reloads once the network is back, replacing the disconnected view with the home
        // list.
        screen = Do(() => Device.TapButton("Retry"));
        Assert.DoesNotContain("disconnectedTitle", screen);
        Assert.Contains("Welcome to the Terraria Wiki", screen);
    }

    [Fact]
    public void HomeLinks_WikiLinkOpensPage_OtherGoesToBrowser()
    {
        var screen = OpenCreeper();

        Assert.Contains("activity: " + typeof(PageActivity).FullName + "  title: Creeper", screen);
        Device.Back();
        // Back returns to home; item 4 is an outside link, so it fires a VIEW intent while the
        // home activity stays current.
        screen = Do(() => Device.Tap("recyclerView", 4));
        Assert.Contains("activity: " + typeof(Minecraft).FullName, screen);
        Assert.Contains("intent: android.intent.action.VIEW https://www.example.org/minecraft-news", screen);
    }

    [Fact]
    public void ReadPage_LinksWikiFilesTocScrollsAndAnchorInUrl()
    {
        var screen = OpenCreeper();

        // The page loads global.css before local.css and injects global.js, and the ad slot gets
        // the configured ad unit.
        Assert.Contains("web heading: Creeper  css: global.css, local.css", screen);
        Assert.Contains("/global.js", screen);
        Assert.Contains("view atf_ad: DFP /1234/wiki.app/android", screen);
        // File URLs in the page's WebView must not gain universal access.
        Assert.False(((Android.Webkit.WebView)Device.Find("webView")).Settings.AllowUniversalAccessFromFileURLs);
        // The fab opens the table of contents at the end edge; tapping entry 2 closes the drawer
        // and scrolls to the Drops anchor through scrollAnchor.
        screen = Do(() => Device.Tap("fab"));
        Assert.Contains("drawer open: end", screen);
        Assert.Contains("item tableOfContentsRecycler[1]: 1.1 - Explosion", screen);
        screen = Do(() => Device.Tap("tableOfContentsRecycler", 2));
        Assert.DoesNotContain("drawer open", screen);
        Assert.Contains("javascript:scrollAnchor('Drops');", screen);
        screen = Do(() => Device.Prompt("scroll", "120"));
        Assert.Contains("scroll: 315", screen);

        // A link with a fragment opens the target page and then scrolls to the anchor after the
        // fragment.
        screen = Do(() => Device.Link("file:///Redstone#Uses"));
        Assert.Contains("title: Redstone", screen);
        Assert.Contains("javascript:scrollAnchor('Uses');", screen);
    }

    [Fact]
    public void ReadPage_UnknownClosesAndOfflineUnsavedOffersRetry()
    {
        OpenCreeper();

        // An unknown page shows a toast and leaves the current page in place.
        var screen = Do(() => Device.Link("file:///No_Such_Page"));
        Assert.Contains("toast: Page could not be loaded.", screen);
        Assert.Contains("title: Creeper", screen);

        Device.Network = false;
        // Offline, an unsaved page shows the disconnected view with Retry instead of web content;
        // Retry after reconnecting loads it.
        screen = Do(() => Device.Link("file:///Redstone"));
        Assert.Contains("view disconnectedTitle: Unable to load this page.", screen);
        Assert.DoesNotContain("web heading", screen);
        Device.Network = true;
        screen = Do(() => Device.TapButton("Retry"));
        Assert.Contains("web heading: Redstone", screen);
    }

    [Fact]
    public void PageLinks_PageImageAnchorAndOutside()
    {
        OpenCreeper();

        // Four link kinds: a plain title opens a page, a File: prefix opens the image viewer, an
        // encoded '#' scrolls within the page, and an outside URL goes to a VIEW intent while the
        // page stays open.
        Assert.Contains("title: Redstone", Do(() => Device.Link("file:///Redstone")));
        Device.Back();
        Assert.Contains("activity: " + typeof(ImageViewerActivity).FullName, Do(() => Device.Link("file:///File:Creeper.png")));
        Device.Back();
        Assert.Contains("javascript:scrollAnchor('Drops');", Do(() => Device.Link("file://%23Drops")));
        var screen = Do(() => Device.Link("https://www.example.org/creeper-art"));
        Assert.Contains("intent: android.intent.action.VIEW https://www.example.org/creeper-art", screen);
        Assert.Contains("title: Creeper", screen);
    }

    [Fact]
    public void Favorites_AddListOpenOfflineAndRemove()
    {
        // Seeds the cache before opening Creeper: Torch is saved with minimal HTML, then Redstone
        // and Crafting_Table are fetched and saved, giving the save order Torch, Redstone,
        // Crafting Table.
        PageCache.Initialize(new Dratavo.Media.Calralia.Minecraft.Android.MinecraftConfiguration());
        PageCache.SavePage(new Page { title = "Torch", text = new PageText { HTML = "Torch" } });
        foreach (var title in new[] { "Redstone", "Crafting_Table" })
            Assert.True(APIHelper.GetPage("minecraft", title, out var page) && PageCache.SavePage(page));
        OpenCreeper();

        // Toggling on an unsaved page adds it and flips the menu item to its remove title and
        // filled star.
        var screen = Do(() => Device.Menu("actionToggleFavorite"));
        Assert.Contains("toast: Page has been added as a favorite.", screen);
        Assert.Contains("menu item actionToggleFavorite: Remove from Favorites (ic_action_toggle_star)", screen);
        screen = Do(() => Device.Menu("home"));
        // The drawer lists recent favorites newest first, showing three of the four saved pages,
        // then the view-all entry at index 5.
        Assert.Contains("item navigationRecycler[1]: ic_action_toggle_star | Recent Favorites", screen);
        Assert.Contains(string.Join(Environment.NewLine, new[] { "Creeper", "Crafting Table", "Redstone", "View all favorites..." }.Select((t, i) => $"item navigationRecycler[{i + 2}]: {t}")), screen);
        screen = Do(() => Device.Tap("navigationRecycler", 5));
        Assert.Contains("activity: " + typeof(FavoritesActivity).FullName, screen);
        // The full list includes Torch at index 3.
        Assert.Contains("item recyclerView[3]: Torch", screen);

        // Offline, a saved favorite still opens from the cache.
        Device.Network = false;
        screen = Do(() => Device.Tap("recyclerView", 2));
        Assert.Contains("web heading: Redstone", screen);
        // Two backs leave the favorites list and the drawer's page, returning to Creeper.
        Device.Back();
        Device.Back();
        Device.Network = true;
        screen = Do(() => Device.Menu("actionToggleFavorite"));
        Assert.Contains("toast: Page has been removed as a favorite.", screen);
        Assert.Contains("Add to Favorites (ic_action_toggle_star_outline)", screen);
        // Removing Creeper leaves the remaining titles in their save order.
        Assert.Equal(new[] { "Torch", "Redstone", "Crafting Table" }, Favorites());

        // Leaving the page while the favorite is still being saved.
        var creeper = (PageActivity)Device.CurrentActivity;
        // Toggling and finishing inside one UI-thread callback ends the activity while the save is
        // still running; WaitIdle lets it finish, and the page must still be saved and the toast
        // shown.
        creeper.RunOnUiThread(() =>
        {
            creeper.PageFragment.OnOptionsItemSelected(new ToggleFavorite());
            creeper.Finish();
        });
        Assert.Contains("toast: Page has been added as a favorite.", Do(() => Device.WaitIdle()));
        Assert.Equal(new[] { "Torch", "Redstone", "Crafting Table", "Creeper" }, Favorites());
    }

    [Fact]
    public void Share_SendsChooserWithUrlAndSubject()
    {
        OpenCreeper();

        // Share wraps a plain-text SEND intent in a chooser, with the page URL as text and wiki
        // name plus title as subject.
        var screen = Do(() => Device.Menu("actionShare"));

        Assert.Contains("intent: android.intent.action.CHOOSER", screen);
        Assert.Contains("android.intent.action.SEND text/plain android.intent.extra.TEXT=http://minecraft.calralia.com/Creeper android.intent.extra.SUBJECT=Minecraft Creeper", screen);
    }

    [Fact]
    public void FindInPage_CountsMovesAndClears()
    {
        OpenCreeper();

        Assert.Contains("action mode:", Do(() => Device.Menu("actionFindInPage")));
        // Typing finds 4 matches with the first current (1/4); next moves to 2/4, previous back to
        // 1/4, and Back ends the action mode and clears the find.
        var screen = Do(() => Device.Type("findText", "creeper"));
        Assert.Contains("view findCount: 1/4", screen);
        Assert.Contains("find: 4", screen);
        Assert.Contains("view findCount: 2/4", Do(() => Device.Tap("findNext")));
        Assert.Contains("view findCount: 1/4", Do(() => Device.Tap("findPrevious")));
        screen = Do(Device.Back);
        Assert.DoesNotContain("action mode", screen);
        Assert.DoesNotContain("find:", screen);
    }

    [Fact]
    public void Search_ListsResultsWithThumbnailsAndOpensOne()
    {
        Start();

        Assert.Contains("activity: " + typeof(SearchActivity).FullName, Do(() => Device.Menu("actionSearch")));
        // The text is typed first and submitted by Enter; results without a thumbnail, like
        // Redstone, end right after the title.
        Device.Type("searchText", "redstone");
        var screen = Do(() => Device.Enter("searchText"));
        Assert.Contains("item recyclerView[0]: http://minecraft.calralia.com/images/Crafting_Table.png | Crafting Table", screen);
        Assert.Contains("item recyclerView[1]: http://minecraft.calralia.com/images/Creeper.png | Creeper", screen);
        Assert.Contains("item recyclerView[2]: Redstone" + Environment.NewLine, screen);
        Assert.Contains("web heading: Creeper", Do(() => Device.Tap("recyclerView", 1)));
    }

    [Fact]
    public void ImageViewer_StartsAtTappedImageAndSwipes()
    {
        Start();
        // Home item 2 opens the Crafting Table page, whose Oak_Planks file link starts the viewer
        // on that image; one swipe reaches the Crafting_Table image.
        Device.Tap("recyclerView", 2);

        var screen = Do(() => Device.Link("file:///File:Oak_Planks.png"));
        Assert.Contains("activity: " + typeof(ImageViewerActivity).FullName, screen);
        Assert.Contains("view image: http://minecraft.calralia.com/images/Oak_Planks.png", screen);
        screen = Do(() => Device.Swipe("viewPager", false));
        Assert.Contains("view image: http://minecraft.calralia.com/images/Crafting_Table.png", screen);
    }

    [Fact]
    public void TablePopup_OpensNestsAndCloses()
    {
        OpenCreeper();
        const string table = "<table class=\"wikitable\"><tr><td>Gunpowder</td></tr></table>";

        // A table prompt opens a dialog holding its own web view, so the page and dialog give two
        // headings; a second prompt stacks another dialog.
        var screen = Do(() => Device.Prompt("table", table));
        Assert.Equal((1, 2), (Count(screen, "dialog view:"), Count(screen, "web heading:")));
        Assert.Contains("view dialogToolbar:   nav: ic_close_white", screen);
        Assert.Equal(2, Count(Do(() => Device.Prompt("table", table)), "dialog view:"));
        // The home button closes only the top dialog, and Back then closes the last one, leaving
        // the Creeper page.
        Assert.Equal(1, Count(Do(() => Device.Menu("home")), "dialog view:"));
        screen = Do(Device.Back);
        Assert.Equal((0, 1), (Count(screen, "dialog view:"), Count(screen, "web heading: Creeper")));
    }

    [Fact]
    public void DrawerNavigation_SidebarLinksAndHome()
    {
        Start();
        var home = (NavigationActivity)Device.CurrentActivity;
        // Repeated navigation updates must not duplicate drawer entries; the drawer still has 8
        // items.
        for (var i = 0; i < 10; i++)
            home.UpdateNavigation();
        Assert.Equal(8, Count(Do(() => Device.Menu("home")), "item navigationRecycler["));

        // Drawer item 3 opens a wiki page, 7 and 6 send VIEW intents to outside sites, and 0
        // returns to home, from which Back leaves no activity.
        var screen = Do(() => Device.Tap("navigationRecycler", 3));
        Assert.Contains("web heading: Crafting Table", screen);
        Device.Menu("home");
        screen = Do(() => Device.Tap("navigationRecycler", 7));
        Assert.Contains("intent: android.intent.action.VIEW https://www.example.org/community", screen);
        Device.Menu("home");
        Assert.Contains("intent: android.intent.action.VIEW http://www.wikisite.example/terraria", Do(() => Device.Tap("navigationRecycler", 6)));
        Device.Menu("home");
        screen = Do(() => Device.Tap("navigationRecycler", 0));
        Assert.Contains("activity: " + typeof(HomeActivity).FullName, screen);
        Assert.Contains("Welcome to the Minecraft Wiki", screen);
        Device.Back();
        Assert.Null(Device.CurrentActivity);
    }

    [Fact]
    public void DebugModes_LongPressHomeThenBannerTaps()
    {
        Start();
        // Three long presses on the drawer's first item turn on debug mode, which writes the dev
        // JS file; the empty Do calls only take a snapshot.
        for (var i = 0; i < 3; i++)
        {
            Device.Menu("home");
            Device.LongTap("navigationRecycler", 0);
        }
        Assert.Contains("toast: Debug mode enabled.", Do(() => { }));
        Assert.True(Stored(Library.LocalJsDevFileName));

        // Eleven banner taps turn on ad debug mode.
        for (var i = 0; i < 11; i++)
            Device.Tap("calraliaBanner");
        Assert.Contains("toast: Ad debug mode enabled.", Do(() => { }));

        var screen = Do(() => Device.Tap("recyclerView", 1));
        // In debug mode the page uses the dev CSS files and offers refresh; after the local dev
        // CSS is deleted, refresh must store it again.
        Assert.Contains("web heading: Creeper  css: " + Library.GlobalCssDevFileName + ", " + Library.LocalCssDevFileName, screen);
        Assert.Contains("actionRefresh", screen);
        File.Delete(Path.Combine(FileSystem.Current.LocalStorage.Path, Library.LocalCssDevFileName));
        Assert.Contains("web heading: Creeper", Do(() => Device.Menu("actionRefresh")));
        Assert.True(Stored(Library.LocalCssDevFileName));
    }

    [Fact]
    public void DeepLink_OpensPageAfterHome()
    {
        // A VIEW intent with a page URL opens that page on top of home, so Back lands on the home
        // list.
        var intent = new Intent(Intent.ActionView).SetData(Android.Net.Uri.Parse("http://minecraft.calralia.com/Redstone"));

        var screen = Start(typeof(Minecraft), intent);

        Assert.Contains("web heading: Redstone", screen);
        Assert.Contains("Welcome to the Minecraft Wiki", Do(Device.Back));
    }

    [Fact]
    public void PageAd_FallsBackToFacebookWhenDfpFails()
    {
        // Copies the whole data tree into a unique temporary directory, keeping each file's path
        // relative to DataDir by cutting that prefix's length.
        _dataCopy = Path.Combine(Path.GetTempPath(), "wikidata-" + Guid.NewGuid().ToString("N"));
        foreach (var file in Directory.GetFiles(_wiki.Server.DataDir, "*", SearchOption.AllDirectories))
        {
            var copy = _dataCopy + file.Substring(_wiki.Server.DataDir.Length);
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        var adConfig = Path.Combine(_dataCopy, "cdn.wikihost.example", "mobile", "wiki", "AdConfig.json");
        var json = JObject.Parse(File.ReadAllText(adConfig));
        ((JObject)json["DfpConfig"]).Remove("AdUnitId");
        File.WriteAllText(adConfig, json.ToString());
        // The original server is disposed before the replacement starts over the edited copy.
        _wiki.Dispose();
        _wiki = new OtherWiki(_dataCopy);

        Assert.Contains("view atf_ad: Facebook 1234_mpu", OpenCreeper());
        // Tapping the fallback ad must not crash.
        Do(() => Device.Tap("atf_ad"));
    }
}
