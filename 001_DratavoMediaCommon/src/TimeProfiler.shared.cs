/*
 * Start always returns null, so StopAndRecord returns at its first check and nothing is timed. A
 * real Stopwatch passed in is stopped and, if the tag is non-empty, logged at Info level.
 */
using System.Diagnostics;

namespace Dratavo.Media.Common
{
    public static class TimeProfiler
    {
        public static Stopwatch Start()
        {
            // Disable on Xamarin
            return null;
        }

        public static void StopAndRecord(Stopwatch stopwatch, string tag)
        {
            if (stopwatch == null)
            {
                return;
            }

            stopwatch.Stop();

            if (string.IsNullOrEmpty(tag))
            {
                return;
            }

            Logger.Info($"{tag} took {stopwatch.ElapsedMilliseconds} milliseconds.");
        }
    }
}
