// Stand-in of the Android Support Library bindings (v4, v7 appcompat/recyclerview/cardview, design).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using StandIn;
using View = Android.Views.View;

namespace Android.Support.V4.App
{
    public class FragmentActivity : Android.App.Activity
    {
        FragmentManager _support;
        public FragmentManager SupportFragmentManager => _support ?? (_support = new FragmentManager(new FragmentManagerCore(this, null, c => null)));
        internal override IEnumerable<FragmentManagerCore> AllFragmentManagers() =>
            base.AllFragmentManagers().Concat(_support == null ? Enumerable.Empty<FragmentManagerCore>() : _support.Core.WithChildren());
    }

    public class Fragment : FragmentCore
    {
        public FragmentActivity Activity => (FragmentActivity)HostActivity;
        public FragmentManager FragmentManager => Manager == null ? null : new FragmentManager(Manager);
        public FragmentManager ChildFragmentManager => new FragmentManager(ChildCore ??= new FragmentManagerCore(HostActivity, this, c => null));
        public virtual void OnActivityCreated(Bundle savedInstanceState) { }
        internal override void DispatchActivityCreated() => OnActivityCreated(null);
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal readonly FragmentManagerCore Core;
        internal FragmentManager(FragmentManagerCore core) { Core = core; }
        public FragmentTransaction BeginTransaction() => new FragmentTransaction(Core);
        public Fragment FindFragmentByTag(string tag) => Core.FindByTag(tag) as Fragment;
        public bool ExecutePendingTransactions() => Core.ExecutePending();
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        readonly FragmentTransactionCore _core;
        internal FragmentTransaction(FragmentManagerCore manager) { _core = new FragmentTransactionCore(manager); }
        public FragmentTransaction Add(int containerViewId, Fragment fragment, string tag) { _core.Add(containerViewId, fragment, tag); return this; }
        public FragmentTransaction Add(int containerViewId, Fragment fragment) { _core.Add(containerViewId, fragment, null); return this; }
        public FragmentTransaction Replace(int containerViewId, Fragment fragment) { _core.Replace(containerViewId, fragment, null); return this; }
        public FragmentTransaction Remove(Fragment fragment) { _core.Remove(fragment); return this; }
        public int Commit() => _core.Commit(false);
        public void CommitNow() => _core.Commit(true);
    }

    public static class ActivityCompat
    {
        public static void RequestPermissions(Android.App.Activity activity, string[] permissions, int requestCode) =>
            PermissionPrompt.Request(activity, permissions, requestCode, null);
    }
}

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static int GetColor(Context context, int id) => context.Resources.GetColor(id);
        /// <summary>
        /// Only a plain color from the values files is read here, so a color selector under
        /// res/color throws NotFoundException; Android builds a ColorStateList from such a
        /// selector.
        /// </summary>
        public static Android.Content.Res.ColorStateList GetColorStateList(Context context, int id) => new Android.Content.Res.ColorStateList(context.Resources.GetColor(id));
        /// <summary>
        /// Only an XML file under drawable (or drawable-large) is accepted here, so a bitmap
        /// drawable with no XML throws NotFoundException; Android decodes bitmap drawables too.
        /// </summary>
        public static Drawable GetDrawable(Context context, int id) { StandIn.Resources.File("drawable", id); return new ResourceDrawable(id); }
        public static Permission CheckSelfPermission(Context context, string permission) => Permissions.IsGranted(permission) ? Permission.Granted : Permission.Denied;
    }

    /// <summary>Hands out content Uris for files under the app's data folder.</summary>
    public class FileProvider : Java.Lang.Object
    {
        /// <summary>
        /// The Uri path here is the file's path relative to the data folder; Android's FileProvider
        /// ignores that layout and builds the path from the name given in the provider's paths XML.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Android.Net.Uri.ForFile("content://" + authority + "/" + System.IO.Path.GetRelativePath(StandIn.Device.DataFolder, file.AbsolutePath).Replace('\\', '/'), file.AbsolutePath);
    }
}

namespace Android.Support.V4.View
{
    public static class ViewCompat
    {
        public const int ScrollAxisVertical = 2;
    }

    public abstract class PagerAdapter : Java.Lang.Object
    {
        internal event Action Changed;
        public abstract int Count { get; }
        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;
        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    /// <summary>Pages are fragments of a FragmentStatePagerAdapter; the current one shows, the ones next to it are kept ready.</summary>
    public class ViewPager : ViewGroup
    {
        PagerAdapter _adapter;
        int _current;
        readonly Dictionary<int, Android.Support.V4.App.Fragment> _pages = new Dictionary<int, Android.Support.V4.App.Fragment>();
        internal event Action AdapterChanged;
        public event EventHandler<PageSelectedEventArgs> PageSelected;

        public ViewPager(Context context) : base(context) { }
        public ViewPager(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public int OffscreenPageLimit { get; set; } = 1;
        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                _pages.Clear();
                _adapter = value;
                if (value != null) value.Changed += () => { Populate(); AdapterChanged?.Invoke(); };
                _current = 0;
                AdapterChanged?.Invoke();
                StandIn.Device.Post(Populate);
            }
        }
        public int CurrentItem
        {
            get => _current;
            set
            {
                // Here a value outside 0 to Count minus one, or a null adapter, leaves the page
                // unchanged; Android clamps an out-of-range value to the first or last page.
                if (_adapter == null || value < 0 || value >= _adapter.Count) return;
                bool changed = value != _current;
                _current = value;
                Populate();
                if (changed) PageSelected?.Invoke(this, new PageSelectedEventArgs(value));
            }
        }

        void Populate()
        {
            // Pages are made only for a FragmentStatePagerAdapter, so any other PagerAdapter shows
            // nothing. Fragments that fall outside the offscreen window are never removed, unlike
            // Android, which destroys them.
            if (!(_adapter is Android.Support.V4.App.FragmentStatePagerAdapter fa) || Parent == null) return;
            var transaction = fa.Manager.BeginTransaction();
            bool any = false;
            foreach (var p in _pages) p.Value.UserVisibleHint = p.Key == _current;
            for (int i = Math.Max(0, _current - OffscreenPageLimit); i <= Math.Min(fa.Count - 1, _current + OffscreenPageLimit); i++)
            {
                if (_pages.ContainsKey(i)) continue;
                var page = fa.GetItem(i);
                page.UserVisibleHint = i == _current;
                _pages[i] = page;
                if (!page.IsAdded) { transaction.Add(Id, page); any = true; }
            }
            if (any) transaction.CommitNow();
        }

        internal Android.Views.View CurrentPageView => _pages.TryGetValue(_current, out var f) ? f.View : null;

        public class PageSelectedEventArgs : EventArgs
        {
            public PageSelectedEventArgs(int position) { Position = position; }
            public int Position { get; }
        }
    }
}

namespace Android.Support.V4.App
{
    public abstract class FragmentStatePagerAdapter : Android.Support.V4.View.PagerAdapter
    {
        internal readonly FragmentManager Manager;
        protected FragmentStatePagerAdapter(FragmentManager fm) { Manager = fm; }
        public abstract Fragment GetItem(int position);
    }
}

namespace Android.Support.V4.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        bool _refreshing;
        public SwipeRefreshLayout(Context context) : base(context) { }
        public SwipeRefreshLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public bool Refreshing { get => _refreshing; set => _refreshing = value; }
        public event EventHandler Refresh;
        public void SetColorSchemeResources(params int[] colorResIds) { }
        internal void PullToRefresh() { _refreshing = true; Refresh?.Invoke(this, EventArgs.Empty); }
        internal override string Describe() => _refreshing ? "(refreshing)" : null;
    }

    public class DrawerLayout : ViewGroup
    {
        public DrawerLayout(Context context) : base(context) { }
        public DrawerLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public bool IsDrawerOpen(Android.Views.View drawer) => drawer.Visibility == ViewStates.Visible;
        public void OpenDrawer(Android.Views.View drawer) => drawer.Visibility = ViewStates.Visible;
        public void CloseDrawer(Android.Views.View drawer) => drawer.Visibility = ViewStates.Gone;
        /// <summary>
        /// The listener is dropped, so opening or closing a drawer never calls it; Android reports
        /// each drawer open, close and slide to its drawer listeners.
        /// </summary>
        public void AddDrawerListener(IDrawerListener listener) { }
        public override void AddView(Android.Views.View child, int index)
        {
            base.AddView(child, index);
            if (child is Android.Support.Design.Widget.NavigationView) child.Visibility = ViewStates.Gone;
        }
        public interface IDrawerListener : Android.Runtime.IJavaObject { }
    }
}

namespace Android.Support.V7.App
{
    public class ActionBar : Java.Lang.Object
    {
        readonly AppCompatActivity _activity;
        internal ActionBar(AppCompatActivity activity) { _activity = activity; }
        internal bool HomeAsUp;
        public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) { HomeAsUp = showHomeAsUp; }
        public string Title { get => _activity.Title; set => _activity.Title = value; }
    }

    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity
    {
        ActionBar _actionBar;
        internal Android.Support.V7.Widget.Toolbar ActionBarToolbar;
        public ActionBar SupportActionBar => ActionBarToolbar == null ? null : _actionBar ?? (_actionBar = new ActionBar(this));
        public void SetSupportActionBar(Android.Support.V7.Widget.Toolbar toolbar)
        {
            ActionBarToolbar = toolbar;
            if (toolbar != null) { toolbar.Title = Title; toolbar.Host = this; }
            MenuDirty = true;
        }
        internal override void OnTitleChanged() { if (ActionBarToolbar != null) ActionBarToolbar.Title = Title; }
        public override MenuInflater MenuInflater => new MenuInflater(this);
        internal void NavigateUp() => SelectOptionsItem(new MenuItem(Android.Resource.Id.Home, "Up"));
    }

    public class ActionBarDrawerToggle : Java.Lang.Object, Android.Support.V4.Widget.DrawerLayout.IDrawerListener
    {
        public ActionBarDrawerToggle(Android.App.Activity activity, Android.Support.V4.Widget.DrawerLayout drawerLayout, Android.Support.V7.Widget.Toolbar toolbar, int openDrawerContentDescRes, int closeDrawerContentDescRes)
        {
            // The drawer is looked up once, as a NavigationView that is already a direct child. If
            // none is there, the navigation click does nothing; Android's toggle opens the
            // start-gravity drawer, whatever its view type.
            var drawer = drawerLayout.Children.OfType<Android.Support.Design.Widget.NavigationView>().FirstOrDefault();
            toolbar.SetNavigationOnClickListener(new ClickListener(() => { if (drawer != null) { if (drawerLayout.IsDrawerOpen(drawer)) drawerLayout.CloseDrawer(drawer); else drawerLayout.OpenDrawer(drawer); } }));
        }
        public void SyncState() { }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup
    {
        IOnClickListener _navigation;
        internal Android.Support.V7.App.AppCompatActivity Host;
        public Toolbar(Context context) : base(context) { }
        public Toolbar(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public string Title { get; set; }
        /// <summary>
        /// The icon is only checked to exist as a drawable XML file; it is not kept or shown.
        /// </summary>
        public void SetNavigationIcon(int resId) { StandIn.Resources.File("drawable", resId); }
        public void SetNavigationOnClickListener(IOnClickListener listener) { _navigation = listener; }
        /// <summary>
        /// In this stub a click anywhere on the toolbar acts as a tap on its navigation button; on
        /// Android only the navigation button's click reaches that listener or the Up action.
        /// </summary>
        public override bool PerformClick()
        {
            if (_navigation != null) { _navigation.OnClick(this); return true; }
            if (Host != null && Host.ActionBarToolbar == this && Host.SupportActionBar.HomeAsUp) { Host.NavigateUp(); return true; }
            return base.PerformClick();
        }
        internal override void ApplyXml(XElement e) { base.ApplyXml(e); Title = StandIn.Resources.Text(Attr(e, "title", true)); }
        internal override string Describe() => (_navigation != null || (Host?.ActionBarToolbar == this && Host.SupportActionBar.HomeAsUp) ? "(<) " : "") + Title;
    }

    public class CardView : FrameLayout
    {
        public CardView(Context context) : base(context) { }
        public CardView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>Makes and binds a holder for every item its adapter reports, at the layout pass after each change;
    /// a window of ten rows is "visible", moved by the device's scroll command.</summary>
    public class RecyclerView : ViewGroup
    {
        internal const int Window = 10;
        Adapter _adapter;
        LayoutManager _layoutManager;
        bool _layoutPending;
        List<ViewHolder> _holders = new List<ViewHolder>();
        readonly List<OnScrollListener> _scrollListeners = new List<OnScrollListener>();
        internal int FirstVisible;

        public RecyclerView(Context context) : base(context) { }
        public RecyclerView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>
        /// ChildCount is capped at the ten-row window, whatever the list's size. On Android it
        /// counts the item views attached at the moment, and that depends on screen and item size.
        /// </summary>
        public new int ChildCount => Math.Min(Window, Children.Count);
        public void SetAdapter(Adapter adapter)
        {
            _adapter?.Attached.Remove(this);
            _adapter = adapter;
            adapter?.Attached.Add(this);
            _holders.Clear();
            RequestLayoutPass();
        }
        public Adapter GetAdapter() => _adapter;
        public void SetLayoutManager(LayoutManager layout) { _layoutManager = layout; if (layout != null) layout.RecyclerView = this; RequestLayoutPass(); }
        public void AddOnScrollListener(OnScrollListener listener) => _scrollListeners.Add(listener);
        public void ScrollToPosition(int position) { FirstVisible = Math.Max(0, Math.Min(position, Children.Count - 1)); }

        internal void RequestLayoutPass()
        {
            if (_layoutPending) return;
            _layoutPending = true;
            StandIn.Device.Post(() => { _layoutPending = false; Layout(); });
        }

        internal void Layout()
        {
            RemoveAllViews();
            if (_adapter == null || _layoutManager == null) return;
            var old = _holders;
            _holders = new List<ViewHolder>();
            int count = _adapter.ItemCount;
            for (int i = 0; i < count; i++)
            {
                int type = _adapter.GetItemViewType(i);
                var holder = i < old.Count && old[i].ItemViewType == type ? old[i] : _adapter.OnCreateViewHolder(this, type);
                holder.ItemViewType = type;
                holder.Position = i;
                holder.Owner = this;
                _adapter.OnBindViewHolder(holder, i);
                if (holder.ItemView.Parent is ViewGroup p) p.RemoveView(holder.ItemView);
                AddView(holder.ItemView);
                _holders.Add(holder);
            }
            FirstVisible = Math.Max(0, Math.Min(FirstVisible, count - 1));
        }

        /// <summary>The device's scroll command: the last rows come into view and the listeners hear of it.</summary>
        internal void ScrollToEnd()
        {
            int dy = Math.Max(1, (Children.Count - Window - FirstVisible) * 100);
            FirstVisible = Math.Max(0, Children.Count - Window);
            foreach (var l in _scrollListeners.ToList()) l.OnScrolled(this, 0, dy);
            for (var p = Parent as Android.Views.View; p != null; p = p.Parent as Android.Views.View)
                if (p is Android.Support.Design.Widget.CoordinatorLayout c) c.DispatchNestedScroll(this, dy);
        }

        public abstract class Adapter : Java.Lang.Object
        {
            internal readonly List<RecyclerView> Attached = new List<RecyclerView>();
            public abstract int ItemCount { get; }
            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);
            public abstract void OnBindViewHolder(ViewHolder holder, int position);
            public virtual int GetItemViewType(int position) => 0;
            public virtual long GetItemId(int position) => -1;
            void Changed() { foreach (var r in Attached.ToList()) r.RequestLayoutPass(); }
            public void NotifyDataSetChanged() => Changed();
            public void NotifyItemChanged(int position) => Changed();
            public void NotifyItemRangeChanged(int positionStart, int itemCount) => Changed();
            public void NotifyItemRangeInserted(int positionStart, int itemCount) => Changed();
            public void NotifyItemRangeRemoved(int positionStart, int itemCount) => Changed();
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            internal int Position = -1;
            internal RecyclerView Owner;
            protected ViewHolder(Android.Views.View itemView) { ItemView = itemView; }
            public Android.Views.View ItemView { get; }
            public int AdapterPosition => Owner == null ? -1 : Position;
            public int ItemViewType { get; internal set; }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
            public const int Vertical = 1;
            public const int Horizontal = 0;
            internal RecyclerView RecyclerView;
            public int ItemCount => RecyclerView?.GetAdapter()?.ItemCount ?? 0;
        }

        public abstract class OnScrollListener : Java.Lang.Object
        {
            public virtual void OnScrolled(RecyclerView recyclerView, int dx, int dy) { }
        }
    }

    public class LinearLayoutManager : RecyclerView.LayoutManager
    {
        public LinearLayoutManager(Context context) { }
        /// <summary>
        /// Orientation and reverseLayout are ignored here, so every list lays out as a single
        /// vertical column in adapter order.
        /// </summary>
        public LinearLayoutManager(Context context, int orientation, bool reverseLayout) { }
        public int FindFirstVisibleItemPosition() => RecyclerView == null || ItemCount == 0 ? -1 : RecyclerView.FirstVisible;
    }

    public class GridLayoutManager : LinearLayoutManager
    {
        public GridLayoutManager(Context context, int spanCount) : base(context) { SpanCount = spanCount; }
        public GridLayoutManager(Context context, int spanCount, int orientation, bool reverseLayout) : base(context) { SpanCount = spanCount; }
        public int SpanCount { get; set; }
        /// <summary>
        /// The lookup is dropped, so every item takes one span here; Android asks it for each
        /// position's span size.
        /// </summary>
        public void SetSpanSizeLookup(SpanSizeLookup spanSizeLookup) { }
        public abstract class SpanSizeLookup : Java.Lang.Object
        {
            public abstract int GetSpanSize(int position);
        }
    }

    /// <summary>A search field with AppCompat's inner views (search_bar, search_edit_frame, search_button,
    /// search_mag_icon, search_src_text, search_close_btn). Typing into search_src_text submits the query.</summary>
    public class SearchView : LinearLayoutCompat
    {
        readonly SearchAutoComplete _text;
        IOnQueryTextListener _listener;

        public SearchView(Context context) : base(context)
        {
            int Id(string name) => StandIn.Resources.IdOf("Id", name);
            var bar = new LinearLayout(context) { Id = Id("search_bar") };
            var frame = new LinearLayout(context) { Id = Id("search_edit_frame") };
            _text = new SearchAutoComplete(context) { Id = Id("search_src_text"), Owner = this };
            frame.AddView(new ImageView(context) { Id = Id("search_mag_icon") });
            frame.AddView(_text);
            frame.AddView(new ImageView(context) { Id = Id("search_close_btn") });
            bar.AddView(new ImageView(context) { Id = Id("search_button") });
            bar.AddView(frame);
            AddView(bar);
            _text.TextChanged += (s, e) =>
            {
                _listener?.OnQueryTextChange(_text.Text);
                QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(true, _text.Text));
            };
        }
        public SearchView(Context context, Android.Util.IAttributeSet attrs) : this(context) { }

        public string Query => _text.Text;
        public string QueryHint { get => _text.Hint; set => _text.Hint = value; }
        public int MaxWidth { get; set; }
        /// <summary>
        /// Iconified is only a stored flag here; setting it does not collapse or expand the inner
        /// views as Android's SearchView does.
        /// </summary>
        public bool Iconified { get; set; }
        public event EventHandler<QueryTextSubmitEventArgs> QueryTextSubmit;
        public event EventHandler<QueryTextChangeEventArgs> QueryTextChange;
        public void SetIconifiedByDefault(bool iconified) { Iconified = iconified; }
        public void SetOnQueryTextListener(IOnQueryTextListener listener) { _listener = listener; }
        public void SetQuery(string query, bool submit)
        {
            _text.Text = query;
            if (submit) Submit();
        }
        internal void Submit()
        {
            if (_listener != null && _listener.OnQueryTextSubmit(_text.Text)) return;
            QueryTextSubmit?.Invoke(this, new QueryTextSubmitEventArgs(false, _text.Text));
        }

        public interface IOnQueryTextListener : Android.Runtime.IJavaObject
        {
            bool OnQueryTextChange(string newText);
            bool OnQueryTextSubmit(string query);
        }

        public class QueryTextSubmitEventArgs : EventArgs
        {
            public QueryTextSubmitEventArgs(bool handled, string query) { Handled = handled; Query = query; }
            public bool Handled { get; set; }
            public string Query { get; }
        }

        public class QueryTextChangeEventArgs : EventArgs
        {
            public QueryTextChangeEventArgs(bool handled, string newText) { Handled = handled; NewText = newText; }
            public bool Handled { get; set; }
            public string NewText { get; }
        }

        public class SearchAutoComplete : AutoCompleteTextView
        {
            internal SearchView Owner;
            public SearchAutoComplete(Context context) : base(context) { }
        }
    }

    public class LinearLayoutCompat : LinearLayout
    {
        public LinearLayoutCompat(Context context) : base(context) { }
        public LinearLayoutCompat(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }
}

namespace Android.Support.V7.Widget.Helper { public class ItemTouchHelper : Java.Lang.Object { } }

namespace Android.Support.Design.Widget
{
    public class FloatingActionButton : ImageButton
    {
        public FloatingActionButton(Context context) : base(context) { }
        public FloatingActionButton(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public void Show() => Visibility = ViewStates.Visible;
        public void Hide() => Visibility = ViewStates.Gone;
        /// <summary>
        /// The listener hears OnHidden at once, with no animation; Android calls it only after the
        /// hide animation ends.
        /// </summary>
        public void Hide(OnVisibilityChangedListener listener) { Hide(); listener.OnHidden(this); }
        public abstract class OnVisibilityChangedListener : Java.Lang.Object
        {
            public virtual void OnHidden(FloatingActionButton fab) { }
        }
    }

    public class TextInputEditText : EditText
    {
        public TextInputEditText(Context context) : base(context) { }
        public TextInputEditText(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }

    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context) : base(context) { }
        public TextInputLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public string Hint { get; set; }
        public string Error { get; set; }
        internal override void ApplyXml(XElement e) { base.ApplyXml(e); Hint = StandIn.Resources.Text(Attr(e, "hint")); }
        public override void AddView(Android.Views.View child, int index)
        {
            base.AddView(child, index);
            // The layout's own hint is copied onto a child EditText that has none; Android's
            // TextInputLayout instead takes the child's hint and shows it as a floating label.
            if (child is EditText edit && edit.Hint == null) edit.Hint = Hint;
        }
    }

    public class AppBarLayout : LinearLayout
    {
        public AppBarLayout(Context context) : base(context) { }
        public AppBarLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }

    public class CoordinatorLayout : ViewGroup
    {
        readonly Dictionary<Android.Views.View, Behavior> _behaviors = new Dictionary<Android.Views.View, Behavior>();
        public CoordinatorLayout(Context context) : base(context) { }
        public CoordinatorLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        internal static Behavior BehaviorOf(Android.Views.View child) =>
            (child.Parent as CoordinatorLayout)?._behaviors.TryGetValue(child, out var b) == true ? b : null;

        public override void AddView(Android.Views.View child, int index)
        {
            base.AddView(child, index);
            var name = (child.LayoutParameters as LayoutParams)?.BehaviorName;
            if (name == null) return;
            var type = name == "android.support.design.widget.BottomSheetBehavior" ? typeof(BottomSheetBehavior) : StandIn.Device.AppAssembly.GetType(name) ?? throw new InvalidOperationException("Could not inflate Behavior subclass " + name);
            // If the behavior type lacks a (Context, IAttributeSet) constructor, this stub falls
            // back to its parameterless one, and it always passes null attributes. Android
            // requires that two-argument constructor and throws without it.
            var ctor = type.GetConstructor(new[] { typeof(Context), typeof(Android.Util.IAttributeSet) });
            _behaviors[child] = (Behavior)(ctor != null ? ctor.Invoke(new object[] { Context, null }) : Activator.CreateInstance(type));
        }

        internal void DispatchNestedScroll(Android.Views.View target, int dy)
        {
            // Each behavior is asked whether it wants the scroll and then gets the whole distance
            // as unconsumed. There is no pre-scroll, fling or stop step, unlike Android's nested
            // scrolling.
            foreach (var kv in _behaviors.ToList())
                if (kv.Value.OnStartNestedScroll(this, kv.Key, target, target, Android.Support.V4.View.ViewCompat.ScrollAxisVertical))
                    kv.Value.OnNestedScroll(this, kv.Key, target, 0, 0, 0, dy);
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            internal string BehaviorName;
        }

        public class Behavior : Java.Lang.Object
        {
            public Behavior() { }
            public Behavior(Context context, Android.Util.IAttributeSet attrs) { }
            public virtual bool OnStartNestedScroll(CoordinatorLayout coordinatorLayout, Java.Lang.Object child, Android.Views.View directTargetChild, Android.Views.View target, int nestedScrollAxes) => false;
            public virtual void OnNestedScroll(CoordinatorLayout coordinatorLayout, Java.Lang.Object child, Android.Views.View target, int dxConsumed, int dyConsumed, int dxUnconsumed, int dyUnconsumed) { }
        }
    }

    /// <summary>The sheet is a plain view whose state is kept; it is always printed.</summary>
    public class BottomSheetBehavior : CoordinatorLayout.Behavior
    {
        public const int StateCollapsed = 4;
        public const int StateHidden = 5;
        BottomSheetCallback _callback;
        Android.Views.View _sheet;
        int _state = StateCollapsed;
        public static BottomSheetBehavior From(Android.Views.View view)
        {
            var behavior = CoordinatorLayout.BehaviorOf(view) as BottomSheetBehavior ?? throw new ArgumentException("The view is not associated with BottomSheetBehavior");
            behavior._sheet = view;
            return behavior;
        }
        public int PeekHeight { get; set; } = 200;
        public int State
        {
            get => _state;
            // Setting the state only stores it and calls the callback, even when the value is
            // unchanged, and the view never moves or hides. Android ignores a repeat of the
            // current state, animates the sheet, and also calls OnSlide.
            set { _state = value; if (_sheet != null) _callback?.OnStateChanged(_sheet, value); }
        }
        public void SetBottomSheetCallback(BottomSheetCallback callback) { _callback = callback; }

        public abstract class BottomSheetCallback : Java.Lang.Object
        {
            public abstract void OnSlide(Android.Views.View bottomSheet, float slideOffset);
            public abstract void OnStateChanged(Android.Views.View bottomSheet, int newState);
        }
    }

    /// <summary>Shown at the foot of the screen until dismissed.</summary>
    public class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;
        readonly SnackbarLayout _layout;
        readonly TextView _text;
        Snackbar(Android.Views.View anchor, string text)
        {
            _layout = new SnackbarLayout(anchor.Context);
            _text = new TextView(anchor.Context) { Id = StandIn.Resources.IdOf("Id", "snackbar_text"), Text = text };
            _layout.AddView(_text);
        }
        /// <summary>
        /// The duration is ignored, so a snackbar stays in Showing until Dismiss; on Android, short
        /// and long durations dismiss it by themselves.
        /// </summary>
        public static Snackbar Make(Android.Views.View view, string text, int duration) => new Snackbar(view, text);
        public Android.Views.View View => _layout;
        public Snackbar SetText(string text) { _text.Text = text; return this; }
        public void Show() { if (!Showing.Contains(this)) Showing.Add(this); }
        public void Dismiss() => Showing.Remove(this);
        internal static readonly List<Snackbar> Showing = new List<Snackbar>();
        internal string Text => _text.Text;
        class SnackbarLayout : LinearLayout { public SnackbarLayout(Context context) : base(context) { } }
    }

    public class TabLayout : HorizontalScrollView
    {
        readonly List<Tab> _tabs = new List<Tab>();
        readonly List<IOnTabSelectedListener> _listeners = new List<IOnTabSelectedListener>();
        Tab _selected;
        Android.Support.V4.View.ViewPager _pager;

        public TabLayout(Context context) : base(context) { }
        public TabLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public int SelectedTabPosition => _selected?.Position ?? -1;
        public event EventHandler<TabSelectedEventArgs> TabSelected;
        public event EventHandler<TabUnselectedEventArgs> TabUnselected;
        public event EventHandler<TabReselectedEventArgs> TabReselected;

        public Tab NewTab() => new Tab(this);
        public void AddTab(Tab tab) => AddTab(tab, _tabs.Count == 0);
        public void AddTab(Tab tab, bool setSelected)
        {
            _tabs.Add(tab);
            if (setSelected) SelectTab(tab);
        }
        public void RemoveAllTabs() { _tabs.Clear(); _selected = null; }
        public Tab GetTabAt(int index) => index >= 0 && index < _tabs.Count ? _tabs[index] : null;
        public void AddOnTabSelectedListener(IOnTabSelectedListener listener) => _listeners.Add(listener);
        public void SetupWithViewPager(Android.Support.V4.View.ViewPager viewPager)
        {
            _pager = viewPager;
            viewPager.AdapterChanged += Populate;
            viewPager.PageSelected += (s, e) => { var tab = GetTabAt(e.Position); if (tab != null && tab != _selected) SelectTab(tab); };
            Populate();
        }

        void Populate()
        {
            RemoveAllTabs();
            var adapter = _pager.Adapter;
            if (adapter == null) return;
            for (int i = 0; i < adapter.Count; i++) AddTab(NewTab().SetText(adapter.GetPageTitleFormatted(i)?.ToString()), i == _pager.CurrentItem);
        }

        internal void SelectTab(Tab tab)
        {
            if (tab == _selected)
            {
                foreach (var l in _listeners.ToList()) l.OnTabReselected(tab);
                TabReselected?.Invoke(this, new TabReselectedEventArgs(tab));
                return;
            }
            var old = _selected;
            if (old != null)
            {
                foreach (var l in _listeners.ToList()) l.OnTabUnselected(old);
                TabUnselected?.Invoke(this, new TabUnselectedEventArgs(old));
            }
            _selected = tab;
            foreach (var l in _listeners.ToList()) l.OnTabSelected(tab);
            TabSelected?.Invoke(this, new TabSelectedEventArgs(tab));
            if (_pager != null) _pager.CurrentItem = tab.Position;
        }

        internal override string Describe() => string.Join("  ", _tabs.Select(t => t == _selected ? "[" + t.Text + "]" : t.Text));

        public class Tab : Java.Lang.Object
        {
            readonly TabLayout _parent;
            internal Tab(TabLayout parent) { _parent = parent; }
            public string Text { get; private set; }
            public int Position => _parent._tabs.IndexOf(this);
            public Tab SetText(string text) { Text = text; return this; }
            public void Select() => _parent.SelectTab(this);
        }

        public interface IOnTabSelectedListener : Android.Runtime.IJavaObject
        {
            void OnTabReselected(Tab tab);
            void OnTabSelected(Tab tab);
            void OnTabUnselected(Tab tab);
        }

        public class TabSelectedEventArgs : EventArgs { public TabSelectedEventArgs(Tab tab) { Tab = tab; } public Tab Tab { get; } }
        public class TabUnselectedEventArgs : EventArgs { public TabUnselectedEventArgs(Tab tab) { Tab = tab; } public Tab Tab { get; } }
        public class TabReselectedEventArgs : EventArgs { public TabReselectedEventArgs(Tab tab) { Tab = tab; } public Tab Tab { get; } }
    }

    /// <summary>The drawer's list: its menu's items are rows the device can tap.</summary>
    public class NavigationView : FrameLayout
    {
        public NavigationView(Context context) : base(context) { Menu = new Android.Views.Menu(context); }
        public NavigationView(Context context, Android.Util.IAttributeSet attrs) : this(context) { }
        public IMenu Menu { get; }
        public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;
        public void SetCheckedItem(int id) { foreach (var i in ((Android.Views.Menu)Menu).Items) i.SetChecked(i.ItemId == id); }
        internal override void ApplyXml(XElement e)
        {
            base.ApplyXml(e);
            var menu = Attr(e, "menu", true);
            if (menu != null) new MenuInflater(Context).Inflate(StandIn.Resources.IdOf("Menu", menu.Substring(menu.IndexOf('/') + 1)), Menu);
        }
        internal IEnumerable<MenuItem> VisibleItems => ((Android.Views.Menu)Menu).Items.Where(i => i.IsVisible);
        internal void Select(MenuItem item) => NavigationItemSelected?.Invoke(this, new NavigationItemSelectedEventArgs(true, item));
        internal override string Describe() => string.Join("  ", VisibleItems.Select(i => StandIn.Resources.NameOfId(i.ItemId) + (i.IsChecked ? ":[" + i.Title + "]" : ":" + i.Title)));

        public class NavigationItemSelectedEventArgs : EventArgs
        {
            public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem) { Handled = handled; MenuItem = menuItem; }
            public bool Handled { get; set; }
            public IMenuItem MenuItem { get; }
        }
    }
}
