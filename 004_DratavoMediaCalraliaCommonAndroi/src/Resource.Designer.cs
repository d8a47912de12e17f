#pragma warning disable 1591

namespace Dratavo.Media.Calralia.Common.Android
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource
	{
		public partial class Color
		{
			public const int navigation_favorite_star = 0x7f040100;
			public const int primaryDark = 0x7f040101;

			private Color()
			{
			}
		}

		public partial class Dimension
		{
			public const int home_grid_margin = 0x7f050100;

			private Dimension()
			{
			}
		}

		public partial class Drawable
		{
			public const int background = 0x7f020100;
			public const int calralia = 0x7f020101;
			public const int ic_action_toggle_star = 0x7f020102;
			public const int ic_action_toggle_star_outline = 0x7f020103;
			public const int ic_close_white = 0x7f020104;
			public const int ic_menu_white = 0x7f020105;
			public const int splash = 0x7f020106;

			private Drawable()
			{
			}
		}

		public partial class Id
		{
			public const int actionFindInPage = 0x7f060100;
			public const int actionRefresh = 0x7f060101;
			public const int actionSearch = 0x7f060102;
			public const int actionShare = 0x7f060103;
			public const int actionToggleFavorite = 0x7f060104;
			public const int appBar = 0x7f060105;
			public const int atf_ad = 0x7f060106;
			public const int backgroundImage = 0x7f060107;
			public const int calraliaBanner = 0x7f060108;
			public const int calraliaBannerBackground = 0x7f060109;
			public const int calraliaBannerBorder = 0x7f06010a;
			public const int contentFrame = 0x7f06010b;
			public const int coordinatorLayout = 0x7f06010c;
			public const int dialogToolbar = 0x7f06010d;
			public const int disconnectedPlaceholder = 0x7f06010e;
			public const int disconnectedRetry = 0x7f06010f;
			public const int disconnectedTitle = 0x7f060110;
			public const int drawer = 0x7f060111;
			public const int fab = 0x7f060112;
			public const int findCount = 0x7f060113;
			public const int findNext = 0x7f060114;
			public const int findPrevious = 0x7f060115;
			public const int findText = 0x7f060116;
			public const int headerBody = 0x7f060117;
			public const int headerImage = 0x7f060118;
			public const int headerTitle = 0x7f060119;
			public const int icon = 0x7f06011a;
			public const int image = 0x7f06011b;
			public const int navigationHeaderTitle = 0x7f06011c;
			public const int navigationItemIcon = 0x7f06011d;
			public const int navigationItemTitle = 0x7f06011e;
			public const int navigationRecycler = 0x7f06011f;
			public const int navigationTitleIcon = 0x7f060120;
			public const int navigationTitleTitle = 0x7f060121;
			public const int nestedScrollView = 0x7f060122;
			public const int recyclerView = 0x7f060123;
			public const int searchText = 0x7f060124;
			public const int tableOfContents = 0x7f060125;
			public const int tableOfContentsRecycler = 0x7f060126;
			public const int title = 0x7f060127;
			public const int toolbar = 0x7f060128;
			public const int upsellBanner = 0x7f060129;
			public const int viewPager = 0x7f06012a;
			public const int webView = 0x7f06012b;

			private Id()
			{
			}
		}

		public partial class Integer
		{
			public const int home_grid_columns = 0x7f070100;

			private Integer()
			{
			}
		}

		public partial class Layout
		{
			public const int ActivityFavorites = 0x7f030100;
			public const int ActivityHome = 0x7f030101;
			public const int ActivityImageViewer = 0x7f030102;
			public const int ActivityPage = 0x7f030103;
			public const int ActivitySearch = 0x7f030104;
			public const int DialogFragmentTable = 0x7f030105;
			public const int FindInPage = 0x7f030106;
			public const int FragmentHome = 0x7f030107;
			public const int FragmentHomeHeader = 0x7f030108;
			public const int FragmentPage = 0x7f030109;
			public const int FragmentPageDebug = 0x7f03010a;
			public const int NavigationHeader = 0x7f03010b;
			public const int NavigationListItem = 0x7f03010c;
			public const int NavigationTitleListItem = 0x7f03010d;
			public const int OtherLinkItem = 0x7f03010e;
			public const int PopularLinkItem = 0x7f03010f;
			public const int TocMenuListItem = 0x7f030110;
			public const int TocSubMenuListItem = 0x7f030111;

			private Layout()
			{
			}
		}

		public partial class Menu
		{
			public const int NavigationMenu = 0x7f080100;
			public const int PageDebugMenu = 0x7f080101;
			public const int PageMenu = 0x7f080102;

			private Menu()
			{
			}
		}

		public partial class String
		{
			public const int action_find_in_page = 0x7f090100;

			private String()
			{
			}
		}

		public partial class Style
		{
			public const int Base_Theme_AppCompat_Dialog = 0x7f0a0100;

			private Style()
			{
			}
		}
	}
}
