/*
 * A drawer toggle that keeps the base open and close handling and then raises plain events.
 * Listeners can react to the drawer without subclassing.
 */
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Support.V7.App;
using Android.Support.V7.Widget;

namespace Dratavo.Media.Common.Android
{
	public class DratavoActionBarDrawerToggle : ActionBarDrawerToggle
	{
		public DratavoActionBarDrawerToggle (Activity activity, DrawerLayout layout, Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes) 
			: base (activity, layout, toolbar, openDrawerContentDescRes, closeDrawerContentDescRes)
		{ }

		public event DrawerEvent DrawerOpened;

		public event DrawerEvent DrawerClosed;

		public delegate void DrawerEvent();

		public override void OnDrawerOpened(global::Android.Views.View drawerView)
		{
			// The base behavior runs before subscribers are told, so toggle state is already
			// updated when they run.
			base.OnDrawerOpened(drawerView);

			// Handlers take no arguments, so the drawer view is not passed on.
			if (DrawerOpened != null)
				DrawerOpened();
		}

		public override void OnDrawerClosed(global::Android.Views.View drawerView)
		{
			base.OnDrawerClosed(drawerView);

			if (DrawerClosed != null)
				DrawerClosed();
		}
	}
}
