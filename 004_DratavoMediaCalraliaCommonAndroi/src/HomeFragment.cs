/*
 * Shows a home screen as one scrolling grid: a header, then popular links, then other links, all
 * built from a single HomePageResponse. NewInstance stores the response as JSON in the fragment
 * arguments, OnCreate reads it back, and OnCreateView wires the adapter, span lookup and
 * RecyclerView. Position 0 is the header, positions 1 to P are popular links (P being their
 * count), and later positions are other links. The adapter, the span lookup and OnItemClick each
 * repeat this mapping on their own, so all three must change together. Taps come back through
 * adapter events and are handled here: links open in PageActivity or the system browser, the
 * upsell opens in the browser, and quick repeated banner taps switch on ad debug mode.
 */
using System;
using System.Linq;
using System.Text;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Dratavo.Media.Calralia.Common.Models;
using Dratavo.Media.Common.Android;
using Android.Content;
using Android.Net;
using Newtonsoft.Json;
using Android.Text;
using Android.Text.Method;
using Android.Graphics;
using Android.Text.Style;
using Dratavo.Media.Common;
using Dratavo.Media.Common.Android.Extensions;

namespace Dratavo.Media.Calralia.Common.Android
{
    public class HomeFragment : Fragment
    {
		private RecyclerView _recycler;
		private CustomAdapter _adapter;
		private HomePageResponse _homePageResponse;
		/// <summary>
		/// Start time of the current banner tap streak; its default value is far in the past, so
		/// the first tap always starts a new streak.
		/// </summary>
		private DateTime _lastDevClick;
		private int _devClicks;

		public HomeFragment()
		{
		}

		/// <summary>
		/// The response travels as JSON under "homePageJson" in the arguments bundle and is rebuilt
		/// in OnCreate.
		/// </summary>
		public static HomeFragment NewInstance(HomePageResponse homePageResponse)
		{
			HomeFragment fragment = new HomeFragment();
			Bundle bundle = new Bundle();
			bundle.PutString("homePageJson", JsonConvert.SerializeObject(homePageResponse));
			fragment.Arguments = bundle;
			return fragment;
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			// Needs arguments set by NewInstance; a fragment made with the empty constructor has
			// null Arguments here.
			var homePageJson = this.Arguments.GetString("homePageJson");
			_homePageResponse = JsonConvert.DeserializeObject<HomePageResponse>(homePageJson);
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// A null response, such as from JSON "null", gives no view at all.
			if(_homePageResponse == null)
			{
				return null;
			}

			var view = inflater.Inflate(Resource.Layout.FragmentHome, container, false);

			_adapter = new CustomAdapter(this.Activity, _homePageResponse);
			_adapter.ItemClick += OnItemClick;
			_adapter.DebugClick += OnDebugClick;
			_adapter.UpsellClick += OnUpsellClick;

			// Column count comes from resources, so it can vary by configuration; with 3 columns,
			// popular links sit three to a row while the header and other links take the full
			// width.
			var gridColumns = this.Resources.GetInteger(Resource.Integer.home_grid_columns);
			var gridLayout = new GridLayoutManager(this.Activity, gridColumns);
			gridLayout.SetSpanSizeLookup(new CustomSpanSizeLookup(gridLayout, _homePageResponse));
			_recycler = view.FindViewById<RecyclerView>(Resource.Id.recyclerView);
			_recycler.AddItemDecoration(new HomeMarginDecoration(this.Activity));
			_recycler.HasFixedSize = true;
			_recycler.SetLayoutManager(gridLayout);
			_recycler.SetAdapter(_adapter);

			return view;
		}

		public override void OnResume()
		{
			base.OnResume();

			AnalyticsHelper.TrackView("Home");
		}

		private void OnDebugClick(object sender, EventArgs e)
		{
			if (!DebugUtils.IsDebugMode(this.Activity))
			{
				return;
			}

			// _lastDevClick changes only when a streak restarts, so the 3 seconds run from the
			// streak's first tap, not from the previous tap. The first tap sets the count to 0 and
			// ten more within the window reach 10, so eleven taps activate the mode.
			if ((DateTime.Now - _lastDevClick).TotalSeconds > 3)
			{
				_lastDevClick = DateTime.Now;
				_devClicks = 0;
				Logger.Info("NavigationActivity => Not within 3 seconds...");
			}
			else
			{
				_devClicks++;
				if (_devClicks >= 10)
				{
					DebugUtils.SetDebugMode(this.Activity, DebugUtils.DebugMode.Ads);
					// The streak start is not reset here, so taps still inside the same window
					// keep counting from 0.
					_devClicks = 0;
					Logger.Info("NavigationActivity => Ad debug mode activate!");
				}
			}
		}

		private void OnUpsellClick(object sender, EventArgs e)
		{
			// With no upsell the tap does nothing; otherwise LinkURL is handed straight to
			// Uri.Parse.
			if (_homePageResponse.Upsell == null)
			{
				return;
			}

			var intent = new Intent(Intent.ActionView);
			intent.SetData(global::Android.Net.Uri.Parse(_homePageResponse.Upsell.LinkURL));
			this.StartActivity(intent);
		}

		/// <summary>
		/// Receives the raw adapter position; the header raises no ItemClick, so position is at
		/// least 1 for link cards.
		/// </summary>
		private void OnItemClick(object sender, int position)
		{
			// Subtract because of the 1 header view
			position--;

			Link selectedLink;
			if (position < (_homePageResponse.PopularLinks?.Count ?? 0))
			{
				selectedLink = _homePageResponse.PopularLinks[position];
			}
			else
			{
				// Example with 4 popular links: adapter position 6 becomes 5, fails 5 < 4, and
				// becomes 5 - 4 = 1, selecting OtherLinks[1].
				position -= _homePageResponse.PopularLinks?.Count ?? 0;
				selectedLink = _homePageResponse.OtherLinks[position];
			}

			var game = APIHelper.GetGameFromURL(selectedLink.LinkURL);
			// Only calralia.com links that are not on the www host open in the in-app page viewer.
			// Everything else goes to the system browser.
			if (game != "www" && selectedLink.LinkURL.ToLower().IndexOf("calralia.com") >= 0)
			{
				// PageActivity receives the URL in the "pageUrl" extra.
				var intent = new Intent(this.Activity, typeof(PageActivity));
				intent.PutExtra("pageUrl", selectedLink.LinkURL);
				StartActivity(intent);
			}
			else
			{
				var intent = new Intent(Intent.ActionView);
				intent.SetData(global::Android.Net.Uri.Parse(selectedLink.LinkURL));
				this.StartActivity(intent);
			}

			Logger.Info("HomeFragment => OnItemClick - " + selectedLink.Title);
		}

		/// <summary>
		/// Gives the header and each other link the full grid width and each popular link one
		/// column. With 2 popular links, positions 1 and 2 get span 1 and position 3 gets the full
		/// span count.
		/// </summary>
		class CustomSpanSizeLookup : GridLayoutManager.SpanSizeLookup
		{
			private HomePageResponse _homePageResponse;
			private GridLayoutManager _manager;

			public CustomSpanSizeLookup(GridLayoutManager manager, HomePageResponse response)
			{
				_manager = manager;
				_homePageResponse = response;
			}

			public override int GetSpanSize(int position)
			{
				var popularLinksCount = _homePageResponse.PopularLinks?.Count ?? 0;

				// HeaderViewHolder
				if (position == 0)
				{
					return _manager.SpanCount;
				}
				// PopularLinkViewHolder
				else if (position <= popularLinksCount)
				{
					return 1;
				}
				// OtherLinkViewHolder
				else
				{
					return _manager.SpanCount;
				}
			}
		}

		/// <summary>
		/// Flattens the response into one list of header, popular links and other links, and raises
		/// events instead of handling taps itself.
		/// </summary>
		class CustomAdapter : RecyclerView.Adapter
		{
			private const int HeaderViewType     = 0;
			private const int PopularLinkViewType = 1;
			private const int OtherLinkViewType  = 2;

			private FragmentActivity _context;
			private HomePageResponse _homePageResponse;

			public event EventHandler<int> ItemClick;
			public event EventHandler DebugClick;
			public event EventHandler UpsellClick;

			public CustomAdapter(FragmentActivity context, HomePageResponse homePageResponse)
			{
				_context = context;
				_homePageResponse = homePageResponse;
			}

			public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
			{
				View view;
				RecyclerView.ViewHolder holder;

				switch (viewType)
				{
					case HeaderViewType:
						view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.FragmentHomeHeader, parent, false);
						// Banner taps map to DebugClick and upsell banner taps to UpsellClick.
						holder = new HeaderViewHolder(view, OnDebugClick, OnUpsellClick);
						break;
					case PopularLinkViewType:
						view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.PopularLinkItem, parent, false);
						holder = new PopularLinkViewHolder(view, OnClick);
						break;
					case OtherLinkViewType:
						view = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.OtherLinkItem, parent, false);
						holder = new OtherLinkViewHolder(view, OnClick);
						break;
					default:
						// GetItemViewType returns only the three constants above, so this branch
						// is not reached from it.
						holder = null;
						break;
				}

				return holder;
			}

			public override void OnBindViewHolder(RecyclerView.ViewHolder viewHolder, int position)
			{
				// The view type is recomputed from the position rather than read from the holder,
				// so the casts below rely on the same mapping.
				var viewType = GetItemViewType(position);
				if (viewType == HeaderViewType)
				{
					var holder = viewHolder as HeaderViewHolder;
					holder.Title.Text = _homePageResponse.TitleText;
					holder.Body.Text = _homePageResponse.BodyText;
					holder.CalraliaBanner.CenterInsideFit(Resource.Drawable.calralia);

					// The upsell image is loaded only when a non-empty URL exists, passing the
					// display width in pixels and 0.
					if (_homePageResponse.Upsell != null && !string.IsNullOrEmpty(_homePageResponse.Upsell.ImageURL))
					{
						var displaySize = new Point();
						_context.WindowManager.DefaultDisplay.GetSize(displaySize);
						holder.UpsellBanner.ResizeWithNoCachingOrStoring(displaySize.X, 0, _homePageResponse.Upsell.ImageURL);
					}
				}
				else if(viewType == PopularLinkViewType)
				{
					// Subtract 1 for the header: position 1 is PopularLinks[0].
					var linkInfo = _homePageResponse.PopularLinks[position - 1];
					var holder = viewHolder as PopularLinkViewHolder;

					// Online, the icon is loaded through the no-caching call; offline, it is
					// loaded through CenterInsideFit.
					if (AndroidUtils.IsNetworkAvailable(holder.Icon.Context))
					{
						holder.Icon.CenterInsideFitWithNoCaching(linkInfo.ImageURL);
					}
					else
					{
						holder.Icon.CenterInsideFit(linkInfo.ImageURL);
					}

					holder.Title.Text = linkInfo.Title;
				}
				else
				{
					// Example with 3 popular links: position 5 gives 5 - 3 - 1 = 1, so
					// OtherLinks[1].
					var index = position - (_homePageResponse.PopularLinks?.Count ?? 0) - 1; // 1 is the header
					var linkInfo = _homePageResponse.OtherLinks[index];
					var holder = viewHolder as OtherLinkViewHolder;

					if (AndroidUtils.IsNetworkAvailable(holder.Icon.Context))
					{
						holder.Icon.CenterInsideFitWithNoCaching(linkInfo.ImageURL);
					}
					else
					{
						holder.Icon.CenterInsideFit(linkInfo.ImageURL);
					}

					holder.Title.Text = linkInfo.Title;
				}
			}

			public override int GetItemViewType(int position)
			{
				var popularLinksCount = _homePageResponse.PopularLinks?.Count ?? 0;

				// HeaderViewHolder
				if (position == 0)
				{
					return HeaderViewType;
				}
				// PopularLinkViewHolder
				else if (position <= popularLinksCount)
				{
					return PopularLinkViewType;
				}
				// OtherLinkViewHolder
				else
				{
					return OtherLinkViewType;
				}
			}

			public override int ItemCount
			{
				get
				{
					// Counts the header plus whichever lists are non-null.
					var total = 1;
					if (_homePageResponse.PopularLinks != null)
					{
						total += _homePageResponse.PopularLinks.Count;
					}
					if (_homePageResponse.OtherLinks != null)
					{
						total += _homePageResponse.OtherLinks.Count;
					}

					return total;
				}
			}

			/// <summary>
			/// Forwards the adapter position unchanged; OnItemClick removes the header offset.
			/// </summary>
			private void OnClick(int position)
			{
				if (ItemClick != null)
				{
					ItemClick(this, position);
				}
			}

			private void OnDebugClick()
			{
				if (DebugClick != null)
				{
					// DebugClick and UpsellClick carry null EventArgs, so handlers must not use e.
					DebugClick(this, null);
				}
			}

			private void OnUpsellClick()
			{
				if (UpsellClick != null)
				{
					UpsellClick(this, null);
				}
			}
		}

		/// <summary>
		/// The whole card view is the tap target. AdapterPosition is read when the tap happens, so
		/// the reported position is the holder's current one, not the one it had when bound.
		/// </summary>
		class OtherLinkViewHolder : RecyclerView.ViewHolder
		{
			public View Card;
			public ImageView Icon;
			public TextView Title;

			public OtherLinkViewHolder(View v, Action<int> listener) : base(v)
			{
				Card = v;
				Icon = v.FindViewById<ImageView>(Resource.Id.icon);
				Title = v.FindViewById<TextView>(Resource.Id.title);

				Card.Click += (sender, e) => listener(base.AdapterPosition);
			}
		}

		/// <summary>
		/// Same layout ids and click wiring as OtherLinkViewHolder; only the inflated layout
		/// differs.
		/// </summary>
		class PopularLinkViewHolder : RecyclerView.ViewHolder
		{
			public View Card;
			public ImageView Icon;
			public TextView Title;

			public PopularLinkViewHolder(View v, Action<int> listener) : base(v)
			{
				Card = v;
				Icon = v.FindViewById<ImageView>(Resource.Id.icon);
				Title = v.FindViewById<TextView>(Resource.Id.title);

				Card.Click += (sender, e) => listener(base.AdapterPosition);
			}
		}

		/// <summary>
		/// Header views; the main banner reports taps through the first action and the upsell
		/// banner through the second.
		/// </summary>
		class HeaderViewHolder : RecyclerView.ViewHolder
		{
			public ImageView CalraliaBanner;
			public TextView Title;
			public TextView Body;
			public ImageView UpsellBanner;

			public HeaderViewHolder(View v, Action calraliaBannerListener, Action upsellBannerListener) : base(v)
			{
				CalraliaBanner = v.FindViewById<ImageView>(Resource.Id.calraliaBanner);
				CalraliaBanner.Click += (sender, e) => calraliaBannerListener();
				Title = v.FindViewById<TextView>(Resource.Id.headerTitle);
				Body = v.FindViewById<TextView>(Resource.Id.headerBody);
				UpsellBanner = v.FindViewById<ImageView>(Resource.Id.upsellBanner);
				UpsellBanner.Click += (sender, e) => upsellBannerListener();
			}
		}
	}
}
