// Stand-in of Android.Views: the view tree, the inflater that builds it from the embedded layout XML,
// menus, windows, animations and the input method manager.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using StandIn;

namespace Android.Views
{
    /// <summary>
    /// Imitates Android.Views by building a view tree from embedded layout and menu XML, and by
    /// running animations, posts and layout callbacks through StandIn.Device instead of a real UI
    /// thread. LayoutInflater resolves each tag with ViewTypes and calls the view's ApplyXml. Many
    /// window, measure and input-method calls here take their arguments and do nothing.
    /// </summary>
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
    public enum TextAlignment { Inherit = 0, Gravity = 1, TextStart = 2, TextEnd = 3, Center = 4 }
    [Flags] public enum WindowManagerFlags { Fullscreen = 1024, ForceNotFullscreen = 2048, KeepScreenOn = 128 }
    public enum WindowFeatures { NoTitle = 1 }
    [Flags] public enum SoftInput { StateVisible = 4, AdjustPan = 32, AdjustResize = 16, StateHidden = 2 }

    public interface IViewParent : Android.Runtime.IJavaObject { }

    public class View : Java.Lang.Object
    {
        IOnClickListener _clickListener;
        EventHandler _click;
        ViewStates _visibility;
        ViewTreeObserver _observer;

        public View(Context context) { Context = context; }
        public View(Context context, Android.Util.IAttributeSet attrs) : this(context) { }
        public View(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : this(context) { }
        public View(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }

        public Context Context { get; }
        public int Id { get; set; } = -1;
        public ViewStates Visibility { get => _visibility; set { _visibility = value; OnVisibilityChanged(); } }
        public bool Enabled { get; set; } = true;
        public bool Clickable { get; set; }
        public bool Focusable { get; set; }
        public bool Selected { get; set; }
        public bool HasFocus { get; internal set; }
        public float Alpha { get; set; } = 1f;
        public Java.Lang.Object Tag { get; set; }
        public IViewParent Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Drawable Background { get; set; }
        /// <summary>
        /// Unlike Android, where a view's size comes from the last layout pass and is 0 before it,
        /// this width comes from the layout params if they are positive, or otherwise from the
        /// display width. The height falls back to a fixed 144.
        /// </summary>
        public virtual int Width => LayoutParameters != null && LayoutParameters.Width > 0 ? LayoutParameters.Width : Context.Resources.DisplayMetrics.WidthPixels;
        public virtual int Height => LayoutParameters != null && LayoutParameters.Height > 0 ? LayoutParameters.Height : 144;
        public int MeasuredHeight => Height;
        /// <summary>
        /// Unlike Android, which returns the attached window's token, this returns a new Binder on
        /// every call, even for a view that is in no window.
        /// </summary>
        public Android.OS.IBinder WindowToken => new Android.OS.Binder();
        public ViewTreeObserver ViewTreeObserver => _observer ?? (_observer = new ViewTreeObserver());
        public View RootView => Parent is View p ? p.RootView : this;

        public event EventHandler Click
        {
            add { _click += value; _clickListener = null; Clickable = true; }
            remove { _click -= value; }
        }
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public void SetOnClickListener(IOnClickListener listener) { _clickListener = listener; _click = null; Clickable = listener != null; }
        internal bool HasClickHandler => _click != null || _clickListener != null;

        /// <summary>
        /// Unlike Android's performClick, this returns false and calls no listener while the view
        /// is disabled.
        /// </summary>
        public virtual bool PerformClick()
        {
            if (!Enabled) return false;
            if (_clickListener != null) { _clickListener.OnClick(this); return true; }
            if (_click != null) { _click(this, EventArgs.Empty); return true; }
            return false;
        }
        internal bool PerformLongClick() { var h = LongClick; if (h == null) return false; h(this, new LongClickEventArgs(true)); return true; }

        public View FindViewById(int id) => FindViewTraversal(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewTraversal(id);
        internal virtual View FindViewTraversal(int id) => Id == id ? this : null;
        internal View FindFocus() => Walk().FirstOrDefault(v => v.HasFocus);

        internal IEnumerable<View> Walk()
        {
            yield return this;
            if (this is ViewGroup g) foreach (var c in g.Children.ToList()) foreach (var v in c.Walk()) yield return v;
        }

        /// <summary>Visible itself and through every parent up to a window, and not on a pager's page other than the current one.</summary>
        internal bool IsShownOnScreen()
        {
            for (View v = this; v != null; v = v.Parent as View)
            {
                if (v.Visibility != ViewStates.Visible || v.Parent is Android.Support.V4.View.ViewPager pager && pager.CurrentPageView != v) return false;
                if (v is DecorView) return true;
            }
            return false;
        }

        /// <summary>
        /// Unlike Android, this never checks Focusable and always returns true.
        /// </summary>
        public bool RequestFocus() { foreach (var v in RootView.Walk()) v.HasFocus = false; HasFocus = true; FocusChange?.Invoke(this, new FocusChangeEventArgs(true)); return true; }
        public void ClearFocus() { if (HasFocus) { HasFocus = false; FocusChange?.Invoke(this, new FocusChangeEventArgs(false)); } }
        public void SetBackgroundColor(Color color) { Background = new ColorDrawable(color); }
        /// <summary>
        /// Measure and PostInvalidate have empty bodies here, so nothing is measured or redrawn.
        /// </summary>
        public void Measure(int widthMeasureSpec, int heightMeasureSpec) { }
        public virtual void Draw(Canvas canvas) { OnDraw(canvas); }
        protected virtual void OnDraw(Canvas canvas) { }
        public void PostInvalidate() { }
        public bool Post(Action action) { StandIn.Device.Post(action); return true; }
        public bool PostDelayed(Action action, long delayMillis) { StandIn.Device.Post(action, delayMillis); return true; }
        public ViewPropertyAnimator Animate() => new ViewPropertyAnimator(this);

        internal virtual void OnVisibilityChanged() { }

        /// <summary>Reads the layout attributes this view knows (the inflater calls it once the view is made).</summary>
        internal virtual void ApplyXml(XElement e)
        {
            var id = Attr(e, "id");
            if (id != null) Id = Resources.IdOf("Id", id.Substring(id.IndexOf('/') + 1));
            switch (Attr(e, "visibility"))
            {
                case "gone": Visibility = ViewStates.Gone; break;
                case "invisible": Visibility = ViewStates.Invisible; break;
            }
            if (Attr(e, "enabled") == "false") Enabled = false;
            if (Attr(e, "clickable") != null) Clickable = Attr(e, "clickable") == "true";
        }

        internal static string Attr(XElement e, string name, bool app = false) =>
            (string)e.Attribute((app ? Resources.AppNs : Resources.AndroidNs) + name);

        /// <summary>What the screen shows for this view (null: nothing of its own).</summary>
        internal virtual string Describe() => null;

        public interface IOnClickListener : Android.Runtime.IJavaObject
        {
            void OnClick(View v);
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }
    }

    public class ViewGroup : View, IViewParent
    {
        internal readonly List<View> Children = new List<View>();

        public ViewGroup(Context context) : base(context) { }
        public ViewGroup(Context context, Android.Util.IAttributeSet attrs) : base(context) { }

        public int ChildCount => Children.Count;
        public View GetChildAt(int index) => index >= 0 && index < Children.Count ? Children[index] : null;
        public void AddView(View child) => AddView(child, -1);
        public void AddView(View child, LayoutParams parameters) { child.LayoutParameters = parameters; AddView(child, -1); }
        public void AddView(View child, int index, LayoutParams parameters) { child.LayoutParameters = parameters; AddView(child, index); }
        public virtual void AddView(View child, int index)
        {
            if (child.Parent != null) throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            if (child.LayoutParameters == null) child.LayoutParameters = new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
            if (index < 0 || index > Children.Count) Children.Add(child); else Children.Insert(index, child);
            child.Parent = this;
        }
        public virtual void RemoveView(View child) { if (Children.Remove(child)) child.Parent = null; }
        public void RemoveAllViews() { foreach (var c in Children.ToList()) RemoveView(c); }

        internal override View FindViewTraversal(int id)
        {
            if (Id == id) return this;
            foreach (var c in Children.ToList())
            {
                var found = c.FindViewTraversal(id);
                if (found != null) return found;
            }
            return null;
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public LayoutParams(int width, int height) { Width = width; Height = height; }
            public int Width { get; set; }
            public int Height { get; set; }
        }

    }

    /// <summary>The root of a window's views.</summary>
    public class DecorView : Android.Widget.FrameLayout
    {
        internal DecorView(Context context) : base(context) { }
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) => StandIn.Device.Post(listener.OnGlobalLayout);
        public interface IOnGlobalLayoutListener : Android.Runtime.IJavaObject { void OnGlobalLayout(); }
    }

    /// <summary>Animations end at once: the end values are set and the listener told on the next pass.</summary>
    public class ViewPropertyAnimator : Java.Lang.Object
    {
        readonly View _view;
        Android.Animation.Animator.IAnimatorListener _listener;
        /// <summary>
        /// End is posted as soon as the animator is made, so the listener is told of the start and
        /// the end on the next pass. Alpha sets the end value at once, and the duration and Start
        /// are ignored, unlike Android, which animates over the duration.
        /// </summary>
        internal ViewPropertyAnimator(View view) { _view = view; StandIn.Device.Post(End); }
        public ViewPropertyAnimator SetDuration(long duration) => this;
        public ViewPropertyAnimator Alpha(float value) { _view.Alpha = value; return this; }
        public ViewPropertyAnimator SetListener(Android.Animation.Animator.IAnimatorListener listener) { _listener = listener; return this; }
        public void Start() { }
        void End()
        {
            var animator = new Android.Animation.Animator();
            _listener?.OnAnimationStart(animator);
            _listener?.OnAnimationEnd(animator);
        }
    }

    public class LayoutInflater : Java.Lang.Object
    {
        readonly Context _context;
        LayoutInflater(Context context) { _context = context; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);
        public Context Context => _context;

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);
        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var xml = Resources.File("layout", resource);
            if (xml.Name.LocalName == "merge")
            {
                foreach (var child in xml.Elements()) root.AddView(Build(child, root));
                return root;
            }
            var view = Build(xml, root);
            if (attachToRoot && root != null) { root.AddView(view); return root; }
            return view;
        }

        View Build(XElement e, ViewGroup parent)
        {
            var tag = e.Name.LocalName;
            if (tag == "include")
            {
                var layout = (string)e.Attribute("layout");
                var included = Inflate(Resources.IdOf("Layout", layout.Substring(layout.IndexOf('/') + 1)), null, false);
                var id = View.Attr(e, "id");
                if (id != null) included.Id = Resources.IdOf("Id", id.Substring(id.IndexOf('/') + 1));
                if (View.Attr(e, "visibility") == "gone") included.Visibility = ViewStates.Gone;
                return included;
            }
            if (tag == "view") tag = (string)e.Attribute("class");
            var type = ViewTypes.Resolve(tag);
            View view = null;
            if (_context is Android.App.Activity activity) view = activity.OnCreateView(parent, tag, _context, new XmlAttributeSet(e));
            if (view == null)
            {
                var withAttrs = type.GetConstructor(new[] { typeof(Context), typeof(Android.Util.IAttributeSet) });
                view = withAttrs != null ? (View)withAttrs.Invoke(new object[] { _context, new XmlAttributeSet(e) }) : (View)Activator.CreateInstance(type, _context);
            }
            view.ApplyXml(e);
            view.LayoutParameters = new ViewGroup.LayoutParams(Size(View.Attr(e, "layout_width")), Size(View.Attr(e, "layout_height")));
            if (parent is Android.Support.Design.Widget.CoordinatorLayout)
                view.LayoutParameters = new Android.Support.Design.Widget.CoordinatorLayout.LayoutParams(view.LayoutParameters.Width, view.LayoutParameters.Height) { BehaviorName = View.Attr(e, "layout_behavior", true) };
            if (view is ViewGroup group)
                foreach (var child in e.Elements()) group.AddView(Build(child, group));
            return view;
        }

        /// <summary>
        /// Converts a dimension to pixels with a fixed factor of 2 for every unit except px, where
        /// Android uses the display density. For example, "16dp" and "16sp" give 32, "16px" gives
        /// 16, and "abc" gives WrapContent.
        /// </summary>
        static int Size(string value)
        {
            if (value == null || value == "wrap_content") return ViewGroup.LayoutParams.WrapContent;
            if (value == "match_parent" || value == "fill_parent") return ViewGroup.LayoutParams.MatchParent;
            var number = new string(value.TakeWhile(c => char.IsDigit(c) || c == '.').ToArray());
            return number.Length == 0 ? ViewGroup.LayoutParams.WrapContent : (int)(double.Parse(number, System.Globalization.CultureInfo.InvariantCulture) * (value.EndsWith("px") ? 1 : 2));
        }
    }

    public class MenuInflater : Java.Lang.Object
    {
        readonly Context _context;
        public MenuInflater(Context context) { _context = context; }
        public void Inflate(int menuRes, IMenu menu)
        {
            foreach (var e in Resources.File("menu", menuRes).Descendants("item"))
            {
                var id = View.Attr(e, "id");
                var item = (MenuItem)menu.Add(0, id == null ? 0 : Resources.IdOf("Id", id.Substring(id.IndexOf('/') + 1)), 0, Resources.Text(View.Attr(e, "title")) ?? string.Empty);
                item.ActionViewClass = View.Attr(e, "actionViewClass", true);
                if (View.Attr(e, "visible") == "false") item.SetVisible(false);
                if (View.Attr(e, "checked") == "true") item.SetChecked(true);
                item.Context = _context;
            }
        }
    }

    public interface IMenu : Android.Runtime.IJavaObject
    {
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem Add(string title);
        IMenuItem FindItem(int id);
        IMenuItem GetItem(int index);
        int Size();
        void Clear();
        void RemoveItem(int id);
    }

    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int ItemId { get; }
        string TitleFormatted { get; }
        View ActionView { get; }
        bool IsVisible { get; }
        bool IsChecked { get; }
        IMenuItem SetVisible(bool visible);
        IMenuItem SetChecked(bool isChecked);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetIcon(int iconRes);
        IMenuItem SetTitle(string title);
        bool ExpandActionView();
        bool CollapseActionView();
    }

    public class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();
        readonly Context _context;
        public Menu(Context context) { _context = context; }
        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem(itemId, title) { Context = _context };
            Items.Add(item);
            return item;
        }
        public IMenuItem Add(string title) => Add(0, 0, 0, title);
        public IMenuItem FindItem(int id) => Items.FirstOrDefault(i => i.ItemId == id);
        public IMenuItem GetItem(int index) => Items[index];
        public int Size() => Items.Count;
        public void Clear() => Items.Clear();
        public void RemoveItem(int id) => Items.RemoveAll(i => i.ItemId == id);
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        View _actionView;
        internal Context Context;
        internal string ActionViewClass;
        internal bool Expanded;
        internal object Owner;
        internal MenuItem(int id, string title) { ItemId = id; Title = title; }
        public int ItemId { get; }
        public string Title { get; private set; }
        public string TitleFormatted => Title;
        public bool IsVisible { get; private set; } = true;
        public bool IsChecked { get; private set; }
        public bool IsEnabled { get; private set; } = true;
        public View ActionView => _actionView ?? (ActionViewClass == null ? null : _actionView = (View)Activator.CreateInstance(ViewTypes.Resolve(ActionViewClass), Context));
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetChecked(bool isChecked) { IsChecked = isChecked; return this; }
        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
        public IMenuItem SetIcon(int iconRes) => this;
        public IMenuItem SetTitle(string title) { Title = title; return this; }
        public bool ExpandActionView() { Expanded = ActionView != null; return Expanded; }
        public bool CollapseActionView() { Expanded = false; return true; }
    }

    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            DecorView = new DecorView(context);
            Content = new Android.Widget.FrameLayout(context) { Id = Android.Resource.Id.Content };
            DecorView.AddView(Content);
        }
        internal DecorView DecorView { get; }
        internal Android.Widget.FrameLayout Content { get; }
        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();
        /// <summary>
        /// Flags, layout, soft input mode and features are ignored here, and RequestFeature always
        /// reports success.
        /// </summary>
        public void AddFlags(WindowManagerFlags flags) { }
        public void ClearFlags(WindowManagerFlags flags) { }
        public bool RequestFeature(WindowFeatures feature) => true;
        public void SetLayout(int width, int height) { }
        public void SetSoftInputMode(SoftInput mode) { }
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(-1, -1) { }
        public int WindowAnimations { get; set; }
    }
}

namespace Android.OS
{
    public interface IBinder : Android.Runtime.IJavaObject { }
    public class Binder : Java.Lang.Object, IBinder { }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }
    public enum ShowFlags { Implicit = 1, Forced = 2 }

    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>
        /// Both methods ignore their arguments and leave the keyboard alone, where Android hides or
        /// toggles it. Hiding always returns true.
        /// </summary>
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, HideSoftInputFlags flags) => true;
        public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) { }
    }
}

namespace Android.Views.Animations
{
    public class Animation : Java.Lang.Object { }

    public static class AnimationUtils
    {
        /// <summary>
        /// The resource is looked up, but an empty Animation is returned, so nothing is animated.
        /// </summary>
        public static Animation LoadAnimation(Context context, int id) { Resources.File("anim", id); return new Animation(); }
    }
}

namespace Android.Animation
{
    public class Animator : Java.Lang.Object
    {
        public interface IAnimatorListener : Android.Runtime.IJavaObject
        {
            void OnAnimationCancel(Animator animation);
            void OnAnimationEnd(Animator animation);
            void OnAnimationRepeat(Animator animation);
            void OnAnimationStart(Animator animation);
        }
    }
}

namespace StandIn
{
    /// <summary>The attributes of a layout element, handed to a view's (Context, IAttributeSet) constructor.</summary>
    public class XmlAttributeSet : Java.Lang.Object, Android.Util.IAttributeSet
    {
        internal XmlAttributeSet(XElement element) { Element = element; }
        internal XElement Element { get; }
    }

    /// <summary>Maps a layout tag (a framework simple name, a Java class name, or a .NET full name) to its view class.</summary>
    static class ViewTypes
    {
        static readonly Dictionary<string, string> Packages = new Dictionary<string, string>
        {
            { "android.support.v7.widget.", "Android.Support.V7.Widget." },
            { "android.support.v4.widget.", "Android.Support.V4.Widget." },
            { "android.support.v4.view.", "Android.Support.V4.View." },
            { "android.support.design.widget.", "Android.Support.Design.Widget." },
            { "com.google.android.gms.maps.", "Android.Gms.Maps." },
            { "com.syncfusion.charts.", "Com.Syncfusion.Charts." },
            { "com.syncfusion.barcode.", "Com.Syncfusion.Barcode." },
            { "android.widget.", "Android.Widget." },
            { "android.view.", "Android.Views." },
        };

        internal static Type Resolve(string tag)
        {
            var name = tag;
            if (!tag.Contains('.')) name = (tag == "View" || tag == "ViewGroup" || tag == "SurfaceView" ? "Android.Views." : "Android.Widget.") + tag;
            else foreach (var p in Packages) if (tag.StartsWith(p.Key)) { name = p.Value + tag.Substring(p.Key.Length); break; }
            var type = typeof(ViewTypes).Assembly.GetType(name) ?? Device.AppAssembly.GetType(name)
                ?? Device.AppAssembly.GetTypes().FirstOrDefault(t => string.Equals(t.FullName, name, StringComparison.OrdinalIgnoreCase));
            return type ?? throw new InvalidOperationException("Binary XML file: Error inflating class " + tag);
        }
    }
}
