/*
 * Event data for an ad load: the view constructor marks success, and the error constructor marks
 * failure and leaves View at its type's default.
 */
using System;

namespace Dratavo.Media.Common.Ads
{
    public class AdProviderEventArgs<T> : EventArgs
    {
        public readonly bool Success;
        public readonly T View;
        public readonly string Error;

        public AdProviderEventArgs(T view)
        {
            Success = true;
            View = view;
            Error = null;
        }

        public AdProviderEventArgs(string error)
        {
            Success = false;
            Error = error;
        }
    }
}
