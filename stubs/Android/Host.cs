// Stand-in for the Android host's runtime: the single UI thread (the main looper, running
// lifecycle calls, taps, RunOnUiThread and Handler posts in order) and the activity manager (the
// activity stack, dialogs, toasts, intents sent to other apps, runtime permissions).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace AndroidStub
{
    static class UiThread
    {
        class Item { public long Due; public Action Action; }

        static readonly object Gate = new object();
        static readonly List<Item> Queue = new List<Item>();
        static readonly Stopwatch Clock = Stopwatch.StartNew();
        static Thread _thread;
        static bool _running;

        public static bool IsCurrent => Thread.CurrentThread == _thread;

        public static bool Idle { get { lock (Gate) return Queue.Count == 0 && !_running; } }

        public static void Post(Action action, long delayMs = 0)
        {
            lock (Gate)
            {
                if (_thread == null)
                {
                    _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
                    _thread.Start();
                }
                var item = new Item { Due = Clock.ElapsedMilliseconds + Math.Max(0, delayMs), Action = action };
                var i = Queue.Count;
                while (i > 0 && Queue[i - 1].Due > item.Due)
                    i--;
                Queue.Insert(i, item);
                Monitor.PulseAll(Gate);
            }
        }

        // Runs the action on the UI thread and waits for it; its exception is thrown here.
        public static void Run(Action action)
        {
            if (IsCurrent)
            {
                action();
                return;
            }
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static void Clear()
        {
            lock (Gate)
                Queue.Clear();
        }

        static void Loop()
        {
            while (true)
            {
                Item item;
                lock (Gate)
                {
                    while (Queue.Count == 0 || Queue[0].Due > Clock.ElapsedMilliseconds)
                        Monitor.Wait(Gate, Queue.Count == 0 ? -1 : (int)Math.Max(1, Queue[0].Due - Clock.ElapsedMilliseconds));
                    item = Queue[0];
                    Queue.RemoveAt(0);
                    _running = true;
                }
                // An exception from an action is only logged and recorded, and the loop goes on,
                // whereas on Android an uncaught exception on the main thread ends the app's
                // process.
                try { item.Action(); }
                catch (Exception e) { Host.Crash(e); }
                finally { lock (Gate) _running = false; }
            }
        }
    }

    static class Host
    {
        internal static readonly List<Activity> Stack = new List<Activity>();
        internal static readonly List<Dialog> Dialogs = new List<Dialog>();
        internal static readonly List<string> Toasts = new List<string>();
        internal static readonly List<Intent> Outside = new List<Intent>();
        internal static readonly List<string> Crashes = new List<string>();
        internal static readonly string[] Installed = { "android.permission.INTERNET", "android.permission.ACCESS_NETWORK_STATE" };
        internal static readonly HashSet<string> Granted = new HashSet<string>(Installed);
        internal static (Activity Activity, string[] Permissions, int Code)? Pending;
        internal static int Busy;
        internal static bool Keyboard;

        internal static Activity Top => Stack.LastOrDefault(a => !a.IsFinishing);

        internal static void Log(string tag, string message) => Console.Error.WriteLine(tag + ": " + message);

        internal static void Crash(Exception e)
        {
            Log("AndroidRuntime", "FATAL EXCEPTION: main " + e);
            lock (Crashes)
                Crashes.Add(e.GetType().Name + ": " + e.Message);
        }

        internal static void OnUi(Action action)
        {
            if (UiThread.IsCurrent)
                action();
            else
                UiThread.Post(action);
        }

        internal static void StartActivity(Intent intent)
        {
            if (intent.ComponentType != null)
            {
                UiThread.Post(() => Launch(intent));
                return;
            }
            Log("ActivityManager", "START outside the app: " + intent);
            lock (Outside)
                Outside.Add(intent);
        }

        internal static Activity Launch(Intent intent)
        {
            Log("ActivityManager", "START " + intent.ComponentType.FullName);
            var cleared = (intent.Flags & ActivityFlags.ClearTask) != 0 ? Stack.ToList()
                : (intent.Flags & ActivityFlags.ClearTop) != 0 ? Stack.SkipWhile(a => a.GetType() != intent.ComponentType).ToList()
                : new List<Activity>();
            foreach (var a in cleared)
                a.IsFinishing = true;
            foreach (var a in Stack.Where(a => a.State == 4).ToList())
                a.MoveTo(3);
            var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
            activity.Intent = intent;
            Stack.Add(activity);
            activity.Create();
            Settle();
            return activity;
        }

        // Brings the stack in line: the top activity resumed, the others stopped, finished ones destroyed.
        internal static void Settle()
        {
            var top = Top;
            foreach (var a in Stack.Where(a => a != top && a.State == 4).ToList())
                a.MoveTo(3);
            top?.MoveTo(4);
            foreach (var a in Stack.Where(a => a != top).ToList())
            {
                a.MoveTo(a.IsFinishing ? 0 : 2);
                if (a.IsFinishing)
                    Stack.Remove(a);
            }
        }

        internal static void Show(Dialog dialog)
        {
            if (Dialogs.Contains(dialog))
                return;
            Dialogs.Add(dialog);
            dialog.Window.Attach();
        }

        internal static void Dismiss(Dialog dialog)
        {
            if (!Dialogs.Remove(dialog))
                return;
            dialog.Window.Detach();
            dialog.Dismissed?.Invoke();
        }

        internal static void RequestPermissions(Activity activity, string[] permissions, int code)
        {
            if (permissions.All(Granted.Contains))
                UiThread.Post(() => activity.OnRequestPermissionsResult(code, permissions, permissions.Select(p => Permission.Granted).ToArray()));
            else
            {
                Log("PermissionController", "asking for " + string.Join(", ", permissions));
                Pending = (activity, permissions, code);
            }
        }

        internal static void Answer(bool allow)
        {
            var pending = Pending ?? throw new InvalidOperationException("No permission request is pending");
            Pending = null;
            if (allow)
                Granted.UnionWith(pending.Permissions);
            pending.Activity.OnRequestPermissionsResult(pending.Code, pending.Permissions,
                pending.Permissions.Select(p => allow ? Permission.Granted : Permission.Denied).ToArray());
        }
    }
}
