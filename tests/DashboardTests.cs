/*
 * Drives a logged-in client session through the Dashboard with text commands such as `Do` and
 * `WaitFor`, and compares the flattened screen text with values computed independently from the
 * same `Seed`. `In` decides whether a day belongs to a period. `Contracts`, `ClaimsPaid` and `Top`
 * count and rank seed records. `Rows`, `Facts` and `Listed` turn those numbers into the
 * title/detail line pairs the screen prints. Some tests reshape the data through the `Dashboard`
 * seed callback before the session opens; others change `app.Seed` under its lock so that the next
 * server answer differs. Within each test the commands run in order, so each step depends on the
 * screen the previous one left.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MELBETRA.Server;
using Xunit;

namespace MELBETRA.Tests
{
    /// <summary>The Dashboard from the launcher: its tabs, filter, contract details, charts and dealership drill-downs, checked against the seed.</summary>
    public class DashboardTests
    {
        /// <summary>
        /// Captured once when the class is first used, so every expected value in a run is measured
        /// against the same day.
        /// </summary>
        static readonly DateTime Today = DateTime.Today;
        /// <summary>
        /// The order matters: `Contracts`, `ClaimsPaid` and `Facts` index the results 0 to 3 as
        /// TODAY, MTD, YTD and ITD.
        /// </summary>
        static readonly string[] Periods = { "Today", "MTD", "YTD", "ITD" };

        /// <summary>Whether a day (days before today) falls in the period that ends on the report date.</summary>
        static bool In(int daysAgo, string period, DateTime date)
        {
            // Anything after the report date is excluded first. Then Today needs the exact day,
            // MTD the same year and month, and ITD any day up to the date. Any other string falls
            // into the last branch and behaves like YTD. For example, with a report date of the
            // 15th, a day on the 3rd of the same month counts for MTD, YTD and ITD but not for
            // Today.
            var day = Seed.Day(daysAgo);
            return day <= date && (period == "Today" ? day == date : period == "MTD" ? day.Year == date.Year && day.Month == date.Month
                : period == "ITD" || day.Year == date.Year);
        }

        /// <summary>The screen without indentation and row numbers: a row reads as its title line and value line.</summary>
        static string Flat(string screen) => string.Join("\n", screen.Split('\n').Select(l => l.Trim()).Where(l => !l.StartsWith("#")));

        /// <summary>
        /// Pairs consecutive arguments as a title and a value. Integer division drops an odd
        /// trailing argument, so `Rows("TODAY", 3)` yields exactly two lines.
        /// </summary>
        static string Rows(params object[] titlesAndValues) => string.Join("\n", Enumerable.Range(0, titlesAndValues.Length / 2)
            .Select(i => $"title_TextView: {titlesAndValues[2 * i]}\ndetail_TextView: {titlesAndValues[2 * i + 1]}"));

        /// <summary>A quick-facts card: the chart of TODAY, MTD and YTD, then the four rows.</summary>
        static string Facts(string header, IList<int> n) =>
            $"headerTitleTextView: {header}\nchart\nColumnSeries: TODAY={n[0]}, MTD={n[1]}, YTD={n[2]}\n" + Rows("TODAY", n[0].ToString("N0"), "MTD", n[1].ToString("N0"), "YTD", n[2].ToString("N0"), "ITD", n[3].ToString("N0"));

        /// <summary>
        /// Gives one count per entry of `Periods`. The optional `at` predicate narrows the count to
        /// a dealership or a group; null counts every agreement.
        /// </summary>
        static int[] Contracts(Seed seed, DateTime date, Func<SeedAgreement, bool> at = null) =>
            Periods.Select(p => seed.Agreements.Count(a => In(a.DaysAgo, p, date) && (at == null || at(a)))).ToArray();

        /// <summary>
        /// Claims are counted on their paid day, so a claim with a null `PaidDaysAgo` is never
        /// counted. The predicate is applied to the claim's agreement, looked up through
        /// `seed.Agreement`.
        /// </summary>
        static int[] ClaimsPaid(Seed seed, DateTime date, Func<SeedAgreement, bool> at = null) =>
            Periods.Select(p => seed.Claims.Count(c => c.PaidDaysAgo != null && In(c.PaidDaysAgo.Value, p, date) && (at == null || at(seed.Agreement(c.Agreement))))).ToArray();

        /// <summary>Names ranked by their contracts in the period, most first, then by name, as "name=count".</summary>
        static List<string> Top(Seed seed, Func<SeedAgreement, string> key, string period, Func<SeedAgreement, bool> at = null) =>
            seed.Agreements.Where(a => In(a.DaysAgo, period, Today) && (at == null || at(a))).GroupBy(key)
                .OrderByDescending(g => g.Count()).ThenBy(g => g.Key).Select(g => g.Key + "=" + g.Count()).ToList();

        /// <summary>
        /// Splits each "name=count" entry from `Top` back into a title row and a value row, keeping
        /// the rank order that the list screens are expected to show.
        /// </summary>
        static string Listed(IEnumerable<string> top) => string.Join("\n", top.Select(t => Rows(t.Split('=')[0], t.Split('=')[1])));

        /// <summary>In the filter: picks entry n of a row's list (row 0 the groups, 1 the dealerships), or the date of row 2.</summary>
        static void Pick(AppSession app, int row, object choice)
        {
            app.Do("item recyclerView " + row);
            // A date is typed in invariant `yyyy-MM-dd` form, so the command does not depend on
            // the current culture; any other choice is sent as a list position.
            app.Do(choice is DateTime date ? "type datePicker " + date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : "choose " + choice);
            app.Do("button positive");
        }

        /// <summary>A client's session opened on the Dashboard from Home, the Contracts tab loaded.</summary>
        static AppSession Dashboard(Action<Seed> seed = null)
        {
            // The optional callback lets a test change the data that this session serves.
            var app = new AppSession(seed: seed);
            // If login or loading fails, the session is disposed before the exception is rethrown;
            // once it is returned, the caller owns it through `using`.
            try
            {
                app.LoginAsClient();
                app.Do("item home_list 2");
                // Waiting for the Contracts card means every caller starts with the first tab
                // already loaded.
                app.WaitFor("Contract Quick Facts");
                return app;
            }
            catch { app.Dispose(); throw; }
        }

        /// <summary>More product groups, one contract each at Summit Kia yesterday.</summary>
        static void MoreGroups(Seed seed, int count)
        {
            // Each new product gets ID 900+i and a zero-padded group name, "Group 01" to "Group
            // 25" for a count of 25. Name order therefore matches number order when counts tie.
            // Each group gets one contract at dealer 302, dated yesterday, so the contracts count
            // for ITD but never for Today.
            for (int i = 1; i <= count; i++)
            {
                seed.Products.Add(new SeedProduct { ID = 900 + i, Name = "Plan " + i, Family = "Plan", Group = $"Group {i:00}", Term = 12 });
                seed.Agreements.Add(new SeedAgreement { Number = "PG" + i, Customer = 1, Dealer = 302, Product = 900 + i, DaysAgo = 1 });
            }
        }


        /// <summary>
        /// The first client's Dashboard has four tabs. Drawer entry 4 leads back to a login, where
        /// a second client logs in; for that client the Dashboard is drawer entry 3 and has no
        /// Warranty Forever tab.
        /// </summary>
        [Fact]
        public void OpensFromHomeOrTheDrawerWithTheTabsTheUserMayUse()
        {
            using (var app = new AppSession())
            {
                app.LoginAsClient();
                app.Do("item home_list 2");
                // Without a filter, the header reads "Updated:" followed by today's date in `MMM
                // dd, yyyy` form.
                app.WaitFor("== Dashboard ==", "tabLayout: [CONTRACTS]  CLAIMS  WARRANTY FOREVER®  ROLLING TREND", "dateTextView: Updated:\n  " + Today.ToString("MMM dd, yyyy") + " - ");
                app.Do("tap toolBar");
                app.Do("item nav_view 4");
                app.LoginAsClient("lpark", "maple17");
                app.Do("tap toolbar");
                app.Do("item nav_view 3");
                app.WaitFor("== Dashboard ==", "tabLayout: [CONTRACTS]  CLAIMS  ROLLING TREND", "Contract Quick Facts");
            }
        }

        [Fact]
        public void ContractsTabCountsTheContractsOfTheReportDate()
        {
            // With no filter the report date is today, so the card must match the unfiltered
            // counts up to today.
            using (var app = Dashboard())
                Assert.Contains(Facts("Contract Quick Facts", Contracts(app.Seed, Today)), Flat(app.Do("screen")));
        }

        [Fact]
        public void ClaimsTabShowsClaimsPaidAndPaidDollars()
        {
            using (var app = Dashboard())
            {
                var seed = app.Seed;
                // Paid dollars are the sum of `seed.Approved` over the claims paid in each period,
                // in `Periods` order.
                var dollars = Periods.Select(p => seed.Claims.Where(c => c.PaidDaysAgo != null && In(c.PaidDaysAgo.Value, p, Today)).Sum(seed.Approved)).ToArray();
                app.Do("tab tabLayout 1");
                var screen = Flat(app.WaitFor("PAID DOLLARS"));
                Assert.Contains(Facts("CLAIMS PAID", ClaimsPaid(seed, Today)), screen);
                // The chart prints each value as a float in invariant form and stops at YTD. The
                // rows use currency format in the current culture and include ITD.
                Assert.Contains("headerTitleTextView: PAID DOLLARS\nchart\nColumnSeries: " + string.Join(", ", new[] { "TODAY", "MTD", "YTD" }.Select((p, i) => p + "=" + ((float)dollars[i]).ToString(CultureInfo.InvariantCulture)))
                    + "\n" + Rows("TODAY", dollars[0].ToString("C"), "MTD", dollars[1].ToString("C"), "YTD", dollars[2].ToString("C"), "ITD", dollars[3].ToString("C")), screen);
            }
        }

        [Fact]
        public void WarrantyForeverTabShowsCallsConversionsAndContracts()
        {
            using (var app = Dashboard())
            {
                var seed = app.Seed;
                app.Do("tab tabLayout 2");
                var screen = Flat(app.WaitFor("WARRANTY FOREVER® CONTRACTS"));
                foreach (var period in new[] { "MTD", "YTD", "ITD" })
                {
                    // Only pre-authorization calls in the period count; `Converted` splits them
                    // into first-time and later callers.
                    var calls = seed.Calls.Where(c => c.Kind == "Preauth" && In(c.DaysAgo, period, Today)).ToList();
                    string Converted(bool first)
                    {
                        int taken = calls.Count(c => c.FirstTime == first), converted = calls.Count(c => c.FirstTime == first && c.Converted);
                        // The ratio is rounded to four decimals, then scaled to a percentage with
                        // up to two decimals. For example, 1 of 3 gives 0.3333, which prints as "1
                        // (33.33%)". A group with no calls shows 0% instead of dividing by zero.
                        return $"{converted} ({(taken == 0 ? 0 : Math.Round((decimal)converted / taken, 4) * 100):0.##}%)";
                    }
                    Assert.Contains($"headerTitleTextView: PRE-AUTHORIZATION CALLS {period}\n" + Rows("1st Time Callers", calls.Count(c => c.FirstTime), "1st Time Conversions", Converted(true),
                        "Subsequent Calls", calls.Count(c => !c.FirstTime), "Subsequent Conversions", Converted(false)), screen);
                }
                // "Calls ITD" counts every General call with no day check, while MTD and YTD go
                // through `In`.
                Assert.Contains("headerTitleTextView: GENERAL QUESTION CALLS\n" + Rows("Calls MTD", seed.Calls.Count(c => c.Kind == "General" && In(c.DaysAgo, "MTD", Today)),
                    "Calls YTD", seed.Calls.Count(c => c.Kind == "General" && In(c.DaysAgo, "YTD", Today)), "Calls ITD", seed.Calls.Count(c => c.Kind == "General")), screen);
                // This total is not bound to a period: it counts Warranty Forever contracts that
                // are Active and whose `seed.Expiration` is not before today.
                var active = seed.Agreements.Count(a => seed.Product(a).Family == "Warranty Forever" && a.Status == "Active" && seed.Expiration(a) >= Today);
                Assert.Contains("headerTitleTextView: WARRANTY FOREVER® CONTRACTS\n" + Rows("Total Contracts", active), screen);
            }
        }

        [Fact]
        public void RollingTrendTabShowsThirteenMonthsAndTheSpreadByProductGroup()
        {
            using (var app = Dashboard())
            {
                var seed = app.Seed;
                // Runs from the first of the month twelve months back through the current month.
                // For example, in March it covers March of last year to March of this year. Each
                // bar counts every agreement in that calendar month, labelled `MMM yy` in
                // invariant culture.
                var months = Enumerable.Range(0, 13).Select(k => new DateTime(Today.Year, Today.Month, 1).AddMonths(k - 12))
                    .Select(m => m.ToString("MMM yy", CultureInfo.InvariantCulture) + "=" + seed.Agreements.Count(a => Seed.Day(a.DaysAgo).Year == m.Year && Seed.Day(a.DaysAgo).Month == m.Month));
                var spread = Top(seed, a => seed.Product(a).Group, "YTD");
                // The spread chart is expected smallest first, so the YTD ranking is reversed;
                // this also reverses the name order within ties.
                spread.Reverse();
                app.Do("tab tabLayout 3");
                var screen = Flat(app.WaitFor("13-MONTH ROLLING TREND"));
                Assert.Contains("headerTitleTextView: 13-MONTH ROLLING TREND\nchart\nBarSeries: " + string.Join(", ", months), screen);
                // The header uses the full month name and the day without padding.
                Assert.Contains($"headerTitleTextView: {Today.Year} Total Spread of Contracts through {Today:MMMM} {Today.Day}", screen);
                // The trailing newline forces the whole series to match, not just a prefix of it.
                Assert.Contains("chart\nBarSeries: " + string.Join(", ", spread) + "\n", screen);
            }
        }

        [Fact]
        public void PullToRefreshReloadsEachTab()
        {
            using (var app = Dashboard())
            {
                var seed = app.Seed;
                // Every tab is loaded once before the seed changes, and the loop ends back on
                // Contracts.
                foreach (var tab in new[] { 1, 2, 3, 0 })
                    app.Do("tab tabLayout " + tab);
                // The expected counts are taken before the additions, so each later check can
                // expect exactly one more.
                int[] contracts = Contracts(seed, Today), claims = ClaimsPaid(seed, Today);
                int general = seed.Calls.Count(c => c.Kind == "General" && In(c.DaysAgo, "MTD", Today));
                // The additions happen under the seed's lock, which the server also waits on, so
                // it never answers with an agreement whose claim is not there yet.
                lock (seed)
                {
                    // A contract dated today at dealer 101, with one claim paid today and one
                    // General call, which the checks below expect inside MTD.
                    seed.Agreements.Add(new SeedAgreement { Number = "NEW1", Customer = 1, Dealer = 101, Product = 3, DaysAgo = 0 });
                    seed.Claims.Add(new SeedClaim { Agreement = "NEW1", Status = "Paid", PaidDaysAgo = 0, Repairs = new List<string> { "Water Pump" } });
                    seed.Calls.Add(new SeedCall { Dealer = 101, Kind = "General" });
                }
                // Before a pull, the tab still shows its earlier data; only the refresh may pick
                // up the new rows.
                Assert.Contains(Rows("TODAY", contracts[0]), Flat(app.Do("screen")));
                Assert.Contains(Rows("TODAY", contracts[0] + 1), Flat(app.Do("refresh swipeRefreshLayout")));

                Assert.Contains(Rows("TODAY", claims[0]), Flat(app.Do("tab tabLayout 1")));
                Assert.Contains(Rows("TODAY", claims[0] + 1), Flat(app.Do("refresh SwipeRefreshLayout")));

                Assert.Contains(Rows("Calls MTD", general), Flat(app.Do("tab tabLayout 2")));
                Assert.Contains(Rows("Calls MTD", general + 1), Flat(app.Do("refresh swipeRefreshLayout")));

                var month = Today.ToString("MMM yy", CultureInfo.InvariantCulture) + "=";
                // The current month's bar equals the MTD contract count, and it is the last bar,
                // hence the newline after it.
                Assert.Contains(month + contracts[1] + "\n", app.Do("tab tabLayout 3"));
                Assert.Contains(month + (contracts[1] + 1) + "\n", app.Do("refresh swipeRefreshLayout"));
            }
        }

        [Fact]
        public void FilterReloadsEveryTabAndResetClearAndCloseUndoOrKeepIt()
        {
            using (var app = Dashboard())
            {
                var seed = app.Seed;
                // Forty days back falls in an earlier month, so Today and MTD under the filter
                // differ from the unfiltered card.
                var date = Today.AddDays(-40);
                // Dealer 201 is the dealership picked below as entry 1 of group entry 2.
                Func<SeedAgreement, bool> toyota = a => a.Dealer == 201;
                app.Do("tap filterFloatingActionButton");
                app.Do("item recyclerView 0");
                var groups = app.WaitFor("-- dialog: Select Dealer Group --");
                // Groups are listed by name after "All Dealer Groups", which is entry 0 and
                // selected by default.
                Assert.Contains("#0 (selected)\n  All Dealer Groups\n#1\n  Lakeside Auto Group\n#2\n  Prairie Motor Company\n#3\n  Summit Dealer Network\n", groups);
                app.Do("choose 2");
                app.Do("button positive");
                app.Do("item recyclerView 1");
                Assert.Contains("#0 (selected)\n  All Dealerships\n#1\n  Prairie Toyota\n#2\n  Prairie Nissan\n[", app.WaitFor("-- dialog: Select Dealership --"));
                app.Do("choose 1");
                app.Do("button positive");
                Pick(app, 2, date);
                // The filter screen uses its own view IDs, so the row text from `Rows` is
                // rewritten to match them.
                Assert.Contains(Rows("Dealer Group", "Prairie Motor Company", "Dealership", "Prairie Toyota", "Report Date", date.ToString("MMM dd, yyyy")).Replace("title_TextView", "filterRowTitleTextView").Replace("detail_TextView", "filterRowDetailTextView"), Flat(app.Do("screen")));

                app.Do("tap applyButton");
                // A report date other than today changes the header to "Updated Through:" and
                // shows the clear-filter button.
                var screen = app.WaitFor("dateTextView: Updated Through:\n  " + date.ToString("MMM dd, yyyy"), "clearFilterFloatingActionButton");
                var filtered = Facts("Contract Quick Facts", Contracts(seed, date, toyota));
                Assert.Contains(filtered, Flat(screen));
                Assert.Contains(Facts("CLAIMS PAID", ClaimsPaid(seed, date, toyota)), Flat(app.Do("tab tabLayout 1")));
                // Under the filter the Warranty Forever tab counts only dealer 201's General calls
                // up to the report date.
                Assert.Contains(Rows("Calls ITD", seed.Calls.Count(c => c.Kind == "General" && c.Dealer == 201 && In(c.DaysAgo, "ITD", date))), Flat(app.Do("tab tabLayout 2")));
                Assert.Contains($"{date.Year} Total Spread of Contracts through {date:MMMM} {date.Day}", app.Do("tab tabLayout 3"));

                // Reopening the filter, confirming the group dialog without a change and leaving
                // through the toolbar without Apply must keep the applied filter and its clear
                // button.
                app.Do("tap filterFloatingActionButton");
                app.Do("item recyclerView 0");
                app.Do("button positive");
                app.Do("tap toolbarMain");
                screen = app.Do("tab tabLayout 0");
                Assert.Contains(filtered, Flat(screen));
                Assert.Contains("clearFilterFloatingActionButton", screen);

                var unfiltered = Facts("Contract Quick Facts", Contracts(seed, Today));
                // The screen returned by this tap already lacks the clear button, while the
                // unfiltered counts may arrive only after the reload.
                screen = app.Do("tap clearFilterFloatingActionButton");
                Assert.Contains(unfiltered, Flat(app.WaitFor("dateTextView: Updated:\n")));
                Assert.DoesNotContain("clearFilterFloatingActionButton", screen);

                // Applies only a date, checks that the filter screen still shows it, then expects
                // Reset to drop the filter the way the clear button does.
                app.Do("tap filterFloatingActionButton");
                Pick(app, 2, date);
                app.Do("tap applyButton");
                app.WaitFor("Updated Through:", "clearFilterFloatingActionButton");
                app.Do("tap filterFloatingActionButton");
                Assert.Contains("filterRowDetailTextView: " + date.ToString("MMM dd, yyyy"), app.Do("screen"));
                screen = app.Do("tap resetButton");
                Assert.Contains(unfiltered, Flat(app.WaitFor("dateTextView: Updated:\n")));
                Assert.DoesNotContain("clearFilterFloatingActionButton", screen);
            }
        }

        [Fact]
        public void ContractDetailsListTheTopStoresAndProductGroupsByPage()
        {
            // Moving today's agreements to yesterday empties every Today list. The 25 extra groups
            // push the ITD product list past one page.
            using (var app = Dashboard(seed => { seed.Agreements.Where(a => a.DaysAgo == 0).ToList().ForEach(a => a.DaysAgo = 1); MoreGroups(seed, 25); }))
            {
                var seed = app.Seed;
                // List entry 2 opens the Today stores, which must show the empty-state row.
                var screen = Flat(app.Do("item dashboardListRecyclerView 2"));
                Assert.Contains("== Top Stores Today ==\ntoolBarTop: (<) Top Stores Today\ntabLayout: [STORES]  PRODUCTS\nnoResultsRowTextView: No Results", screen);
                app.Do("menu home");

                screen = Flat(app.Do("item dashboardListRecyclerView 5"));
                Assert.Contains("== Top Stores ITD ==", screen);
                // Anchoring on "PRODUCTS" and "Updated:" makes the store list match in full and in
                // rank order.
                Assert.Contains("PRODUCTS\n" + Listed(Top(seed, a => seed.Dealership(a.Dealer).Name, "ITD")) + "\nrefreshedTextView: Updated:", screen);

                var groups = Top(seed, a => seed.Product(a).Group, "ITD");
                // Between 21 and 39 groups means the first page of 20 is full and a second page
                // ends the list.
                Assert.InRange(groups.Count, 21, 39);
                screen = Flat(app.Do("tab tabLayout 1"));
                Assert.Contains("== Top Product Groups ITD ==", screen);
                // The first page shows 20 rows followed by a loading row; scrolling loads the
                // rest.
                Assert.Contains(Listed(groups.Take(20)) + "\nconfirmationProgressBar: (loading)\n", screen);
                screen = Flat(app.Do("scroll recyclerView"));
                // "PRODUCTS]" is the tab bar with Products selected, so this checks the complete
                // list right after it.
                Assert.Contains("PRODUCTS]\n" + Listed(groups) + "\nrefreshedTextView: Updated:", screen);
            }
        }

        [Fact]
        public void ViewChartShowsTheTopFiveOfEachTab()
        {
            using (var app = Dashboard())
            {
                var seed = app.Seed;
                // Takes the first five of a ranking; each slice is labelled "name (count)" and
                // valued by its count.
                string Pie(List<string> top) => "chart (legend)\nPieSeries: " + string.Join(", ", top.Take(5).Select(t => t.Split('=')[0] + " (" + t.Split('=')[1] + ")=" + t.Split('=')[1]));
                // List entry 4 opens the YTD stores, from which the chart is opened.
                app.Do("item dashboardListRecyclerView 4");
                var screen = Flat(app.Do("menu viewChart"));
                Assert.Contains("headerTitleTextView: Top 5 Stores YTD\n" + Pie(Top(seed, a => seed.Dealership(a.Dealer).Name, "YTD")), screen);
                screen = Flat(app.Do("tab contractdetailschartfragment_tabLayout 1"));
                Assert.Contains("headerTitleTextView: Top 5 Product Groups YTD\n" + Pie(Top(seed, a => seed.Product(a).Group, "YTD")), screen);
            }
        }

        [Fact]
        public void DealershipShowsItsQuickFactsAndItsTopProductGroupsByPage()
        {
            using (var app = Dashboard(seed => MoreGroups(seed, 25)))
            {
                var seed = app.Seed;
                Func<SeedAgreement, bool> kia = a => a.Dealer == 302;
                app.Do("item dashboardListRecyclerView 5");
                Assert.StartsWith("Summit Kia=", Top(seed, a => seed.Dealership(a.Dealer).Name, "ITD")[0]);
                // Entry 0 of the store list opens the top store.
                var screen = Flat(app.Do("item recyclerView 0"));
                // A store's card uses the store name as its header and counts only that dealer's
                // contracts.
                Assert.Contains(Facts("Summit Kia", Contracts(seed, Today, kia)) + "\ntoolbarlayout_titletextview: Updated:", screen);

                var groups = Top(seed, a => seed.Product(a).Group, "ITD", kia);
                Assert.InRange(groups.Count, 21, 39);
                // Within the store, list entry 5 opens its ITD product groups, paged like the
                // Dashboard's list.
                screen = Flat(app.Do("item dashboardListRecyclerView 5"));
                Assert.Contains("== Top Product Groups ITD ==", screen);
                Assert.Contains(Listed(groups.Take(20)) + "\nconfirmationProgressBar: (loading)\n", screen);
                Assert.Contains("(<) Top Product Groups ITD\n" + Listed(groups) + "\ntoolbarlayout_titletextview", Flat(app.Do("scroll recyclerView")));

                app.Do("back");
                // All added contracts are dated yesterday, and the assertion expects the store to
                // have none today.
                Assert.Contains("(<) Top Product Groups Today\nnoResultsRowTextView: No Results\n", Flat(app.Do("item dashboardListRecyclerView 2")));
            }
        }

        [Fact]
        public void UpOrBackLeavesEachDrillDownScreen()
        {
            using (var app = Dashboard())
            {
                // The top YTD store's name, which the store screen shows as its header.
                var store = Top(app.Seed, a => app.Seed.Dealership(a.Dealer).Name, "YTD")[0].Split('=')[0];
                // The same path is walked twice, leaving once by Up and once by Back.
                foreach (var leave in new[] { "menu home", "back" })
                {
                    app.Do("item dashboardListRecyclerView 4");
                    app.Do("menu viewChart");
                    // The chart toolbar returns to the list without the chart.
                    Assert.DoesNotContain("Top 5 Stores", app.Do("tap contractdetailschartfragment_toolBar"));
                    app.Do("item recyclerView 0");
                    app.WaitFor("toolbarlayout_titletextview");
                    // List entry 3 within the store opens its MTD product groups.
                    app.Do("item dashboardListRecyclerView 3");
                    Assert.Contains("== Top Product Groups MTD ==", app.Do("screen"));
                    // Each leave steps back one screen: store, then store list, then Dashboard.
                    Assert.Contains("headerTitleTextView: " + store, app.Do(leave));
                    Assert.Contains("== Top Stores YTD ==", app.Do(leave));
                    Assert.Contains("== Dashboard ==", app.Do(leave));
                }
            }
        }

        [Fact]
        public void FilterValuesGoToTheQueryAsGroupDealerAndDate()
        {
            using (var app = Dashboard())
            {
                var seed = app.Seed;
                var date = Today.AddDays(-100);
                app.Do("tap filterFloatingActionButton");
                // Choosing group entry 1 restricts counts to dealerships whose `Group` is 1. No
                // date is set, so the header stays "Updated:".
                Pick(app, 0, 1);
                app.Do("tap applyButton");
                var screen = app.WaitFor("clearFilterFloatingActionButton", "dateTextView: Updated:\n");
                Assert.Contains(Facts("Contract Quick Facts", Contracts(seed, Today, a => seed.Dealership(a.Dealer).Group == 1)), Flat(screen));

                app.Do("tap filterFloatingActionButton");
                // Group entry 0 returns to all groups, so only the date narrows this query.
                Pick(app, 0, 0);
                Pick(app, 2, date);
                app.Do("tap applyButton");
                screen = app.WaitFor("clearFilterFloatingActionButton", "dateTextView: Updated Through:\n");
                Assert.Contains(Facts("Contract Quick Facts", Contracts(seed, date)), Flat(screen));

                // After a clear, applying a filter that picks only "All Dealer Groups" counts as
                // no filter and shows no clear button.
                app.Do("tap clearFilterFloatingActionButton");
                app.Do("tap filterFloatingActionButton");
                Pick(app, 0, 0);
                app.Do("tap applyButton");
                Assert.DoesNotContain("clearFilterFloatingActionButton", app.WaitFor("dateTextView: Updated:\n"));
            }
        }

        [Fact]
        public void PagingEndsWithAShortOrEmptyPage()
        {
            using (var app = Dashboard(seed => MoreGroups(seed, 17)))
            {
                var seed = app.Seed;
                var groups = Top(seed, a => seed.Product(a).Group, "ITD");
                Assert.Equal(20, groups.Count);
                app.Do("item dashboardListRecyclerView 5");
                var screen = Flat(app.Do("tab tabLayout 1"));
                // A full first page is still followed by a loading row, since the list cannot yet
                // know that no more rows exist.
                Assert.Contains(Listed(groups) + "\nconfirmationProgressBar: (loading)\n", screen);
                screen = Flat(app.Do("scroll recyclerView"));
                Assert.Contains("PRODUCTS]\n" + Listed(groups) + "\nrefreshedTextView: Updated:", screen);
                // The second page comes back empty, so further scrolling leaves the screen
                // unchanged.
                Assert.Equal(screen, Flat(app.Do("scroll recyclerView")));
            }
        }

        [Fact]
        public void RollingTrendShowsTheTrendAloneWhenTheYearHasNoContractsYet()
        {
            using (var app = Dashboard())
            {
                var seed = app.Seed;
                // Picks the latest January 1 within five years that has no agreement dated on it;
                // `First` throws if there is none.
                var newYear = Enumerable.Range(0, 5).Select(k => new DateTime(Today.Year - k, 1, 1)).First(d => !seed.Agreements.Any(a => Seed.Day(a.DaysAgo) == d));
                app.Do("tap filterFloatingActionButton");
                Pick(app, 2, newYear);
                app.Do("tap applyButton");
                app.Do("tab tabLayout 3");
                var screen = app.WaitFor("13-MONTH ROLLING TREND");
                // The trend still starts twelve months before the report date, while the year's
                // spread is left out instead of showing "No Results".
                Assert.Contains(newYear.AddMonths(-12).ToString("MMM yy", CultureInfo.InvariantCulture) + "=", screen);
                Assert.DoesNotContain("Total Spread", screen);
                Assert.DoesNotContain("No Results", screen);
            }
        }

        [Fact]
        public void ATabChosenWhileTheOtherLoadsIsLoadedInstead()
        {
            using (var app = Dashboard())
            {
                var seed = app.Seed;
                // Both commands are issued while the server holds its answers, so the tab switch
                // happens during the stores load. The products list must be what ends up on
                // screen.
                app.WhileServerWaits(() => { app.Do("item dashboardListRecyclerView 4"); app.Do("tab tabLayout 1"); });
                Assert.Contains("PRODUCTS]\n" + Listed(Top(seed, a => seed.Product(a).Group, "YTD")) + "\nrefreshedTextView: Updated:", Flat(app.WaitFor("refreshedTextView: Updated:")));
                // The same race for the chart: switching back to stores during the load must end
                // on the stores pie.
                app.WhileServerWaits(() => { app.Do("menu viewChart"); app.Do("tab contractdetailschartfragment_tabLayout 0"); });
                Assert.Contains("Top 5 Stores YTD\nchart (legend)\nPieSeries: " + Top(seed, a => seed.Dealership(a.Dealer).Name, "YTD")[0].Split('=')[0] + " (",
                    Flat(app.WaitFor("general_toolBarBottom_title_textView: Updated:")));
            }
        }

        [Fact]
        public void ANetworkFailureShowsAnErrorAndAPullLoadsAgain()
        {
            using (var app = Dashboard())
            {
                // Runs a command offline, dismisses every Connection Error dialog until none is
                // left, then expects a pull back online to load the screen.
                void FailsThenLoads(string command, string loaded)
                {
                    app.Offline(() => app.Do(command));
                    var screen = app.WaitFor("-- dialog: Connection Error --");
                    while (screen.Contains("-- dialog: Connection Error --")) screen = app.Do("button neutral");
                    Assert.Contains(loaded, app.Do("refresh swipeRefreshLayout"));
                }
                FailsThenLoads("tab tabLayout 3", "13-MONTH ROLLING TREND");
                // Returns to Contracts so that the Dashboard list is on screen for the
                // drill-downs.
                app.Do("tab tabLayout 0");
                // Covers the store list, then the top store's page, then that store's product
                // groups.
                FailsThenLoads("item dashboardListRecyclerView 5", "refreshedTextView: Updated:");
                FailsThenLoads("item recyclerView 0", "toolbarlayout_titletextview: Updated:");
                FailsThenLoads("item dashboardListRecyclerView 5", "toolbarlayout_titletextview: Updated:");
            }
        }

        [Fact]
        public async Task CancelOrAFailureOnTheLoadingListLeavesTheFilterUsable()
        {
            using (var app = Dashboard())
            using (var sent = new SemaphoreSlim(0))
            {
                // Holds the subscription to all listeners and each per-listener subscription; it
                // is locked because listener callbacks can run on other threads.
                var subscriptions = new List<IDisposable>();
                subscriptions.Add(DiagnosticListener.AllListeners.Subscribe(new Observer<DiagnosticListener>(listener =>
                {
                    // Every HTTP request sent through the handler raises an event whose key ends
                    // in ".Start", which releases one permit.
                    if (listener.Name == "HttpHandlerDiagnosticListener")
                        lock (subscriptions) subscriptions.Add(listener.Subscribe(new Observer<KeyValuePair<string, object>>(e => { if (e.Key.EndsWith(".Start")) sent.Release(); })));
                })));
                try
                {
                    app.Do("tap filterFloatingActionButton");
                    Task<string> loading;
                    // The server answers the list only once the seed is free again, so the list is still loading when Cancel is pressed.
                    lock (app.Seed)
                    {
                        // The command runs on another task so that the test can act while the list
                        // request is pending.
                        loading = Task.Run(() => StandIn.Device.Execute("item recyclerView 0"));
                        // Waits up to 30 seconds for the list request to actually be sent before
                        // pressing the button.
                        Assert.True(sent.Wait(TimeSpan.FromSeconds(30)));
                        Assert.StartsWith("==", app.Do("button positive"));
                    }
                    // Awaited only after the lock is released, since the server cannot answer
                    // before then.
                    await loading;
                }
                finally
                {
                    // Every subscription is disposed, even if a step above failed.
                    lock (subscriptions) subscriptions.ForEach(s => s.Dispose());
                }
                Assert.DoesNotContain("Loading list...", app.Do("screen"));
                app.Offline(() =>
                {
                    // Offline, both the group list and the dealership list must fail with a dialog
                    // and leave no loading text behind.
                    foreach (var row in new[] { 0, 1 })
                    {
                        app.Do("item recyclerView " + row);
                        app.WaitFor("-- dialog: Connection Error --");
                        Assert.DoesNotContain("Loading list...", app.Do("button neutral"));
                    }
                });
                // Back online, the group list loads normally.
                app.Do("item recyclerView 0");
                Assert.Contains("Prairie Motor Company", app.WaitFor("-- dialog: Select Dealer Group --"));
            }
        }

        /// <summary>
        /// Forwards each value to the given action and ignores errors and completion.
        /// </summary>
        class Observer<T> : IObserver<T>
        {
            readonly Action<T> _next;
            public Observer(Action<T> next) { _next = next; }
            public void OnNext(T value) => _next(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }
}
