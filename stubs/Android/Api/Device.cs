// Stand-in of the Android device: one UI thread with a SynchronizationContext, the activity stack, the
// resources read from the app assembly, and the screen printed as text. Driven by the device program
// (stubs/Android/Device) and by the tests through Device.Execute.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.App;
using Android.Content;
using Activity = Android.App.Activity;

namespace StandIn
{
    public static partial class Device
    {
        static BlockingCollection<Action> _queue;
        static readonly List<(DateTime due, Action action)> _delayed = new List<(DateTime, Action)>();
        static Thread _uiThread;
        static int _busy;
        static int _httpInFlight;
        internal static readonly List<Exception> Crashes = new List<Exception>();

        public static Assembly AppAssembly { get; private set; }
        public static Application Application { get; private set; }
        public static string DataFolder { get; private set; }
        public static bool LargeScreen { get; private set; }
        public static bool NetworkOn { get; set; } = true;
        public static double Latitude { get; set; }
        public static double Longitude { get; set; }
        public static readonly List<string> Notices = new List<string>();
        internal static readonly Queue<string> Barcodes = new Queue<string>();
        internal static string NextFile;
        internal static event Action LocationChanged;

        /// <summary>Settings: MELBETRA_DEVICE_DATA (data folder), MELBETRA_DEVICE_SCREEN (phone|large),
        /// MELBETRA_DEVICE_LOCATION ("lat,lng"), MELBETRA_DEVICE_NETWORK (off: the device starts without a network).</summary>
        public static void Boot(Assembly app)
        {
            Shutdown();
            AppAssembly = app;
            DataFolder = Environment.GetEnvironmentVariable("MELBETRA_DEVICE_DATA") ?? System.IO.Path.Combine(System.IO.Path.GetTempPath(), "melbetra-device");
            System.IO.Directory.CreateDirectory(DataFolder);
            LargeScreen = Environment.GetEnvironmentVariable("MELBETRA_DEVICE_SCREEN") == "large";
            var location = (Environment.GetEnvironmentVariable("MELBETRA_DEVICE_LOCATION") ?? "41.8781,-87.6298").Split(',');
            Latitude = double.Parse(location[0], System.Globalization.CultureInfo.InvariantCulture);
            Longitude = double.Parse(location[1], System.Globalization.CultureInfo.InvariantCulture);
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = new System.Globalization.CultureInfo("en-US");
            NetworkOn = Environment.GetEnvironmentVariable("MELBETRA_DEVICE_NETWORK") != "off";
            Crashes.Clear(); Notices.Clear(); Barcodes.Clear(); NextFile = null; LocationChanged = null;
            Dialog.Showing.Clear(); Android.Support.Design.Widget.Snackbar.Showing.Clear();
            Resources.Load(app);
            Tasks.Clear();
            Permissions.Clear();
            _queue = new BlockingCollection<Action>();
            var queue = _queue;
            _uiThread = new Thread(() => Loop(queue)) { IsBackground = true, Name = "UI" };
            _uiThread.Start();
            ListenToHttp();
            Run(() =>
            {
                var appType = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null && typeof(Application).IsAssignableFrom(t)) ?? typeof(Application);
                Application = (Application)Activator.CreateInstance(appType);
                Application.Context = Application;
                Application.OnCreate();
                bool newToken = !System.IO.File.Exists(System.IO.Path.Combine(DataFolder, "push_token"));
                if (newToken && PushToken != null)
                    foreach (var service in app.GetTypes().Where(t => typeof(Firebase.Iid.FirebaseInstanceIdService).IsAssignableFrom(t) && !t.IsAbstract))
                        ((Firebase.Iid.FirebaseInstanceIdService)Activator.CreateInstance(service)).OnTokenRefresh();
                var launcher = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                Application.StartActivity(new Intent(Application, launcher));
            });
        }

        public static void Shutdown()
        {
            if (_queue == null) return;
            var queue = _queue;
            Post(() => queue.CompleteAdding());
            _uiThread.Join(5000);
            _queue = null;
            lock (_delayed) _delayed.Clear();
        }

        static void Loop(BlockingCollection<Action> queue)
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            while (true)
            {
                Action action;
                try
                {
                    if (!queue.TryTake(out action, 20))
                    {
                        if (queue.IsCompleted) return;
                        RunDueDelayed();
                        continue;
                    }
                }
                catch (InvalidOperationException) { return; }
                Interlocked.Increment(ref _busy);
                try { action(); }
                catch (Exception e) { lock (Crashes) Crashes.Add(e); }
                finally { Interlocked.Decrement(ref _busy); }
            }
        }

        static void RunDueDelayed()
        {
            List<Action> due;
            lock (_delayed)
            {
                due = _delayed.Where(d => d.due <= DateTime.UtcNow).Select(d => d.action).ToList();
                _delayed.RemoveAll(d => d.due <= DateTime.UtcNow);
            }
            foreach (var a in due) Post(a);
        }

        public static bool OnUiThread => Thread.CurrentThread == _uiThread;

        public static void Post(Action action, long delayMillis = 0)
        {
            if (delayMillis > 0) { lock (_delayed) _delayed.Add((DateTime.UtcNow.AddMilliseconds(delayMillis), action)); return; }
            try { _queue?.Add(action); } catch (InvalidOperationException) { }
        }

        /// <summary>Runs the action on the UI thread, waits for it, then for the app to be idle.</summary>
        public static void Run(Action action)
        {
            if (OnUiThread) { action(); return; }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                Post(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
                if (error != null) lock (Crashes) Crashes.Add(error);
            }
            WaitIdle(TimeSpan.FromSeconds(30));
        }

        /// <summary>The longest any wait for idle lasts; a test holding the server up may shorten it.</summary>
        public static TimeSpan IdleWait { get; set; } = TimeSpan.FromSeconds(30);

        /// <summary>Idle: nothing queued or running on the UI thread, no HTTP request open, no pool work
        /// pending, no delayed post due soon, for a quiet stretch.</summary>
        public static bool WaitIdle(TimeSpan max)
        {
            if (max > IdleWait) max = IdleWait;
            var watch = Stopwatch.StartNew();
            int quiet = 0;
            while (watch.Elapsed < max)
            {
                bool delayedSoon;
                lock (_delayed) delayedSoon = _delayed.Any(d => d.due <= DateTime.UtcNow.AddSeconds(2));
                bool idle = _queue != null && _queue.Count == 0 && Volatile.Read(ref _busy) == 0 && Volatile.Read(ref _httpInFlight) == 0
                    && ThreadPool.PendingWorkItemCount == 0 && !delayedSoon;
                quiet = idle ? quiet + 1 : 0;
                if (quiet >= 5) return true;
                Thread.Sleep(20);
            }
            return false;
        }

        static IDisposable _httpSubscription;
        static void ListenToHttp()
        {
            if (_httpSubscription != null) return;
            _httpSubscription = DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
            {
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    listener.Subscribe(new Observer<KeyValuePair<string, object>>(e =>
                    {
                        if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref _httpInFlight);
                        else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref _httpInFlight);
                    }), name => name.StartsWith("System.Net.Http.HttpRequestOut"));
            }));
        }

        class Observer<T> : IObserver<T>
        {
            readonly Action<T> _next;
            public Observer(Action<T> next) { _next = next; }
            public void OnCompleted() { }
            public void OnError(Exception error) { }
            public void OnNext(T value) => _next(value);
        }

        class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Device.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (OnUiThread) d(state);
                else { using (var done = new ManualResetEventSlim()) { Device.Post(() => { d(state); done.Set(); }); done.Wait(); } }
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        internal static void Notice(string text) { lock (Notices) Notices.Add(text); }

        internal static void SetLocation(double lat, double lng)
        {
            Latitude = lat; Longitude = lng;
            LocationChanged?.Invoke();
        }
    }

    /// <summary>Android's task of activities: the back stack.</summary>
    public static class Tasks
    {
        internal static readonly List<Activity> Stack = new List<Activity>();
        public static Activity Top => Stack.LastOrDefault(a => !a.IsFinishing);
        internal static void Clear() { Stack.Clear(); }
    }

    public static class Permissions
    {
        static readonly HashSet<string> _granted = new HashSet<string>();
        internal static void Clear() { lock (_granted) _granted.Clear(); }
        public static bool IsGranted(string permission) { lock (_granted) return _granted.Contains(permission); }
        public static void Grant(string permission) { lock (_granted) _granted.Add(permission); }
    }
}
