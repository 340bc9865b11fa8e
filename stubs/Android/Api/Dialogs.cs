// Stand-in of the dialogs: Android.App.Dialog, ProgressDialog, DatePickerDialog, the v7 AlertDialog and the
// system's permission prompt. A showing dialog is printed over its activity and answers the device's
// `button` and `choose` commands.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using StandIn;

namespace Android.App
{
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        internal static readonly List<Dialog> Showing = new List<Dialog>();
        internal readonly Activity Owner;
        internal DialogFragment OwnerFragment;
        internal bool Dismissing;
        bool _shown, _hidden, _cancelable = true;
        string _title;

        public Dialog(Context context) : this(context, 0) { }
        public Dialog(Context context, int themeResId)
        {
            Context = context;
            Owner = context as Activity ?? Tasks.Top;
            Window = new Window(context);
        }

        public Context Context { get; }
        public Window Window { get; }
        internal ViewGroup ContentFrame => Window.Content;
        public bool IsShowing => _shown && !_hidden;
        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;
        public event EventHandler ShowEvent;

        public void SetContentView(View view) { ContentFrame.RemoveAllViews(); ContentFrame.AddView(view); }
        public void SetContentView(int layoutResID) => SetContentView(LayoutInflater.From(Context).Inflate(layoutResID, null));
        public View FindViewById(int id) => Window.DecorView.FindViewById(id);
        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);
        public virtual void SetTitle(string title) { _title = title; }
        public void SetCancelable(bool flag) { _cancelable = flag; }
        public void SetCanceledOnTouchOutside(bool cancel) { }
        public void SetDismissMessage(Message msg) { }
        public void SetOnDismissListener(IDialogInterfaceOnDismissListener listener) { if (listener != null) DismissEvent += (s, e) => listener.OnDismiss(this); }
        internal bool Cancelable => _cancelable;

        public virtual void Show()
        {
            _hidden = false;
            if (_shown) { if (!Showing.Contains(this)) Showing.Add(this); return; }
            _shown = true;
            OnCreate();
            Showing.Add(this);
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }
        public void Hide() { _hidden = true; Showing.Remove(this); }
        public virtual void Dismiss()
        {
            if (!_shown) return;
            _shown = false;
            Showing.Remove(this);
            DismissEvent?.Invoke(this, EventArgs.Empty);
        }
        public void Cancel()
        {
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }

        internal virtual void OnCreate() { }
        internal virtual string TitleText => _title;
        internal virtual string MessageText => null;
        internal virtual IList<string> ItemTexts => null;
        internal virtual int CheckedItem => -1;
        internal virtual IList<(int which, Button button)> Buttons => new List<(int, Button)>();
        internal virtual void ChooseItem(int index) => throw new InvalidOperationException("this dialog has no list");
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Context context) : base(context) { }
        public bool Indeterminate { get; set; }
        public int Progress { get; set; }
        public int Max { get; set; } = 100;
        public void SetProgressStyle(ProgressDialogStyle style) { _style = style; }
        ProgressDialogStyle _style;
        public void SetButton(string text, EventHandler<DialogClickEventArgs> handler) => SetButton((int)DialogButtonType.Positive, text, handler);
        internal override string MessageText => base.MessageText + (_style == ProgressDialogStyle.Horizontal ? " (" + Progress + "/" + Max + ")" : " (loading)");
    }

    public enum ProgressDialogStyle { Spinner = 0, Horizontal = 1 }

    public class DatePickerDialog : AlertDialog
    {
        readonly DatePicker _picker;
        public DatePickerDialog(Context context, IOnDateSetListener listener, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            _picker = new DatePicker(context) { Id = StandIn.Resources.IdOf("Id", "datePicker") };
            _picker.UpdateDate(year, monthOfYear, dayOfMonth);
            SetView(_picker);
            SetButton((int)DialogButtonType.Positive, "OK", (s, e) => listener?.OnDateSet(_picker, _picker.Year, _picker.Month, _picker.DayOfMonth));
            SetButton((int)DialogButtonType.Negative, "CANCEL", (s, e) => { });
        }
        public DatePicker DatePicker => _picker;
        internal override string MessageText => new DateTime(_picker.Year, _picker.Month + 1, _picker.DayOfMonth).ToString("yyyy-MM-dd");

        public interface IOnDateSetListener : Android.Runtime.IJavaObject
        {
            void OnDateSet(DatePicker view, int year, int month, int dayOfMonth);
        }
    }
}

namespace StandIn
{
    /// <summary>What both AlertDialogs (framework and v7) do: title, message, custom view, list and three buttons.</summary>
    public class AlertDialogCore : Dialog
    {
        readonly Dictionary<int, (string text, EventHandler<DialogClickEventArgs> handler)> _buttonSpecs = new Dictionary<int, (string, EventHandler<DialogClickEventArgs>)>();
        readonly Dictionary<int, Button> _buttons = new Dictionary<int, Button>();
        string _message;
        View _customView;
        ListView _listView;
        EventHandler<DialogClickEventArgs> _itemHandler;
        bool _dismissOnItem;

        protected AlertDialogCore(Context context) : base(context) { }

        public ListView ListView => _listView;
        public void SetMessage(string message) { _message = message; }
        public void SetView(View view) { _customView = view; }
        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) => _buttonSpecs[whichButton] = (text, handler);
        public Button GetButton(int whichButton) => _buttons.TryGetValue(whichButton, out var b) ? b : null;

        internal void SetItems(IList<string> items, int checkedItem, EventHandler<DialogClickEventArgs> handler, bool singleChoice)
        {
            _listView = new ListView(Context) { ChoiceMode = singleChoice ? ChoiceMode.Single : ChoiceMode.None };
            _listView.Adapter = new ItemsAdapter(Context, items);
            if (checkedItem >= 0) _listView.SetItemChecked(checkedItem, true);
            _itemHandler = handler;
            _dismissOnItem = !singleChoice;
        }
        internal void SetAdapter(IListAdapter adapter, EventHandler<DialogClickEventArgs> handler)
        {
            _listView = new ListView(Context) { Adapter = adapter };
            _itemHandler = handler;
            _dismissOnItem = true;
        }

        internal override void OnCreate()
        {
            if (_customView != null && _customView.Parent == null) ContentFrame.AddView(_customView);
            if (_listView != null && _listView.Parent == null)
            {
                ContentFrame.AddView(_listView);
                _listView.ItemClick += (s, e) =>
                {
                    _itemHandler?.Invoke(this, new DialogClickEventArgs(e.Position));
                    if (_dismissOnItem) Dismiss();
                };
            }
            foreach (var which in new[] { (int)DialogButtonType.Positive, (int)DialogButtonType.Negative, (int)DialogButtonType.Neutral })
            {
                if (!_buttonSpecs.TryGetValue(which, out var spec)) continue;
                var button = new Button(Context) { Text = spec.text };
                button.SetOnClickListener(new ClickListener(() => { spec.handler?.Invoke(this, new DialogClickEventArgs(which)); Dismiss(); }));
                _buttons[which] = button;
            }
        }

        internal override string MessageText => _message;
        internal override IList<string> ItemTexts => null;
        internal override IList<(int which, Button button)> Buttons => _buttons.Select(b => (b.Key, b.Value)).ToList();
        internal override void ChooseItem(int index)
        {
            if (_listView == null) base.ChooseItem(index);
            _listView.ClickItem(index);
        }

        class ItemsAdapter : BaseAdapter
        {
            readonly Context _context;
            readonly IList<string> _items;
            public ItemsAdapter(Context context, IList<string> items) { _context = context; _items = items; }
            public override int Count => _items.Count;
            public override Java.Lang.Object GetItem(int position) => _items[position];
            public override long GetItemId(int position) => position;
            public override View GetView(int position, View convertView, ViewGroup parent) => new TextView(_context) { Text = _items[position] };
        }
    }

public class AlertBuilder<TBuilder, TDialog> : Java.Lang.Object where TBuilder : AlertBuilder<TBuilder, TDialog> where TDialog : AlertDialogCore
    {
        readonly Context _context;
        readonly List<Action<TDialog>> _steps = new List<Action<TDialog>>();
        readonly Func<Context, TDialog> _make;
        bool _cancelable = true;

        protected AlertBuilder(Context context, Func<Context, TDialog> make) { _context = context; _make = make; }
        public Context Context => _context;
        TBuilder Step(Action<TDialog> step) { _steps.Add(step); return (TBuilder)this; }

        public TBuilder SetTitle(string title) => Step(d => d.SetTitle(title));
        public TBuilder SetTitle(int titleId) => SetTitle(_context.Resources.GetString(titleId));
        public TBuilder SetMessage(string message) => Step(d => d.SetMessage(message));
        public TBuilder SetMessage(int messageId) => SetMessage(_context.Resources.GetString(messageId));
        public TBuilder SetView(View view) => Step(d => d.SetView(view));
        public TBuilder SetView(int layoutResId) => Step(d => d.SetView(LayoutInflater.From(_context).Inflate(layoutResId, null)));
        public TBuilder SetIcon(int iconId) => (TBuilder)this;
        public TBuilder SetCancelable(bool cancelable) { _cancelable = cancelable; return (TBuilder)this; }
        public TBuilder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton((int)DialogButtonType.Positive, text, handler));
        public TBuilder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton((int)DialogButtonType.Negative, text, handler));
        public TBuilder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetButton((int)DialogButtonType.Neutral, text, handler));
        public TBuilder SetItems(string[] items, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetItems(items, -1, handler, false));
        public TBuilder SetSingleChoiceItems(string[] items, int checkedItem, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetItems(items, checkedItem, handler, true));
        public TBuilder SetAdapter(IListAdapter adapter, EventHandler<DialogClickEventArgs> handler) => Step(d => d.SetAdapter(adapter, handler));
        public TBuilder SetOnDismissListener(IDialogInterfaceOnDismissListener listener) => Step(d => d.SetOnDismissListener(listener));

        public TDialog Create()
        {
            var dialog = _make(_context);
            dialog.SetCancelable(_cancelable);
            foreach (var step in _steps) step(dialog);
            return dialog;
        }
        public TDialog Show()
        {
            var dialog = Create();
            dialog.Show();
            return dialog;
        }
    }
}

namespace Android.App
{
    public class AlertDialog : AlertDialogCore
    {
        protected AlertDialog(Context context) : base(context) { }
        public class Builder : AlertBuilder<Builder, AlertDialog>
        {
            public Builder(Context context) : base(context, c => new AlertDialog(c)) { }
        }
    }
}

namespace Android.Support.V7.App
{
    public class AlertDialog : AlertDialogCore
    {
        protected AlertDialog(Context context) : base(context) { }
        public class Builder : AlertBuilder<Builder, AlertDialog>
        {
            public Builder(Context context) : base(context, c => new AlertDialog(c)) { }
        }
    }
}

namespace StandIn
{
    class ClickListener : Java.Lang.Object, View.IOnClickListener
    {
        readonly Action _action;
        public ClickListener(Action action) { _action = action; }
        public void OnClick(View v) => _action();
    }

    /// <summary>The system's runtime-permission prompt: ALLOW grants, DENY refuses; the answer goes to the requester.</summary>
    class PermissionPrompt : AlertDialogCore
    {
        PermissionPrompt(Context context) : base(context) { }

        internal static void Request(Activity activity, string[] permissions, int requestCode, FragmentCore fragment)
        {
            void Deliver() => activity.DeliverPermissions(requestCode, permissions,
                permissions.Select(p => Permissions.IsGranted(p) ? Permission.Granted : Permission.Denied).ToArray(), fragment);
            var missing = permissions.Where(p => !Permissions.IsGranted(p)).ToList();
            if (missing.Count == 0) { Device.Post(Deliver); return; }
            var prompt = new PermissionPrompt(activity);
            prompt.SetTitle("Permission request");
            prompt.SetMessage("Allow the app: " + string.Join(", ", missing.Select(p => p.Substring(p.LastIndexOf('.') + 1))) + "?");
            prompt.SetButton((int)DialogButtonType.Positive, "ALLOW", (s, e) => { missing.ForEach(Permissions.Grant); Deliver(); });
            prompt.SetButton((int)DialogButtonType.Negative, "DENY", (s, e) => Deliver());
            prompt.SetCancelable(false);
            prompt.Show();
        }
    }
}
