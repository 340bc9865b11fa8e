// Stand-in of Android.App: application, activities with their lifecycle and back stack, fragments, dialogs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using StandIn;
using Activity = Android.App.Activity;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IntentFilterAttribute : Attribute
    {
        /// <summary>
        /// The actions passed in are dropped in this stub, while the Xamarin.Android attribute
        /// keeps them in its Actions property for the generated manifest.
        /// </summary>
        public IntentFilterAttribute(string[] actions) { }
    }

    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    public class Service : ContextWrapper { }

    public class Application : ContextWrapper
    {
        internal readonly List<IActivityLifecycleCallbacks> LifecycleCallbacks = new List<IActivityLifecycleCallbacks>();
        internal readonly List<IComponentCallbacks> ComponentCallbacks = new List<IComponentCallbacks>();

        public Application() { }
        public Application(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }

        public static Context Context { get; internal set; }

        public virtual void OnCreate() { }
        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) => LifecycleCallbacks.Add(callback);
        public void RegisterComponentCallbacks(IComponentCallbacks callback) => ComponentCallbacks.Add(callback);

        public interface IActivityLifecycleCallbacks : Android.Runtime.IJavaObject
        {
            void OnActivityCreated(Activity activity, Bundle savedInstanceState);
            void OnActivityStarted(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityStopped(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Bundle outState);
            void OnActivityDestroyed(Activity activity);
        }
    }

    public class Activity : ContextWrapper
    {
        Window _window;
        FragmentManager _fragmentManager;
        string _title;
        internal Activity Caller;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;
        internal bool Created, Resumed, Destroyed;
        internal IMenu OptionsMenu;
        internal bool MenuDirty = true;

        public Intent Intent { get; set; }
        public Application Application => StandIn.Device.Application;
        public Window Window => _window ?? (_window = new Window(this));
        public FragmentManager FragmentManager => _fragmentManager ?? (_fragmentManager = new FragmentManager(this, null));
        public LayoutInflater LayoutInflater => LayoutInflater.From(this);
        public virtual MenuInflater MenuInflater => new MenuInflater(this);
        public View CurrentFocus => Window.DecorView.FindFocus();
        public bool IsFinishing { get; internal set; }

        public string Title
        {
            get => _title ?? GetType().GetCustomAttribute<ActivityAttribute>()?.Label ?? string.Empty;
            set { _title = value; OnTitleChanged(); }
        }
        public void SetTitle(int titleId) => Title = Resources.GetString(titleId);
        internal virtual void OnTitleChanged() { }

        public void SetContentView(int layoutResID) => SetContentView(LayoutInflater.Inflate(layoutResID, null));
        public virtual void SetContentView(View view)
        {
            Window.Content.RemoveAllViews();
            Window.Content.AddView(view);
        }
        public View FindViewById(int id) => Window.DecorView.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public override void StartActivity(Intent intent) => Activities.Start(intent, this, -1);
        public void StartActivityForResult(Intent intent, int requestCode) => Activities.Start(intent, this, requestCode);
        public void SetResult(Result resultCode) { ResultCode = resultCode; ResultData = null; }
        public void SetResult(Result resultCode, Intent data) { ResultCode = resultCode; ResultData = data; }
        public virtual void Finish() => Activities.Finish(this);
        public void RunOnUiThread(Action action) => StandIn.Device.Post(action);
        /// <summary>
        /// An empty body in this stub, so no activity animation is set, unlike Android, which
        /// applies the given enter and exit animations to the pending switch.
        /// </summary>
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }
        public void RequestPermissions(string[] permissions, int requestCode) => PermissionPrompt.Request(this, permissions, requestCode, null);

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnRestart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }
        public virtual void OnBackPressed()
        {
            if (FragmentManager.PopBackStackImmediate()) return;
            Finish();
        }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnPrepareOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual View OnCreateView(View parent, string name, Context context, Android.Util.IAttributeSet attrs) => null;

        internal void PerformCreate()
        {
            Created = true;
            // The saved state given to OnCreate is always null here, and no lifecycle callback
            // receives a bundle either, since this stub never recreates an activity from saved
            // state as Android does.
            OnCreate(null);
            foreach (var c in Application.LifecycleCallbacks.ToList()) c.OnActivityCreated(this, null);
        }
        internal void PerformStart(bool restart)
        {
            if (restart) OnRestart();
            OnStart();
            foreach (var c in Application.LifecycleCallbacks.ToList()) c.OnActivityStarted(this);
            AllFragmentManagers().ToList().ForEach(m => m.DispatchStart());
        }
        internal void PerformResume()
        {
            Resumed = true;
            OnResume();
            foreach (var c in Application.LifecycleCallbacks.ToList()) c.OnActivityResumed(this);
            AllFragmentManagers().ToList().ForEach(m => m.DispatchResume());
        }
        internal void PerformPause()
        {
            if (!Resumed) return;
            Resumed = false;
            AllFragmentManagers().ToList().ForEach(m => m.DispatchPause());
            OnPause();
            foreach (var c in Application.LifecycleCallbacks.ToList()) c.OnActivityPaused(this);
        }
        /// <summary>
        /// Fragments are not stopped here: this stub calls no fragment OnStop when its activity
        /// stops, unlike Android, which stops the attached fragments along with the activity.
        /// </summary>
        internal void PerformStop()
        {
            if (!Created) return;
            var state = new Bundle();
            // OnSaveInstanceState runs on every stop in this stub, even when the activity is
            // finishing, unlike Android, which skips saving state for an activity that is being
            // finished. The bundle is then thrown away.
            OnSaveInstanceState(state);
            foreach (var c in Application.LifecycleCallbacks.ToList()) c.OnActivitySaveInstanceState(this, state);
            OnStop();
            foreach (var c in Application.LifecycleCallbacks.ToList()) c.OnActivityStopped(this);
        }
        internal void PerformDestroy()
        {
            if (Destroyed || !Created) return;
            Destroyed = true;
            AllFragmentManagers().ToList().ForEach(m => m.DispatchDestroy());
            foreach (var d in Dialog.Showing.Where(d => d.Owner == this).ToList()) d.Dismiss();
            OnDestroy();
            foreach (var c in Application.LifecycleCallbacks.ToList()) c.OnActivityDestroyed(this);
        }
        internal void DeliverResult(int requestCode, Result resultCode, Intent data)
        {
            var fragment = AllFragmentManagers().SelectMany(m => m.Fragments).FirstOrDefault(f => f.PendingRequestCode == requestCode);
            if (fragment != null) { fragment.PendingRequestCode = -1; fragment.OnActivityResult(requestCode, resultCode, data); }
            else OnActivityResult(requestCode, resultCode, data);
        }
        internal void DeliverPermissions(int requestCode, string[] permissions, Permission[] results, FragmentCore fragment)
        {
            if (fragment != null) fragment.OnRequestPermissionsResult(requestCode, permissions, results);
            else OnRequestPermissionsResult(requestCode, permissions, results);
        }

        internal virtual IEnumerable<FragmentManagerCore> AllFragmentManagers()
        {
            if (_fragmentManager == null) return Enumerable.Empty<FragmentManagerCore>();
            return _fragmentManager.Core.WithChildren();
        }

        /// <summary>The options menu, built as Android does: the activity's, then each added, visible fragment's.</summary>
        internal IMenu BuildOptionsMenu()
        {
            if (!MenuDirty && OptionsMenu != null) { OnPrepareOptionsMenu(OptionsMenu); return OptionsMenu; }
            var menu = new Menu(this);
            OnCreateOptionsMenu(menu);
            foreach (var f in AllFragmentManagers().SelectMany(m => m.Fragments).Where(f => f.HasOptionsMenuFlag && f.IsVisible).ToList())
                f.OnCreateOptionsMenu(menu, MenuInflater);
            OnPrepareOptionsMenu(menu);
            foreach (var f in AllFragmentManagers().SelectMany(m => m.Fragments).Where(f => f.HasOptionsMenuFlag && f.IsVisible).ToList())
                f.OnPrepareOptionsMenu(menu);
            OptionsMenu = menu;
            MenuDirty = false;
            return menu;
        }

        internal void SelectOptionsItem(IMenuItem item)
        {
            if (OnOptionsItemSelected(item)) return;
            foreach (var f in AllFragmentManagers().SelectMany(m => m.Fragments).Where(f => f.HasOptionsMenuFlag && f.IsVisible).ToList())
                if (f.OnOptionsItemSelected(item)) return;
        }
    }

    /// <summary>Starts, finishes and resumes activities on the one task, as the activity manager does.</summary>
    internal static class Activities
    {
        internal static void Start(Intent intent, Context from, int requestCode, Fragment fragmentOrNull = null)
        {
            var type = intent.ComponentType;
            if (type == null)
            {
                // An intent with no component type is only noted and never resolved in this stub,
                // unlike Android, which looks for a matching activity and throws
                // ActivityNotFoundException when none exists.
                StandIn.Device.Notice("opened outside the app: " + intent.Describe());
                if (requestCode >= 0 && from is Activity asking) StandIn.Device.AnswerOutside(intent, asking, requestCode);
                return;
            }
            var caller = from as Activity;
            var previous = Tasks.Top;
            if ((intent.Flags & ActivityFlags.ClearTask) != 0)
            {
                foreach (var a in Tasks.Stack.ToList()) { a.IsFinishing = true; a.PerformPause(); a.PerformStop(); a.PerformDestroy(); }
                Tasks.Stack.Clear();
                previous = null;
            }
            else if ((intent.Flags & ActivityFlags.ClearTop) != 0 && Tasks.Stack.Any(a => a.GetType() == type))
            {
                var index = Tasks.Stack.FindLastIndex(a => a.GetType() == type);
                foreach (var a in Tasks.Stack.Skip(index).Reverse().ToList()) { a.IsFinishing = true; a.PerformPause(); a.PerformStop(); a.PerformDestroy(); Tasks.Stack.Remove(a); }
                previous = Tasks.Top;
            }
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            activity.Caller = requestCode >= 0 ? caller : null;
            activity.RequestCode = requestCode;
            previous?.PerformPause();
            Tasks.Stack.Add(activity);
            activity.PerformCreate();
            if (!activity.IsFinishing)
            {
                activity.PerformStart(false);
                activity.PerformResume();
            }
            if (previous != null && previous != activity)
            {
                previous.PerformStop();
                if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true) Destroy(previous);
            }
            if (activity.IsFinishing) Finish(activity);
        }

        /// <summary>An activity of a task stack that is created only when Back reaches it.</summary>
        internal static void Push(Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
            activity.Intent = intent;
            Tasks.Stack.Add(activity);
        }

        static void Destroy(Activity activity)
        {
            activity.IsFinishing = true;
            activity.PerformDestroy();
            Tasks.Stack.Remove(activity);
        }

        internal static void Finish(Activity activity)
        {
            activity.IsFinishing = true;
            StandIn.Device.Post(() =>
            {
                if (!Tasks.Stack.Contains(activity)) return;
                bool wasTop = Tasks.Stack.Last() == activity;
                activity.PerformPause();
                Tasks.Stack.Remove(activity);
                var next = Tasks.Stack.LastOrDefault();
                if (wasTop && next != null)
                {
                    if (!next.Created) { next.PerformCreate(); next.PerformStart(false); }
                    else next.PerformStart(true);
                    if (activity.Caller == next && activity.RequestCode >= 0)
                        next.DeliverResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
                    next.PerformResume();
                }
                if (activity.Created) { activity.PerformStop(); activity.PerformDestroy(); }
            });
        }
    }

    public class TaskStackBuilder : Java.Lang.Object
    {
        readonly List<Intent> _intents = new List<Intent>();
        readonly Context _context;
        TaskStackBuilder(Context context) { _context = context; }
        public static TaskStackBuilder Create(Context context) => new TaskStackBuilder(context);
        public TaskStackBuilder AddNextIntent(Intent intent) { _intents.Add(intent); return this; }
        /// <summary>
        /// Only the given intent is added in this stub, unlike Android, which also adds intents for
        /// the parent activities declared in the manifest.
        /// </summary>
        public TaskStackBuilder AddNextIntentWithParentStack(Intent intent) => AddNextIntent(intent);
        public void StartActivities()
        {
            var first = new Intent(_intents[0]);
            first.AddFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
            foreach (var a in Tasks.Stack.ToList()) { a.IsFinishing = true; a.PerformPause(); a.PerformStop(); a.PerformDestroy(); }
            Tasks.Stack.Clear();
            foreach (var intent in _intents.Take(_intents.Count - 1)) Activities.Push(intent);
            Activities.Start(_intents.Last(), _context, -1);
        }
    }

    public enum FragmentTransit { None = 0, FragmentOpen = 4097, FragmentClose = 8194, FragmentFade = 4099 }

    public class Fragment : FragmentCore
    {
        public Activity Activity => HostActivity;
        public FragmentManager FragmentManager => Manager == null ? null : (FragmentManager)Manager.Facade;
        public FragmentManager ChildFragmentManager => (FragmentManager)(ChildCore ??= new FragmentManagerCore(HostActivity, this, c => new FragmentManager(c))).Facade;
        public Fragment ParentFragment => Manager?.Parent as Fragment;
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        internal override void DispatchActivityCreated() => OnActivityCreated(null);
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal readonly FragmentManagerCore Core;
        internal FragmentManager(Activity activity, Fragment parent) { Core = new FragmentManagerCore(activity, parent, c => this); }
        internal FragmentManager(FragmentManagerCore core) { Core = core; }
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(Core);
        public Fragment FindFragmentByTag(string tag) => Core.FindByTag(tag) as Fragment;
        public bool PopBackStackImmediate() => Core.PopBackStack();
        /// <summary>
        /// The pop runs at once in this stub, as PopBackStackImmediate does, unlike Android, where
        /// PopBackStack only queues the pop to run later.
        /// </summary>
        public void PopBackStack() => Core.PopBackStack();
        public bool ExecutePendingTransactions() => Core.ExecutePending();
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentTransactionCore _core;
        internal FragmentTransaction(FragmentManagerCore manager) { _core = new FragmentTransactionCore(manager); }
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) { _core.Add(containerViewId, fragment, tag); return this; }
        public FragmentTransaction Add(int containerViewId, Fragment fragment) { _core.Add(containerViewId, fragment, null); return this; }
        public FragmentTransaction Add(Fragment fragment, string tag) { _core.Add(0, fragment, tag); return this; }
        public FragmentTransaction Replace(int containerViewId, Fragment fragment, string tag) { _core.Replace(containerViewId, fragment, tag); return this; }
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) { _core.Replace(containerViewId, fragment, null); return this; }
        public FragmentTransaction Remove(Fragment fragment) { _core.Remove(fragment); return this; }
        public FragmentTransaction Hide(Fragment fragment) { _core.Hide(fragment, true); return this; }
        public FragmentTransaction Show(Fragment fragment) { _core.Hide(fragment, false); return this; }
        /// <summary>
        /// The transit value is ignored in this stub, so no transition animation is played, unlike
        /// Android, which applies it when the transaction runs.
        /// </summary>
        public FragmentTransaction SetTransition(FragmentTransit transit) => this;
        public FragmentTransaction SetTransition(int transit) => this;
        /// <summary>
        /// The name is ignored in this stub, so a back stack entry cannot be found by name later,
        /// unlike Android, which records the name on the entry.
        /// </summary>
        public FragmentTransaction AddToBackStack(string name) { _core.AddToBackStack(); return this; }
        /// <summary>
        /// Always returns 0 in this stub, unlike Android, which returns the back stack entry id
        /// when AddToBackStack was called and a negative number otherwise.
        /// </summary>
        public int Commit() => _core.Commit(false);
        public void CommitNow() => _core.Commit(true);
    }

    public class DialogFragment : Fragment, IDialogInterfaceOnDismissListener, IDialogInterfaceOnCancelListener
    {
        public Dialog Dialog { get; private set; }
        public bool Cancelable { get; set; } = true;

        public void Show(FragmentManager manager, string tag)
        {
            var transaction = manager.BeginTransaction();
            transaction.Add(this, tag);
            transaction.Commit();
        }
        public void Show(FragmentTransaction transaction, string tag) { transaction.Add(this, tag); transaction.Commit(); }

        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => new Dialog(Activity);
        public virtual void Dismiss()
        {
            if (Dialog != null && Dialog.IsShowing) Dialog.Dismiss();
            else RemoveSelf();
        }
        public virtual void OnDismiss(IDialogInterface dialog) { RemoveSelf(); }
        public virtual void OnCancel(IDialogInterface dialog) { }
        /// <summary>
        /// An empty body in this stub, so the style and theme never reach the dialog, unlike
        /// Android, where they shape the dialog that OnCreateDialog builds.
        /// </summary>
        public void SetStyle(int style, int theme) { }

        void RemoveSelf()
        {
            if (Manager != null && IsAdded && !Removing) { Removing = true; Manager.Facade.GetType(); new FragmentTransaction(Manager).Remove(this).Commit(); }
        }

        internal override View CreateViewForHost(ViewGroup container)
        {
            Dialog = OnCreateDialog(null);
            Dialog.OwnerFragment = this;
            Dialog.SetCancelable(Cancelable);
            Dialog.CancelEvent += (s, e) => OnCancel(Dialog);
            Dialog.DismissEvent += (s, e) => OnDismiss(Dialog);
            var view = base.CreateViewForHost(Dialog.ContentFrame);
            if (view != null && view.Parent == null) Dialog.SetContentView(view);
            return view;
        }
        internal override void AfterStart() { if (Dialog != null && !Dialog.IsShowing && !Removing) Dialog.Show(); }
        internal override void BeforeDestroyView()
        {
            if (Dialog != null && Dialog.IsShowing) { Dialog.Dismissing = true; Dialog.Dismiss(); }
        }
    }
}

namespace StandIn
{
    /// <summary>What both fragment kinds (framework and support) have in common: their lifecycle, run by FragmentManagerCore.</summary>
    public abstract class FragmentCore : Java.Lang.Object
    {
        internal FragmentManagerCore Manager;
        internal FragmentManagerCore ChildCore;
        internal Activity HostActivity;
        internal int ContainerId;
        internal bool HasOptionsMenuFlag;
        internal bool Removing;
        internal int PendingRequestCode = -1;
        internal int State; // 0 new, 1 created, 2 view created, 3 started, 4 resumed
        bool _hidden;

        public View View { get; private set; }
        public string Tag { get; internal set; }
        public int Id => ContainerId;
        /// <summary>
        /// Only stored in this stub: no configuration change ever recreates the activity here, so
        /// the flag has no effect, unlike Android, where it keeps the fragment instance across
        /// recreation.
        /// </summary>
        public bool RetainInstance { get; set; }
        public bool IsAdded => Manager != null && State > 0 && !Removing;
        public bool IsHidden => _hidden;
        public bool IsVisible => IsAdded && !_hidden && View != null && View.IsShownOnScreen();
        public bool UserVisibleHint { get; set; } = true;
        public Context Context => HostActivity;
        public Android.Content.Res.Resources Resources => HostActivity.Resources;
        public string GetString(int resId) => Resources.GetString(resId);

        public void SetHasOptionsMenu(bool hasMenu) { HasOptionsMenuFlag = hasMenu; if (HostActivity != null) HostActivity.MenuDirty = true; }
        public void StartActivity(Intent intent) => HostActivity.StartActivity(intent);
        public void StartActivityForResult(Intent intent, int requestCode) { PendingRequestCode = requestCode; HostActivity.StartActivityForResult(intent, requestCode); }
        public void RequestPermissions(string[] permissions, int requestCode) => PermissionPrompt.Request(HostActivity, permissions, requestCode, this);

        public virtual void OnAttach(Context context) { }
        public virtual void OnCreate(Bundle savedInstanceState) { }
        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;
        public virtual void OnViewCreated(View view, Bundle savedInstanceState) { }
        public virtual void OnStart() { }
        public virtual void OnResume() { }
        public virtual void OnPause() { }
        public virtual void OnStop() { }
        public virtual void OnDestroyView() { }
        public virtual void OnDestroy() { }
        public virtual void OnDetach() { }
        public virtual void OnLowMemory() { }
        public virtual void OnSaveInstanceState(Bundle outState) { }
        public virtual void OnHiddenChanged(bool hidden) { }
        public virtual void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater) { }
        public virtual void OnPrepareOptionsMenu(IMenu menu) { }
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        public virtual void OnActivityResult(int requestCode, Android.App.Result resultCode, Intent data) { }
        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults) { }

        internal virtual void DispatchActivityCreated() { }
        internal virtual void AfterStart() { }
        internal virtual void BeforeDestroyView() { }

        internal virtual View CreateViewForHost(ViewGroup container)
        {
            View = OnCreateView(LayoutInflater.From(HostActivity), container, null);
            return View;
        }
        internal void SetViewAfterHost(View view) { View = view; }
        internal void ClearView() { View = null; }
        internal void SetHidden(bool hidden)
        {
            if (_hidden == hidden) return;
            _hidden = hidden;
            if (View != null) View.Visibility = hidden ? ViewStates.Gone : ViewStates.Visible;
            HostActivity.MenuDirty = true;
            OnHiddenChanged(hidden);
        }
    }

    /// <summary>Runs the fragment transactions of one manager (an activity's or a fragment's children).</summary>
    public class FragmentManagerCore
    {
        internal readonly Activity Activity;
        internal readonly FragmentCore Parent;
        internal readonly object Facade;
        internal readonly List<FragmentCore> Fragments = new List<FragmentCore>();
        readonly List<FragmentTransactionCore> _pending = new List<FragmentTransactionCore>();
        readonly Stack<FragmentTransactionCore> _backStack = new Stack<FragmentTransactionCore>();

        internal FragmentManagerCore(Activity activity, FragmentCore parent, Func<FragmentManagerCore, object> facade)
        {
            Activity = activity; Parent = parent; Facade = facade(this);
        }

        internal int BackStackCount => _backStack.Count;
        internal FragmentCore FindByTag(string tag) => Fragments.LastOrDefault(f => f.Tag == tag && !f.Removing) ?? _pending.SelectMany(t => t.Added).LastOrDefault(f => f.Tag == tag);
        internal FragmentCore FindById(int id) => Fragments.LastOrDefault(f => f.ContainerId == id && !f.Removing);

        internal IEnumerable<FragmentManagerCore> WithChildren()
        {
            yield return this;
            foreach (var f in Fragments.ToList())
                if (f.ChildCore != null) foreach (var m in f.ChildCore.WithChildren()) yield return m;
        }

        internal void Enqueue(FragmentTransactionCore t, bool now)
        {
            if (now) { t.Run(); return; }
            _pending.Add(t);
            StandIn.Device.Post(() => ExecutePending());
        }

        internal bool ExecutePending()
        {
            if (_pending.Count == 0) return false;
            var all = _pending.ToList();
            _pending.Clear();
            foreach (var t in all) t.Run();
            return true;
        }

        internal void PushBackStack(FragmentTransactionCore t) => _backStack.Push(t);
        internal bool PopBackStack()
        {
            if (_backStack.Count == 0) return false;
            _backStack.Pop().Reverse();
            return true;
        }

        int HostState
        {
            get
            {
                if (Parent != null) return Math.Min(Parent.State, 4);
                if (Activity.Resumed) return 4;
                return Activity.Created ? 3 : 1;
            }
        }

        internal void AddFragment(FragmentCore f, int containerId, string tag)
        {
            f.Manager = this; f.HostActivity = Activity; f.ContainerId = containerId; f.Removing = false;
            if (tag != null) f.Tag = tag;
            Fragments.Add(f);
            f.OnAttach(Activity);
            f.OnCreate(null);
            f.State = 1;
            MoveUp(f);
            Activity.MenuDirty = true;
        }

        internal void MoveUp(FragmentCore f)
        {
            int target = HostState;
            if (f.State < 2 && target >= 2)
            {
                ViewGroup container = null;
                if (f.ContainerId != 0)
                {
                    container = (Parent != null ? Parent.View?.FindViewById(f.ContainerId) : Activity.FindViewById(f.ContainerId)) as ViewGroup;
                    // This stub throws InvalidOperationException, while Android throws
                    // IllegalArgumentException with a similar message when the container view is
                    // missing.
                    if (container == null) throw new InvalidOperationException("No view found for id 0x" + f.ContainerId.ToString("x") + " (" + StandIn.Resources.NameOfId(f.ContainerId) + ") for fragment " + f.GetType().Name);
                }
                var view = f.CreateViewForHost(container);
                if (view != null && container != null && view.Parent == null) container.AddView(view);
                if (view != null && f.IsHidden) view.Visibility = ViewStates.Gone;
                f.State = 2;
                if (view != null) f.OnViewCreated(view, null);
                f.DispatchActivityCreated();
                f.ChildCore?.ExecutePending();
            }
            if (f.State < 3 && target >= 3)
            {
                f.State = 3;
                f.OnStart();
                f.AfterStart();
                f.ChildCore?.DispatchStart();
            }
            if (f.State < 4 && target >= 4)
            {
                f.State = 4;
                f.OnResume();
                f.ChildCore?.DispatchResume();
            }
        }

        internal void RemoveFragment(FragmentCore f)
        {
            if (!Fragments.Contains(f)) return;
            f.Removing = true;
            if (f.State >= 4) { f.ChildCore?.DispatchPause(); f.OnPause(); }
            if (f.State >= 3) f.OnStop();
            if (f.State >= 2)
            {
                f.ChildCore?.DispatchDestroy();
                f.BeforeDestroyView();
                f.OnDestroyView();
                var view = f.View;
                (view?.Parent as ViewGroup)?.RemoveView(view);
                f.ClearView();
            }
            f.OnDestroy();
            f.OnDetach();
            f.State = 0;
            Fragments.Remove(f);
            f.Manager = null;
            Activity.MenuDirty = true;
        }

        internal void DispatchStart() { foreach (var f in Fragments.ToList()) MoveUp(f); }
        internal void DispatchResume() { foreach (var f in Fragments.ToList()) MoveUp(f); }
        internal void DispatchPause()
        {
            foreach (var f in Fragments.ToList()) if (f.State >= 4) { f.State = 3; f.ChildCore?.DispatchPause(); f.OnPause(); }
        }
        internal void DispatchDestroy()
        {
            foreach (var f in Fragments.ToList()) RemoveFragment(f);
        }
    }

    public class FragmentTransactionCore
    {
        readonly FragmentManagerCore _manager;
        readonly List<Action> _ops = new List<Action>();
        readonly List<Action> _undo = new List<Action>();
        internal readonly List<FragmentCore> Added = new List<FragmentCore>();
        bool _addToBackStack;

        internal FragmentTransactionCore(FragmentManagerCore manager) { _manager = manager; }

        internal void Add(int containerId, FragmentCore f, string tag)
        {
            Added.Add(f);
            if (tag != null) f.Tag = tag;
            _ops.Add(() => _manager.AddFragment(f, containerId, tag));
            _undo.Add(() => _manager.RemoveFragment(f));
        }
        internal void Replace(int containerId, FragmentCore f, string tag)
        {
            List<FragmentCore> replaced = null;
            _ops.Add(() =>
            {
                replaced = _manager.Fragments.Where(x => x.ContainerId == containerId).ToList();
                foreach (var old in replaced) _manager.RemoveFragment(old);
            });
            Add(containerId, f, tag);
            _undo.Add(() => { foreach (var old in replaced) _manager.AddFragment(old, containerId, old.Tag); });
        }
        internal void Remove(FragmentCore f)
        {
            int container = f.ContainerId;
            _ops.Add(() => _manager.RemoveFragment(f));
            _undo.Add(() => _manager.AddFragment(f, container, f.Tag));
        }
        internal void Hide(FragmentCore f, bool hidden)
        {
            _ops.Add(() => f.SetHidden(hidden));
            _undo.Add(() => f.SetHidden(!hidden));
        }
        internal void AddToBackStack() { _addToBackStack = true; }
        internal int Commit(bool now) { _manager.Enqueue(this, now); return 0; }
        internal void Run()
        {
            foreach (var op in _ops) op();
            if (_addToBackStack) _manager.PushBackStack(this);
        }
        internal void Reverse() { for (int i = _undo.Count - 1; i >= 0; i--) _undo[i](); }
    }
}
