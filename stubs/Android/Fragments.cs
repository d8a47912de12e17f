// Stand-in for the support library's fragments and app classes (Android.Support.V4.App,
// Android.Support.V7.App, Android.Support.V7.View): fragments following their activity's
// lifecycle, transactions run on the UI thread, dialog fragments, options menus of fragments,
// AppCompat's action bar over a toolbar, action modes, the drawer toggle, runtime permissions.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using AndroidStub;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    public class Fragment : Java.Lang.Object
    {
        bool _hasOptionsMenu;

        // 0 none, 1 created, 2 view created, 3 started, 4 resumed.
        internal int State;
        internal int ContainerId;
        internal FragmentManager Manager;

        public FragmentActivity Activity { get; internal set; }
        public Context Context => Activity;
        public Bundle Arguments { get; set; }
        public FragmentManager FragmentManager => Manager;
        public View View { get; internal set; }

        public Resources Resources =>
            Activity?.Resources ?? throw new Java.Lang.IllegalStateException($"Fragment {GetType().Name} not attached to Activity");

        public bool HasOptionsMenu
        {
            get => _hasOptionsMenu;
            set
            {
                _hasOptionsMenu = value;
                Activity?.InvalidateOptionsMenu();
            }
        }

        public void StartActivity(Intent intent) =>
            (Activity ?? throw new Java.Lang.IllegalStateException($"Fragment {GetType().Name} not attached to Activity")).StartActivity(intent);

        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnConfigurationChanged(Configuration newConfig) { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
    }

    public class DialogFragment : Fragment
    {
        public const int StyleNoTitle = 1;

        public Dialog Dialog { get; private set; }

        /// <summary>
        /// The style and theme are ignored in this stub, unlike Android's DialogFragment, which
        /// applies them to the dialog it creates, so a StyleNoTitle dialog still shows a title
        /// here.
        /// </summary>
        public void SetStyle(int style, int theme) { }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);

        public void Show(FragmentManager manager, string tag) => manager.BeginTransaction().Add(this, tag).Commit();

        public virtual void Dismiss() => Manager?.BeginTransaction().Remove(this).CommitAllowingStateLoss();

        public override void OnStart() => Dialog?.Show();

        public override void OnDestroyView() => Dialog?.Dismiss();

        // The fragment's view becomes the dialog's; closing the dialog removes the fragment.
        internal void SetUpDialog()
        {
            Dialog = OnCreateDialog(null);
            if (View != null)
                Dialog.SetContentView(View);
            Dialog.Dismissed = () =>
            {
                if (State > 2)
                    Dismiss();
            };
        }
    }

    public class FragmentActivity : Activity
    {
        FragmentManager _fragments;

        public FragmentManager SupportFragmentManager => _fragments ?? (_fragments = new FragmentManager(this));

        internal override void MoveFragments(int state) => SupportFragmentManager.MoveAll(state);

        internal override bool FragmentMenus(IMenu menu)
        {
            var fragments = MenuFragments();
            fragments.ForEach(f => f.OnCreateOptionsMenu(menu, MenuInflater));
            return fragments.Count > 0;
        }

        internal override bool FragmentItemSelected(IMenuItem item) => MenuFragments().Any(f => f.OnOptionsItemSelected(item));

        List<Fragment> MenuFragments() => SupportFragmentManager.Added.Where(f => f.HasOptionsMenu && f.State > 0).ToList();
    }

    public class FragmentManager : Java.Lang.Object
    {
        readonly FragmentActivity _activity;
        readonly List<Action> _pending = new List<Action>();
        int _state;
        internal readonly List<Fragment> Added = new List<Fragment>();

        internal FragmentManager(FragmentActivity activity) { _activity = activity; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        // Nothing here adds a transaction to the back stack, so there is nothing to pop.
        public void PopBackStack() { }

        // Transactions run on the UI thread after the current work, as Android's do.
        internal void Enqueue(Action transaction)
        {
            _pending.Add(transaction);
            UiThread.Post(Execute);
        }

        void Execute()
        {
            while (_pending.Count > 0)
            {
                var transaction = _pending[0];
                _pending.RemoveAt(0);
                transaction();
            }
        }

        internal void Apply(bool add, Fragment f)
        {
            if (add)
            {
                if (Added.Contains(f))
                    return;
                Added.Add(f);
                f.Manager = this;
                Move(f, _state);
            }
            else
            {
                if (!Added.Remove(f))
                    return;
                Move(f, 0);
                f.Manager = null;
            }
            if (f.HasOptionsMenu)
                _activity.InvalidateOptionsMenu();
        }

        internal void MoveAll(int state)
        {
            _state = state;
            Execute();
            foreach (var f in Added.ToList())
                Move(f, state);
        }

        void Move(Fragment f, int target)
        {
            for (; f.State < target; f.State++)
                switch (f.State)
                {
                    case 0:
                        f.Activity = _activity;
                        f.OnAttach(_activity);
                        // The saved state is always null in this stub, since nothing is ever saved
                        // or restored; Android passes the saved bundle when it recreates a
                        // fragment.
                        f.OnCreate(null);
                        break;
                    case 1:
                        CreateView(f);
                        break;
                    case 2:
                        f.OnStart();
                        break;
                    case 3:
                        f.OnResume();
                        break;
                }
            // Going down, this stub calls only OnPause, OnDestroyView and OnDestroy; Android also
            // calls onStop when a fragment leaves the started state, and onDetach after onDestroy.
            for (; f.State > target; f.State--)
                switch (f.State)
                {
                    case 4:
                        f.OnPause();
                        break;
                    case 2:
                        f.OnDestroyView();
                        (f.View?.Parent as ViewGroup)?.RemoveView(f.View);
                        f.View = null;
                        break;
                    case 1:
                        f.OnDestroy();
                        f.Activity = null;
                        break;
                }
        }

        void CreateView(Fragment f)
        {
            var container = f.ContainerId == 0 ? null : _activity.FindViewById(f.ContainerId) as ViewGroup
                ?? throw new Java.Lang.IllegalArgumentException($"No view found for id 0x{f.ContainerId:x} for fragment {f.GetType().Name}");
            f.View = f.OnCreateView(LayoutInflater.From(_activity), container, null);
            if (f is DialogFragment d)
                d.SetUpDialog();
            else if (f.View != null)
                container?.AddView(f.View);
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentManager _manager;
        readonly List<Action> _ops = new List<Action>();

        internal FragmentTransaction(FragmentManager manager) { _manager = manager; }

        // A tag names the fragment for finding it again; nothing here looks one up.
        public FragmentTransaction Add(Fragment fragment, string tag)
        {
            Place(fragment, 0);
            _ops.Add(() => _manager.Apply(true, fragment));
            return this;
        }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            Place(fragment, containerViewId);
            _ops.Add(() =>
            {
                foreach (var f in _manager.Added.Where(f => f.ContainerId == containerViewId && f != fragment).ToList())
                    _manager.Apply(false, f);
                _manager.Apply(true, fragment);
            });
            return this;
        }

        public FragmentTransaction Remove(Fragment fragment)
        {
            _ops.Add(() => _manager.Apply(false, fragment));
            return this;
        }

        /// <summary>
        /// Commit here never checks whether the activity has saved its state, unlike Android's,
        /// which throws IllegalStateException when called after that point; both forms behave as
        /// CommitAllowingStateLoss.
        /// </summary>
        public int Commit() => CommitAllowingStateLoss();

        public int CommitAllowingStateLoss()
        {
            _manager.Enqueue(() => _ops.ForEach(op => op()));
            return -1;
        }

        static void Place(Fragment fragment, int containerViewId)
        {
            if (fragment == null)
                throw new Java.Lang.IllegalArgumentException("Fragment must not be null");
            fragment.ContainerId = containerViewId;
        }
    }

    public class ActivityCompat : Java.Lang.Object
    {
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            Host.RequestPermissions(activity, permissions, requestCode);
    }
}

namespace Android.Support.V4.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static Permission CheckSelfPermission(Context context, string permission) =>
            Host.Granted.Contains(permission) ? Permission.Granted : Permission.Denied;
    }
}

namespace Android.Support.V7.App
{
    using Android.Support.V4.App;
    using Android.Support.V4.Widget;
    using Android.Support.V7.View;
    using Toolbar = Android.Support.V7.Widget.Toolbar;
    using View = Android.Views.View;

    public class AppCompatActivity : FragmentActivity
    {
        internal Toolbar Bar;
        internal ActionMode Mode;

        public ActionBar SupportActionBar { get; private set; }

        public void SetSupportActionBar(Toolbar toolbar)
        {
            Bar = toolbar;
            SupportActionBar = toolbar == null ? null : new ActionBar(toolbar);
            if (toolbar != null && Title != null)
                toolbar.Title = Title;
        }

        internal override void TitleChanged()
        {
            if (Bar != null)
                Bar.Title = Title;
        }

        public ActionMode StartSupportActionMode(ActionMode.ICallback callback)
        {
            Mode?.Finish();
            var mode = new ActionMode(this, callback);
            if (!callback.OnCreateActionMode(mode, mode.Menu))
                return null;
            callback.OnPrepareActionMode(mode, mode.Menu);
            foreach (var view in mode.Items.Items.Select(i => i.Provider?.OnCreateActionView()).Where(v => v != null).ToList())
                mode.Bar.AddView(view);
            mode.Bar.Attach(Window);
            return Mode = mode;
        }
    }

    public class ActionBar : Java.Lang.Object
    {
        readonly Toolbar _toolbar;

        internal ActionBar(Toolbar toolbar) { _toolbar = toolbar; }

        public string Title
        {
            get => _toolbar.Title;
            set => _toolbar.Title = value;
        }
    }

    public class AppCompatDialogFragment : DialogFragment { }

    // The toolbar's navigation button opens and closes the drawer; the drawer's events come here once
    // the toggle is added as its listener.
    public class ActionBarDrawerToggle : Java.Lang.Object, DrawerLayout.IDrawerListener
    {
        /// <summary>
        /// The activity and both description resources are ignored here, whereas Android's toggle
        /// uses the resources as the navigation icon's accessibility descriptions; only the
        /// toolbar's navigation click is wired.
        /// </summary>
        public ActionBarDrawerToggle(Activity activity, DrawerLayout drawerLayout, Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            if (toolbar != null)
                toolbar.NavigationClick += (sender, e) =>
                {
                    if (drawerLayout.IsDrawerOpen((int)GravityFlags.Start))
                        drawerLayout.CloseDrawer((int)GravityFlags.Start);
                    else
                        drawerLayout.OpenDrawer((int)GravityFlags.Start);
                };
        }

        public virtual void OnDrawerOpened(View drawerView) { }
        public virtual void OnDrawerClosed(View drawerView) { }
    }
}

namespace Android.Support.V7.View
{
    using Android.Support.V7.App;
    using Android.Widget;

    public class ActionMode : Java.Lang.Object
    {
        readonly AppCompatActivity _activity;
        readonly ICallback _callback;
        internal readonly MenuImpl Items;
        internal readonly LinearLayout Bar;

        internal ActionMode(AppCompatActivity activity, ICallback callback)
        {
            _activity = activity;
            _callback = callback;
            Items = new MenuImpl(activity);
            Bar = new LinearLayout(activity);
        }

        public IMenu Menu => Items;
        public string Title { get; set; }

        public void Finish()
        {
            if (_activity.Mode != this)
                return;
            _activity.Mode = null;
            _callback.OnDestroyActionMode(this);
            Bar.Detach();
            Host.Keyboard = false;
        }

        public interface ICallback
        {
            bool OnActionItemClicked(ActionMode mode, IMenuItem item);
            bool OnCreateActionMode(ActionMode mode, IMenu menu);
            void OnDestroyActionMode(ActionMode mode);
            bool OnPrepareActionMode(ActionMode mode, IMenu menu);
        }
    }
}
