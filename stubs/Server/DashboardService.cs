// Stand-in of the back-end web services: the Dashboard service, its figures counted from the seed's contracts, claims and calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using MELBETRA.PortableLibrary;

namespace MELBETRA.Server
{
    public class DashboardService
    {
        readonly Seed s;

        public DashboardService(Seed seed) { s = seed; }

        public bool Authorized(Args q) => s.User(q.S("UserName"), q.S("Password"))?.Dashboard == true;

        /// <summary>The figures for the report date, dealer group and dealership asked; null for an unknown method.</summary>
        public object Call(string method, Args q)
        {
            var date = new DateTime(q.I("ReportYear"), q.I("ReportMonth"), q.I("ReportDay"));
            string group = q.S("DealerGroupName"), dealer = q.S("DealerName");
            bool At(int id)
            {
                var d = s.Dealership(id);
                return (dealer == "" || d.Name == dealer) && (group == "" || s.DealerGroups.First(g => g.ID == d.Group).Name == group);
            }
            bool In(int daysAgo, string period)
            {
                var day = Seed.Day(daysAgo);
                return day <= date && period switch
                {
                    "Today" => day == date,
                    "MTD" => day.Year == date.Year && day.Month == date.Month,
                    "YTD" => day.Year == date.Year,
                    _ => true
                };
            }
            var contracts = s.Agreements.Where(a => At(a.Dealer)).ToList();
            int Contracts(string period) => contracts.Count(a => In(a.DaysAgo, period));
            var paid = s.Claims.Where(c => c.PaidDaysAgo != null && At(s.Agreement(c.Agreement).Dealer)).ToList();
            int Claims(string period) => paid.Count(c => In(c.PaidDaysAgo.Value, period));
            decimal Dollars(string period) => paid.Where(c => In(c.PaidDaysAgo.Value, period)).Sum(s.Approved);
            IEnumerable<(string Name, int Count)> Top(Func<SeedAgreement, string> key, string period) => contracts.Where(a => In(a.DaysAgo, period))
                .GroupBy(key).Select(g => (g.Key, g.Count())).OrderByDescending(x => x.Item2).ThenBy(x => x.Key);

            switch (method)
            {
                case "GetContractQuickFacts_Ver2":
                    return new ContractQuickFacts { ContractCountToday = Contracts("Today"), ContractCountMTD = Contracts("MTD"), ContractCountYTD = Contracts("YTD"), ContractCountITD = Contracts("ITD") };
                case "GetClaimQuickFacts_Ver2":
                    return new ClaimQuickFacts
                    {
                        ClaimCountToday = Claims("Today"), ClaimCountMTD = Claims("MTD"), ClaimCountYTD = Claims("YTD"), ClaimCountITD = Claims("ITD"),
                        ClaimDollarsToday = Dollars("Today"), ClaimDollarsMTD = Dollars("MTD"), ClaimDollarsYTD = Dollars("YTD"), ClaimDollarsITD = Dollars("ITD")
                    };
                case "GetWarrantyForeverQuickFactsRev2_Ver2":
                    return WarrantyForever(date, At, In);
                case "GetRollingTrend_Ver2":
                    return new RollingTrend.NewDataSet
                    {
                        Table1 = Enumerable.Range(0, 13).Select(k => new DateTime(date.Year, date.Month, 1).AddMonths(-k)).Select(m => new RollingTrend.NewDataSetTable1
                        {
                            AddMonthText = m.ToString("MMM yy", CultureInfo.InvariantCulture), AddMonthValue = m.Month, AddYearValue = m.Year,
                            MonthTotal = contracts.Count(a => In(a.DaysAgo, "ITD") && Seed.Day(a.DaysAgo).Year == m.Year && Seed.Day(a.DaysAgo).Month == m.Month)
                        }).ToArray()
                    };
                case "GetTotalSpread_Ver2":
                    return new TotalSpread.NewDataSet
                    {
                        Table1 = Top(a => s.Product(a).Group, "YTD").Select(x => new TotalSpread.NewDataSetTable1 { ProductGroup = x.Name, SubTotal = x.Count }).ToArray()
                    };
            }

            var top = Regex.Match(method, "^Get(Paged)?Top(Dealers|ProductGroups)(Today|MTD|YTD|ITD)?_Ver2$");
            if (!top.Success)
                return null;
            var rows = top.Groups[2].Value == "Dealers"
                ? Top(a => s.Dealership(a.Dealer).Name, top.Groups[3].Value)
                : Top(a => s.Product(a).Group, top.Groups[3].Value);
            rows = top.Groups[1].Success ? rows.Skip((Math.Max(q.I("PageNum"), 1) - 1) * EBusinessService.PageSize).Take(EBusinessService.PageSize) : rows.Take(5);
            return top.Groups[2].Value == "Dealers"
                ? new TopDealers.NewDataSet { Table1 = rows.Select(x => new TopDealers.NewDataSetTable1 { StoreName = x.Name, SubTotal = x.Count }).ToArray() }
                : new TopProductGroups.NewDataSet { Table1 = rows.Select(x => new TopProductGroups.NewDataSetTable1 { ProductGroup = x.Name, SubTotal = x.Count }).ToArray() };
        }

        /// <summary>Pre-authorization calls (first-time and previous callers) and general questions, and the active Warranty Forever contracts.</summary>
        object WarrantyForever(DateTime date, Func<int, bool> at, Func<int, string, bool> within)
        {
            var facts = new WarrantyForeverQuickFactsRev2
            {
                TotalActiveContracts = s.Agreements.Count(a => at(a.Dealer) && s.Product(a).Family == "Warranty Forever" && a.Status == "Active"
                    && Seed.Day(a.DaysAgo) <= date && s.Expiration(a) >= date)
            };
            void Set(string name, object value) => typeof(WarrantyForeverQuickFactsRev2).GetProperty(name).SetValue(facts, value);
            foreach (var period in new[] { "MTD", "YTD", "ITD" })
            {
                var calls = s.Calls.Where(c => at(c.Dealer) && within(c.DaysAgo, period)).ToList();
                foreach (var first in new[] { true, false })
                {
                    var name = first ? "FirstTimePreauthCalls" : "PreviousCallerPreauthCalls";
                    int taken = calls.Count(c => c.Kind == "Preauth" && c.FirstTime == first), converted = calls.Count(c => c.Kind == "Preauth" && c.FirstTime == first && c.Converted);
                    Set(name + "Taken" + period, taken);
                    Set(name + "Converted" + period, converted);
                    Set(name + "PercentageConverted" + period, taken == 0 ? 0m : Math.Round((decimal)converted / taken, 4));
                }
                Set("GeneralQuestionCalls" + period, calls.Count(c => c.Kind == "General"));
            }
            return facts;
        }
    }
}
