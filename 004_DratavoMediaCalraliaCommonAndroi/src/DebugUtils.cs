/*
 * Keeps a single debug setting as the integer "debugMode" in the default shared preferences, where
 * 0 is off, 1 is debug and 2 is ad debug. IsDebugMode and IsAdDebugMode read that value. They
 * return false for a null context or any read failure. SetDebugMode writes it with a toast, then
 * starts background downloads of the developer CSS and JS files.
 */
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.Preferences;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Util;
using Android.Widget;
using Dratavo.Media.Common;
using Java.Net;
using Java.Security;
using Java.Security.Cert;
using Javax.Net.Ssl;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using PCLStorage;

namespace Dratavo.Media.Calralia.Common.Android
{
    public static class DebugUtils
    {
        /// <summary>
        /// The numeric values are what gets stored; off is 0, which has no member here.
        /// </summary>
        public enum DebugMode { Debug = 1, Ads = 2 }

        public static bool IsDebugMode(Context context)
        {
            if (context == null)
            {
                return false;
            }

            try
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(context);
                int debugMode = prefs.GetInt("debugMode", 0);

                // Any positive value counts, so ad debug mode (2) also reports true here.
                return debugMode > 0;
            }
            catch
            {
                Logger.Warn("IsDebugMode failed. Returning false.");
                return false;
            }
        }

        public static bool IsAdDebugMode(Context context)
        {
            if (context == null)
            {
                return false;
            }

            try
            {
                ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(context);
                int debugMode = prefs.GetInt("debugMode", 0);

                // Only the exact value 2 matches; plain debug (1) returns false.
                return debugMode == (int)DebugMode.Ads;
            }
            catch
            {
                Logger.Warn("IsAdDebugMode failed. Returning false.");
                return false;
            }
        }

        /// <summary>
        /// Debug toggles: any nonzero stored value, including 2, is reset to 0, so calling with
        /// Debug while in ad mode turns everything off. Ads is set outright, never toggled. Unlike
        /// the readers, this has no null-context guard.
        /// </summary>
        public static void SetDebugMode(Context context, DebugMode debugMode = DebugMode.Debug)
        {
            ISharedPreferences prefs = PreferenceManager.GetDefaultSharedPreferences(context);

            if (debugMode == DebugMode.Debug)
            {
                // switching debug
                int currentDebug = prefs.GetInt("debugMode", 0);

                if (currentDebug == 0)
                {
                    // turning debug mode on
                    prefs.Edit().PutInt("debugMode", (int)DebugMode.Debug).Commit();
                    Toast.MakeText(context, "Debug mode enabled.", ToastLength.Short).Show();
                }
                else
                {
                    // turning debug mode off
                    prefs.Edit().PutInt("debugMode", 0).Commit();
                    Toast.MakeText(context, "Debug mode disabled.", ToastLength.Short).Show();
                }
            }
            else if (debugMode == DebugMode.Ads)
            {
                prefs.Edit().PutInt("debugMode", (int)DebugMode.Ads).Commit();
                Toast.MakeText(context, "Ad debug mode enabled.", ToastLength.Short).Show();

                // Logged at error level with a new exception object, apparently so that switching
                // into ad mode is recorded.
                Logger.Error("Ad-free debug mode enabled.", new System.Exception(), true);

            }

            // Runs after every call, including when debug is turned off. It is queued on the
            // thread pool and not awaited, so the four files may finish after this method returns.
            // Each developer URL is paired with its matching local file name.
            ThreadPool.QueueUserWorkItem(new WaitCallback(o =>
            {
                APIHelper.DownloadJsCss(Library.Configuration.DeveloperCssUrl, Library.LocalCssDevFileName);
                APIHelper.DownloadJsCss(Library.Configuration.DeveloperGlobalCssUrl, Library.GlobalCssDevFileName);
                APIHelper.DownloadJsCss(Library.Configuration.DeveloperJsUrl, Library.LocalJsDevFileName);
                APIHelper.DownloadJsCss(Library.Configuration.DeveloperGlobalJsUrl, Library.GlobalJsDevFileName);
            }));

        }
    }
}
