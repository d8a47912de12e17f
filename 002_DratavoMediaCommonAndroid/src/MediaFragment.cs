/*
 * Abstract support-library Fragment base with only a parameterless constructor.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Views;

namespace Dratavo.Media.Common.Android
{
    public abstract class MediaFragment : Fragment
    {
        public MediaFragment()
        {
        }
    }
}
