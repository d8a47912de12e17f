/*
 * Holds shared static state: a public BaseConfiguration field and the local-storage file names for
 * local and global CSS and JS, each with a dev variant.
 */
using Dratavo.Media.Common;

namespace Dratavo.Media.Calralia.Common
{
    public abstract class BaseLibrary
    {
        protected BaseLibrary()
        {
        }

        /// <summary>
        /// Not assigned in this class, so it stays null until set.
        /// </summary>
        public static BaseConfiguration Configuration;

        public static string LocalCssFileName = "local.css";
        public static string LocalCssDevFileName = "localdev.css";
        public static string LocalJsFileName = "local.js";
        public static string LocalJsDevFileName = "localdev.js";
        public static string GlobalCssFileName = "global.css";
        public static string GlobalCssDevFileName = "globaldev.css";
        public static string GlobalJsFileName = "global.js";
        public static string GlobalJsDevFileName = "globaldev.js";

    }
}
