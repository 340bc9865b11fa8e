/*
 * End-to-end tests drive the customer side of the app through an AppSession. Each test sends text
 * device commands with Do and asserts on substrings of the textual screen rendering that comes
 * back. Every test builds its own session, sometimes editing seed data first, logs in with an
 * agreement number and walks one flow: the details summary and service tabs, card registration by
 * typing or scanning, the card pass and its back, the wallet save link, My Dealership, and the
 * locator with its radius filter and searches. Expected values are read from app.Seed rather than
 * written out. Distances from StandInServer.Miles predict which dealerships should be listed and
 * in what order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using MELBETRA.Server;
using Xunit;

namespace MELBETRA.Tests
{
    public class CustomerTests
    {
        /// <summary>
        /// Coordinates and the one-decimal distance are formatted with the invariant culture, so
        /// the expected strings always use a dot as the decimal separator, whatever culture the
        /// tests run under.
        /// </summary>
        static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

        /// <summary>
        /// Splits a digit string into the screen's phone format. For example, "2175550100" becomes
        /// "(217)-555-0100". A string shorter than six characters makes Substring throw.
        /// </summary>
        static string Phone(string p) => $"({p.Substring(0, 3)})-{p.Substring(3, 3)}-{p.Substring(6)}";

        /// <summary>
        /// Uses the current culture's short date pattern, so these expectations follow the culture
        /// of the machine running the tests.
        /// </summary>
        static string Date(int daysAgo) => Seed.Day(daysAgo).ToShortDateString();

        /// <summary>
        /// Joins latitude and longitude with a separator. The default space suits the "location"
        /// command, while "," matches the map, map-pan and directions texts. For example, At(39.8,
        /// -89.6, ",") gives "39.8,-89.6".
        /// </summary>
        static string At(double lat, double lng, string between = " ") => string.Format(Invariant, "{0}{1}{2}", lat, between, lng);

        /// <summary>
        /// First throws InvalidOperationException if no seed place has that city, so a missing city
        /// fails the test immediately.
        /// </summary>
        static SeedPlace Place(AppSession app, string city) => app.Seed.Places.First(p => p.City == city);

        /// <summary>The seed's dealerships within the radius of a point, nearest first.</summary>
        static List<string> Near(AppSession app, double lat, double lng, int miles) =>
            app.Seed.Dealerships.Select(d => (d.Name, Miles: StandInServer.Miles(lat, lng, d.Lat, d.Lng))).Where(x => x.Miles <= miles).OrderBy(x => x.Miles).Select(x => x.Name).ToList();

        /// <summary>
        /// Captures the rest of each name line, because "." stops at the newline, then trims it,
        /// keeping screen order. Callers compare the result with Assert.Equal, so both order and
        /// count matter.
        /// </summary>
        static List<string> Rows(string screen) =>
            Regex.Matches(screen, "dealershipLocatorItem_nameTextView: (.*)").Select(m => m.Groups[1].Value.Trim()).ToList();

        /// <summary>
        /// The lazy group stops either before an optional " - address" suffix or before the
        /// required " @". So "marker 0: Name - Street @…" yields "Name", and "marker 3: 62701 @…"
        /// yields "62701". A marker with an empty label yields "". Marker lines without " @" are
        /// not matched at all.
        /// </summary>
        static List<string> Markers(string screen) =>
            Regex.Matches(screen, @"marker \d+: (.*?)(?: - .*)? @").Select(m => m.Groups[1].Value).ToList();

        /// <summary>Runs a device command and waits for the screen to show the texts.</summary>
        static string Step(AppSession app, string command, params string[] texts)
        {
            app.Do(command);
            // Returns the screen from WaitFor rather than from Do, because the texts may appear
            // only after the command's immediate response.
            return app.WaitFor(texts);
        }

        /// <summary>Opens the locator from the customer menu with the device at a point, allowing location.</summary>
        static string OpenLocator(AppSession app, double lat, double lng)
        {
            // The location is set before the screen opens, so the first list is computed around
            // this point.
            app.Do("location " + At(lat, lng));
            // Opening the locator first raises a prompt asking for both location permissions.
            Step(app, "menu customerMenu_locator", "Allow the app: ACCESS_FINE_LOCATION, ACCESS_COARSE_LOCATION?");
            app.Do("button positive");
            // Waits until the "Updating..." snackbar has gone and "#0" is present. This way the
            // returned screen holds a finished list, not one that is still loading.
            return app.WaitUntil(s => !s.Contains("snackbar: Updating...") && s.Contains("#0"), "the locator's list");
        }

        /// <summary>The dealer's phone and the vehicle, on the card's face.</summary>
        static void AssertCardFace(AppSession app, SeedAgreement a, string screen) => Assert.Contains(
            $"customerPPMDealerinformdealershipNumberTextView: {Phone(app.Seed.Dealership(a.Dealer).Phone)}\n  Year\n  customerPPMDealerinformYearTextView: {a.Year}\n  Make\n" +
            $"  customerPPMDealerinformMakeTextView: {a.Make}\n  Model\n  customerPPMDealerinformModelTextView: {a.Model}", screen);

        /// <summary>Calls the dealership (allowing the phone) and asks for directions to it, with the buttons named ID_callButton
        /// and ID_directionsButton.</summary>
        static void CallAndDirections(AppSession app, string id, SeedDealership d)
        {
            // Tapping call first asks for the CALL_PHONE permission.
            Step(app, $"tap {id}_callButton", "Allow the app: CALL_PHONE?");
            // After the grant, a confirmation shows the formatted number.
            Step(app, "button positive", $"Call {Phone(d.Phone)}?");
            // Confirming launches an external CALL intent carrying the raw, unformatted digits.
            Step(app, "button positive", "opened outside the app: android.intent.action.CALL tel:" + d.Phone);
            // Directions open an external VIEW intent whose destination is the dealership's
            // latitude and longitude joined by a comma.
            Step(app, $"tap {id}_directionsButton", "opened outside the app: android.intent.action.VIEW http://maps.google.com/maps?daddr=" + At(d.Lat, d.Lng, ","));
        }

        /// <summary>
        /// Checks the details summary, the plan's delayed-start disclaimer, per-service counts on
        /// the AVAILABLE tab, and every redemption plus the totals on the REDEMPTIONS tab.
        /// </summary>
        [Fact]
        public void CustomerMenuShowsThePpmDetailsWithTheDelayedStartAndTheHistoryTabs()
        {
            // A service contract on the same car, listed first, is not the customer's agreement here.
            using (var app = new AppSession(seed: s => s.Agreements.Insert(0, new SeedAgreement
                { Number = "WF100999", Customer = s.Agreement("MP200119").Customer, Dealer = s.Agreement("MP200119").Dealer, Product = 1, Vin = s.Agreement("MP200119").Vin })))
            {
                var a = app.Seed.Agreement("MP200119");
                var product = app.Seed.Product(a);
                // Ordered with the largest DaysAgo first, that is, oldest first. Each entry below
                // is checked by containment.
                var redemptions = app.Seed.Redemptions.Where(r => r.Agreement == a.Number).OrderByDescending(r => r.DaysAgo).ToList();
                var details = app.LoginAsCustomer(a.Number);
                Assert.Contains("== Hazel Snow ==", details);
                Assert.Contains("agreementPlanTextView: " + product.Name, details);
                Assert.Contains("agreementPlanTypeTextView: " + product.PlanType, details);
                // MFGTerm / 12 is integer division from months to whole years, so 36 gives 3 and
                // 30 gives 2. MFGMiles:N0 adds group separators in the current culture, so 36000
                // becomes "36,000" under en-US.
                Assert.Contains($"disclaimer_TextView: *Program benefits begin {product.MFGTerm / 12} years from the agreement purchase date or when the vehicle's odometer reaches {product.MFGMiles:N0} miles", details);
                // Brackets mark the selected tab, which starts as AVAILABLE.
                Assert.Contains("ppmHistoryTabLayout: [AVAILABLE]  REDEMPTIONS", details);
                foreach (var service in product.Services)
                {
                    // Redemptions are counted by service name. A plan with 4 services and 1
                    // matching redemption shows Redeemed 1 and Available 3. Every service shares
                    // the agreement's single expiration date.
                    int used = redemptions.Count(r => r.Service == service.Name);
                    Assert.Contains($"ppmServiceDescriptionTextView: {service.Name}\n    ppmExpirationDateTextView: Expr: {app.Seed.Expiration(a).ToShortDateString()}\n    ppmPlanServicesTextView: Plan Services: {service.Count}\n    ppmQuantityRedeemedTextView: Quantity Redeemed: {used}\n    ppmServicesAvailableTextView: Services Available: {service.Count - used}", details);
                }

                // Tab index 1 selects REDEMPTIONS.
                var history = app.Do("tab ppmHistoryTabLayout 1");
                Assert.Contains("ppmHistoryTabLayout: AVAILABLE  [REDEMPTIONS]", history);
                foreach (var r in redemptions)
                    Assert.Contains($"ppmServiceDescriptionTextView: {r.Service}\n    ppmClaimDateTextView: Claim Date: {Date(r.DaysAgo)}\n    ppmDateUsedTextView: Date Used: {Date(r.DaysAgo)}\n    ppmMileageTextView: {r.Mileage:N0} mi.\n    ppmRONumberTextView: RO #: {r.Ro}", history);
                // The total counts every redemption of this agreement across all services.
                Assert.Contains("ppmTotalRedemptionsTextView: Total: " + redemptions.Count, history);
                // Last Redeemed is the smallest DaysAgo, the most recent claim. Min throws if the
                // agreement has no redemptions, so the seed must give it at least one.
                Assert.Contains("ppmLastRedeemedTextView: Last Redeemed: " + Date(redemptions.Min(r => r.DaysAgo)), history);
            }
        }

        /// <summary>
        /// An agreement without a card is prompted to register right after login. Menu actions are
        /// blocked while the prompt shows, and choosing yes opens the card screen.
        /// </summary>
        [Fact]
        public void AnUnregisteredCardIsPromptedForAndYesOpensMyMaintenanceCard()
        {
            using (var app = new AppSession())
            {
                var a = app.Seed.Agreement("DC200102");
                app.LoginAsCustomer(a.Number);
                Assert.Contains("-- dialog: Prepaid Maintenance Card Unregistered --", app.WaitFor("Would you like to register your maintenance card now?"));
                // While a dialog is up, menu commands are refused with a "?" response instead of
                // acting.
                Assert.Contains("? a dialog is showing", app.Do("menu customerMenu_locator"));
                // The menu item is not a view on the screen, so tapping it is refused too.
                Assert.Contains("? no view customerMenu_locator", app.Do("tap customerMenu_locator"));
                // The positive button lands on the card screen, which offers typing the number.
                var card = Step(app, "button positive", "== My Maintenance Card ==", "customerProductdetailsenterButton: (ENTER CARD NUMBER)");
                AssertCardFace(app, a, card);
                Assert.Contains("customerProductdetailsscanButton: (SCAN CARD)", card);
            }
        }

        [Fact]
        public void TypingTheCardNumberTwiceRegistersIt()
        {
            using (var app = new AppSession())
            {
                app.LoginAsCustomer("DC200102");
                app.WaitFor("Prepaid Maintenance Card Unregistered");
                // The negative button dismisses the prompt without opening any other dialog.
                Assert.DoesNotContain("-- dialog", app.Do("button negative"));
                Step(app, "menu customerMenu_maintenanceCard", "customerProductdetailsenterButton");
                Assert.Contains("-- dialog: Registration --", app.Do("tap customerProductdetailsenterButton"));
                // With only the first field filled, REGISTER is shown as disabled.
                Assert.Contains("[positive: REGISTER (disabled)]", app.Do("type cardNumberTextInputEditText 7009"));
                // Pressing it anyway leaves the Registration dialog open.
                Assert.Contains("-- dialog: Registration --", app.Do("button positive"));
                app.Do("type confirmCardNumberTextInputEditText 7008");
                var mismatch = app.Do("button positive");
                // Differing numbers raise an error dialog and also put an error on the confirm
                // field itself.
                Assert.Contains("-- dialog: Card Numbers Do Not Match --", mismatch);
                Assert.Contains("confirmCardNumberTextInputEditText: [7008] ! Card Numbers Do Not Match", mismatch);

                // Only the confirm field is retyped. The first field keeps 7009 from before the
                // mismatch.
                app.Do("type confirmCardNumberTextInputEditText 7009");
                var pass = Step(app, "button positive", "toast: Registration Successful", "ppmBarcodeTextView: 7009");
                Assert.Contains("QRBarcode 7009", pass);
                // The new card is written into app.Seed, so the registration is checked beyond the
                // screen.
                Assert.Equal("7009", app.Seed.Agreement("DC200102").Card);

                app.Do("back");
                // Returning to the details no longer brings up the unregistered prompt.
                Assert.DoesNotContain("Unregistered", app.WaitFor("== Quinn Ellis ==", "agreementNumberTextView: DC200102"));
            }
        }

        [Fact]
        public void ScanningTheCardRegistersItAndTheMenuThenKnowsIt()
        {
            using (var app = new AppSession())
            {
                app.LoginAsCustomer("MP200107");
                app.WaitFor("Prepaid Maintenance Card Unregistered");
                Step(app, "button positive", "customerProductdetailsscanButton");
                Assert.Contains("== Scan Barcode ==", app.Do("tap customerProductdetailsscanButton"));
                // A scanned value registers at once, with no confirmation step, and opens the card
                // screen showing the barcode.
                var pass = Step(app, "camera 7001000000200107", "toast: Registration Successful", "== My Maintenance Card ==", "ppmBarcodeTextView: 7001000000200107");
                Assert.Contains("QRBarcode 7001000000200107", pass);
                Assert.Equal("7001000000200107", app.Seed.Agreement("MP200107").Card);

                app.Do("back");
                Assert.DoesNotContain("Unregistered", app.WaitFor("== Vera Novak ==", "agreementNumberTextView: MP200107"));
                // Reopening the card from the menu goes straight to the pass, because a card now
                // exists.
                app.Do("menu customerMenu_maintenanceCard");
                Assert.Contains("QRBarcode 7001000000200107", app.WaitFor("ppmBarcodeTextView: 7001000000200107"));
            }
        }

        [Fact]
        public void ThePassShowsTheCardAndItsBackContactsSupportAndCallsTheDealership()
        {
            using (var app = new AppSession())
            {
                var a = app.Seed.Agreement("MP200101");
                var phone = app.Seed.Dealership(a.Dealer).Phone;
                app.LoginAsCustomer(a.Number);
                var pass = Step(app, "menu customerMenu_maintenanceCard", "ppmBarcodeTextView: " + a.Card);
                AssertCardFace(app, a, pass);
                Assert.Contains("QRBarcode " + a.Card, pass);

                // The image button flips the card to its back, which drops the barcode and lists
                // three rows.
                var back = app.Do("tap customerPPMDealerinformationImageButton");
                Assert.DoesNotContain("ppmBarcodeTextView", back);
                Assert.Contains("title_TextView: Card Number\n    detail_TextView: " + a.Card, back);
                Assert.Contains("title_TextView: Contact Support\n    detail_TextView: https://www.melbetra.com/contact-us/", back);
                Assert.Contains("title_TextView: Dealership Number\n    detail_TextView: " + Phone(phone), back);
                // Row 1 opens the support link outside the app.
                Step(app, "item customerPPMDealerinformStatsRecyclerView 1", "opened outside the app: android.intent.action.VIEW https://www.melbetra.com/contact-us/");
                // Row 2 asks before calling. Here the confirmation comes before the permission
                // prompt, the reverse of CallAndDirections.
                Step(app, "item customerPPMDealerinformStatsRecyclerView 2", "-- dialog: Contact Dealership --", "Call?");
                Step(app, "button positive", "Allow the app: CALL_PHONE?");
                Step(app, "button positive", "opened outside the app: android.intent.action.CALL tel:" + phone);
                // The close button flips back to the face with the barcode.
                Assert.Contains("ppmBarcodeTextView: " + a.Card, app.Do("tap customerPPMDealerinformStatsCloseButton"));
            }
        }

        [Fact]
        public void SaveToAndroidPayOpensThePayLinkWithTheCardSignedAsAJwt()
        {
            // A temporary key file and the variable's previous value are both kept, so that
            // finally can restore the environment and delete the file even if an assertion fails.
            var keyFile = Path.GetTempFileName();
            var setting = Environment.GetEnvironmentVariable("MELBETRA_WALLET_KEY");
            try
            {
                using (var app = new AppSession())
                using (var rsa = RSA.Create(2048))
                {
                    app.LoginAsCustomer("MP200101");
                    Step(app, "menu customerMenu_maintenanceCard", "ppmBarcodeTextView: 7001000000200101");

                    // With no key configured, saving fails with a dialog that the neutral button
                    // dismisses.
                    Environment.SetEnvironmentVariable("MELBETRA_WALLET_KEY", null);
                    Step(app, "tap developerButton", "-- dialog: Save To Android Pay Failed --");
                    app.Do("button neutral");

                    // A fresh 2048-bit key is written as PKCS#8 PEM, and the variable is pointed
                    // at that file.
                    File.WriteAllText(keyFile, rsa.ExportPkcs8PrivateKeyPem());
                    Environment.SetEnvironmentVariable("MELBETRA_WALLET_KEY", keyFile);
                    // The immediate response and the waited screen are joined, so the link is
                    // found whichever of them carries it.
                    var screen = app.Do("tap developerButton") + app.WaitFor("savetoandroidpay/");
                    // The three captured groups are the dot-separated header, payload and
                    // signature of a JWT, each in base64url.
                    var link = Regex.Match(screen, @"VIEW https://pay\.app\.goo\.gl/\?link=https://www\.android\.com/payapp/savetoandroidpay/([\w-]+)\.([\w-]+)\.([\w-]+)&apn=com\.google\.android\.apps\.walletnfcrel&amv=930006084&pcampaignid=s2ap_3166609323253643082\.01_PPMCARDCLASS\n");
                    Assert.True(link.Success, screen);
                    // Converts base64url to standard base64 by mapping - to + and _ to /, then
                    // pads with '=' to a multiple of 4. For example, a 10-character segment pads
                    // to 12 with two '='.
                    byte[] Part(int i) => Convert.FromBase64String(link.Groups[i].Value.Replace('-', '+').Replace('_', '/').PadRight((link.Groups[i].Value.Length + 3) / 4 * 4, '='));
                    // Verifies an RS256 signature over the ASCII "header.payload" with the
                    // generated key. The link must therefore have been signed with the key file
                    // just supplied.
                    Assert.True(rsa.VerifyData(Encoding.ASCII.GetBytes(link.Groups[1].Value + "." + link.Groups[2].Value), Part(3), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
                    // The first loyalty object in the payload must carry the card class, the card
                    // number and the customer's name.
                    var loyalty = JsonDocument.Parse(Part(2)).RootElement.GetProperty("payload").GetProperty("loyaltyObjects")[0];
                    Assert.Equal("3166609323253643082.01_PPMCARDCLASS", loyalty.GetProperty("classId").GetString());
                    Assert.Equal("7001000000200101", loyalty.GetProperty("accountId").GetString());
                    Assert.Equal("Peter Tate", loyalty.GetProperty("accountName").GetString());
                }
            }
            finally
            {
                // The variable and the file are restored and removed whether the test passes or
                // fails.
                Environment.SetEnvironmentVariable("MELBETRA_WALLET_KEY", setting);
                File.Delete(keyFile);
            }
        }

        [Fact]
        public void MyDealershipShowsTheAgreementsDealershipWithItsDistanceAndCallsAndDirections()
        {
            using (var app = new AppSession())
            {
                var a = app.Seed.Agreement("MP200101");
                var d = app.Seed.Dealership(a.Dealer);
                var springfield = Place(app, "Springfield");
                var decatur = Place(app, "Decatur");
                // The expected distance line uses one decimal in invariant culture, so 12.345
                // miles shows as "12.3 mi away".
                string Away(SeedPlace p) => $"dealershipLocation_distanceTextView: {StandInServer.Miles(p.Lat, p.Lng, d.Lat, d.Lng).ToString("0.0", Invariant)} mi away";
                app.LoginAsCustomer(a.Number);
                app.Do("location " + At(springfield.Lat, springfield.Lng));
                Step(app, "menu customerMenu_dealership", "Allow the app: ACCESS_FINE_LOCATION, ACCESS_COARSE_LOCATION?");
                // Granting location fills the screen, and the distance is measured from the
                // device's current point.
                var screen = Step(app, "button positive", Away(springfield));
                Assert.Contains("== My Dealership ==", screen);
                Assert.Contains($"dealershipLocation_nameTextView: {d.Name}\ndealershipLocation_addressTextView: {d.Address}, {d.City}, {d.State} {d.Zip}\ndealershipLocation_phoneTextView: {Phone(d.Phone)}", screen);
                // The map shows a single marker for the agreement's dealership, labelled with its
                // name and address.
                Assert.Contains($"marker 0: {d.Name} - {d.Address}", screen);
                // Moving the device updates the distance on the open screen without reopening it.
                Step(app, "location " + At(decatur.Lat, decatur.Lng), Away(decatur));
                CallAndDirections(app, "dealershipLocation", d);
            }
        }

        [Fact]
        public void LocatorShowsTheNearbyDealershipsAndSearchesAPlace()
        {
            using (var app = new AppSession())
            {
                var springfield = Place(app, "Springfield");
                var peoria = Place(app, "Peoria");
                app.LoginAsCustomer("MP200101");
                var screen = OpenLocator(app, springfield.Lat, springfield.Lng);
                // 20 miles is the starting radius, as the filter test's first popup shows.
                var near = Near(app, springfield.Lat, springfield.Lng, 20);
                // The map is centred on the device with a radius circle.
                Assert.Contains("dealershipLocator_mapView: map " + At(springfield.Lat, springfield.Lng, ",") + ", circle", screen);
                Assert.Equal(near, Rows(screen));
                // Markers follow the same nearest-first order as the rows.
                Assert.Equal(near, Markers(screen));

                // An unrecognised place raises Location Not Found.
                Step(app, "type search_src_text Atlantis", "-- dialog: Location Not Found --", "Please enter a valid city and state or ZIP code.");
                app.Do("button neutral");

                app.Do("type search_src_text " + peoria.Zip);
                near = Near(app, peoria.Lat, peoria.Lng, 20);
                // The searched place gets one more marker, indexed right after the dealerships and
                // labelled with the ZIP.
                screen = app.WaitFor($"marker {near.Count}: {peoria.Zip} @" + At(peoria.Lat, peoria.Lng, ","));
                Assert.Contains("dealershipLocator_mapView: map " + At(peoria.Lat, peoria.Lng, ",") + ", circle", screen);
                Assert.Equal(near, Rows(screen));
                // That place marker therefore comes last in the marker list.
                Assert.Equal(near.Append(peoria.Zip), Markers(screen));
            }
        }

        [Fact]
        public void LocatorFindsTheNearestWhenNoneIsNearAndSearchesThisArea()
        {
            using (var app = new AppSession())
            {
                var springfield = Place(app, "Springfield");
                // A point with no seed dealership within 20 miles, as the next assertion requires.
                double lat = 41.8781, lng = -87.6298;
                app.LoginAsCustomer("MP200101");
                var screen = OpenLocator(app, lat, lng);
                Assert.Contains("noResultsRowTextView: No results found in this area", screen);

                // The no-results button finds the single nearest dealership regardless of radius,
                // computed below the same way.
                app.Do("tap dealershipLocator_noResultsSearchButton");
                var nearest = app.Seed.Dealerships.OrderBy(d => StandInServer.Miles(lat, lng, d.Lat, d.Lng)).First();
                screen = app.WaitFor("dealershipLocatorItem_nameTextView: " + nearest.Name);
                // The map rendering includes a route when it shows that nearest result.
                Assert.Contains(", route", screen);
                Assert.Equal(new[] { nearest.Name }, Rows(screen));

                // Typing coordinates into the map view pans it, which makes the Search This Area
                // button available.
                app.Do("type dealershipLocator_mapView " + At(springfield.Lat, springfield.Lng, ","));
                app.Do("tap dealershipLocator_searchButton");
                var near = Near(app, springfield.Lat, springfield.Lng, 20);
                screen = app.WaitFor("dealershipLocatorItem_nameTextView: " + near[0]);
                Assert.Equal(near, Rows(screen));
                // This search adds one extra marker after the dealerships with an empty label.
                Assert.Equal(near.Append(""), Markers(screen));
                // The button hides once the area has been searched.
                Assert.DoesNotContain("dealershipLocator_searchButton", screen);
            }
        }

        [Fact]
        public void LocatorOpensDealershipsFromRowsAndMarkersAndCallsAndDirectsFromARow()
        {
            using (var app = new AppSession())
            {
                var springfield = Place(app, "Springfield");
                app.LoginAsCustomer("MP200101");
                // Row names from the opened locator, nearest first.
                var near = Rows(OpenLocator(app, springfield.Lat, springfield.Lng));

                // Row index 1 opens the second-nearest dealership's details.
                Step(app, "item dealershipLocator_recyclerView 1", "dealershipLocation_nameTextView: " + near[1], "dealershipLocation_distanceTextView");
                app.Do("back");
                // Marker index 0 opens the nearest one.
                Step(app, "item dealershipLocator_mapView 0", "dealershipLocation_nameTextView: " + near[0]);
                // Home from a dealership opened by the locator returns to the locator, not to the
                // customer details.
                Assert.Contains("== Dealership Locator ==", app.Do("menu home"));
                // Call and directions also work from the row buttons, here for the nearest
                // dealership.
                CallAndDirections(app, "dealershipLocatorItem", app.Seed.Dealerships.First(d => d.Name == near[0]));

                // Searching a city adds its marker at index near.Count.
                Step(app, "type search_src_text Springfield", $"marker {near.Count}: Springfield @");
                // An index past the last marker is refused.
                Assert.Contains($"? no marker {near.Count + 1}", app.Do($"item dealershipLocator_mapView {near.Count + 1}"));
                // Tapping the searched place's marker stays on the locator and opens no
                // dealership.
                var searched = app.Do($"item dealershipLocator_mapView {near.Count}");
                Assert.Contains("== Dealership Locator ==", searched);
                Assert.DoesNotContain("dealershipLocation_nameTextView", searched);
            }
        }

        [Fact]
        public void UpAndBackLeaveEachScreen()
        {
            using (var app = new AppSession())
            {
                var peoria = Place(app, "Peoria");
                app.LoginAsCustomer("MP200107");
                app.WaitFor("Prepaid Maintenance Card Unregistered");
                app.Do("button negative");
                app.Do("location " + At(peoria.Lat, peoria.Lng));

                // The same card-screen round trip runs twice, leaving once by up (menu home) and
                // once by back. Both paths return to the details, which prompt again because the
                // card is still unregistered.
                foreach (var leave in new[] { "menu home", "back" })
                {
                    Step(app, "menu customerMenu_maintenanceCard", "customerProductdetailsscanButton");
                    Assert.Contains("== Scan Barcode ==", app.Do("tap customerProductdetailsscanButton"));
                    Assert.Contains("customerProductdetailsscanButton", app.Do("back"));
                    Step(app, leave, "== Vera Novak ==", "Prepaid Maintenance Card Unregistered");
                    app.Do("button negative");
                }

                // The location permission is asked only the first time.
                Step(app, "menu customerMenu_dealership", "Allow the app: ACCESS_FINE_LOCATION");
                Step(app, "button positive", "dealershipLocation_distanceTextView");
                Step(app, "back", "== Vera Novak ==");
                // On reopening, the distance appears with no prompt.
                Step(app, "menu customerMenu_dealership", "dealershipLocation_distanceTextView");
                Step(app, "menu home", "== Vera Novak ==");
                Step(app, "menu customerMenu_locator", "dealershipLocatorItem_nameTextView");
                // From a dealership opened by the locator, home goes to the locator, and home
                // again goes to the details.
                Step(app, "item dealershipLocator_recyclerView 0", "dealershipLocation_distanceTextView");
                Step(app, "menu home", "== Dealership Locator ==");
                Step(app, "menu home", "== Vera Novak ==");
                Step(app, "menu customerMenu_locator", "dealershipLocatorItem_nameTextView");
                Step(app, "back", "== Vera Novak ==");
                // Back from the details leaves the customer area for the login screen.
                Step(app, "back", "customer_DoneButton: (CUSTOMER LOGIN)");
            }
        }

        [Fact]
        public void CardNumbersAreTrimmedComparedExactlyAndRegisteredOnlyOnce()
        {
            using (var app = new AppSession())
            {
                app.LoginAsCustomer("DC200102");
                app.WaitFor("Prepaid Maintenance Card Unregistered");
                Step(app, "button positive", "customerProductdetailsenterButton");
                app.Do("tap customerProductdetailsenterButton");

                // Whitespace-only entries trim to empty, so REGISTER does nothing and the dialog
                // stays.
                app.Do("type cardNumberTextInputEditText  ");
                app.Do("type confirmCardNumberTextInputEditText  ");
                Assert.Contains("-- dialog: Registration --", app.Do("button positive"));
                app.Do("type cardNumberTextInputEditText ab12");
                // Comparison is case-sensitive, so "ab12" and "AB12" count as a mismatch.
                app.Do("type confirmCardNumberTextInputEditText AB12");
                Assert.Contains("-- dialog: Card Numbers Do Not Match --", app.Do("button positive"));

                var taken = app.Seed.Agreement("MP200101").Card;
                // After trimming, the padded value equals another agreement's card. Registration
                // is refused and this agreement's card stays empty.
                app.Do("type cardNumberTextInputEditText  " + taken + " ");
                app.Do("type confirmCardNumberTextInputEditText " + taken);
                Step(app, "button positive", "-- dialog: Registration Failed --", "Please contact us for assistance in registering your card.");
                app.Do("button neutral");
                Assert.Equal("", app.Seed.Agreement("DC200102").Card);

                // The dialog is reopened, and the surrounding spaces are trimmed before "AB12" is
                // saved.
                app.Do("tap customerProductdetailsenterButton");
                app.Do("type cardNumberTextInputEditText  AB12 ");
                app.Do("type confirmCardNumberTextInputEditText AB12");
                Step(app, "button positive", "toast: Registration Successful", "ppmBarcodeTextView: AB12");
                Assert.Equal("AB12", app.Seed.Agreement("DC200102").Card);
            }
        }

        [Fact]
        public void LocatorRadiusFiltersByDistanceAndSearchThisAreaNeedsAMoveBeyondIt()
        {
            using (var app = new AppSession())
            {
                // A fixed starting point for checking the radius filter.
                double lat = 40.02, lng = -88.5;
                app.LoginAsCustomer("MP200101");
                var screen = OpenLocator(app, lat, lng);
                Assert.Equal(Near(app, lat, lng, 20), Rows(screen));
                // Each pair is a popup choice index and the radius it selects: index 1 is 30
                // miles, 2 is 50 and 0 is 20. The last pair returns the radius to 20.
                foreach (var (n, miles) in new[] { (1, 30), (2, 50), (0, 20) })
                {
                    var popup = app.Do("menu Menu_FilterButton");
                    // The check mark shows the radius chosen on the previous pass. It starts at
                    // 20, so before index 1 it is at 20, before 2 at 30, and before 0 at 50.
                    Assert.Contains("[x] " + (n == 0 ? 50 : n == 1 ? 20 : 30) + " Miles", popup);
                    app.Do("choose " + n);
                    var near = Near(app, lat, lng, miles);
                    // Waits until the rows match the expected list exactly, since the list
                    // refreshes after a choice.
                    screen = app.WaitUntil(s => Rows(s).SequenceEqual(near), "the dealerships within " + miles + " miles");
                    Assert.Equal(near, Markers(screen));
                }

                // With the radius back at 20, a pan of 0.25 degrees of latitude, about 17 miles,
                // shows no button. A pan of 0.35 degrees, about 24 miles, shows it, and returning
                // to the start hides it again.
                Assert.DoesNotContain("dealershipLocator_searchButton", app.Do("type dealershipLocator_mapView " + At(lat + 0.25, lng, ",")));
                Assert.Contains("dealershipLocator_searchButton: (Search This Area)", app.Do("type dealershipLocator_mapView " + At(lat + 0.35, lng, ",")));
                Assert.DoesNotContain("dealershipLocator_searchButton", app.Do("type dealershipLocator_mapView " + At(lat, lng, ",")));
            }
        }

        [Fact]
        public void SummaryMasksLongVinsCapitalizesTheStatusAndBlanksPlanTypesOfProductOneOrNa()
        {
            using (var app = new AppSession(seed: s =>
            {
                // Products 1 and 6 are given non-empty plan types, and one agreement a
                // nine-character VIN, so that the blanking and masking rules below are actually
                // exercised.
                s.Products.First(p => p.ID == 1).PlanType = "Platinum";
                s.Products.First(p => p.ID == 6).PlanType = "Used Vehicle (N/A)";
                s.Agreement("DC200118").Vin = "L3010323X";
            }))
            {
                var a = app.Seed.Agreement("WF100100");
                var details = app.LoginAsCustomer(a.Number);
                // The first seven characters are replaced by seven x's and the rest is kept. A
                // 17-character VIN therefore shows its last 10.
                Assert.Contains("agreementVinTextView: xxxxxxx" + a.Vin.Substring(7), details);
                // The status is shown upper-cased.
                Assert.Contains("agreementContractStatusTextView: ACTIVE", details);
                Assert.Contains("agreementOdometerTextView: " + a.Odometer.ToString("N0"), details);
                // The plan type row and the disclaimer are expected to be absent, even though the
                // seed now gives products 1 and 6 non-empty plan types.
                Assert.DoesNotContain("agreementPlanTypeTextView", details);
                Assert.DoesNotContain("disclaimer_TextView", details);
                app.WaitFor("Prepaid Maintenance Card Unregistered");
                app.Do("button negative");
                // Logging out before the next login, which needs the prompt dismissed first.
                app.Do("menu customerMenu_logout");

                details = app.LoginAsCustomer("DC200118");
                // The nine-character VIN is shown unmasked.
                Assert.Contains("agreementVinTextView: L3010323X", details);
                // A cancelled agreement shows CANCELLED.
                Assert.Contains("agreementContractStatusTextView: CANCELLED", details);
                Assert.DoesNotContain("agreementPlanTypeTextView", details);
            }
        }
    }
}
