/*
 * Holds the web addresses a game app uses for its home JSON and its CSS and JavaScript pages, plus
 * abstract identity, title, toolbar colour and tracking values that each game subclass supplies.
 * The shared-host addresses are constants. The per-game addresses are built once in the
 * constructor from Game and never change afterwards.
 */
namespace Dratavo.Media.Common
{
    public abstract class BaseConfiguration
    {
        public BaseConfiguration()
        {
            // Game is read here, before any subclass constructor body has run, so its override
            // must return a value that does not depend on state set in that body. A null Game
            // leaves an empty host segment in every address.
            HomeJsonUrl = $"https://cdn.wikiapps.example/mobile/wiki/{Game}/appconfig.json";
            CustomCssUrl = $"https://{Game}.wikihost.example/api.php?action=query&prop=revisions&rvprop=content&format=json&titles=MediaWiki:App_local.css&";
            CustomJsUrl = $"https://{Game}.wikihost.example/api.php?action=query&prop=revisions&rvprop=content&format=json&titles=MediaWiki:App_local.js&";
            DeveloperCssUrl = $"https://{Game}.wikihost.example/api.php?action=query&prop=revisions&rvprop=content&format=json&titles=MediaWiki:App_local_debug.css&";
            DeveloperJsUrl = $"https://{Game}.wikihost.example/api.php?action=query&prop=revisions&rvprop=content&format=json&titles=MediaWiki:App_local_debug.js&";
        }

        public string GlobalCssUrl { get; } = "https://shared.wikihost.example/api.php?action=query&prop=revisions&rvprop=content&format=json&titles=MediaWiki:App_global.css&";

        public string GlobalJsUrl { get; } = "https://shared.wikihost.example/api.php?action=query&prop=revisions&rvprop=content&format=json&titles=MediaWiki:App_global.js&";

        public string DeveloperGlobalCssUrl { get; } = "https://shared.wikihost.example/api.php?action=query&prop=revisions&rvprop=content&format=json&titles=MediaWiki:App_global_debug.css&";

        public string DeveloperGlobalJsUrl { get; } = "https://shared.wikihost.example/api.php?action=query&prop=revisions&rvprop=content&format=json&titles=MediaWiki:App_global_debug.js&";

        public string HomeJsonUrl { get; }

        public string CustomCssUrl { get; }

        public string CustomJsUrl { get; }

        public string DeveloperCssUrl { get; }

        public string DeveloperJsUrl { get; }

        public abstract string Title { get; }

        public abstract string Game { get; }

        public abstract string GameTitle { get; }

        public abstract int[] ToolbarColorRgb { get; }

        public abstract string TrackingId { get; }
    }
}
