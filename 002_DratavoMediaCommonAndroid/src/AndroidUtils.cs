/*
 * Stateless helpers for Android system services, text casing, screen density conversion and a
 * fixed device-id list. Each method works only on its arguments and the current thread or context,
 * and none of them caches anything.
 */
using System.Threading;

using Android.App;
using Android.Content;
using Android.Net;
using Android.Views;
using Android.Views.InputMethods;

namespace Dratavo.Media.Common.Android
{
	public static class AndroidUtils
	{
		public static void HideKeyboard(Activity activity)
		{
			var view = activity.Window.DecorView;
			var inputManager = (InputMethodManager)view.Context.GetSystemService(Context.InputMethodService);
			// The decor view's window token is used, so the keyboard is hidden for the whole
			// window and not just one focused view.
			inputManager.HideSoftInputFromWindow(view.WindowToken, 0);
		}

		public static bool IsNetworkAvailable(Context context)
		{
			var connectivityManager = (ConnectivityManager)context.GetSystemService(Context.ConnectivityService);
			var activeNetworkInfo = connectivityManager.ActiveNetworkInfo;

			// A network that is still connecting also counts as available.
			return (activeNetworkInfo != null && activeNetworkInfo.IsConnectedOrConnecting);
		}

		public static string ToTitleCase(string title)
		{
			// Lowercasing first matters because the culture's ToTitleCase leaves all-uppercase
			// words alone: "HELLO WORLD" becomes "Hello World" only after this step.
			return Thread.CurrentThread.CurrentCulture.TextInfo.ToTitleCase(title.ToLower());
		}

		public static int GetScreenType(Context context)
		{
			var config = context.Resources.Configuration;
			Logger.Info("GetScreenType() => SmallestDP: " + config.SmallestScreenWidthDp);

			// Returns the smallest screen width in dp, not a category code.
			return config.SmallestScreenWidthDp;
		}

		public static int DpToPixels(Context context, int dp)
		{
			// The result is truncated, not rounded: 3 dp at density 1.5 gives 4.5, which becomes 4
			// px.
			return (int)(dp * context.Resources.DisplayMetrics.Density);
		}

		public static int PixelsToDp(Context context, int px)
		{
			// This also truncates: 5 px at density 1.5 gives 3.33, which becomes 3 dp.
			return (int)(px / context.Resources.DisplayMetrics.Density);
		}

		public static string[] GetTestDeviceIDs()
		{
			// A new array of three fixed strings is built on each call.
			return new string[] {
				"8D52E8EFC606A5A20EE98AC02AE5B822",
				"6A3A2E988861967C86D759A7334D7545",
				"44E66D7493E6CCB3B2518AFB3449FA2F"
			};
		}
	}
}
