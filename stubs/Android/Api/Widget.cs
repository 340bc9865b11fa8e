// Stand-in of Android.Widget: text, buttons, images, layouts, list views and their adapters, toasts, popups.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using StandIn;

namespace Android.Widget
{
    /// <summary>
    /// Imitates Android.Widget with views that keep their state in properties and describe
    /// themselves as text instead of drawing. ListView rebuilds all its rows whenever its adapter
    /// changes, and PopupMenu is shown as a dialog of its visible items. Many colour and icon
    /// setters are ignored.
    /// </summary>
    public enum ChoiceMode { None = 0, Single = 1, Multiple = 2 }
    public enum ToastLength { Short = 0, Long = 1 }

    /// <summary>The platform's own toolbar, which the app does not use: it is here, as on the platform, so that a bare Toolbar
    /// under both widget namespaces is ambiguous.</summary>
    public class Toolbar : ViewGroup
    {
        public Toolbar(Context context) : base(context) { }
    }

    public class TextView : View
    {
        string _text = string.Empty;
        readonly List<ITextWatcher> _watchers = new List<ITextWatcher>();

        public TextView(Context context) : base(context) { }
        public TextView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }

        public string Text
        {
            get => _text;
            // Unlike Android, whose setText notifies watchers even when the text is unchanged,
            // this returns early for equal text, so no watcher or event fires.
            set
            {
                var old = _text;
                _text = value ?? string.Empty;
                if (old == _text) return;
                var seq = new Java.Lang.String(_text);
                foreach (var w in _watchers.ToList()) { w.BeforeTextChanged(new Java.Lang.String(old), 0, old.Length, _text.Length); w.OnTextChanged(seq, 0, old.Length, _text.Length); }
                TextChanged?.Invoke(this, new TextChangedEventArgs(_text));
                var editable = Editables.Of(_text);
                foreach (var w in _watchers.ToList()) w.AfterTextChanged(editable);
                AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(editable));
            }
        }
        public Java.Lang.ICharSequence TextFormatted { get => new Java.Lang.String(_text); set => Text = value?.ToString(); }
        public string Hint { get; set; }
        public string Error { get; set; }
        public float TextSize { get; set; } = 14;
        public PaintFlags PaintFlags { get; set; }
        public Typeface Typeface { get; set; }
        public int Gravity { get; set; }
        public Android.Text.InputTypes InputType { get; set; }
        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;

        public void SetText(string text, BufferType type) => Text = text;
        public int CurrentTextColor { get; private set; }
        public void SetTextColor(Color color) { CurrentTextColor = color; }
        public void SetTextColor(Android.Content.Res.ColorStateList colors) { CurrentTextColor = colors.DefaultColor; }
        /// <summary>
        /// Hint colour and colour filters are ignored, so they have no effect on the view.
        /// </summary>
        public void SetHintTextColor(Color color) { }
        public void SetError(string error, Drawable icon) { Error = error; }
        public void AddTextChangedListener(ITextWatcher watcher) => _watchers.Add(watcher);

        internal override void ApplyXml(XElement e)
        {
            base.ApplyXml(e);
            var text = Attr(e, "text");
            if (text != null) _text = Resources.Text(text);
            Hint = Resources.Text(Attr(e, "hint"));
            if (Attr(e, "inputType") == "textPassword") InputType = Android.Text.InputTypes.ClassText | Android.Text.InputTypes.TextVariationPassword;
        }

        internal override string Describe() => (_text.Length > 0 ? _text : null) + (Error != null ? " ! " + Error : null);

        public enum BufferType { Normal, Spannable, Editable }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { Focusable = true; Background = new Drawable(); }
        public EditText(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { Focusable = true; Background = new Drawable(); }
        internal override string Describe() => "[" + (Text.Length > 0 ? (InputType.HasFlag(Android.Text.InputTypes.TextVariationPassword) ? new string('*', Text.Length) : Text) : "_" + Hint + "_") + "]" + (Error != null ? " ! " + Error : null);
    }

    public class AutoCompleteTextView : EditText
    {
        public AutoCompleteTextView(Context context) : base(context) { }
        public AutoCompleteTextView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { Clickable = true; }
        public Button(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
        internal override string Describe() => "(" + Text + ")" + (Enabled ? "" : " disabled");
    }

    public class CompoundButton : Button
    {
        bool _checked;
        public CompoundButton(Context context) : base(context) { }
        public CompoundButton(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public bool Checked
        {
            get => _checked;
            set { if (_checked == value) return; _checked = value; CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value)); }
        }
        public event EventHandler<CheckedChangeEventArgs> CheckedChange;
        /// <summary>
        /// Unlike Android's CompoundButton, which returns whether the base click was handled, this
        /// always returns true once the button is enabled.
        /// </summary>
        public override bool PerformClick() { if (!Enabled) return false; Checked = !Checked; base.PerformClick(); return true; }
        internal override void ApplyXml(XElement e) { base.ApplyXml(e); _checked = Attr(e, "checked") == "true"; }
        internal override string Describe() => (Checked ? "[x] " : "[ ] ") + Text;

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
        public CheckBox(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public Drawable Drawable { get; private set; }
        public void SetImageResource(int resId) { Drawable = new ResourceDrawable(resId); }
        public void SetImageBitmap(Bitmap bitmap) { Drawable = bitmap == null ? null : new BitmapDrawable(Context.Resources, bitmap); }
        public void SetImageDrawable(Drawable drawable) { Drawable = drawable; }
        public void SetColorFilter(Color color) { }
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
        internal override string Describe() => Drawable is BitmapDrawable b ? "<image " + b.Bitmap.Width + "x" + b.Bitmap.Height + ">" : null;

        public enum ScaleType { CenterCrop, FitCenter, FitXy }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { Clickable = true; }
        public ImageButton(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { Clickable = true; }
        internal override string Describe() => "(button)";
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context) { }
        public ProgressBar(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public ProgressBar(Context context, Android.Util.IAttributeSet attrs, int defStyleAttr) : base(context, attrs) { }
        public bool Indeterminate { get; set; } = true;
        public Drawable IndeterminateDrawable { get; set; } = new Drawable();
        public int Progress { get; set; }
        public int Max { get; set; } = 100;
        internal override string Describe() => Indeterminate ? "(loading)" : "(" + Progress + "/" + Max + ")";
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public Orientation Orientation { get; set; }
        public new class LayoutParams : ViewGroup.LayoutParams { public LayoutParams(int width, int height) : base(width, height) { } }
    }

    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context) { }
        public RelativeLayout(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
        public HorizontalScrollView(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
    }

    /// <summary>Shows only its displayed child.</summary>
    public class ViewFlipper : FrameLayout
    {
        int _displayed;
        public ViewFlipper(Context context) : base(context) { }
        public ViewFlipper(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public Android.Views.Animations.Animation InAnimation { get; set; }
        public Android.Views.Animations.Animation OutAnimation { get; set; }
        /// <summary>
        /// Unlike Android's ViewFlipper, which wraps an index past either end, this clamps it. With
        /// 3 children, 5 gives 2 here, where Android gives 0, and -1 gives 0 here, where Android
        /// gives 2.
        /// </summary>
        public int DisplayedChild { get => _displayed; set { _displayed = Math.Max(0, Math.Min(value, ChildCount - 1)); Update(); } }
        public override void AddView(View child, int index) { base.AddView(child, index); Update(); }
        void Update() { for (int i = 0; i < ChildCount; i++) GetChildAt(i).Visibility = i == _displayed ? ViewStates.Visible : ViewStates.Gone; }
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context) { }
        public DatePicker(Context context, Android.Util.IAttributeSet attrs) : base(context, attrs) { }
        public int Year { get; internal set; }
        public int Month { get; internal set; }
        public int DayOfMonth { get; internal set; }
        public void UpdateDate(int year, int month, int dayOfMonth) { Year = year; Month = month; DayOfMonth = dayOfMonth; }
    }

    public interface IAdapter : Android.Runtime.IJavaObject
    {
        int Count { get; }
        Java.Lang.Object GetItem(int position);
        long GetItemId(int position);
        View GetView(int position, View convertView, ViewGroup parent);
    }

    public interface IListAdapter : IAdapter { }

    public abstract class BaseAdapter : Java.Lang.Object, IListAdapter
    {
        internal event Action Changed;
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    public class ArrayAdapter : BaseAdapter
    {
        readonly Context _context;
        readonly int _resource;
        readonly IList<object> _items;
        public ArrayAdapter(Context context, int resource, System.Collections.IList objects)
        {
            _context = context; _resource = resource; _items = objects.Cast<object>().ToList();
        }
        public override int Count => _items.Count;
        public override Java.Lang.Object GetItem(int position) => _items[position]?.ToString();
        public override long GetItemId(int position) => position;
        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = (TextView)(convertView ?? LayoutInflater.From(_context).Inflate(_resource, parent, false));
            view.Text = _items[position]?.ToString();
            return view;
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        protected AdapterView(Context context) : base(context) { }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public interface IOnItemClickListener : Android.Runtime.IJavaObject
        {
            void OnItemClick(AdapterView parent, View view, int position, long id);
        }
    }

    /// <summary>Makes a row for each item of its adapter at each layout pass.</summary>
    public class ListView : AdapterView
    {
        IListAdapter _adapter;
        public ListView(Context context) : base(context) { }
        public ListView(Context context, Android.Util.IAttributeSet attrs) : base(context) { }
        public IListAdapter Adapter
        {
            get => _adapter;
            set { _adapter = value; if (value is BaseAdapter b) b.Changed += () => Layout(); Layout(); }
        }
        public ChoiceMode ChoiceMode { get; set; }
        public bool FastScrollEnabled { get; set; }
        public int CheckedItemPosition { get; private set; } = -1;
        public event EventHandler<ItemClickEventArgs> ItemClick;
        public IOnItemClickListener OnItemClickListener { get; set; }
        /// <summary>
        /// Unlike Android, this ignores the choice mode, and false leaves the checked position
        /// unchanged.
        /// </summary>
        public void SetItemChecked(int position, bool value) { if (value) CheckedItemPosition = position; }

        internal void Layout()
        {
            RemoveAllViews();
            if (_adapter == null) return;
            // Unlike Android's ListView, which recycles rows and makes only the visible ones, this
            // always passes a null convertView and makes a row for every item.
            for (int i = 0; i < _adapter.Count; i++) AddView(_adapter.GetView(i, null, this));
        }

        internal void ClickItem(int position)
        {
            if (ChoiceMode == ChoiceMode.Single) CheckedItemPosition = position;
            var row = GetChildAt(position);
            // The position is passed as the id where Android passes the adapter's GetItemId. The
            // listener runs after the event.
            ItemClick?.Invoke(this, new ItemClickEventArgs(this, row, position, position));
            OnItemClickListener?.OnItemClick(this, row, position, position);
        }
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context) { }
        public Spinner(Context context, Android.Util.IAttributeSet attrs) : base(context) { }
    }

    public class Toast : Java.Lang.Object
    {
        readonly string _text;
        Toast(string text) { _text = text; }
        /// <summary>
        /// Duration is ignored, and Show sends the text to Device.Notice instead of showing it on
        /// screen.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public static Toast MakeText(Context context, int resId, ToastLength duration) => new Toast(context.Resources.GetString(resId));
        public void Show() => Device.Notice("toast: " + _text);
    }

    /// <summary>A popup menu is shown as a list dialog of its items.</summary>
    public class PopupMenu : Java.Lang.Object
    {
        readonly Context _context;
        /// <summary>
        /// The anchor is ignored, since the menu is shown as a dialog and not beside a view.
        /// </summary>
        public PopupMenu(Context context, View anchor) { _context = context; Menu = new Menu(context); }
        public IMenu Menu { get; }
        public event EventHandler<MenuItemClickEventArgs> MenuItemClick;
        public void Inflate(int menuRes) => new MenuInflater(_context).Inflate(menuRes, Menu);
        public void Show() => new PopupDialog(_context, this).Show();
        internal IEnumerable<MenuItem> VisibleItems => ((Menu)Menu).Items.Where(i => i.IsVisible);
        internal void Select(MenuItem item) => MenuItemClick?.Invoke(this, new MenuItemClickEventArgs(true, item));

        public class MenuItemClickEventArgs : EventArgs
        {
            public MenuItemClickEventArgs(bool handled, IMenuItem item) { Handled = handled; Item = item; }
            public bool Handled { get; set; }
            public IMenuItem Item { get; }
        }

        class PopupDialog : Android.App.Dialog
        {
            readonly PopupMenu _popup;
            public PopupDialog(Context context, PopupMenu popup) : base(context) { _popup = popup; }
            internal override IList<string> ItemTexts => _popup.VisibleItems.Select(i => i.Title).ToList();
            internal override void OnCreate() { foreach (var i in _popup.VisibleItems) ContentFrame.AddView(new CheckBox(Context) { Text = i.Title, Checked = i.IsChecked }); }
            internal override void ChooseItem(int index) { var item = _popup.VisibleItems.ElementAt(index); Dismiss(); _popup.Select(item); }
        }
    }
}

namespace Android.Text
{
    [Flags] public enum InputTypes { ClassText = 1, ClassNumber = 2, TextVariationPassword = 128 }
}
