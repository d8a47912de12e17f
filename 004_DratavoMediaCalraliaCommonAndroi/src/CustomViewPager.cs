/*
 * Makes ViewPager touch handling tolerant of IllegalArgumentException: the base handlers run as
 * usual, but if they throw, the exception is logged as a warning and the event is treated as
 * unhandled rather than propagating.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Support.V7.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Android.Views.Animations;
using Android.Support.V4.View;
using Android.OS;
using Java.Lang;
using Dratavo.Media.Common;

namespace Dratavo.Media.Calralia.Common.Android
{
    public class CustomViewPager : ViewPager
    {
        public CustomViewPager(Context context) : base(context)
        {
        }

        public CustomViewPager(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public override bool OnTouchEvent(MotionEvent ev)
        {
            try
            {
                return base.OnTouchEvent(ev);
            }
            catch (IllegalArgumentException ex)
            {
                // The exception is swallowed after logging, so the gesture carries on through the
                // view hierarchy as if the pager had ignored it.
                Logger.Warn(ex);
            }

            // Reached only after a caught exception, telling Android this event was not consumed.
            return false;
        }

        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            try
            {
                return base.OnInterceptTouchEvent(ev);
            }
            catch (IllegalArgumentException ex)
            {
                Logger.Warn(ex);
            }

            // Reached only after a caught exception, so the pager does not intercept and child
            // views keep receiving the gesture.
            return false;
        }
    }
}
