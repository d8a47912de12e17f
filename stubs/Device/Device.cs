// The host's part (no part of Android): starts an app's launcher activity on the Android stand-in,
// then reads a person's commands from standard input, one a line, and answers each on standard output.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using AndroidStub;

static class Program
{
    static int Main(string[] args)
    {
        if (args.Length == 0)
        {
            Console.Error.WriteLine("usage: mono Device.exe <app assembly> [url]");
            return 2;
        }
        var path = Path.GetFullPath(args[0]);
        AppDomain.CurrentDomain.AssemblyResolve += (s, e) =>
        {
            var file = Path.Combine(Path.GetDirectoryName(path), new AssemblyName(e.Name).Name + ".dll");
            return File.Exists(file) ? Assembly.LoadFrom(file) : null;
        };
        var main = Assembly.LoadFrom(path).GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        Console.Error.WriteLine("Device: launching " + main.FullName);
        Device.Network = Environment.GetEnvironmentVariable("STUB_NETWORK") != "off";
        Device.Launch(main, args.Length > 1 ? new Intent(Intent.ActionView) { Data = Android.Net.Uri.Parse(args[1]) } : null);
        for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
        {
            if (line.Trim().Length == 0)
                continue;
            try
            {
                Console.WriteLine(Run(line.Trim()));
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }
        Device.Reset();
        return 0;
    }

    static string Run(string line)
    {
        var word = line.Split(new[] { ' ' }, 2);
        var rest = word.Length > 1 ? word[1].Trim() : "";
        var two = rest.Split(new[] { ' ' }, 2);
        var more = two.Length > 1 ? two[1] : null;
        switch (word[0])
        {
            case "screen":
                return Device.Screen().TrimEnd();
            case "tap":
            case "longtap":
                int? n = int.TryParse(more, out var i) ? i : (int?)null;
                var id = n == null ? rest : two[0];
                if (Device.Find(id) == null && word[0] == "tap")
                    Device.TapButton(rest);
                else if (word[0] == "tap")
                    Device.Tap(id, n);
                else
                    Device.LongTap(id, n);
                break;
            case "menu": Device.Menu(rest); break;
            case "type": Device.Type(two[0], more ?? ""); break;
            case "enter": Device.Enter(rest); break;
            case "link": Device.Link(rest); break;
            case "prompt": Device.Prompt(two[0], more ?? ""); break;
            case "swipe": Device.Swipe(two[0], Pick(more, "next", "prev")); break;
            case "back": Device.Back(); break;
            case "network": Device.Network = Pick(rest, "on", "off"); break;
            case "allow": Device.Allow(); break;
            case "deny": Device.Deny(); break;
            case "wait":
                Thread.Sleep(int.Parse(rest));
                Device.WaitIdle();
                break;
            default:
                throw new ArgumentException("unknown command " + word[0]);
        }
        return "ok";
    }

    static bool Pick(string word, string yes, string no) =>
        word == yes || (word == no ? false : throw new ArgumentException($"say {yes} or {no}"));
}
