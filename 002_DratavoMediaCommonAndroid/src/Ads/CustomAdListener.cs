/*
 * Adapts the SDK's AdListener callbacks into C# events so handlers can be attached as lambdas.
 * Each override raises its event first, then calls the base implementation. With no subscribers,
 * the null-conditional invoke makes raising a no-op.
 */
using Android.Gms.Ads;

namespace Dratavo.Media.Common.Android.Ads
{
    public class CustomAdListener : AdListener
    {
        public delegate void AdFailedEvent(int errorCode);

        public delegate void AdClosedEvent();

        public delegate void AdOpenedEvent();

        public delegate void AdLoadedEvent();

        public delegate void AdLeftAppEvent();
        
        public event AdLoadedEvent AdLoaded;

        public event AdClosedEvent AdClosed;

        public event AdOpenedEvent AdOpened;

        public event AdLeftAppEvent AdLeftApp;

        public event AdFailedEvent AdFailed;

        public override void OnAdClosed()
        {
            AdClosed?.Invoke();
            base.OnAdClosed();
        }

        public override void OnAdOpened()
        {
            AdOpened?.Invoke();
            base.OnAdOpened();
        }

        public override void OnAdLoaded()
        {
            AdLoaded?.Invoke();
            base.OnAdLoaded();
        }

        public override void OnAdLeftApplication()
        {
            AdLeftApp?.Invoke();
            base.OnAdLeftApplication();
        }

        public override void OnAdFailedToLoad(int errorCode)
        {
            // The SDK's error code is forwarded unchanged to subscribers.
            AdFailed?.Invoke(errorCode);
            base.OnAdFailedToLoad(errorCode);
        }
    }
}
