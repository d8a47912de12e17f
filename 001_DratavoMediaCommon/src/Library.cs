/*
 * Holds process-wide static settings: the local storage file names used for cached style, script
 * and ad config files, and the BaseConfiguration that Initialize stores.
 */
namespace Dratavo.Media.Common
{
    public class Library
    {
        /// <summary>
        /// Created eagerly, so Instance always returns this same object, even though the public
        /// constructor lets other code create more.
        /// </summary>
        private static readonly Library _Instance = new Library();

        /// <summary>
        /// These are public, non-readonly statics, so any code can change a file name for the whole
        /// process.
        /// </summary>
        public static string LocalCssFileName = "local.css";
        public static string LocalCssDevFileName = "localdev.css";
        public static string LocalJsFileName = "local.js";
        public static string LocalJsDevFileName = "localdev.js";
        public static string GlobalCssFileName = "global.css";
        public static string GlobalCssDevFileName = "globaldev.css";
        public static string GlobalJsFileName = "global.js";
        public static string GlobalJsDevFileName = "globaldev.js";
        public static string YieldmoConfigFileName = "yieldmoconfig.json";
        public static string RubiconConfigFileName = "rubiconconfig.json";
        public static string FacebookConfigFileName = "facebookconfig.json";
        public static string AdQueueConfigFileName = "adqueueconfig.json";

        /// <summary>
        /// Null until Initialize is called; each later call replaces it.
        /// </summary>
        public static BaseConfiguration Configuration;

        public static Library Instance
        {
            get { return _Instance; }
        }

        public static void Initialize(BaseConfiguration configuration)
        {
            Configuration = configuration;
        }

        public Library()
        {
        }
    }
}
