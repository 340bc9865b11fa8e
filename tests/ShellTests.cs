/*
 * Drives the app's start screen, client and customer logins, menus and Home through an AppSession,
 * mostly by sending text commands and asserting on the screen text each command returns. Each test
 * opens its own session in a using block, so the app and its data folder are disposed even when an
 * assertion fails. Some tests also change the session's seed data in the middle of a run, so that
 * the next Boot, foreground or login meets different server data. Capture runs a single app call
 * against a loopback socket to check the raw HTTP request, and ContentLength tells it when that
 * request has fully arrived.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using MELBETRA.DROID;
using MELBETRA.PortableLibrary;
using MELBETRA.Server;
using StandIn;
using Xunit;

namespace MELBETRA.Tests
{
    /// <summary>The start, both logins, both menus and Home, driven on the device from the launcher.</summary>
    public class ShellTests
    {
        /// <summary>
        /// Expected message texts, shared by several tests so the dialog wording is asserted the
        /// same way each time.
        /// </summary>
        const string InvalidLogin = "Either the user name or password you entered was invalid";
        const string MandatoryUpdate = "A mandatory update is required.";

        /// <summary>
        /// Fills the customer form from the start screen and returns the screen text after the
        /// login tap. The default arguments match the seeded customer that other tests expect to
        /// verify, and a caller overrides a single field to force a mismatch.
        /// </summary>
        static string LoginAsCustomer(AppSession app, string lastEightVin = "G7010197", string firstName = "Olivia", string lastName = "Nguyen", string zip = "62701")
        {
            app.Do("tap customer_DoneButton");
            app.Do("type customer_login_vin_editText " + lastEightVin);
            app.Do("type customer_login_first_name_editText " + firstName);
            app.Do("type customer_login_last_name_editText " + lastName);
            app.Do("type customer_login_zip_code_editText " + zip);
            return app.Do("tap customer_login_login_button");
        }

        [Fact]
        public void StartWithNoSavedCredentialsOpensTheStartScreen()
        {
            using (var app = new AppSession())
            {
                // WaitFor is given both start buttons, so the test goes on only once the whole
                // start screen has rendered.
                var start = app.WaitFor("client_LoginButton: (CLIENT LOGIN)", "customer_DoneButton: (CUSTOMER LOGIN)");
                Assert.DoesNotContain("-- dialog", start);
                Assert.False(User.Instance.IsLoggedIn);
                // Back from the start screen leaves no activity, which shows it is the root of the
                // task.
                Assert.Contains("(no activity)", app.Do("back"));
            }
        }

        [Fact]
        public void StartBelowTheLowestVersionShowsAnUpdateAlertThatOnlyOpensTheStore()
        {
            // The seed callback raises the lowest allowed version above the installed one before
            // the app starts, so the launcher's check fails.
            using (var app = new AppSession(seed: s => s.LowestAppVersion = "9.0"))
            {
                Assert.Contains("[positive: UPDATE]", app.WaitFor("-- dialog: Update Available --"));
                // Pressing UPDATE leaves the dialog showing, so the user cannot get past it into
                // the app.
                Assert.Contains("-- dialog: Update Available --", app.Do("button positive"));
                app.WaitFor("opened outside the app: android.intent.action.VIEW market://details?id=com.melbetra.droid");
                Assert.Contains("-- dialog: Update Available --", app.Do("back"));
            }
        }

        [Fact]
        public void StartWithoutNetworkShowsTheConnectionAlert()
        {
            // The variable is set before the session starts so the device reports no network from
            // launch, and the finally clears it so later tests start online.
            Environment.SetEnvironmentVariable("MELBETRA_DEVICE_NETWORK", "off");
            try
            {
                using (var app = new AppSession())
                {
                    Assert.Contains("[negative: OK] [neutral: SETTINGS]", app.WaitFor("-- dialog: No Internet Connection --"));
                    app.Do("button neutral");
                    app.WaitFor("opened outside the app: android.settings.SETTINGS");
                    // Choosing SETTINGS also dismisses the alert.
                    Assert.DoesNotContain("-- dialog", app.Do("screen"));
                }
            }
            finally { Environment.SetEnvironmentVariable("MELBETRA_DEVICE_NETWORK", null); }
        }

        [Fact]
        public void ContactSupportCallsTheChosenNumberOnceCallPhoneIsGrantedAndVisitWebsiteOpensTheSite()
        {
            using (var app = new AppSession())
            {
                var support = app.Do("tap contactSupportButton");
                Assert.Contains("Claims Assistance : 1-800-555-0101", support);
                Assert.Contains("Pre-Authorization : 1-800-555-0102", support);
                Assert.Contains("General Help : 1-800-555-0103", support);
                // The first tap on the second entry (index 1) only brings up the CALL_PHONE
                // permission prompt and places no call.
                Assert.Contains("CALL_PHONE", app.Do("item phone_numbers_ListView 1"));
                // Granting the permission alone does not dial, so the entry is tapped again before
                // the CALL intent is expected.
                app.Do("button positive");
                app.Do("item phone_numbers_ListView 1");
                app.WaitFor("opened outside the app: android.intent.action.CALL tel:1-800-555-0102");
                // Closes the support dialog so the website button underneath can be tapped.
                app.Do("button negative");
                app.Do("tap visitWebsiteButton");
                app.WaitFor("opened outside the app: android.intent.action.VIEW https://www.warrantyservices.example");
            }
        }

        [Fact]
        public void ClientLoginRefusesWrongOrEmptyDetailsThenReachesHomeWithACardPerArea()
        {
            using (var app = new AppSession())
            {
                app.Do("tap client_LoginButton");
                // An empty form is turned away with a dialog before any credentials are checked.
                Assert.Contains("-- dialog: Access Denied --", app.Do("tap client_login_login_button"));
                app.Do("button neutral");
                app.Do("type client_login_username_editText dcole");
                app.Do("type client_login_password_editText wrong");
                Assert.Contains(InvalidLogin, app.Do("tap client_login_login_button"));
                app.Do("button neutral");
                // Back from the login form returns to the start screen, and the next line checks
                // that the form is gone and not just covered.
                Assert.Contains("client_LoginButton", app.Do("back"));
                Assert.DoesNotContain("client_login_login_button", app.Do("screen"));

                app.Do("tap client_LoginButton");
                app.Do("type client_login_username_editText dcole");
                app.Do("type client_login_password_editText orange42");
                app.Do("tap client_login_login_button");
                // A successful client login goes through the Welcome screen before Home.
                app.WaitFor("== Welcome ==", "onboarding_DoneButton");
                app.Do("tap onboarding_DoneButton");
                var home = app.WaitFor("== Home ==");
                Assert.Contains("Claims Desktop", home);
                Assert.Contains("PPM Desktop", home);
                Assert.Contains("Dashboard", home);
            }
        }

        /// <summary>Answers the one request that the call makes, on a loopback port, with an error, and returns its head and body.</summary>
        static string Capture(Action call)
        {
            // Port 0 makes the OS choose a free port, and the chosen port is read back from
            // LocalEndpoint.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // The previous root URL is kept so the finally can restore it, because
            // Configuration.Settings is shared by every later call in the process.
            var root = Configuration.Settings.RootURL;
            Configuration.Settings.RootURL = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
            try
            {
                // The call runs on another task because AcceptTcpClient blocks until the app
                // connects.
                var running = Task.Run(call);
                using (var client = listener.AcceptTcpClient())
                {
                    var stream = client.GetStream();
                    var buffer = new byte[4096];
                    var request = "";
                    // Reading goes on until the blank line ending the headers has arrived and the
                    // body holds at least Content-Length characters. For example, if the head ends
                    // at index 100, the body starts at 104; a 120-character request then holds 16
                    // body characters, so with Content-Length 32 the loop reads again. ASCII
                    // decoding keeps the character counts equal to byte counts.
                    while (!request.Contains("\r\n\r\n") || request.Length - request.IndexOf("\r\n\r\n") - 4 < ContentLength(request))
                        request += Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
                    // The error reply has an empty body and closes the connection, so the app's
                    // request fails and comes back quickly.
                    stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 500 Internal Server Error\r\nContent-Length: 0\r\nConnection: close\r\n\r\n"));
                    // Waits up to 30 seconds for the call to finish and ignores the exception it
                    // may throw on the error reply. The caller then sees the request text whatever
                    // the outcome.
                    try { running.Wait(TimeSpan.FromSeconds(30)); } catch (AggregateException) { }
                    return request;
                }
            }
            finally { Configuration.Settings.RootURL = root; listener.Stop(); }
        }

        static int ContentLength(string request)
        {
            // The pattern is case-insensitive and anchored at a line start, so any header casing
            // matches. With no header it returns 0, and a request without a body is complete as
            // soon as its headers end.
            var length = Regex.Match(request, @"(?im)^content-length: *(\d+)");
            return length.Success ? int.Parse(length.Groups[1].Value) : 0;
        }

        [Fact]
        public void TheClientsPasswordGoesInTheRequestsBodyNotInItsUrl()
        {
            using (var app = new AppSession())
            {
                app.Do("tap client_LoginButton");
                app.Do("type client_login_username_editText dcole");
                app.Do("type client_login_password_editText orange42");
                // Splitting at the first blank line gives the request line and headers in [0] and
                // the form body in [1].
                var login = Capture(() => app.Do("tap client_login_login_button")).Split("\r\n\r\n");
                Assert.StartsWith("POST /WebServices/eBusiness/eBusinessService.asmx/AuthenticateMobileLogin HTTP", login[0]);
                Assert.Contains("userName=dcole&password=orange42", login[1]);
                // The 500 reply from Capture reaches the user as a Connection Error dialog.
                Assert.Contains("-- dialog: Connection Error --", app.WaitFor("-- dialog"));

                // Logs in directly on the shared User, so the broker has credentials to send
                // without going through the form.
                User.Instance.Login(new UserAccess { Profile = new Profile { UserName = "dcole", UserPassword = "orange42" } });
                var facts = Capture(() => new DashboardBroker().GetContractQuickFacts()).Split("\r\n\r\n");
                Assert.StartsWith("POST /WebServices/Dashboard/DashboardService.asmx/GetContractQuickFacts_Ver2 HTTP", facts[0]);
                // The head includes the URL, so this checks that the password appears only in the
                // body.
                Assert.DoesNotContain("orange42", facts[0]);
                Assert.EndsWith("UserName=dcole&Password=orange42", facts[1]);
            }
        }

        [Fact]
        public void HomeShowsOnlyTheCardsOfTheUsersAccess()
        {
            // The seed callback removes the PPM access flag from that account before the app
            // starts.
            using (var app = new AppSession(seed: s => s.Users.First(u => u.UserName == "lpark").PPMDesktop = false))
            {
                var home = app.LoginAsClient("lpark", "maple17");
                Assert.Contains("Claims Desktop", home);
                Assert.DoesNotContain("PPM Desktop", home);
                Assert.Contains("Dashboard", home);
                // The drawer follows the same access flags as the Home cards.
                Assert.DoesNotContain("nav_ppm_desktop", app.Do("tap toolbar"));
            }
        }

        [Fact]
        public void SavedLoginLogsInByItselfOnTheNextStartAndUntickingDeletesIt()
        {
            using (var app = new AppSession())
            {
                // Boot restarts the app, and the saved login alone has to reach Home without the
                // form being filled in.
                app.LoginAsClient(saveLogin: true);
                app.Boot();
                app.WaitFor("== Home ==");
                // Back from an auto-login Home lands on the start screen, whose login form then
                // shows the saved values, with the password masked.
                Assert.Contains("client_LoginButton", app.Do("back"));
                var form = app.Do("tap client_LoginButton");
                Assert.Contains("client_login_username_editText: [dcole]", form);
                Assert.Contains("client_login_password_editText: [********]", form);
                Assert.Contains("[x] Save Login", form);

                // Unticking the box before logging in removes the saved credentials. The restart
                // below then stops on the start screen, and the form shows its empty placeholder.
                app.Do("tap client_login_save_login_credentials_checkBox");
                app.Do("tap client_login_login_button");
                app.WaitFor("== Home ==");
                app.Boot();
                Assert.Contains("client_LoginButton", app.WaitFor("customer_DoneButton"));
                Assert.Contains("client_login_username_editText: [_User Name_]", app.Do("tap client_LoginButton"));
            }
        }

        [Fact]
        public void DownloadUserGuideSavesThePdfAndOffersItToAViewer()
        {
            using (var app = new AppSession())
            {
                app.Do("tap client_LoginButton");
                app.Do("tap client_login_download_user_guide_button");
                app.WaitFor("android.intent.action.CHOOSER", "android.intent.action.VIEW content://com.melbetra.droid.fileprovider/files/userguide.pdf application/pdf",
                    "android.intent.extra.TITLE=Open With");
                // The saved file must match the seeded guide byte for byte.
                Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "seed", app.Seed.UserGuide)),
                    File.ReadAllBytes(Path.Combine(app.DataFolder, "files", "userguide.pdf")));
            }
        }

        [Fact]
        public void HomeCardSwitchesTheDrawerAndLogOutReturnsToTheStartScreen()
        {
            using (var app = new AppSession())
            {
                app.LoginAsClient();
                app.Do("item home_list 0");
                // The Claims Desktop screen is awaited first. The drawer opened after it must show
                // the Claims Desktop entry, and the two texts are joined so one assertion covers
                // both.
                Assert.Contains("nav_claims_desktop:[Claims Desktop]", app.WaitFor("== Claims Desktop ==") + app.Do("tap MainToolBar"));
                Assert.Contains("client_LoginButton", app.Do("tap nav_log_out"));
                // Logging out clears the shared User, and the start screen is then the task's only
                // activity.
                Assert.False(User.Instance.IsLoggedIn);
                Assert.Contains("(no activity)", app.Do("back"));
            }
        }

        [Fact]
        public void CustomerDetailsThatFailToLoadSaySoAndStopLoading()
        {
            using (var app = new AppSession())
            {
                LoginAsCustomer(app);
                // Only the tap that loads customer details runs without network. The name filled
                // in during login is still shown under the Connection Error dialog.
                app.Offline(() => app.Do("tap onboarding_DoneButton"));
                Assert.Contains("agreementCustomerNameTextView: Olivia Nguyen", app.WaitFor("-- dialog: Connection Error --"));
            }
        }

        [Fact]
        public void CustomerLoginRefusesWrongDetailsThenOpensTheMenuAndLogsInByItselfNextTimeUntilLoggedOut()
        {
            using (var app = new AppSession())
            {
                // A wrong zip fails verification with a dialog, and the session stays on the login
                // form.
                Assert.Contains("-- dialog: Verification Failed --", LoginAsCustomer(app, zip: "00000"));
                app.Do("button neutral");
                app.Do("back");
                Assert.Contains("onboarding_DoneButton", LoginAsCustomer(app));
                app.Do("tap onboarding_DoneButton");
                Assert.Contains("agreementNumberTextView: MP200100", app.WaitFor("== Olivia Nguyen ==", "MP200100"));
                app.Boot();
                app.WaitFor("== Olivia Nguyen ==", "MP200100");
                // Back from the customer menu shows the start screen but keeps the saved customer
                // login, so the next Boot logs in again.
                Assert.Contains("customer_DoneButton", app.Do("back"));
                app.Boot();
                // Logging out from the menu returns to the start screen and deletes the saved
                // customer login. The later Boot and the null load both confirm this.
                Assert.Contains("customer_DoneButton", app.WaitFor("== Olivia Nguyen ==") + app.Do("menu customerMenu_logout"));
                app.Boot();
                Assert.Contains("customer_DoneButton", app.Do("screen"));
                Assert.Null(SharedPreferencesManager.LoadCustomerLoginCredentials(Device.Application));
            }
        }

        [Fact]
        public void PushTokenIsRegisteredOnStartAndLinkedToTheUserAfterLogin()
        {
            using (var app = new AppSession())
            {
                // The push token is read from the app's data folder, so the matching device record
                // can be found on the seeded server.
                var token = File.ReadAllText(Path.Combine(app.DataFolder, "push_token"));
                // Reads under a lock on the seed, since the device record is updated while the
                // test polls it.
                SeedDevice Record() { lock (app.Seed) return app.Seed.PushDevices.Single(d => d.Token == token); }
                Assert.Equal("com.melbetra.droid", Record().PackageName);
                Assert.Null(Record().UserName);
                // The device ID stored on the phone must equal the one the server issued at
                // registration.
                Assert.Equal(Record().ID, ((App)Device.Application).LoadPushDeviceCredentials().Item1);

                app.LoginAsClient();
                // Linking happens after login without blocking the screen, so the test polls
                // instead of asserting at once.
                app.WaitUntil(_ => Record().UserName == "dcole", "the device linked to dcole");
                app.Do("tap toolbar");
                app.Do("tap nav_log_out");
                LoginAsCustomer(app);
                app.Do("tap onboarding_DoneButton");
                // A customer login links the device by login ID and clears the client user name
                // that was linked before.
                app.WaitUntil(_ => Record().LoginID != 0 && Record().UserName == null, "the device linked to the customer's login");
                Assert.Equal(User.Instance.LoginID, Record().LoginID);
            }
        }

        [Fact]
        public void BackFromTheBackgroundChecksTheNetworkAndTheAppVersion()
        {
            using (var app = new AppSession())
            {
                app.LoginAsClient();
                app.Do("background");
                app.Do("network off");
                // Coming back to the foreground checks the network again and shows the alert.
                Assert.Contains("-- dialog: No Internet Connection --", app.Do("foreground"));
                app.Do("button negative");
                app.Do("network on");
                app.Do("background");
                Assert.DoesNotContain("-- dialog", app.Do("foreground"));
                // The version is raised while the app is running, so only the foreground check can
                // find it. The alert then appears over Home.
                app.Seed.LowestAppVersion = "9.0";
                app.Do("background");
                app.Do("foreground");
                Assert.Contains("== Home ==", app.WaitFor("-- dialog: Update Available --"));
            }
        }

        [Fact]
        public void LoginBranchesFollowTheAccessFlagsOnTheFormAndInAutoLogin()
        {
            using (var app = new AppSession())
            {
                app.Do("tap client_LoginButton");
                app.Do("type client_login_username_editText sortiz");
                app.Do("type client_login_password_editText river08");
                // This seeded account is refused with the same invalid-login text even though its
                // credentials are seeded.
                Assert.Contains(InvalidLogin, app.Do("tap client_login_login_button"));
                app.Do("button neutral");
                app.Do("back");
                // Saves a working client login, so the Boot below tries it automatically.
                app.LoginAsClient(saveLogin: true);

                // Access is removed after the credentials were saved, so auto-login now meets a
                // refusal and shows Access Denied.
                app.Seed.Users.First(u => u.UserName == "dcole").MobileLogin = false;
                app.Boot();
                Assert.Contains(InvalidLogin, app.WaitFor("-- dialog: Access Denied --"));
                app.Do("button neutral");

                app.Seed.Users.First(u => u.UserName == "dcole").MobileLogin = true;
                // The mobile flag is restored so the version is the only remaining cause. A form
                // login then reports the mandatory update.
                app.Seed.LowestAppVersion = "9.0";
                app.Do("tap client_LoginButton");
                Assert.Contains(MandatoryUpdate, app.Do("tap client_login_login_button"));
                app.Do("button neutral");
                app.Do("back");
                // The launcher's own version check comes first, so auto-login meets an old version only when the server changes in between.
                Device.Run(() => ((App)Device.Application).AutoLogin(Tasks.Top));
                // Auto-login reports the old version in an Access Denied dialog and leaves no one
                // logged in.
                Assert.Contains(MandatoryUpdate, app.WaitFor("-- dialog: Access Denied --"));
                Assert.False(User.Instance.IsLoggedIn);
            }
        }

        [Fact]
        public void SavedCustomerWhoNoLongerMatchesGetsVerificationFailedAndClientCredentialsWin()
        {
            using (var app = new AppSession())
            {
                LoginAsCustomer(app);
                app.Do("tap onboarding_DoneButton");
                // Client credentials are saved while the customer ones stay in place, and reaching
                // Home on Boot shows that the client login takes precedence.
                SharedPreferencesManager.SaveClientLoginCredentials(Device.Application, "dcole", "orange42");
                app.Boot();
                app.WaitFor("== Home ==");
                app.Do("tap toolbar");
                app.Do("tap nav_log_out");
                // Deleting the client credentials leaves only the customer login for the next
                // Boot.
                SharedPreferencesManager.DeleteClientLoginCredentials(Device.Application);

                // Changing the seeded zip makes the saved customer details stop matching, so
                // auto-login fails verification.
                app.Seed.Customers.First(c => c.FullName == "Olivia Nguyen").Zip = "62702";
                app.Boot();
                Assert.Contains("We could not verify your information.", app.WaitFor("-- dialog: Verification Failed --"));
            }
        }

        [Fact]
        public void CredentialsAreNullUntilSavedAndGoneWhenDeleted()
        {
            using (var app = new AppSession())
            {
                var context = Device.Application;
                // Both loads return null before anything is saved, and again after each delete,
                // rather than empty values.
                Assert.Null(SharedPreferencesManager.LoadClientLoginCredentials(context));
                Assert.Null(SharedPreferencesManager.LoadCustomerLoginCredentials(context));
                SharedPreferencesManager.SaveClientLoginCredentials(context, "dcole", "orange42");
                // The last customer field is saved as an empty string and loaded back unchanged in
                // the tuple.
                SharedPreferencesManager.SaveCustomerLoginCredentials(context, "G7010197", "Olivia", "Nguyen", "62701", "");
                Assert.Equal(Tuple.Create("dcole", "orange42"), SharedPreferencesManager.LoadClientLoginCredentials(context));
                Assert.Equal(Tuple.Create("G7010197", "Olivia", "Nguyen", "62701", ""), SharedPreferencesManager.LoadCustomerLoginCredentials(context));
                SharedPreferencesManager.DeleteClientLoginCredentials(context);
                SharedPreferencesManager.DeleteCustomerLoginCredentials(context);
                Assert.Null(SharedPreferencesManager.LoadClientLoginCredentials(context));
                Assert.Null(SharedPreferencesManager.LoadCustomerLoginCredentials(context));
            }
        }
    }
}
