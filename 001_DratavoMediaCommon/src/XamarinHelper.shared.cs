/*
 * Runs an action and discards any exception it throws, so the caller always continues.
 */
using System;

namespace Dratavo.Media.Common
{
    public static class XamarinHelper
    {
        public static void IgnoreExceptions(Action method)
        {
            try
            {
                method();
            }
            catch
            {
            }
        }
    }
}
