// Stand-in device: the typed commands and the screen printed after each.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace StandIn
{
    public static partial class Device
    {
        internal static string PushToken
        {
            get
            {
                var file = Path.Combine(DataFolder, "push_token");
                if (!File.Exists(file)) File.WriteAllText(file, Guid.NewGuid().ToString("N"));
                return File.ReadAllText(file);
            }
        }

        /// <summary>Runs one typed command on the UI thread, waits until the app is idle and returns the screen.</summary>
        public static string Execute(string line)
        {
            var parts = (line ?? string.Empty).Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string error = null;
            if (parts.Length > 0 && parts[0] != "screen")
                Run(() => { try { Command(parts); } catch (CommandException e) { error = e.Message; } });
            WaitIdle(TimeSpan.FromSeconds(30));
            var screen = Screen();
            return error == null ? screen : "? " + error + "\n" + screen;
        }

        class CommandException : Exception { public CommandException(string message) : base(message) { } }

        static void Command(string[] p)
        {
            string Arg(int i) => p.Length > i ? p[i] : throw new CommandException("missing argument");
            int Number(int i) => int.TryParse(Arg(i), out var n) ? n : throw new CommandException("not a number: " + p[i]);
            var activity = Tasks.Top;
            var dialog = OnScreen().LastOrDefault();
            switch (p[0])
            {
                case "tap":
                    {
                        var view = Find(Arg(1));
                        if (view != null) { Touch(view); return; }
                        var item = (dialog == null ? MenuItemNamed(Arg(1)) : null) ?? throw new CommandException("no view " + p[1]);
                        SelectMenuItem(item);
                        return;
                    }
                case "type":
                    {
                        var view = Find(Arg(1)) ?? throw new CommandException("no view " + p[1]);
                        var text = p.Length > 2 ? p[2] : string.Empty;
                        if (view is DatePicker picker)
                        {
                            var date = DateTime.ParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                            picker.UpdateDate(date.Year, date.Month - 1, date.Day);
                            return;
                        }
                        if (view is Android.Gms.Maps.MapView map)
                        {
                            var ll = text.Split(',');
                            map.Map.AnimateCamera(Android.Gms.Maps.CameraUpdateFactory.NewLatLng(new Android.Gms.Maps.Model.LatLng(double.Parse(ll[0], CultureInfo.InvariantCulture), double.Parse(ll[1], CultureInfo.InvariantCulture))));
                            return;
                        }
                        var edit = view as TextView ?? throw new CommandException(p[1] + " takes no text");
                        edit.RequestFocus();
                        edit.Text = text;
                        if (edit is SearchView.SearchAutoComplete search) search.Owner.Submit();
                        return;
                    }
                case "item":
                    {
                        var view = Find(Arg(1)) ?? throw new CommandException("no view " + p[1]);
                        int n = Number(2);
                        switch (view)
                        {
                            case RecyclerView rv:
                                var row = rv.GetChildAt(n) ?? throw new CommandException("no row " + n);
                                Touch(row.Walk().FirstOrDefault(v => v.HasClickHandler && v.Clickable) ?? row);
                                return;
                            case ListView list: if (n >= list.Adapter.Count) throw new CommandException("no row " + n); list.ClickItem(n); return;
                            case Android.Support.Design.Widget.NavigationView nav: nav.Select(nav.VisibleItems.ElementAt(n)); return;
                            case Android.Gms.Maps.MapView map: if (n >= map.Map.Markers.Count) throw new CommandException("no marker " + n); map.Map.ClickInfoWindow(map.Map.Markers[n]); return;
                        }
                        throw new CommandException(p[1] + " is no list");
                    }
                case "menu":
                    {
                        if (dialog != null) throw new CommandException("a dialog is showing");
                        if (Arg(1) == "home") { (activity as Android.Support.V7.App.AppCompatActivity)?.NavigateUp(); return; }
                        SelectMenuItem(MenuItemNamed(p[1]) ?? throw new CommandException("no menu item " + p[1]));
                        return;
                    }
                case "tab":
                    ((Find(Arg(1)) as Android.Support.Design.Widget.TabLayout)?.GetTabAt(Number(2)) ?? throw new CommandException("no tab")).Select();
                    return;
                case "refresh":
                    ((Find(Arg(1)) as Android.Support.V4.Widget.SwipeRefreshLayout) ?? throw new CommandException("no refresh layout " + p[1])).PullToRefresh();
                    return;
                case "scroll":
                    ((Find(Arg(1)) as RecyclerView) ?? throw new CommandException("no list " + p[1])).ScrollToEnd();
                    return;
                case "button":
                    {
                        if (dialog == null) throw new CommandException("no dialog");
                        int which = Arg(1) == "positive" ? -1 : p[1] == "negative" ? -2 : p[1] == "neutral" ? -3 : throw new CommandException("positive, negative or neutral");
                        var button = dialog.Buttons.FirstOrDefault(b => b.which == which).button ?? throw new CommandException("no " + p[1] + " button");
                        button.PerformClick();
                        return;
                    }
                case "choose":
                    if (dialog == null) throw new CommandException("no dialog");
                    dialog.ChooseItem(Number(1));
                    return;
                case "back":
                    if (dialog != null)
                    {
                        if (dialog.Cancelable) dialog.Cancel();
                        return;
                    }
                    activity?.OnBackPressed();
                    return;
                case "location":
                    SetLocation(double.Parse(Arg(1), CultureInfo.InvariantCulture), double.Parse(Arg(2), CultureInfo.InvariantCulture));
                    return;
                case "camera":
                    {
                        var text = p.Length > 2 ? p[1] + " " + p[2] : Arg(1);
                        if (Android.Gms.Vision.CameraSource.Running != null) Android.Gms.Vision.CameraSource.Running.Show(text);
                        else Barcodes.Enqueue(text);
                        return;
                    }
                case "file":
                    NextFile = p.Length > 2 ? p[1] + " " + p[2] : Arg(1);
                    return;
                case "network":
                    NetworkOn = Arg(1) == "on";
                    return;
                case "background":
                    foreach (var c in Application.ComponentCallbacks.OfType<IComponentCallbacks2>().ToList()) c.OnTrimMemory(TrimMemory.UiHidden);
                    activity?.PerformPause();
                    activity?.PerformStop();
                    return;
                case "foreground":
                    activity?.PerformStart(true);
                    activity?.PerformResume();
                    return;
                case "quit":
                    return;
                default:
                    throw new CommandException("unknown command " + p[0]);
            }
        }

        /// <summary>A touch goes to the view, or up to the first parent that takes clicks.</summary>
        static void Touch(View view)
        {
            for (var v = view; v != null; v = v.Parent as View)
                if (v.Clickable || v is Android.Support.V7.Widget.Toolbar) { v.PerformClick(); return; }
        }

        internal static void CameraStarted()
        {
            if (Barcodes.Count > 0) Android.Gms.Vision.CameraSource.Running.Show(Barcodes.Dequeue());
        }

        /// <summary>The app asked another app for a result (a picker or the camera): the file the device was given answers it.</summary>
        internal static void AnswerOutside(Intent intent, Activity caller, int requestCode)
        {
            var result = Result.Canceled;
            Intent data = null;
            if (NextFile != null)
            {
                var output = intent.Extras.Get(Android.Provider.MediaStore.ExtraOutput) as Android.Net.Uri;
                if (output?.LocalFile != null) { File.Copy(NextFile, output.LocalFile, true); result = Result.Ok; data = new Intent(); }
                else if (intent.Action == Intent.ActionGetContent || intent.Action == Intent.ActionOpenDocument || intent.Action == Android.Provider.MediaStore.ActionVideoCapture)
                {
                    result = Result.Ok;
                    data = new Intent().SetData(Android.Net.Uri.ForFile("content://device/document/" + Path.GetFileName(NextFile), NextFile));
                }
                if (result == Result.Ok) NextFile = null;
            }
            Post(() => caller.DeliverResult(requestCode, result, data));
        }

        static View Find(string name)
        {
            int id = Resources.IdOf("Id", name);
            if (id == 0) throw new CommandException("unknown id " + name);
            foreach (var root in Roots())
            {
                var view = root.Walk().FirstOrDefault(v => v.Id == id && v.IsShownOnScreen());
                if (view != null) return view;
            }
            if (OnScreen().Any()) return null;
            return (Tasks.Top?.OptionsMenu as Menu)?.Items.Where(i => i.Expanded && i.IsVisible && i.ActionView != null)
                .SelectMany(i => i.ActionView.Walk()).FirstOrDefault(v => v.Id == id && v.Visibility == ViewStates.Visible);
        }

        /// <summary>The showing dialogs of the top activity's window.</summary>
        static List<Dialog> OnScreen() => Dialog.Showing.Where(d => d.Owner == Tasks.Top).ToList();

        /// <summary>What the user can touch: the top dialog (it is modal), else the activity's window.</summary>
        static IEnumerable<View> Roots()
        {
            var dialog = OnScreen().LastOrDefault();
            if (dialog != null) { yield return dialog.Window.DecorView; yield break; }
            var top = Tasks.Top;
            if (top != null) yield return top.Window.DecorView;
        }

        static MenuItem MenuItemNamed(string name)
        {
            int id = Resources.IdOf("Id", name);
            var activity = Tasks.Top;
            if (activity == null) return null;
            var options = ((Menu)activity.BuildOptionsMenu()).Items.FirstOrDefault(i => i.ItemId == id && i.IsVisible);
            if (options != null) return options;
            return activity.Window.DecorView.Walk().OfType<Android.Support.Design.Widget.NavigationView>().Where(n => n.IsShownOnScreen())
                .SelectMany(n => n.VisibleItems.Select(i => { i.Owner = n; return i; })).FirstOrDefault(i => i.ItemId == id);
        }

        static void SelectMenuItem(MenuItem item)
        {
            switch (item.Owner)
            {
                case Android.Support.Design.Widget.NavigationView n: n.Select(item); return;
            }
            if (item.ActionViewClass != null && !item.Expanded) { item.ExpandActionView(); Tasks.Top.MenuDirty = false; return; }
            Tasks.Top.SelectOptionsItem(item);
        }

        /// <summary>The screen as text: the activity title, each visible view that shows something with its id,
        /// the options menu, the open dialogs, snackbars, and what happened outside the app since the last screen.</summary>
        public static string Screen()
        {
            var sb = new StringBuilder();
            Run(() =>
            {
                var top = Tasks.Top;
                if (top == null) sb.AppendLine("(no activity)");
                else
                {
                    sb.AppendLine("== " + top.Title + " ==");
                    Print(top.Window.DecorView, sb, "");
                    var menu = ((Menu)top.BuildOptionsMenu()).Items.Where(i => i.IsVisible).ToList();
                    var actionBar = (top as Android.Support.V7.App.AppCompatActivity)?.ActionBarToolbar;
                    if (menu.Count > 0 && (actionBar == null || actionBar.IsShownOnScreen()))
                        sb.AppendLine("menu: " + string.Join("  ", menu.Select(i => Resources.NameOfId(i.ItemId) + "=" + i.Title + (i.Expanded ? " (open)" : ""))));
                    foreach (var item in menu.Where(i => i.Expanded && i.ActionView != null)) Print(item.ActionView, sb, "  ");
                }
                foreach (var d in OnScreen())
                {
                    sb.AppendLine("-- dialog" + (string.IsNullOrEmpty(d.TitleText) ? "" : ": " + d.TitleText) + " --");
                    if (!string.IsNullOrEmpty(d.MessageText)) sb.AppendLine(d.MessageText.Trim());
                    Print(d.Window.Content, sb, "");
                    var buttons = d.Buttons.OrderBy(b => -b.which).Select(b => "[" + (b.which == -1 ? "positive" : b.which == -2 ? "negative" : "neutral") + ": " + b.button.Text + (b.button.Enabled ? "" : " (disabled)") + "]");
                    if (buttons.Any()) sb.AppendLine(string.Join(" ", buttons));
                }
                foreach (var s in Android.Support.Design.Widget.Snackbar.Showing) sb.AppendLine("snackbar: " + s.Text);
                lock (Notices) { foreach (var n in Notices) sb.AppendLine("* " + n); Notices.Clear(); }
                lock (Crashes) { foreach (var c in Crashes) sb.AppendLine("!! crash: " + c); Crashes.Clear(); }
            });
            return sb.ToString();
        }

        static void Print(View view, StringBuilder sb, string indent)
        {
            if (view.Visibility != ViewStates.Visible) return;
            var text = view.Describe();
            if (!string.IsNullOrEmpty(text))
            {
                var name = view.Id > 0 ? Resources.NameOfId(view.Id) : null;
                sb.AppendLine(indent + (name != null ? name + ": " : "") + text.Replace("\n", "\n" + indent + "  "));
            }
            if (view is Android.Support.V4.View.ViewPager pager) { if (pager.CurrentPageView != null) Print(pager.CurrentPageView, sb, indent); return; }
            if (!(view is ViewGroup group)) return;
            bool rows = view is RecyclerView || view is ListView;
            for (int i = 0; i < group.ChildCount && i < group.Children.Count; i++)
            {
                if (rows) sb.AppendLine(indent + "#" + i + (view is ListView l && l.CheckedItemPosition == i ? " (selected)" : ""));
                Print(group.Children[i], sb, rows ? indent + "  " : indent);
            }
            if (view is RecyclerView) for (int i = group.ChildCount; i < group.Children.Count; i++) { sb.AppendLine(indent + "#" + i); Print(group.Children[i], sb, indent + "  "); }
        }
    }
}
