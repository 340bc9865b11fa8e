using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using MELBETRA.DROID;
using MELBETRA.PortableLibrary;
using MELBETRA.Server;
using Microsoft.AspNetCore.Builder;
using StandIn;

namespace MELBETRA.Tests
{
    /// <summary>The app on the stand-in device, from its launcher, against the stand-in server on one loopback port.</summary>
    public sealed class AppSession : IDisposable
    {
        static readonly int Port = FreePort();
        readonly WebApplication _server;
        readonly StringBuilder _notices = new StringBuilder();
        public readonly string DataFolder;

        static AppSession()
        {
            Environment.SetEnvironmentVariable("MELBETRA_MAPS_URL", "http://127.0.0.1:" + Port + "/maps/api/");
        }

        public AppSession(bool largeScreen = false, Action<Seed> seed = null)
        {
            (_server, Configuration.Settings.RootURL) = StandInServer.Start(Port);
            seed?.Invoke(StandInServer.Seed);
            DataFolder = Path.Combine(Path.GetTempPath(), "melbetra-test-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("MELBETRA_DEVICE_DATA", DataFolder);
            Environment.SetEnvironmentVariable("MELBETRA_DEVICE_SCREEN", largeScreen ? "large" : "phone");
            Boot();
        }

        public Seed Seed => StandInServer.Seed;

        /// <summary>Starts the app again on the same device (its data folder kept), as after a restart of the phone.</summary>
        public void Boot()
        {
            User.Instance.Logout();
            ForgetLocation();
            Device.Boot(typeof(App).Assembly);
            Device.WaitIdle(TimeSpan.FromSeconds(30));
        }

        /// <summary>A boot is a fresh process: the app's location singleton drops the client, the location and the listeners of
        /// the run before.</summary>
        static void ForgetLocation()
        {
            var fused = FusedLocationManager.Instance;
            fused.Disconnect();
            const BindingFlags field = BindingFlags.NonPublic | BindingFlags.Instance;
            typeof(FusedLocationManager).GetField("_lastKnownLocation", field).SetValue(fused, null);
            typeof(FusedLocationManager).GetField("LocationUpdated", field).SetValue(fused, (EventHandler<LocationUpdatedEventArgs>)delegate { });
        }

        /// <summary>Logs a client in from the start screen, past the first-time onboarding, to the client menu's Home.</summary>
        public string LoginAsClient(string userName = "dcole", string password = "orange42", bool saveLogin = false)
        {
            Do("tap client_LoginButton");
            Do("type client_login_username_editText " + userName);
            Do("type client_login_password_editText " + password);
            if (saveLogin) Do("tap client_login_save_login_credentials_checkBox");
            Do("tap client_login_login_button");
            if (WaitUntil(s => s.Contains("onboarding_DoneButton") || s.Contains("== Home =="), "the onboarding or Home").Contains("onboarding_DoneButton"))
                Do("tap onboarding_DoneButton");
            return WaitFor("== Home ==");
        }

        /// <summary>Logs in the customer of a seed agreement from the start screen, past the first-time onboarding, to the
        /// customer menu with the agreement's PPM details.</summary>
        public string LoginAsCustomer(string agreementNumber)
        {
            var agreement = Seed.Agreement(agreementNumber);
            var customer = Seed.Customers.Find(c => c.ID == agreement.Customer);
            var name = customer.FullName.Split(' ');
            Do("tap customer_DoneButton");
            Do("type customer_login_vin_editText " + agreement.Vin.Substring(agreement.Vin.Length - 8));
            Do("type customer_login_first_name_editText " + name[0]);
            Do("type customer_login_last_name_editText " + name[1]);
            Do("type customer_login_zip_code_editText " + customer.Zip);
            Do("tap customer_login_login_button");
            if (WaitUntil(s => s.Contains("onboarding_DoneButton") || s.Contains("agreementNumberTextView"), "the onboarding or the PPM details").Contains("onboarding_DoneButton"))
                Do("tap onboarding_DoneButton");
            return WaitFor("agreementNumberTextView: " + agreementNumber);
        }

        /// <summary>Runs the steps with the app pointed at a closed port, as when the network fails, then points it back at the server.</summary>
        public void Offline(Action steps)
        {
            var root = Configuration.Settings.RootURL;
            Configuration.Settings.RootURL = "http://127.0.0.1:" + FreePort();
            try { steps(); }
            finally { Configuration.Settings.RootURL = root; }
        }

        /// <summary>Runs the steps while the server holds its answers back, the device waiting briefly for idle meanwhile.</summary>
        public void WhileServerWaits(Action steps)
        {
            Device.IdleWait = TimeSpan.FromSeconds(1);
            try { lock (Seed) steps(); }
            finally { Device.IdleWait = TimeSpan.FromSeconds(30); }
        }

        /// <summary>Runs a device command and returns the screen after it.</summary>
        public string Do(string command)
        {
            _notices.Clear();
            return Keep(Device.Execute(command));
        }

        /// <summary>Waits (generously) until the screen, or what happened outside the app since the last command, shows every text.</summary>
        public string WaitFor(params string[] texts) =>
            WaitUntil(screen => Array.TrueForAll(texts, t => screen.Contains(t) || _notices.ToString().Contains(t)), "\"" + string.Join("\", \"", texts) + "\"");

        public string WaitUntil(Func<string, bool> done, string what)
        {
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (true)
            {
                var screen = Keep(Device.Screen());
                if (done(screen)) return screen;
                if (DateTime.UtcNow > deadline) throw new Xunit.Sdk.XunitException("Waited for " + what + " on:\n" + screen + _notices);
                Thread.Sleep(100);
            }
        }

        string Keep(string screen)
        {
            foreach (var line in screen.Split('\n'))
                if (line.StartsWith("* ") || line.StartsWith("!! ")) _notices.AppendLine(line);
            if (screen.Contains("!! crash")) throw new Xunit.Sdk.XunitException("The app crashed:\n" + screen);
            return screen;
        }

        public void Dispose()
        {
            Device.Shutdown();
            User.Instance.Logout();
            _server.DisposeAsync().AsTask().Wait();
            try { Directory.Delete(DataFolder, true); } catch (IOException) { }
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
