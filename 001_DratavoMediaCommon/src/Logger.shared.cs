/*
 * Writes tagged lines to the Crashlytics log, and for errors can also record a non-fatal exception
 * report. Error, Warn and Info all format their text through FormatLogString, which strips braces,
 * and pass it to Log, which swallows any exception from the logging call. Error also wraps the
 * description and cause in AppException and records it, unless report is false. Warn also sends a
 * shorter, untagged copy directly to Crashlytics.
 */
using System;
using CrashlyticsKit;

namespace Dratavo.Media.Common
{
    public static class Logger
    {
        private const string WARN = "WARN";
        private const string INFO = "INFO";
        private const string ERROR = "ERROR";
        private static string TAG = "DRATAVO";

        public static void Error(string description, bool report = true)
        {
            Log(FormatLogString(ERROR, description));

            if (!report)
            {
                return;
            }

            try
            {
                LogToCrashlytics(description, null);
            }
            catch (Exception ex)
            {
                // Passing report as false keeps a failed report attempt from starting another
                // report attempt.
                Error("Unable to submit crash report.", ex, false);
            }
        }

        public static void Error(string description, Exception exception, bool report = true)
        {
            Log(FormatLogString(ERROR, description));
            // The exception must be non-null, because ToString is called on it directly. It is
            // logged as its own entry rather than appended to the formatted line.
            Log(exception.ToString());

            if (!report)
            {
                return;
            }

            try
            {
                LogToCrashlytics(description, exception);
            }
            catch (Exception ex)
            {
                Error("Unable to submit crash report.", ex, false);
            }
        }

        public static void Warn(string description)
        {
            Log(FormatLogString(WARN, description));
            // This untagged copy goes straight to Crashlytics, outside the exception guard that
            // Log applies.
            Crashlytics.Instance.Log(FormatLiteLogString(description));
        }

        public static void Warn(Exception exception)
        {
            Log(FormatLogString(WARN, exception.ToString()));
            Crashlytics.Instance.Log(FormatLiteLogString(exception.ToString()));
        }

        public static void Warn(string description, Exception exception)
        {
            Log(FormatLogString(WARN, description, exception));
            Crashlytics.Instance.Log(FormatLiteLogString(description, exception));
        }

        public static void Info(string description, Exception ex = null)
        {
            Log(FormatLogString(INFO, description, ex));
        }

        /// <summary>
        /// The result is "DRATAVO WARN: text" followed by a newline and the exception text, which
        /// may be empty.
        /// </summary>
        private static string FormatLogString(string level, string description, Exception exception = null)
        {
            return string.Format("{0} {1}: {2}\n{3}", TAG, level, GetFormattableString(description), exception?.ToString());
        }

        private static string FormatLiteLogString(string description, Exception exception = null)
        {
            return string.Format("{0}\n{1}", GetFormattableString(description), exception?.ToString());
        }

        /// <summary>
        /// Removes every brace character. For example, "id {5}" becomes "id 5".
        /// </summary>
        private static string GetFormattableString(string text)
        {
            return text.Replace("{", string.Empty).Replace("}", string.Empty);
        }

        private static void Log(string description)
        {
            XamarinHelper.IgnoreExceptions(() =>
            {
                Crashlytics.Instance.Log(description);
            });
        }

        private static void LogToCrashlytics(string description, Exception exception)
        {
            // The description becomes the message and the cause becomes the inner exception, which
            // is null for the description-only Error overload.
            var exceptionToReport = new AppException(description, exception);

            XamarinHelper.IgnoreExceptions(() =>
            {
                Crashlytics.Instance.RecordException(exceptionToReport);
            });
        }

        class AppException : Exception
        {
            public AppException(string msg, Exception ex) : base(msg, ex)
            { }

            /// <summary>
            /// The recorded report carries an empty stack trace, while an inner exception keeps its
            /// own.
            /// </summary>
            public override string StackTrace => string.Empty;
        }
    }
}
