/*
 * Defines a set of navigation entry types that share a Title. Most subclasses add no members, so
 * the runtime type alone tells a consumer which kind of navigation row an entry is. Only the
 * favorite page and page link entries carry a PageUrl, and only the page link adds an ImageUrl.
 */
using Android.App;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Dratavo.Media.Common;
using Android.Content;

using Android.Views.InputMethods;
using Android.Util;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Content.Res;
using Java.IO;
using Android.App.Job;
using Android.Support.Design.Widget;
using Android.Media;
using Dratavo.Media.Common.Android;
using Android.Support.V4.Content;
using Android.Content.PM;

namespace Dratavo.Media.Calralia.Common.Android
{
    #region Items

    #region NavigationItem

    /// <summary>
    /// Base type for every entry; code handling a list of these must check the concrete type to
    /// know which row kind it holds.
    /// </summary>
    public class NavigationItem
    {
        #region Properties

        public string Title { get; set; }

        #endregion
    }

    #endregion

    #region NavigationHeaderItem

    public class NavigationHeaderItem : NavigationItem
    {
    }

    #endregion

    #region NavigationTitleItem

    public class NavigationTitleItem : NavigationItem
    {
    }

    #endregion

    #region NavigationFavoriteTitleItem

    public class NavigationFavoriteTitleItem : NavigationItem
    {
    }

    #endregion

    #region NavigationFavoritePageItem

    /// <summary>
    /// Declares its own PageUrl rather than sharing one with NavigationPageLinkItem, so the two
    /// URLs are unrelated properties.
    /// </summary>
    public class NavigationFavoritePageItem : NavigationItem
    {
        #region Properties

        public string PageUrl { get; set; }

        #endregion
    }

    #endregion

    #region NavigationViewAllFavoritesItem

    public class NavigationViewAllFavoritesItem : NavigationItem
    {
    }

    #endregion

    #region NavigationPageLinkItem

    /// <summary>
    /// The only entry type with an image URL besides the shared Title.
    /// </summary>
    public class NavigationPageLinkItem : NavigationItem
    {
        #region Properties

        public string PageUrl { get; set; }

        public string ImageUrl { get; set; }

        #endregion
    }

    #endregion
    #endregion
}
