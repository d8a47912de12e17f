namespace Dratavo.Media.Common
{
    /// <summary>
    /// Contains the ad configuration for a given page.
    /// </summary>
    public interface IPageResponse
    {
        /// <summary>
        /// Returns how long, in seconds,  we should wait before displaying the first ad on a page.
        /// </summary>
        /// <value>The initial page delay.</value>
        int InitialPageDelay { get; }

        /// <summary>
        /// Returns the total number of ads we should serve on any given page.
        /// </summary>
        /// <value>The max creatives.</value>
        int MaxCreatives { get; }

        /// <summary>
        /// Returns how long, in seconds, we should wait before displaying another ad on a page.
        /// </summary>
        /// <value>The between page delay.</value>
        int BetweenPageDelay { get; }

        /// <summary>
        /// Returns how long, in seconds, we should wait to display another ad since the the app was opened for the first time.
        /// </summary>
        /// <value>The first use time delay.</value>
        int FirstUseTimeDelay { get; }
    }
}
