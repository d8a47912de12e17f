using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Gms.Ads.DoubleClick;
using Android.Gms.Ads.Formats;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidStub;
using Dratavo.Media.Calralia.Common.Android;
using Dratavo.Media.Common.Ads;
using Dratavo.Media.Common.Android;
using Dratavo.Media.Common.Android.Ads;
using Dratavo.Media.Common.Android.Extensions;
using Dratavo.Media.Common.Android.Views;
using Newtonsoft.Json.Linq;
using Xunit;
using AdManager = Dratavo.Media.Common.Android.Ads.AdManager;
using AdView = Dratavo.Media.Common.Android.Ads.AdView;
using R = AndroidTestRes.Resource;
using TestActivity = AndroidTestRes.TestActivity;

namespace AndroidTestRes
{
    // The test layouts' ids (tests/Resources/layout), as a Resource class the stand-in reads.
    public class Resource
    {
        public class Layout { public const int test_ad = 0x7f03ff00, test_views = 0x7f03ff01, test_stat = 0x7f03ff02; }
        public class Drawable { public const int test_error = 0x7f02ff00; }
        /// <summary>
        /// The screen names a view by its id, so lines read "view nativeTitle:" and "view
        /// nativeIcon:"; the Picasso test reuses these two ids for its own ImageViews.
        /// </summary>
        public class Id { public const int statTitleText = 0x7f06ff00, statValueText = 0x7f06ff01, nativeTitle = 0x7f06ff02, nativeIcon = 0x7f06ff03; }
    }

    public class TestStatView : StatView
    {
        public TestStatView(Context context, IAttributeSet attrs) : base(context, attrs) { }
        protected override int StatViewLayoutResource => Resource.Layout.test_stat;
        protected override int StatViewTitleResource => Resource.Id.statTitleText;
        protected override int StatViewValueResource => Resource.Id.statValueText;
    }

    public class TestActivity : MediaActivity
    {
        /// <summary>
        /// Static because Device.Launch creates the activity from its type alone, leaving no way to
        /// hand it a builder; a value left here would build the next test's content too.
        /// </summary>
        internal static Func<Activity, View> Build;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Show(null) leaves the activity without content, for tests that only need a live
            // Activity.
            if (Build != null)
                SetContentView(Build(this));
        }
    }
}

// 002's ads, analytics, MediaActivity, helpers and views on the Android stand-in.
public class AndroidTests : IDisposable
{
    readonly AdWiki _wiki;

    // The wiki stand-in serving the ad config and variants of it.
    class AdWiki : WikiServerFixture
    {
        /// <summary>
        /// Hands the base the folder Configs builds, which Dispose later deletes through
        /// Server.DataDir.
        /// </summary>
        public AdWiki() : base(Configs()) { }

        static string Configs()
        {
            var dir = Path.Combine(Path.GetTempPath(), "adconfigs-" + Guid.NewGuid().ToString("N"));
            // Laid out as <host>/<path> because Server answers $STUB_SERVER/<host><path> from
            // <data>/<host>/<path>, so Init's URL cdn.wikihost.example/mobile/wiki/<name>.json
            // finds these files.
            var wiki = Path.Combine(dir, "cdn.wikihost.example", "mobile", "wiki");
            Directory.CreateDirectory(wiki);
            var text = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "cdn.wikihost.example", "mobile", "wiki", "AdConfig.json"));
            void Save(string name, Action<JObject> change)
            {
                // Parsed afresh for each variant, so one variant's edits don't carry into the
                // next.
                var config = JObject.Parse(text);
                change(config);
                File.WriteAllText(Path.Combine(wiki, name + ".json"), config.ToString());
            }
            Save("AdConfig", c => { });
            Save("NoPartners", c => c.Remove("AdPartners"));
            // The TimeOffset is for the interstitial test; the global partners Dfp, the first
            // screen's partners Facebook and the Banner slot are for the partner and type test.
            Save("Tuned", c =>
            {
                c["InterstitialConfig"]["TimeOffset"] = 1;
                c["AdPartners"] = new JArray("Dfp");
                c["AdScreenConfigs"][0]["AdPartners"] = new JArray("Facebook");
                c["AdScreenConfigs"][0]["AdSlotConfigs"][1]["AdSlot"] = "Banner";
            });
            return dir;
        }
    }

    class Manager : AdManager
    {
        public List<AdPartner> Partners(string viewTag, AdSlot slot) => GetAdPartners(viewTag, slot);
    }

    class NativeHolder : INativeAdViewHolder
    {
        /// <summary>
        /// Only the title and icon get ids, so the native test can find just those two by name on
        /// the screen.
        /// </summary>
        public NativeHolder(Activity a)
        {
            Context = a;
            AdView = new NativeContentAdView(a);
            foreach (var view in new View[] { TitleTextView = new TextView(a) { Id = R.Id.nativeTitle }, MessageTextView = new TextView(a),
                CallToActionTextView = new TextView(a), AdvertiserTextView = new TextView(a), ImageView = new ImageView(a), IconImageView = new ImageView(a) { Id = R.Id.nativeIcon } })
                AdView.AddView(view);
        }

        public NativeContentAdView AdView { get; }
        public Context Context { get; }
        public TextView TitleTextView { get; }
        public TextView MessageTextView { get; }
        public TextView CallToActionTextView { get; }
        public TextView AdvertiserTextView { get; }
        public ImageView ImageView { get; }
        public ImageView IconImageView { get; }
    }

    public AndroidTests()
    {
        Device.Reset();
        _wiki = new AdWiki();
    }

    public void Dispose()
    {
        // The temporary config folder is deleted only after the server is disposed.
        Device.Reset();
        TestActivity.Build = null;
        _wiki.Dispose();
        Directory.Delete(_wiki.Server.DataDir, true);
    }

    static T Init<T>(T manager, string config) where T : AdManager
    {
        // config picks one of the three files Configs wrote: AdConfig, NoPartners or Tuned.
        manager.Initialize($"http://cdn.wikihost.example/mobile/wiki/{config}.json");
        return manager;
    }

    static TestActivity Show(Func<Activity, View> build)
    {
        TestActivity.Build = build;
        return (TestActivity)Device.Launch(typeof(TestActivity));
    }

    static TestActivity Show(int layout) => Show(a => LayoutInflater.From(a).Inflate(layout, null));

    /// <summary>
    /// Only '\r' is trimmed, so trailing spaces count: the empty ad view's line must be exactly
    /// "view testAd: ".
    /// </summary>
    static string[] Lines() => Device.Screen().Split('\n').Select(l => l.TrimEnd('\r')).ToArray();

    static string Capture(Action action)
    {
        var log = new StringWriter();
        var stderr = Console.Error;
        // Everything written to standard error while action runs lands in log, from any thread;
        // finally restores the real stream even if action throws.
        Console.SetError(log);
        try { action(); }
        finally { Console.SetError(stderr); }
        return log.ToString();
    }

    [Fact]
    public void AdViewWithoutPartnersStaysEmpty()
    {
        Init(AdManager.Instance, "NoPartners");
        Show(R.Layout.test_ad);
        Assert.Equal(AdSlot.Mpu1, ((AdView)Device.Find("testAd")).Slot);
        // NoPartners has no AdPartners list, so the view keeps its Mpu1 slot but shows nothing
        // after the colon.
        Assert.Contains("view testAd: ", Lines());
    }

    [Fact]
    public void InterstitialWaitsForTimeOffsetThenScreenOffsetAndInterval()
    {
        var manager = Init(new Manager(), "Tuned");
        string Marks(int count) => string.Concat(Enumerable.Range(0, count).Select(i => manager.CheckInterstitial() ? "+" : "-"));
        var early = Marks(2);
        Thread.Sleep(1100);
        // Before the sleep both calls give "-"; 1.1 s later, just past Tuned's TimeOffset of 1,
        // seven calls give "--+---+", so the third and seventh calls pass, four apart.
        Assert.Equal("-- --+---+", early + " " + Marks(7));
    }

    [Fact]
    public void PartnersBySlotThenScreenThenGlobalAndFrequencyAndType()
    {
        var manager = Init(new Manager(), "Tuned");
        string Partners(string viewTag, AdSlot slot) => string.Join(" ", manager.Partners(viewTag, slot));
        // Page/Mpu1 expects "Dfp Facebook", Page/Mpu2 falls back to Facebook, the screen list
        // Tuned set, and Home/Mpu1 falls back to Dfp, the global list.
        Assert.Equal(new[] { "Dfp Facebook", "Facebook", "Dfp" }, new[] { Partners("Page", AdSlot.Mpu1), Partners("Page", AdSlot.Mpu2), Partners("Home", AdSlot.Mpu1) });
        Assert.Equal(new[] { 5, 0 }, new[] { manager.GetAdFrequency("Page"), manager.GetAdFrequency("Home") });
        // Page's type is Banner because Tuned turned that screen's second slot config into Banner.
        Assert.Equal(new[] { AdSlot.Banner, AdSlot.Native }, new[] { manager.GetAdType("Page"), manager.GetAdType("Home") });
    }

    [Fact]
    public void DisplayInterstitialShowsDfpInterstitial()
    {
        var activity = Show(null);
        Init(AdManager.Instance, "AdConfig").DisplayInterstitial(activity);
        Device.WaitIdle();
        Assert.Contains("dialog view: DFP interstitial /1234/wiki.app/android", Lines());
    }

    [Fact]
    public void NativeContentAdIsBoundIntoViewHolder()
    {
        NativeHolder holder = null;
        // holder is assigned inside Build, which runs in OnCreate during Launch, so it is set by
        // the next line.
        Show(a => (holder = new NativeHolder(a)).AdView);
        Init(AdManager.Instance, "AdConfig").PopulateNativeAdView(holder);
        Device.WaitIdle();
        var screen = Lines();
        Assert.Contains("view nativeTitle: DFP /1234/wiki.app/android", screen);
        Assert.Contains("view nativeIcon: DFP image /1234/wiki.app/android", screen);
        Assert.Equal("DFP", holder.AdvertiserTextView.Text);
        Assert.Same(holder.TitleTextView, holder.AdView.HeadlineView);
        Assert.Same(holder.AdvertiserTextView, holder.AdView.AdvertiserView);
    }

    [Fact]
    public void DfpQueuersReportReceivedAndFailedAndInterstitialShows()
    {
        var activity = Show(null);
        var results = new List<string>();
        var queue = new AdQueue(new AdConfigResponse { InitialPageDelay = 1, BetweenPageDelay = 1, MaxCreatives = int.MaxValue });
        // A PublisherAdView is reported by its ad unit id and anything else by its type name, as
        // in "INT DFP PublisherInterstitialAd".
        queue.QueueCompleted += (ad, slot, vendor) => results.Add($"{slot} {vendor} {(ad as PublisherAdView)?.AdUnitId ?? ad.GetType().Name}");
        queue.QueueFailed += (slot, error) => results.Add($"{slot} {error}");
        var none = new Dictionary<string, string>();
        queue.AddQueuerForSlot(new DfpAdQueuer(activity, "ATF", 1, "/1/atf", new Dictionary<string, string> { ["pos"] = "atf" }));
        // A null ad unit id: this queuer is expected to end without an ad and raise QueueFailed.
        queue.AddQueuerForSlot(new DfpAdQueuer(activity, "BTF", 1, null, none));
        queue.AddQueuerForSlot(new DfpInterstitialAdQueuer(activity, 1, "/1/int", none));
        // The interstitial queuer is given no slot name; it is started and reported as INT.
        foreach (var slot in new[] { "ATF", "BTF", "INT" })
            queue.StartQueueForSlot(slot);
        Device.WaitIdle();
        Assert.Equal(new[] { "ATF DFP /1/atf", "BTF Failed: Queue ended without successful ad.", "INT DFP PublisherInterstitialAd" }, results);
        Assert.Contains("dialog view: DFP interstitial /1/int", Lines());
    }

    [Fact]
    public void AnalyticsReachAnswersAndTrackerOnceIdIsSet()
    {
        var log = Capture(() =>
        {
            AnalyticsHelper.Initialize("UA-test");
            AnalyticsHelper.TrackView("HomePage");
            AnalyticsHelper.TrackEvent("ads", "Mpu1-DFP", "loaded");
        });
        Assert.Contains("Answers.LogContentView: HomePage", log);
        Assert.Contains("GoogleAnalytics.Send UA-test: &cd=HomePage &dp=Home &t=screenview", log);
        Assert.Contains("Answers.LogCustom: Mpu1-DFP Category=ads, Label=loaded", log);
        // The event's action becomes the Answers event name, with category and label as its
        // attributes, and the tracker gets them as ec, ea and el.
        Assert.Contains("&t=event &ec=ads &ea=Mpu1-DFP &el=loaded", log);
    }

    [Fact]
    public void MediaActivityRaisesResumePauseDestroy()
    {
        // Show has already resumed this activity before the handlers are attached, so the list
        // does not start with a resume.
        var activity = Show(null);
        var events = new List<string>();
        activity.OnActivityResume += () => events.Add("resume");
        activity.OnActivityPause += () => events.Add("pause");
        activity.OnActivityDestroy += () => events.Add("destroy");
        Device.Launch(typeof(TestActivity));
        Device.Back();
        Device.Back();
        // Launching a second TestActivity pauses this one; the first Back closes the second and
        // resumes this one; the second Back pauses and destroys it.
        Assert.Equal(new[] { "pause", "resume", "pause", "destroy" }, events);
    }

    [Fact]
    public void CheckPermissionAsksOnlyForMissingOnesOneCheckAtATime()
    {
        var activity = Show(null);
        var answers = new List<bool>();
        // INTERNET must answer at once without asking, or the CAMERA check below could not start;
        // CAMERA then stays pending.
        activity.CheckPermission(new[] { "android.permission.INTERNET" }, answers.Add);
        activity.CheckPermission(new[] { "android.permission.CAMERA" }, answers.Add);
        // A second check while CAMERA is pending throws; Assert.Throws matches the exact type, so
        // a plain Exception is expected.
        Assert.Throws<Exception>(() => activity.CheckPermission(new[] { "android.permission.CAMERA" }, answers.Add));
        Device.Allow();
        activity.CheckPermission(new[] { "android.permission.CAMERA", "android.permission.RECORD_AUDIO" }, answers.Add);
        Assert.Contains("permission: android.permission.RECORD_AUDIO", Lines());
        Device.Deny();
        activity.CheckPermission(new[] { "android.permission.RECORD_AUDIO" }, answers.Add);
        // An interrupted request (no results), then a result for a check this instance didn't ask,
        // as after the screen is recreated.
        activity.OnRequestPermissionsResult(1337, new string[0], new Android.Content.PM.Permission[0]);
        activity.OnRequestPermissionsResult(1337, new[] { "android.permission.RECORD_AUDIO" }, new[] { Android.Content.PM.Permission.Granted });
        // true for INTERNET, true for the allowed CAMERA, false for the denied RECORD_AUDIO, false
        // for the interrupted request; the Granted result for 1337 adds nothing.
        Assert.Equal(new[] { true, true, false, false }, answers);
    }

    [Fact]
    public void AndroidUtilsNetworkTitleCaseDensityScreenAndKeyboard()
    {
        var activity = Show(R.Layout.test_views);
        Device.Network = false;
        Assert.False(AndroidUtils.IsNetworkAvailable(activity));
        Device.Network = true;
        Assert.True(AndroidUtils.IsNetworkAvailable(activity));
        Assert.Equal("Hello Wiki World", AndroidUtils.ToTitleCase("HELLO wiki wORLD"));
        // The round trip doesn't come back to 10: 10 dp gives 26 px, and 26 px gives 9 dp.
        Assert.Equal(new[] { 26, 9, 411 }, new[] { AndroidUtils.DpToPixels(activity, 10), AndroidUtils.PixelsToDp(activity, 26), AndroidUtils.GetScreenType(activity) });
        Device.Type("fontedEdit", "creeper");
        Assert.Contains("keyboard: shown", Lines());
        AndroidUtils.HideKeyboard(activity);
        Assert.DoesNotContain("keyboard: shown", Lines());
    }

    [Fact]
    public void FontedViewsAndStatViewReadTheirAttributes()
    {
        Show(R.Layout.test_views);
        // The Typeface text names the font file and style the layout asked for; the plain button
        // has no typeface at all.
        Assert.Equal("Test.ttf Bold", ((TextView)Device.Find("fontedText")).Typeface.ToString());
        Assert.Equal("Test.ttf Normal", ((TextView)Device.Find("fontedEdit")).Typeface.ToString());
        Assert.Null(((TextView)Device.Find("plainButton")).Typeface);
        var stat = (StatView)Device.Find("stat");
        Assert.Equal(new[] { "Health", "20" }, new[] { stat.StatTitle, stat.StatValue });
    }

    [Fact]
    public void DrawerToggleRaisesOpenedAndClosed()
    {
        var activity = Show(R.Layout.test_views);
        var drawer = (DrawerLayout)Device.Find("testDrawer");
        var toggle = new DratavoActionBarDrawerToggle(activity, drawer, (Toolbar)Device.Find("testToolbar"), 0, 0);
        var events = new List<string>();
        toggle.DrawerOpened += () => events.Add("opened");
        toggle.DrawerClosed += () => events.Add("closed");
        drawer.AddDrawerListener(toggle);
        // Choosing the toolbar's home item opens the drawer the first time and closes it the
        // second, raising one event each.
        Device.Menu("home");
        Assert.Contains("drawer open: start", Lines());
        Device.Menu("home");
        Assert.Equal(new[] { "opened", "closed" }, events);
    }

    [Fact]
    public void PicassoShortcutsShowDownloadOrErrorResource()
    {
        var activity = Show(a => new LinearLayout(a));
        ImageView Image(int id)
        {
            // Each view is added straight to the activity's content root.
            var view = new ImageView(activity) { Id = id };
            ((ViewGroup)activity.FindViewById(global::Android.Resource.Id.Content)).AddView(view);
            return view;
        }
        // The screen line shows the loaded URL; the ".missing" URL gets a 404 from Server, so the
        // error drawable test_error shows instead.
        var image = "http://cdn.wikihost.example/mobile/wiki/AdConfig.json";
        activity.RunOnUiThread(() =>
        {
            Image(R.Id.nativeTitle).CenterCropFit(image);
            Image(R.Id.nativeIcon).CenterInsideFitWithError(R.Drawable.test_error, image + ".missing");
        });
        Device.WaitIdle();
        var screen = Lines();
        Assert.Contains("view nativeTitle: " + image, screen);
        Assert.Contains("view nativeIcon: test_error", screen);
    }

    [Fact]
    public void DesaturatedTransformationGreysAndRecyclesSource()
    {
        var source = Bitmap.CreateBitmap(2, 1, Bitmap.Config.Argb8888);
        source.SetPixel(0, 0, new Color(unchecked((int)0xFFFF0000)));
        source.SetPixel(1, 0, new Color(0x400000FF));
        var grey = new DesaturatedTransformation().Transform(source);
        Assert.True(source.IsRecycled);
        // 0x36 is 54 and 0x12 is 18: pure red greys to 54 and pure blue to 18, each pixel keeping
        // its alpha (0xFF, 0x40).
        Assert.Equal(new[] { unchecked((int)0xFF363636), 0x40121212 }, new[] { grey.GetPixel(0, 0), grey.GetPixel(1, 0) });
    }

    [Fact]
    public void CustomViewPagerSwallowsBadPointerEvents()
    {
        var pager = new CustomViewPager(Application.Context);
        MotionEvent Touch(MotionEventActions action) => MotionEvent.Obtain(0, 0, action, 0, 0, MetaState.None);
        // 0x100 puts pointer index 1 in the action's index bits (Android shifts the index by 8), a
        // pointer this one-pointer event doesn't have.
        var secondPointer = MotionEventActions.PointerDown | (MotionEventActions)0x100;
        Assert.True(pager.OnTouchEvent(Touch(MotionEventActions.Down)));
        // A plain Down is handled, while both handlers answer false to the bad second-pointer
        // event rather than throwing.
        Assert.False(pager.OnTouchEvent(Touch(secondPointer)));
        Assert.False(pager.OnInterceptTouchEvent(Touch(secondPointer)));
    }
}
