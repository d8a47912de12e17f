// Stand-in for Android.App: activities with the lifecycle the host runs (create, start, resume,
// pause, stop, destroy), their window, options menu and title; the application context; dialogs and
// alert dialogs; the manifest attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using AndroidStub;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool MainLauncher { get; set; }
        public string Label { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public string DataScheme { get; set; }
        public string DataHost { get; set; }
    }

    public class Application : ContextWrapper
    {
        public static Context Context { get; } = new Application();

        public override void StartActivity(Intent intent)
        {
            if (intent.ComponentType != null && (intent.Flags & ActivityFlags.NewTask) == 0)
                throw new Java.Lang.RuntimeException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");
            base.StartActivity(intent);
        }
    }

    public class Activity : ContextWrapper
    {
        // 0 none or destroyed, 2 created or stopped, 3 started, 4 resumed (as the fragments count).
        internal int State;
        bool _started, _menuDirty = true, _menuPosted;
        MenuImpl _menu;
        Window _window;
        string _title;

        public Intent Intent { get; set; }
        public Window Window => _window ?? (_window = new Window(this));
        public IWindowManager WindowManager { get; } = new WindowManagerImpl();
        public MenuInflater MenuInflater { get; } = new MenuInflater();
        public bool IsFinishing { get; internal set; }
        public bool IsDestroyed { get; private set; }
        /// <summary>
        /// In this stub the value is only stored, whereas on Android setting it can turn the screen
        /// and recreate the activity.
        /// </summary>
        public ScreenOrientation RequestedOrientation { get; set; }

        public string Title
        {
            get => _title ?? GetType().GetCustomAttribute<ActivityAttribute>()?.Label;
            set
            {
                _title = value;
                TitleChanged();
            }
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }

        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnBackPressed() => Finish();
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        public void SetContentView(int layoutResID)
        {
            Window.Content.RemoveAllViews();
            LayoutInflater.From(this).Inflate(layoutResID, Window.Content, true);
        }

        public void SetContentView(View view)
        {
            Window.Content.RemoveAllViews();
            Window.Content.AddView(view);
        }

        public View FindViewById(int id) => Window.DecorView.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void RunOnUiThread(Action action) => Host.OnUi(action);

        public void Finish()
        {
            IsFinishing = true;
            UiThread.Post(Host.Settle);
        }

        // Android rebuilds the options menu on the next turn of the UI thread.
        public void InvalidateOptionsMenu()
        {
            _menuDirty = true;
            if (_menuPosted)
                return;
            _menuPosted = true;
            UiThread.Post(() =>
            {
                _menuPosted = false;
                if (State >= 3)
                    OptionsMenu();
            });
        }

        internal virtual void MoveFragments(int state) { }
        internal virtual bool FragmentMenus(IMenu menu) => false;
        internal virtual bool FragmentItemSelected(IMenuItem item) => false;
        internal virtual void TitleChanged() { }

        internal void Create()
        {
            // OnCreate always gets null here, whereas Android passes the saved Bundle when it
            // recreates an activity, so code that restores state never runs in this stub.
            OnCreate(null);
            State = 2;
            if (!IsFinishing)
                MoveFragments(2);
        }

        internal void MoveTo(int target)
        {
            while (State < target)
                if (State == 2)
                {
                    if (_started)
                        OnRestart();
                    _started = true;
                    OnStart();
                    State = 3;
                    MoveFragments(3);
                }
                else
                {
                    OnResume();
                    State = 4;
                    MoveFragments(4);
                    if (Window.Token == null)
                    {
                        Window.Attach();
                        InvalidateOptionsMenu();
                    }
                }
            while (State > target)
                if (State == 4)
                {
                    Host.Keyboard = false;
                    MoveFragments(3);
                    OnPause();
                    State = 3;
                }
                else if (State == 3)
                {
                    MoveFragments(2);
                    OnStop();
                    State = 2;
                }
                else
                {
                    MoveFragments(0);
                    OnDestroy();
                    State = 0;
                    IsDestroyed = true;
                    foreach (var dialog in Host.Dialogs.Where(d => d.Owner == this).ToList())
                        Host.Dismiss(dialog);
                    Window.Detach();
                }
        }

        internal MenuImpl OptionsMenu()
        {
            if (!_menuDirty)
                return _menu;
            _menuDirty = false;
            var menu = new MenuImpl(this);
            var show = OnCreateOptionsMenu(menu) | FragmentMenus(menu);
            return _menu = show ? menu : null;
        }

        // A selected item goes to the activity, then to the fragments.
        internal void Select(IMenuItem item)
        {
            if (!OnOptionsItemSelected(item))
                FragmentItemSelected(item);
        }
    }

    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        internal readonly Activity Owner;
        internal Action Dismissed;
        internal bool Cancelable = true;

        public Dialog(Context context) : this(context, 0) { }

        /// <summary>
        /// The stub ignores themeResId, whereas Android styles the dialog with that theme.
        /// </summary>
        public Dialog(Context context, int themeResId)
        {
            Context = context;
            Owner = context as Activity ?? Host.Top;
            Window = new Window(context);
        }

        public Context Context { get; }
        public Window Window { get; }
        public void SetContentView(View view)
        {
            Window.Content.RemoveAllViews();
            Window.Content.AddView(view);
        }

        public void Show() => Host.OnUi(() => Host.Show(this));
        public void Dismiss() => Host.OnUi(() => Host.Dismiss(this));
    }

    public class AlertDialog : Dialog
    {
        string _title, _message;
        readonly List<(string Label, EventHandler<DialogClickEventArgs> Handler)> _buttons =
            new List<(string, EventHandler<DialogClickEventArgs>)>();

        AlertDialog(Context context) : base(context) { }

        internal string Describe() => $"dialog: {_title} | {_message} | buttons: {string.Join(", ", _buttons.Select(b => b.Label))}";

        // A button runs its handler, then the dialog closes.
        internal bool Press(string label)
        {
            var button = _buttons.FirstOrDefault(b => b.Label == label);
            if (button.Label == null)
                return false;
            button.Handler?.Invoke(this, new DialogClickEventArgs());
            Dismiss();
            return true;
        }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog _dialog;

            public Builder(Context context) { _dialog = new AlertDialog(context); }

            public Builder SetTitle(string title) { _dialog._title = title; return this; }
            public Builder SetMessage(string message) { _dialog._message = message; return this; }
            public Builder SetCancelable(bool cancelable) { _dialog.Cancelable = cancelable; return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog._buttons.Add((text, handler));
                return this;
            }

            public AlertDialog Show()
            {
                _dialog.Show();
                return _dialog;
            }
        }
    }

    class WindowManagerImpl : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }
}
