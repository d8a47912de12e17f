// Stand-in for the Crashlytics and Answers kits (a crash-reporting and analytics service): each
// call is written as one line to standard error, the device log.
using System;
using System.Collections.Generic;
using System.Linq;

namespace CrashlyticsKit
{
    public class Crashlytics
    {
        public static Crashlytics Instance { get; } = new Crashlytics();

        public void Log(string message)
        {
            Console.Error.WriteLine("Crashlytics.Log: " + message.Replace("\n", " ").TrimEnd());
        }

        public void RecordException(Exception exception)
        {
            // Only the message goes to the log; the real kit records the exception, stack trace
            // included, as a non-fatal report.
            Console.Error.WriteLine("Crashlytics.RecordException: " + exception.Message);
        }
    }

    public static class Initializer
    {
        public static void Initialize(Crashlytics kit)
        {
            Console.Error.WriteLine("Crashlytics.Initialize");
        }
    }
}

namespace AnswersKit
{
    public class Answers
    {
        public static Answers Instance { get; } = new Answers();

        public void LogContentView(string name, string type, string id)
        {
            Console.Error.WriteLine($"Answers.LogContentView: {name} {type} {id}".TrimEnd());
        }

        public void LogCustom(string name, IDictionary<string, object> attributes)
        {
            var values = attributes == null ? "" : string.Join(", ", attributes.Select(a => a.Key + "=" + a.Value));
            Console.Error.WriteLine($"Answers.LogCustom: {name} {values}".TrimEnd());
        }
    }
}
