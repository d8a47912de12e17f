/*
 * Holds the two concrete navigation screens. PageActivity opens one wiki page from a URL passed in
 * its intent, and HomeActivity is the single-task entry screen. HomeActivity shows a splash state
 * until the shared home data arrives. Its override of the response hook then handles a deep link,
 * loads the header image, chooses between the content, an offline placeholder and an offline
 * dialog, and attaches the home fragment once. Both screens inherit the drawer, the options menu
 * and the resume-time fetch from NavigationActivity.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Dratavo.Media.Common;
using Dratavo.Media.Common.Android;
using Dratavo.Media.Common.Android.Ads;
using Dratavo.Media.Common.Android.Extensions;
using Dratavo.Media.Calralia.Common.Models;
using Android.Support.V7.App;
using Fragment = Android.Support.V4.App.Fragment;

namespace Dratavo.Media.Calralia.Common.Android
{
    /// <summary>
    /// Rotation and resizing are handled in place instead of recreating the activity, so the page
    /// fragment is not rebuilt when the device turns.
    /// </summary>
    [Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public class PageActivity : NavigationActivity
    {
        /// <summary>
        /// Intent extra key that carries the full page URL. Every caller that opens this screen
        /// sets it.
        /// </summary>
        public const string KeyPageUrl = "pageUrl";
        PageFragment _pageFragment;
        NavigationView _tableOfContents;
        RecyclerView _tableOfContentsRecycler;

        public PageFragment PageFragment { get { return _pageFragment; } }
        public NavigationView TableOfContents { get { return _tableOfContents; } }
        public RecyclerView TableOfContentsRecycler { get { return _tableOfContentsRecycler; } }

        protected override int OnSetContentView()
        {
            // Supplies the layout the base OnCreate inflates, so the page layout must hold the
            // drawer views as well as the table-of-contents views.
            return Resource.Layout.ActivityPage;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // A launch without a page URL closes the screen right after the base setup.
            if (Intent == null || Intent.Extras == null || !Intent.Extras.ContainsKey(KeyPageUrl))
            {
                Finish();
                return;
            }

            _tableOfContents = FindViewById<NavigationView>(Resource.Id.tableOfContents);
            _tableOfContentsRecycler = FindViewById<RecyclerView>(Resource.Id.tableOfContentsRecycler);
            // The floating button opens the table-of-contents panel, a second drawer inside the
            // same DrawerLayout.
            var fab = FindViewById(Resource.Id.fab);
			fab.Click += (sender, e) => 
			{
				DrawerLayout.OpenDrawer(TableOfContents);
			};

            SupportActionBar.Title = string.Empty;
            var url = Intent.GetStringExtra(KeyPageUrl);

            Fragment fragment;

            // In ad-debug mode a debug fragment is shown instead, and PageFragment then stays null
            // for callers of the property.
            if (DebugUtils.IsAdDebugMode(this))
            {
                fragment = PageDebugFragment.NewInstance(url);
            }
            else
            {
                fragment = _pageFragment = Dratavo.Media.Calralia.Common.Android.PageFragment.NewInstance(url);
            }

            // The content frame is replaced, so any fragment already placed there is removed.
            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.contentFrame, fragment).Commit();
        }
    }
    
    /// <summary>
    /// Home activity for all Calralia wikis
    /// </summary>
    [Activity(LaunchMode = global::Android.Content.PM.LaunchMode.SingleTask, ConfigurationChanges = global::Android.Content.PM.ConfigChanges.Orientation | global::Android.Content.PM.ConfigChanges.ScreenSize)]
    public class HomeActivity : NavigationActivity
    {
        View _disconnectedPlaceholder;
        View _contentFrame;
        AppBarLayout _appBar;
        HomeFragment _fragment;
		ImageView _background;
		ImageView _calraliaBanner;
		View _coordinatorLayout;
		View _calraliaBannerBorder;
		View _calraliaBannerBackground;

        /// <summary>
        /// Set when the class is first loaded, not on each OnCreate.
        /// </summary>
        public static DateTime StartTime = DateTime.Now;

        public HomeActivity()
        {

        }

        protected override int OnSetContentView()
        {
            // The home layout must contain the drawer views plus the splash, banner, placeholder
            // and app bar views looked up below.
            return Resource.Layout.ActivityHome;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            #region Load Ads
            // Crash reporting is started before the ad configuration download, which runs as an
            // unawaited task.
            CrashlyticsKit.Initializer.Initialize(CrashlyticsKit.Crashlytics.Instance);
            FabricSdk.Initializer.Initialize(
                FabricSdk.Fabric.Instance,
                global::Android.App.Application.Context);
            
            System.Threading.Tasks.Task.Run(() =>
            {
                AdManager.Instance.Initialize("https://cdn.wikihost.example/mobile/wiki/AdConfig.json");
            });

            AnalyticsHelper.Initialize(Library.Configuration.TrackingId);
            #endregion

            // The screen is locked to portrait only while no home data is held yet.
            // OnHomePageResponseReceived unlocks it.
            if (HomePageResponse == null)
            {
                RequestedOrientation = ScreenOrientation.Portrait;
            }

            _disconnectedPlaceholder = FindViewById(Resource.Id.disconnectedPlaceholder);
            _contentFrame = FindViewById(Resource.Id.contentFrame);
            _background = FindViewById<ImageView>(Resource.Id.backgroundImage);
            // Splash state: a splash background and banner are shown while the coordinator layout
            // holding the real content stays hidden until the response hook runs.
            _background.CenterCropFit(Resource.Drawable.splash);
            _calraliaBanner = FindViewById<ImageView>(Resource.Id.calraliaBanner);
            _calraliaBanner.CenterInsideFit(Resource.Drawable.calralia);
			_calraliaBannerBackground = FindViewById(Resource.Id.calraliaBannerBackground);
			_calraliaBannerBorder = FindViewById(Resource.Id.calraliaBannerBorder);
			_coordinatorLayout = FindViewById(Resource.Id.coordinatorLayout);
			_coordinatorLayout.Visibility = ViewStates.Gone;


            var title = Library.Configuration.Title;

            var disconnectedTitle = FindViewById<TextView>(Resource.Id.disconnectedTitle);
            disconnectedTitle.Text = title + " needs an internet connection to get started.";
            var disconnectedRetry = FindViewById<Button>(Resource.Id.disconnectedRetry);

            disconnectedRetry.Click += (sender, e) => 
            {
                // Re-runs the home fetch. The response hook then updates the layout whether the
                // fetch succeeds or fails.
                RetryHomePage();
            };

            _appBar = FindViewById<AppBarLayout>(Resource.Id.appBar);
        }

        /// <summary>
        /// Runs after every fetch attempt and on each resume, because the shared response is then
        /// already held. Work that must happen once is guarded by the checks below.
        /// </summary>
        protected override void OnHomePageResponseReceived(bool success)
        {
            base.OnHomePageResponseReceived(success);

            // Deep links are handled even when the fetch failed, because opening a page needs only
            // the configured game and a page name.
            if (Intent != null && Intent.Action == Intent.ActionView)
            {
                try
                {
                    // The first path segment is taken as the page name. For example, a link with
                    // path "/Sword/extra" opens the page "Sword".
                    var pageName = Intent.Data.PathSegments[0];
                    var fullUrl = APIHelper.GetPageUrl(Library.Configuration.Game, pageName);

                    var intent = new Intent(this, typeof(PageActivity));
                    intent.PutExtra(PageActivity.KeyPageUrl, fullUrl);
                    StartActivity(intent);
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex);
                }

                // Clearing the intent stops the same deep link from opening again on the next
                // resume.
                Intent = null;
            }

            if (success)
            {
                var headerImage = FindViewById<ImageView>(Resource.Id.headerImage);

                // A separate landscape image is chosen from the device's current orientation.
                var imageUrl = 
                    Resources.Configuration.Orientation == global::Android.Content.Res.Orientation.Landscape ? HomePageResponse.ImageLandURL : HomePageResponse.ImageURL;

                if (AndroidUtils.IsNetworkAvailable(this))
                {
                    headerImage.CenterCropFitWithNoCaching(imageUrl);
                }
                else
                {
                    headerImage.CenterCropFit(imageUrl);
                }
            }

            // The content frame is shown first, and the offline checks below may swap it for the
            // placeholder.
            DisplayHomePage();

            if (null != SupportActionBar)
            {
                SupportActionBar.Title = string.Empty;
            }

			// Leaves the splash state for the regular background and content, whatever the fetch
			// result.
			_background.Fit(Resource.Drawable.background);
			_calraliaBanner.Visibility = ViewStates.Gone;
			_calraliaBannerBorder.Visibility = ViewStates.Gone;
			_calraliaBannerBackground.Visibility = ViewStates.Gone;
			_coordinatorLayout.Visibility = ViewStates.Visible;

			// A failed fetch with no network shows the retry placeholder. A successful fetch with
			// no network means a cached response, so only a dialog warns the user. A failed fetch
			// with a network changes nothing here.
			if (!success && !AndroidUtils.IsNetworkAvailable(this))
			{
				DisplayDisconnectedPlaceholder();
			}
			else if (success && !AndroidUtils.IsNetworkAvailable(this))
			{
				DisplayDisconnectedDialog();
			}
            
            // The home fragment is created only once per activity instance and only from a
            // successful response.
            if (success && _fragment == null)
            {
                _fragment = HomeFragment.NewInstance(HomePageResponse);

                try
                {
                    // IsDestroyed only exists from API 17, so older devices check IsFinishing
                    // alone.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBeanMr1)
                    {
                        if (!IsFinishing && !IsDestroyed)
                        {
                            // The callback can arrive after the activity state is saved, and
                            // CommitAllowingStateLoss lets the transaction go ahead then instead
                            // of throwing.
                            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.contentFrame, _fragment).CommitAllowingStateLoss();
                        }
                    }
                    else
                    {
                        if (!IsFinishing)
                        {
                            SupportFragmentManager.BeginTransaction().Replace(Resource.Id.contentFrame, _fragment).CommitAllowingStateLoss();
                        }
                    }
                }
                catch (Java.Lang.IllegalStateException ex)
                {
                    Logger.Warn("Failed to load home fragment.", ex);
                }
            }

            // Restores normal rotation after the first response is handled.
            RequestedOrientation = ScreenOrientation.Unspecified;
        }

        void DisplayDisconnectedPlaceholder()
        {
            _contentFrame.Visibility = ViewStates.Gone;
			_disconnectedPlaceholder.Visibility = ViewStates.Visible;
            // Collapses the app bar so the placeholder and retry button fill the screen.
            _appBar.SetExpanded(false);
        }

        void DisplayHomePage()
        {
            _disconnectedPlaceholder.Visibility = ViewStates.Gone;
			_contentFrame.Visibility = ViewStates.Visible;
        }

        void DisplayDisconnectedDialog()
        {
            // The dialog can be closed by tapping outside it or by pressing OK.
            new global::Android.App.AlertDialog.Builder(this)
                .SetTitle("No Connection Detected")
                .SetMessage("We were unable to connect to the internet. You will only be able to view favorite pages while you remain offline.")
                .SetPositiveButton("OK", delegate(object dialog, DialogClickEventArgs e) 
                {
                    (dialog as IDialogInterface).Dismiss();
                })
                .SetCancelable(true)
                .Show();
        }
    }
}
