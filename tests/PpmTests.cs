/*
 * Each test drives the app through an AppSession with text commands. It logs in as a client, opens
 * the PPM screen, and uses Do to act and WaitFor to block until the rendered screen text holds
 * every given fragment. Assertions then run on that text. Row and Nested rebuild the dump format
 * of top-level and grouped list items. OnDevice, Day and Money format values inside Device.Run, so
 * expected money and dates match the device culture. Offline and WhileServerWaits wrap actions
 * whose server calls fail or stall, and Seed is changed mid-test to alter what the next load
 * returns.
 */
using System;
using System.Linq;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Widget;
using MELBETRA.DROID;
using StandIn;
using Xunit;

namespace MELBETRA.Tests
{
    /// <summary>PPM Desktop from the launcher: the agreements with pre-paid maintenance, their filter, details, notes and search.</summary>
    public class PpmTests
    {
        /// <summary>
        /// The indented progress-bar line of the extra trailing row. It is appended to "#20\n" to
        /// assert that the loading row sits right after the twentieth agreement.
        /// </summary>
        const string Loading = "  confirmationProgressBar: (loading)";

        /// <summary>
        /// Returns the screen once both the header and the "Updated" timestamp are present, so
        /// callers get the first loaded page rather than an empty list.
        /// </summary>
        static string OpenPpm(AppSession app)
        {
            app.LoginAsClient();
            app.Do("item home_list 1");
            return app.WaitFor("== PPM Desktop ==", "refreshed_timestamp_textview: Updated");
        }

        /// <summary>
        /// Only the name line is required, and the number line is added when given. Row(3, "X")
        /// gives "#3\n  agreementCustomerNameTextView: X\n", which still matches a row that has a
        /// number, because Contains matches substrings.
        /// </summary>
        static string Row(int n, string name, string number = null) =>
            $"#{n}\n  agreementCustomerNameTextView: {name}\n" + (number == null ? "" : $"  agreementNumberTextView: {number}\n");

        /// <summary>Formats as the device does (its culture), so money and dates read as on its screen.</summary>
        static string OnDevice(Func<string> format)
        {
            // The result of format is captured through the closure and read only after Device.Run
            // returns.
            string text = null;
            Device.Run(() => text = format());
            return text;
        }

        /// <summary>
        /// Short date of today minus daysAgo in the device culture. Day(60) is the form a
        /// 60-day-old claim date takes on screen.
        /// </summary>
        static string Day(int daysAgo) => OnDevice(() => DateTime.Today.AddDays(-daysAgo).ToShortDateString());

        /// <summary>
        /// The "C" currency format is applied on the device. Money(6 * 39.95m) formats 239.70 with
        /// the device's symbol and separators.
        /// </summary>
        static string Money(decimal value) => OnDevice(() => value.ToString("C"));

        /// <summary>
        /// The header of the dialog that follows each failed server call in these tests. It is
        /// dismissed with "button neutral" before retrying.
        /// </summary>
        const string ConnectionError = "-- dialog: Connection Error --";


        [Fact]
        public void ListShowsAPageOfAgreementsLoadsTheNextOnScrollAndRefreshes()
        {
            using (var app = new AppSession())
            {
                // The first page holds 20 agreements, #0 to #19. Row #20 is the loading row, which
                // signals that another page can be fetched.
                var list = OpenPpm(app);
                Assert.Contains(Row(0, "Olivia Nguyen", "MP200100") + "  agreementProductNameTextView: Maintenance Plus 2/24\n", list);
                Assert.Contains(Row(19, "Hazel Snow", "MP200119"), list);
                Assert.Contains("#20\n" + Loading, list);

                // Scrolling to the end fetches page two, numbered on from #20. That page ends at
                // #25, short of 20, so no loading row follows it.
                app.Do("scroll list_recyclerview");
                list = app.WaitFor(Row(25, "Nora Fenn", "MP200125"));
                Assert.Contains(Row(20, "Isaac Kemp"), list);
                Assert.DoesNotContain("confirmationProgressBar", list);

                // A refresh drops the loaded pages and reloads only page one. Row #20 is the
                // loading row again, and no #21 remains.
                app.Do("refresh list_swiperefreshlayout");
                list = app.WaitFor("#20\n" + Loading, "refreshed_timestamp_textview: Updated");
                Assert.Contains(Row(0, "Olivia Nguyen"), list);
                Assert.DoesNotContain("#21", list);

                // A failed refresh says so, and the list refreshes again.
                app.Offline(() => Assert.DoesNotContain("(refreshing)", app.Do("refresh list_swiperefreshlayout")));
                // The check inside Offline reads the screen returned right after the pull: the
                // swipe indicator must not be left in its refreshing state. The error dialog
                // arrives afterwards.
                app.WaitFor(ConnectionError);
                // After the dialog is dismissed, a normal refresh still completes, so the failure
                // did not leave the layout stuck.
                app.Do("button neutral");
                app.Do("refresh list_swiperefreshlayout");
                app.WaitFor("refreshed_timestamp_textview: Updated");
            }
        }

        [Fact]
        public void FilterByDealerGroupAndDealershipAppliesResetsAndClears()
        {
            using (var app = new AppSession())
            {
                OpenPpm(app);
                // The filter dialog opens with both rows on their "All" defaults.
                var filter = app.Do("tap floatingactionbutton_filter");
                Assert.Contains("filterRowTitleTextView: Dealer Group\n  filterRowDetailTextView: All Dealer Groups", filter);
                Assert.Contains("filterRowTitleTextView: Dealership\n  filterRowDetailTextView: All Dealerships", filter);

                // A failed or cancelled list leaves the rows usable.
                app.Offline(() => app.Do("item RecyclerView 0"));
                // The first attempt fails while offline. The second stalls on the server, shows
                // "Loading list...", and is cancelled with the positive button. No error dialog
                // may follow a cancel.
                app.WaitFor(ConnectionError);
                app.Do("button neutral");
                app.WhileServerWaits(() =>
                {
                    app.Do("item RecyclerView 0");
                    app.WaitFor("Loading list...");
                    app.Do("button positive");
                });
                Assert.DoesNotContain("-- dialog: Connection Error --", app.Do("screen"));

                app.Do("item RecyclerView 0");
                // Picking a group sets row 0's detail text. Row 1's dealership list then holds
                // only that group's dealerships, which is why a dealership from another group is
                // absent.
                app.WaitFor("-- dialog: Select Dealer Group --", "Summit Dealer Network");
                app.Do("choose 2");
                app.Do("button positive");
                app.WaitFor("filterRowDetailTextView: Prairie Motor Company");
                app.Do("item RecyclerView 1");
                var dealerships = app.WaitFor("-- dialog: Select Dealership --", "Prairie Nissan");
                Assert.DoesNotContain("Lakeside Honda", dealerships);
                app.Do("choose 1");
                app.Do("button positive");
                app.WaitFor("filterRowDetailTextView: Prairie Toyota");

                // Applying reloads the list with only matching agreements: four rows, #0 to #3,
                // and no #4. The clear-filter button also appears.
                app.Do("tap ApplyFilterButton");
                var list = app.WaitFor(Row(3, "Julia Lyle"), "floatingactionbutton_clearfilter: (button)");
                Assert.Contains(Row(0, "Olivia Nguyen"), list);
                Assert.Contains(Row(1, "Vera Novak"), list);
                Assert.Contains(Row(2, "Caleb Banks"), list);
                Assert.DoesNotContain("#4", list);

                // The dialog shows the applied filter; X only closes it.
                app.Do("tap floatingactionbutton_filter");
                app.WaitFor("filterRowDetailTextView: Prairie Toyota");
                // The list behind still shows the filtered rows after Toolbar closes the dialog,
                // so closing neither resets nor reapplies the filter.
                Assert.Contains(Row(3, "Julia Lyle"), app.Do("tap Toolbar"));

                app.Do("tap floatingactionbutton_filter");
                // Reset restores the unfiltered first page, with #19 back, and removes the
                // clear-filter button.
                app.Do("tap ResetFilterButton");
                list = app.WaitFor(Row(19, "Hazel Snow"));
                Assert.DoesNotContain("floatingactionbutton_clearfilter", list);

                app.Do("tap floatingactionbutton_filter");
                // A group with no dealership chosen filters on the whole group, giving ten rows,
                // #0 to #9.
                app.Do("item RecyclerView 0");
                app.Do("choose 1");
                app.Do("button positive");
                app.Do("tap ApplyFilterButton");
                list = app.WaitFor(Row(9, "Nora Fenn"), "floatingactionbutton_clearfilter: (button)");
                Assert.Contains(Row(0, "Steven Mercer"), list);
                Assert.DoesNotContain("#10", list);

                // The clear button on the list screen drops the filter just as Reset does inside
                // the dialog.
                app.Do("tap floatingactionbutton_clearfilter");
                list = app.WaitFor(Row(19, "Hazel Snow"));
                Assert.DoesNotContain("floatingactionbutton_clearfilter", list);
            }
        }

        [Fact]
        public void DetailsShowTheSummaryAndTheHistoryTabs()
        {
            using (var app = new AppSession())
            {
                OpenPpm(app);
                // Row 19 is an agreement made 280 days ago on a 48-month plan. Its expiry is
                // therefore the contract date plus 48 months.
                app.Do("item list_recyclerview 19");
                var details = app.WaitFor("== PPM History ==", "ppmHistoryTabLayout: [AVAILABLE]  REDEMPTIONS");
                // The contract and expiration fields use invariant M/d/yyyy. The service expiry
                // below uses the device's short date, so both formats appear on one screen.
                string date = DateTime.Today.AddDays(-280).ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                string expiry = DateTime.Today.AddDays(-280).AddMonths(48).ToString("M/d/yyyy", System.Globalization.CultureInfo.InvariantCulture);
                foreach (var field in new[] { "agreementCustomerNameTextView: Hazel Snow", "agreementDealershipTextView: Lakeside Ford", "agreementPhoneTextView: (217)-555-1231",
                    "agreementContractStatusTextView: ACTIVE", "agreementNumberTextView: MP200119", "agreementTermTextView: 48 Months", "agreementMileageTextView: 48,000 Miles",
                    "agreementPlanTextView: Maintenance Plus 4/48", "agreementFormNumberTextView: MP-48", "agreementVinTextView: 1FTEW1EPXM0010330", "agreementMakeTextView: Ford",
                    "agreementModelTextView: F-150", "agreementContractDateTextView: " + date, "agreementExpirationDateTextView: " + expiry })
                    Assert.Contains(field, details);
                // Available-tab entry: 8 plan services minus 2 redeemed leaves 6 available. The
                // value is available times unit price: 6 × 39.95 = 239.70.
                Assert.Contains("ppmServiceDescriptionTextView: Oil & Filter Change\n    ppmExpirationDateTextView: Expr: " + OnDevice(() => DateTime.Today.AddDays(-280).AddMonths(48).ToShortDateString())
                    + "\n    ppmPlanServicesTextView: Plan Services: 8\n    ppmQuantityRedeemedTextView: Quantity Redeemed: 2\n    ppmServicesAvailableTextView: Services Available: 6\n"
                    + "    ppmTotalValueTextView: Value: " + Money(6 * 39.95m), details);
                Assert.Contains("ppmServiceDescriptionTextView: Cabin Air Filter", details);
                Assert.Contains("ppmServicesTotalTextView: Services SubTotal", details);

                // Tab 1 is Redemptions, and brackets in the tab dump mark the selected tab. The
                // Services SubTotal footer belongs only to the Available tab.
                app.Do("tab ppmHistoryTabLayout 1");
                details = app.WaitFor("ppmHistoryTabLayout: AVAILABLE  [REDEMPTIONS]", "ppmRedemptionsTotalTextView: Redemptions SubTotal");
                // A redemption 60 days old shows a claim date and a used date that are both
                // Day(60), a value of 39.95 and nothing upsold.
                Assert.Contains("ppmServiceDescriptionTextView: Oil & Filter Change\n    ppmClaimDateTextView: Claim Date: " + Day(60) + "\n    ppmDateUsedTextView: Date Used: " + Day(60)
                    + "\n    ppmMileageTextView: 37,130 mi.\n    ppmRONumberTextView: RO #: RO-5517\n    ppmTotalValueTextView: Value: " + Money(39.95m)
                    + "\n    ppmUpsoldValueTextView: Upsold: " + Money(0), details);
                Assert.Contains("ppmRONumberTextView: RO #: RO-5514", details);
                Assert.DoesNotContain("Services SubTotal", details);
                app.Do("tab ppmHistoryTabLayout 0");
                app.WaitFor("ppmHistoryTabLayout: [AVAILABLE]  REDEMPTIONS", "Services SubTotal");

                app.Do("back");
                // Row 0's agreement has no redemptions, so its Redemptions tab shows only the
                // empty-results row.
                app.Do("item list_recyclerview 0");
                app.WaitFor("agreementCustomerNameTextView: Olivia Nguyen\n  agreementDealershipTextView: Prairie Toyota", "ppmTotalValueTextView");
                app.Do("tab ppmHistoryTabLayout 1");
                app.WaitFor("noResultsRowTextView: No Redeemed Services");

                // A failed load says so and shows the agreement as the list has it.
                app.Do("back");
                // After the error is dismissed, the details screen still shows fields such as the
                // phone number, taken from the list row.
                app.Offline(() => app.Do("item list_recyclerview 19"));
                app.WaitFor(ConnectionError);
                Assert.Contains("agreementPhoneTextView: (217)-555-1231", app.Do("button neutral"));

                // A plan with no services left: the Available tab says so.
                app.Seed.Products.First(p => p.ID == 4).Services.Clear();
                app.Do("back");
                app.Do("item list_recyclerview 0");
                app.WaitFor("agreementDealershipTextView: Prairie Toyota", "noResultsRowTextView: No Available Services");
            }
        }

        [Fact]
        public void TappingThePhoneNumberCallsTheCustomer()
        {
            using (var app = new AppSession())
            {
                OpenPpm(app);
                app.Do("item list_recyclerview 19");
                app.WaitFor("agreementPhoneTextView: (217)-555-1231");
                // Tapping the number first asks for confirmation, and CANCEL does nothing further.
                Assert.Contains("-- dialog: Contact Customer --\nCall (217)-555-1231?\n[positive: CALL] [negative: CANCEL]", app.Do("tap agreementPhoneTextView"));
                app.Do("button negative");
                app.Do("tap agreementPhoneTextView");
                app.Do("button positive");
                // The first CALL triggers the CALL_PHONE permission prompt. Once it is granted,
                // the dial intent carries only the digits: "(217)-555-1231" becomes
                // tel:2175551231.
                app.WaitFor("Allow the app: CALL_PHONE?");
                app.Do("button positive");
                app.WaitFor("* opened outside the app: android.intent.action.CALL tel:2175551231");

                // Once allowed, CALL dials at once.
                app.Do("tap agreementPhoneTextView");
                var screen = app.Do("button positive");
                // No permission prompt appears in the screen returned by the second CALL.
                Assert.DoesNotContain("CALL_PHONE", screen);
                app.WaitFor("* opened outside the app: android.intent.action.CALL tel:2175551231");
            }
        }

        [Fact]
        public void NotesFromTheDetailsMenuListTheAgreementsNotes()
        {
            using (var app = new AppSession())
            {
                OpenPpm(app);
                // Row 2 is an agreement with one note opened two days ago.
                app.Do("item list_recyclerview 2");
                app.WaitFor("agreementNumberTextView: DC200102", "ppmHistoryTabLayout");
                app.Do("menu NotesMenuOption");
                // Note dates use DateTime.ToString(), with date and time in the device culture,
                // unlike the short dates in the lists.
                string day = OnDevice(() => DateTime.Today.AddDays(-2).ToString());
                string[] note = { "noteDateOpenedTextView: " + day, "noteOpenedByTextView: Lee Park", "noteTypeTextView: General", "noteDateModifiedTextView: " + day,
                    "noteModifiedByTextView: Lee Park", "noteDescriptionTextView: Customer asked how to register the card.", "RefreshedTextView: Updated" };
                // WaitFor takes the whole array as separate fragments and returns only when the
                // note fields and the timestamp are all present.
                Assert.StartsWith("== Agreement Notes ==", app.WaitFor(note));
                app.Do("refresh RefreshLayout");
                app.WaitFor(note);
                // A failed refresh shows the error, and the next refresh reloads the same note.
                app.Offline(() => app.Do("refresh RefreshLayout"));
                app.WaitFor(ConnectionError);
                app.Do("button neutral");
                app.Do("refresh RefreshLayout");
                app.WaitFor(note);

                // Two backs return from Notes to History to Desktop. Row 5's agreement has no
                // notes, so only the empty row shows.
                app.Do("back");
                app.Do("back");
                app.Do("item list_recyclerview 5");
                app.WaitFor("agreementNumberTextView: MP200105", "ppmHistoryTabLayout");
                app.Do("menu NotesMenuOption");
                app.WaitFor("== Agreement Notes ==", "noResultsRowTextView: No Notes To Display");
            }
        }

        /// <summary>
        /// Like Row but one level deeper, for matches inside a search group. Numbering within a
        /// group starts at 1, after the group's header row. Nested(1, "X") gives "  #1\n
        /// agreementCustomerNameTextView: X\n".
        /// </summary>
        static string Nested(int n, string name) => $"  #{n}\n    agreementCustomerNameTextView: {name}\n";

        [Fact]
        public void SearchGroupsTheMatchesShowsMoreAndOpensDetails()
        {
            using (var app = new AppSession())
            {
                OpenPpm(app);
                app.Do("menu menu_ppmdesktop_search");
                // An empty query shows only the hint row naming the searchable fields.
                app.WaitFor("emptySearchListItemTextView: Customer Name / VIN / Agreement Number\n    or Maintenance Card Number", "search_src_text: [_Search Agreements_]");

                app.Do("type search_src_text a");
                var found = app.WaitFor("searchListHeaderTextView: Matching Customers", "searchListHeaderTextView: Matching VINs");
                // A one-letter query matches several fields. The groups appear with Customers
                // before VINs.
                Assert.True(found.IndexOf("Matching Customers") < found.IndexOf("Matching VINs"));
                Assert.Contains(Nested(1, "Olivia Nguyen") + "    agreementNumberTextView: MP200100", found);
                Assert.Contains(Nested(1, "Quinn Ellis"), found);
                // While the server stalls, the list holds only the loading row at #0. A failed
                // search replaces it with the error and leaves no loading row.
                app.WhileServerWaits(() => Assert.Contains("#0\n" + Loading, app.Do("type search_src_text MP20011")));
                app.Offline(() => app.Do("type search_src_text MP20011"));
                Assert.DoesNotContain(Loading, app.WaitFor(ConnectionError));
                app.Do("button neutral");
                app.Do("type search_src_text MP20011");
                // The agreement-number prefix gives three matches, #1 to #3, and no #4.
                found = app.WaitFor("searchListHeaderTextView: Matching Agreement Numbers", Nested(3, "Bianca Rowe"));
                Assert.Contains(Nested(1, "Zoe Hart"), found);
                Assert.DoesNotContain("#4", found);
                app.Do("type search_src_text 1N4BL");
                app.WaitFor("searchListHeaderTextView: Matching VINs", Nested(1, "Peter Tate"));
                app.Do("type search_src_text zzz");
                // A query that matches nothing shows a single no-results row.
                app.WaitFor("noResultsRowTextView: No Matching Agreements Found");

                app.Do("type search_src_text 7001");
                // A card-number match shows an upper-case header with a SHOW MORE button. Item 2
                // of the grouped list opens that match's details.
                found = app.WaitFor("searchListHeaderTextView: MATCHING CARD NUMBERS\n    searchListHeaderShowMoreButton: (SHOW MORE)", Nested(3, "Rosa Vega"));
                Assert.Contains(Nested(1, "Olivia Nguyen") + "    agreementNumberTextView: MP200100", found);
                app.Do("item customerSearchListRecyclerView 2");
                app.WaitFor("== PPM History ==", "agreementCustomerNameTextView: Peter Tate", "ppmHistoryTabLayout");
                app.Do("back");

                app.Do("tap searchListHeaderFrameLayout");
                // The header opens More Results, a flat paged list numbered from #1. Twenty rows
                // are followed by the loading row at #21.
                var more = app.WaitFor("== More Results ==", "searchResultTextView: Showing 20+ Card Numbers matching \"7001\"", "#21\n" + Loading);
                Assert.Contains(Row(1, "Olivia Nguyen"), more);
                Assert.Contains(Row(20, "Marcus Cobb"), more);
                // Page two fails once while offline and then loads on retry. It ends at #21 with
                // no loading row, and that row opens its agreement.
                app.Offline(() => app.Do("scroll PPMDesktop_SearchResultsFragment_RecyclerView"));
                app.WaitFor(ConnectionError);
                app.Do("button neutral");
                app.Do("scroll PPMDesktop_SearchResultsFragment_RecyclerView");
                more = app.WaitFor(Row(21, "Nora Fenn", "MP200125"));
                Assert.DoesNotContain("confirmationProgressBar", more);
                app.Do("item PPMDesktop_SearchResultsFragment_RecyclerView 21");
                app.WaitFor("== PPM History ==", "agreementNumberTextView: MP200125", "ppmHistoryTabLayout");
            }
        }

        [Fact]
        public void ScanningACardSearchesItsNumber()
        {
            using (var app = new AppSession())
            {
                OpenPpm(app);
                app.Do("menu menu_ppmdesktop_search");
                app.Do("menu action_scan");
                app.WaitFor("== Scan Barcode ==");
                // The scanned code is placed in the search box and searched as a card number. It
                // matches exactly one agreement, so there is no "  #2".
                app.Do("camera 7001000000200112");
                var found = app.WaitFor("search_src_text: [7001000000200112]", "searchListHeaderTextView: MATCHING CARD NUMBERS", Nested(1, "Aaron Fisher"));
                Assert.DoesNotContain("  #2", found);
            }
        }

        [Fact]
        public void LargeScreenShowsTheSelectedAgreementBesideTheList()
        {
            // On a large screen the first agreement is selected at once, and its details and tabs
            // show beside the list. Notes are reached with menu_ppmdesktop_viewnotes instead of
            // NotesMenuOption.
            using (var app = new AppSession(largeScreen: true))
            {
                OpenPpm(app);
                var screen = app.WaitFor("agreementDealershipTextView: Prairie Toyota", "ppmHistoryTabLayout: [AVAILABLE]");
                Assert.Contains(Row(19, "Hazel Snow"), screen);
                Assert.Contains("menu_ppmdesktop_viewnotes=Notes", screen);

                app.Do("item list_recyclerview 19");
                screen = app.WaitFor("agreementDealershipTextView: Lakeside Ford", "agreementPhoneTextView: (217)-555-1231");
                // Selecting another row replaces only the detail pane. The screen stays PPM
                // Desktop.
                Assert.StartsWith("== PPM Desktop ==", screen);
                app.Do("menu menu_ppmdesktop_viewnotes");
                app.WaitFor("== Agreement Notes ==", "noResultsRowTextView: No Notes To Display");
                app.Do("back");

                app.Do("item list_recyclerview 2");
                app.WaitFor("agreementDealershipTextView: Summit Hyundai", "agreementPhoneTextView: (217)-555-1112");
                app.Do("menu menu_ppmdesktop_viewnotes");
                app.WaitFor("== Agreement Notes ==", "noteDescriptionTextView: Customer asked how to register the card.");
                app.Do("back");

                // The agreement chosen last is shown, though the one before still loads.
                app.WhileServerWaits(() => { app.Do("item list_recyclerview 5"); app.Do("item list_recyclerview 19"); });
                // Row 5 is chosen while its load stalls, and row 19 is then chosen. The detail
                // pane ends on row 19's phone number.
                app.WaitFor("agreementPhoneTextView: (217)-555-1231");

                // With no agreement to select, Notes does nothing.
                app.Seed.Agreements.RemoveAll(app.Seed.HasPPM);
                app.Do("refresh list_swiperefreshlayout");
                app.WaitFor("noResultsRowTextView: No Agreements To Display");
                Assert.StartsWith("== PPM Desktop ==", app.Do("menu menu_ppmdesktop_viewnotes"));
            }
        }

        [Fact]
        public void UpAndBackLeaveEachScreen()
        {
            using (var app = new AppSession())
            {
                OpenPpm(app);
                app.Do("item list_recyclerview 0");
                app.WaitFor("== PPM History ==", "ppmHistoryTabLayout");
                // Back from History returns to the list.
                Assert.StartsWith("== PPM Desktop ==", app.Do("back"));

                app.Do("item list_recyclerview 0");
                app.WaitFor("== PPM History ==", "ppmHistoryTabLayout");
                app.Do("menu NotesMenuOption");
                app.WaitFor("== Agreement Notes ==", "RefreshedTextView: Updated");
                // Up ("menu home") steps back one screen at a time: Notes to History, then History
                // to Desktop.
                Assert.StartsWith("== PPM History ==", app.Do("menu home"));
                Assert.StartsWith("== PPM Desktop ==", app.Do("menu home"));

                app.Do("menu menu_ppmdesktop_search");
                app.Do("type search_src_text 7001");
                app.Do("tap searchListHeaderFrameLayout");
                app.WaitFor("== More Results ==", "searchResultTextView");
                // Up from More Results and back from the scanner both return to the search screen
                // with the query still in the box.
                Assert.Contains("search_src_text: [7001]", app.Do("menu home"));
                app.Do("menu action_scan");
                app.WaitFor("== Scan Barcode ==");
                Assert.Contains("search_src_text: [7001]", app.Do("back"));
                Assert.StartsWith("== PPM Desktop ==", app.Do("menu home"));
            }
        }

        /// <summary>The text colour and strike-through of a row's three texts, read on the device.</summary>
        static (int Name, int Number, bool Struck) Look(int list, int row)
        {
            (int, int, bool) look = default;
            // The views are read inside Device.Run. Name and Number are the colours of the name
            // and number texts. Struck is true only if all three texts carry StrikeThruText. row
            // indexes the RecyclerView's child views.
            Device.Run(() =>
            {
                var item = Tasks.Top.FindViewById<RecyclerView>(list).GetChildAt(row);
                var texts = new[] { Resource.Id.agreementCustomerNameTextView, Resource.Id.agreementNumberTextView, Resource.Id.agreementProductNameTextView }.Select(id => item.FindViewById<TextView>(id)).ToList();
                look = (texts[0].CurrentTextColor, texts[1].CurrentTextColor, texts.All(t => t.PaintFlags.HasFlag(Android.Graphics.PaintFlags.StrikeThruText)));
            });
            return look;
        }

        /// <summary>
        /// Resolves a colour resource to its ARGB int on the device. The value goes through a
        /// string because OnDevice returns text.
        /// </summary>
        static int Colour(int id) => int.Parse(OnDevice(() => ContextCompat.GetColor(Tasks.Top, id).ToString()));

        [Fact]
        public void RowColoursFollowCancelledExpiredAndRecentRedemption()
        {
            using (var app = new AppSession())
            {
                OpenPpm(app);
                // light is the platform's LightGray rather than an app resource. It is the colour
                // expected for expired rows.
                int black = Colour(Resource.Color.black), gray = Colour(Resource.Color.gray), red = Colour(Resource.Color.neonred), light = Android.Graphics.Color.LightGray;
                int list = Resource.Id.list_recyclerview;
                Assert.Equal((black, gray, false), Look(list, 0));     // Olivia Nguyen: nothing redeemed
                Assert.Equal((red, red, false), Look(list, 12));       // Aaron Fisher: redeemed 9 days ago
                Assert.Equal((black, gray, true), Look(list, 18));     // Gavin Doyle: cancelled, though redeemed 20 days ago
                // The expired agreement at #24 is only on page two, so the list is scrolled before
                // it is read.
                app.Do("scroll list_recyclerview");
                app.WaitFor(Row(24, "Marcus Cobb"));
                Assert.Equal((light, light, false), Look(list, 24));   // 24 months from 1000 days ago: expired
                Assert.Equal((black, gray, false), Look(list, 0));

                // Search rows use their own palette. A plain agreement is eggplant and teal, a
                // recent redemption is red_ppm_planet for both texts, cancelled is struck, and
                // expired stays LightGray.
                app.Do("menu menu_ppmdesktop_search");
                int group = Resource.Id.customerSearchListRecyclerView;
                app.Do("type search_src_text Nguyen");
                app.WaitFor(Nested(1, "Olivia Nguyen"));
                Assert.Equal((Colour(Resource.Color.eggplant), Colour(Resource.Color.teal_ppm_planet), false), Look(group, 1));
                app.Do("type search_src_text Fisher");
                app.WaitFor(Nested(1, "Aaron Fisher"));
                Assert.Equal((Colour(Resource.Color.red_ppm_planet), Colour(Resource.Color.red_ppm_planet), false), Look(group, 1));
                app.Do("type search_src_text Doyle");
                app.WaitFor(Nested(1, "Gavin Doyle"));
                Assert.True(Look(group, 1).Struck);
                app.Do("type search_src_text Cobb");
                app.WaitFor(Nested(1, "Marcus Cobb"));
                Assert.Equal((light, light, false), Look(group, 1));
            }
        }

        [Fact]
        public void HistoryFootersSubtotalTheServicesAndTheRedemptions()
        {
            using (var app = new AppSession())
            {
                OpenPpm(app);
                // DC200118, Dealer Care Select (a dealer program): 6 oil changes at 34.95 and 3 inspections at 19.95, two of each redeemed.
                app.Do("item list_recyclerview 18");
                var services = app.WaitFor("agreementNumberTextView: DC200118", "ppmServicesTotalTextView: Services SubTotal");
                Assert.Contains("ppmServiceDescriptionTextView: Oil & Filter Change (Complimentary)", services);
                Assert.Contains("ppmServiceDescriptionTextView: Multi-Point Inspection (Complimentary)\n    ppmExpirationDateTextView", services);
                // Services footer: 6 + 3 = 9 plan services, 4 redeemed and 5 available. The value
                // sums the available services: 4 × 34.95 + 1 × 19.95 = 159.75.
                Assert.Contains("ppmServicesTotalTextView: Services SubTotal\n    ppmPlanServicesTextView: Plan Services: 9\n    ppmQuantityRedeemedTextView: Quantity Redeemed: 4\n"
                    + "    ppmServicesAvailableTextView: Services Available: 5\n    ppmTotalValueTextView: Value: " + Money(4 * 34.95m + 19.95m), services);

                app.Do("tab ppmHistoryTabLayout 1");
                var redemptions = app.WaitFor("ppmRedemptionsTotalTextView: Redemptions SubTotal");
                Assert.Contains("ppmServiceDescriptionTextView: Multi-Point Inspection (Complimentary)\n    ppmClaimDateTextView: Claim Date: " + Day(130), redemptions);
                // Redemptions footer: 4 redeemed, valued 2 × 34.95 + 2 × 19.95 = 109.80, with
                // 29.95 upsold. The last redeemed date is that of the newest redemption, 20 days
                // ago.
                Assert.Contains("ppmRedemptionsTotalTextView: Redemptions SubTotal\n    ppmTotalRedemptionsTextView: Total: 4\n    ppmTotalValueTextView: Value: " + Money(2 * 34.95m + 2 * 19.95m)
                    + "\n    ppmTotalUpsoldTextView: Upsold: " + Money(29.95m) + "\n    ppmLastRedeemedTextView: Last Redeemed: " + Day(20), redemptions);
            }
        }

        [Fact]
        public void PagingEndsOnAShortPageAndAnEmptyListSaysSo()
        {
            // 20 agreements: a full first page, so the loading row stays until the empty second page.
            using (var app = new AppSession(seed: s => s.Agreements.RemoveAll(a => s.HasPPM(a) && a.DaysAgo > 280)))
            {
                // With exactly 20 agreements, page one is full, so the loading row still shows at
                // #20.
                var list = OpenPpm(app);
                Assert.Contains(Row(19, "Hazel Snow") + "  agreementNumberTextView: MP200119\n  agreementProductNameTextView: Maintenance Plus 4/48\n#20\n" + Loading, list);
                app.Do("scroll list_recyclerview");
                // The empty second page ends paging. The loading row goes, no row is added, and
                // the no-agreements message stays hidden because rows exist.
                list = app.WaitUntil(s => !s.Contains("confirmationProgressBar"), "the loading row to go");
                Assert.Contains(Row(19, "Hazel Snow"), list);
                Assert.DoesNotContain("#20", list);
                Assert.DoesNotContain("No Agreements", list);

                // With no PPM agreements left, a refresh shows only the no-results row at #0.
                app.Seed.Agreements.RemoveAll(app.Seed.HasPPM);
                app.Do("refresh list_swiperefreshlayout");
                list = app.WaitFor("#0\n  noResultsRowTextView: No Agreements To Display");
                Assert.DoesNotContain("#1", list);
            }
        }
    }
}
