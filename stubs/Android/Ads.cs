// Stand-in for the ad and analytics SDKs (Google Play Services ads and DFP, Facebook Audience
// Network, Google Analytics, Fabric). A load answers on the UI thread: loaded when the request names
// an ad unit or placement id, failed with error code 1 (invalid request) when it names none. An ad
// is a blank view that says its vendor and id; an interstitial's Show() puts it on the screen.
// Analytics and Fabric write lines to the device log (standard error).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Gms.Ads.Formats;
using Android.Graphics.Drawables;
using Android.Views;
using Android.Widget;
using AndroidStub;

namespace AndroidStub
{
    static class AdSdk
    {
        internal static void Load(string vendor, string id, Action loaded, Action<int> failed) => UiThread.Post(() =>
        {
            if (string.IsNullOrEmpty(id))
            {
                Host.Log("Ads", vendor + " ad failed to load: no ad unit id (error code 1)");
                failed(1);
                return;
            }
            Host.Log("Ads", vendor + " ad loaded: " + id);
            loaded();
        });

        internal static void Fill(ViewGroup view, string text)
        {
            view.RemoveAllViews();
            view.AddView(new TextView(view.Context) { Text = text });
        }
    }
}

namespace Android.Gms.Ads
{
    public class AdListener : Java.Lang.Object
    {
        public virtual void OnAdClosed() { }
        public virtual void OnAdFailedToLoad(int errorCode) { }
        public virtual void OnAdLeftApplication() { }
        public virtual void OnAdLoaded() { }
        public virtual void OnAdOpened() { }
    }

    public sealed class AdSize : Java.Lang.Object
    {
        /// <summary>
        /// These sizes carry no width or height, unlike the SDK's 320×50 banner and 300×250 medium
        /// rectangle.
        /// </summary>
        public static readonly AdSize Banner = new AdSize();
        public static readonly AdSize MediumRectangle = new AdSize();
    }

    public class AdLoader : Java.Lang.Object
    {
        readonly string _adUnitId;
        readonly NativeContentAd.IOnContentAdLoadedListener _contentListener;
        readonly AdListener _listener;

        AdLoader(string adUnitId, NativeContentAd.IOnContentAdLoadedListener contentListener, AdListener listener)
        {
            _adUnitId = adUnitId;
            _contentListener = contentListener;
            _listener = listener;
        }

        public void LoadAd(DoubleClick.PublisherAdRequest request) => AdSdk.Load("DFP", _adUnitId,
            () => _contentListener?.OnContentAdLoaded(new NativeContentAd(_adUnitId)), code => _listener?.OnAdFailedToLoad(code));

        public class Builder : Java.Lang.Object
        {
            readonly string _adUnitId;
            NativeContentAd.IOnContentAdLoadedListener _contentListener;
            AdListener _listener;

            public Builder(Context context, string adUnitId) { _adUnitId = adUnitId; }

            public Builder ForContentAd(NativeContentAd.IOnContentAdLoadedListener onContentAdLoadedListener)
            {
                _contentListener = onContentAdLoadedListener;
                return this;
            }

            public Builder WithAdListener(AdListener listener)
            {
                _listener = listener;
                return this;
            }

            public AdLoader Build() => new AdLoader(_adUnitId, _contentListener, _listener);
        }
    }
}

namespace Android.Gms.Ads.DoubleClick
{
    public class PublisherAdRequest : Java.Lang.Object
    {
        PublisherAdRequest() { }

        public class Builder : Java.Lang.Object
        {
            /// <summary>
            /// The key and value are dropped here, whereas the SDK's builder adds them to the
            /// request as custom targeting.
            /// </summary>
            public Builder AddCustomTargeting(string key, string value) => this;
            public PublisherAdRequest Build() => new PublisherAdRequest();
        }
    }

    public class PublisherAdView : FrameLayout
    {
        public PublisherAdView(Context context) : base(context) { }

        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }

        /// <summary>
        /// Empty here; the SDK's view keeps the sizes it may show, but this view always shows its
        /// text.
        /// </summary>
        public void SetAdSizes(params AdSize[] adSizes) { }

        public void LoadAd(PublisherAdRequest request) => AdSdk.Load("DFP", AdUnitId, () =>
        {
            AdSdk.Fill(this, "DFP " + AdUnitId);
            AdListener?.OnAdLoaded();
        }, code => AdListener?.OnAdFailedToLoad(code));
    }

    public class PublisherInterstitialAd : Java.Lang.Object
    {
        readonly Context _context;
        bool _loaded;

        public PublisherInterstitialAd(Context context) { _context = context; }

        public string AdUnitId { get; set; }
        public AdListener AdListener { get; set; }

        public void LoadAd(PublisherAdRequest request) => AdSdk.Load("DFP", AdUnitId, () =>
        {
            _loaded = true;
            AdListener?.OnAdLoaded();
        }, code => AdListener?.OnAdFailedToLoad(code));

        // Full screen over the app until the device's back closes it.
        public void Show() => Host.OnUi(() =>
        {
            if (!_loaded)
            {
                Host.Log("Ads", "The interstitial has not loaded.");
                return;
            }
            _loaded = false;
            var dialog = new Dialog(_context as Activity ?? Host.Top);
            var frame = new FrameLayout(dialog.Context);
            AdSdk.Fill(frame, "DFP interstitial " + AdUnitId);
            dialog.SetContentView(frame);
            dialog.Dismissed = () => AdListener?.OnAdClosed();
            dialog.Show();
            AdListener?.OnAdOpened();
        });
    }
}

namespace Android.Gms.Ads.Formats
{
    public abstract class NativeAd : Java.Lang.Object
    {
        public abstract class Image : Java.Lang.Object
        {
            public abstract Drawable Drawable { get; }
        }

        internal class Blank : Image
        {
            internal Blank(string text) { Drawable = new Drawable(text); }
            public override Drawable Drawable { get; }
        }
    }

    public class NativeContentAd : NativeAd
    {
        internal NativeContentAd(string adUnitId)
        {
            Headline = "DFP " + adUnitId;
            Images = new List<Image> { new Blank("DFP image " + adUnitId) };
        }

        public string Headline { get; }
        public string Body => "";
        public IList<Image> Images { get; }
        public string CallToAction => "";
        public Image Logo => null;
        public string Advertiser => "DFP";

        public interface IOnContentAdLoadedListener
        {
            void OnContentAdLoaded(NativeContentAd ad);
        }
    }

    public class NativeAppInstallAd : NativeAd
    {
        NativeAppInstallAd() { }

        public string Headline => "";
        public string Body => "";
        public IList<Image> Images => new List<Image>();
        public string CallToAction => "";

        public interface IOnAppInstallAdLoadedListener
        {
            void OnAppInstallAdLoaded(NativeAppInstallAd ad);
        }
    }

    public class NativeContentAdView : FrameLayout
    {
        public NativeContentAdView(Context context) : base(context) { }

        public View HeadlineView { get; set; }
        public View BodyView { get; set; }
        public View ImageView { get; set; }
        public View CallToActionView { get; set; }
        public View AdvertiserView { get; set; }

        /// <summary>
        /// Empty here; the SDK registers the native ad with the view to track its impressions and
        /// clicks.
        /// </summary>
        public void SetNativeAd(NativeAd ad) { }
    }
}

namespace Xamarin.Facebook.Ads
{
    public interface IAd { }

    public interface IAdListener
    {
        void OnAdClicked(IAd ad);
        void OnAdLoaded(IAd ad);
        void OnError(IAd ad, AdError error);
        void OnLoggingImpression(IAd ad);
    }

    public class AdError : Java.Lang.Object
    {
        /// <summary>
        /// The error code is dropped here, whereas Audience Network's AdError keeps it and returns
        /// it from its error code getter.
        /// </summary>
        public AdError(int errorCode, string errorMessage) { ErrorMessage = errorMessage; }

        public string ErrorMessage { get; }
    }

    public class AdSize : Java.Lang.Object
    {
        public static readonly AdSize RectangleHeight250 = new AdSize();
    }

    public class AdView : RelativeLayout, IAd
    {
        IAdListener _listener;

        readonly string _placementId;

        public AdView(Context context, string placementId, AdSize adSize) : base(context)
        {
            _placementId = placementId;
            Click += (sender, e) => _listener?.OnAdClicked(this);
        }

        public void SetAdListener(IAdListener adListener) => _listener = adListener;

        public void LoadAd() => AdSdk.Load("Facebook", _placementId, () =>
        {
            AdSdk.Fill(this, "Facebook " + _placementId);
            _listener?.OnAdLoaded(this);
        }, code => _listener?.OnError(this, new AdError(code, "No placement id")));
    }
}

namespace Android.Gms.Analytics
{
    public class GoogleAnalytics : Java.Lang.Object
    {
        static readonly GoogleAnalytics Instance = new GoogleAnalytics();

        public static GoogleAnalytics GetInstance(Context context) => Instance;

        public Tracker NewTracker(string trackingId) => new Tracker(trackingId);
    }

    public class Tracker : Java.Lang.Object
    {
        readonly string _trackingId;
        readonly Dictionary<string, string> _fields = new Dictionary<string, string>();

        internal Tracker(string trackingId) { _trackingId = trackingId; }

        public void SetScreenName(string screenName) => _fields["&cd"] = screenName;
        public void SetPage(string page) => _fields["&dp"] = page;

        public void Send(IDictionary<string, string> hit) =>
            Console.Error.WriteLine($"GoogleAnalytics.Send {_trackingId}: " + string.Join(" ", _fields.Concat(hit).Select(f => f.Key + "=" + f.Value)));
    }

    public class HitBuilders : Java.Lang.Object
    {
        public class ScreenViewBuilder : Java.Lang.Object
        {
            public IDictionary<string, string> Build() => new Dictionary<string, string> { ["&t"] = "screenview" };
        }

        public class EventBuilder : Java.Lang.Object
        {
            readonly Dictionary<string, string> _hit = new Dictionary<string, string> { ["&t"] = "event" };

            public EventBuilder SetCategory(string category) => Set("&ec", category);
            public EventBuilder SetAction(string action) => Set("&ea", action);
            public EventBuilder SetLabel(string label) => Set("&el", label);
            public IDictionary<string, string> Build() => new Dictionary<string, string>(_hit);

            EventBuilder Set(string key, string value)
            {
                if (value != null)
                    _hit[key] = value;
                return this;
            }
        }
    }
}

namespace FabricSdk
{
    public class Fabric
    {
        public static Fabric Instance { get; } = new Fabric();
    }

    public static class Initializer
    {
        public static void Initialize(Fabric fabric, Context context) => Console.Error.WriteLine("Fabric.Initialize");
    }
}
