/*
 * Calls the app's service layer directly, through eBusinessManager and DashboardBroker, against
 * the server the AppSession starts, and checks answers against the session's Seed. xUnit builds a
 * new instance for each test. The constructor therefore starts a fresh session and signs
 * User.Instance out, and Dispose ends the session. Tests that need a signed-in user call
 * User.Instance.Login with the result of Login. Changes to Seed, such as LowestAppVersion, show in
 * the next call.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MELBETRA.DROID;
using MELBETRA.PortableLibrary;
using MELBETRA.Server;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace MELBETRA.Tests
{
    /// <summary>eBusinessManager and DashboardBroker against the stand-in server, with the app booted on the device, for each test.</summary>
    public class ServerTests : IDisposable
    {
        readonly AppSession _session;
        /// <summary>
        /// This is the session's own Seed, so changing it changes what the server answers for the
        /// rest of the test.
        /// </summary>
        readonly Seed _seed;

        public ServerTests()
        {
            _session = new AppSession();
            _seed = _session.Seed;
            // User.Instance is shared, so each test starts signed out.
            User.Instance.Logout();
        }

        public void Dispose() => _session.Dispose();

        /// <summary>
        /// Blocks on Result with a fresh, uncancelled token, so tests can use it in plain
        /// expressions.
        /// </summary>
        static UserAccess Login(string userName, string password) =>
            eBusinessManager.AuthenticateMobileLogin(userName, password, new CancellationTokenSource()).Result;

        [Fact]
        public async Task LoginGivesEachUsersAccessAndChecksTheAppVersion()
        {
            // A wrong password, or an account without mobile access, gives MobileLoginAccess
            // false.
            Assert.False(Login("dcole", "wrong").MobileLoginAccess);
            Assert.False(Login("sortiz", "river08").MobileLoginAccess);
            var all = Login("dcole", "orange42");
            Assert.True(all.MobileLoginAccess && all.DashboardAccess && all.WarrantyForeverAccess && all.PPMDesktopAccess && all.ClaimsDesktopAccess && all.AttachmentUploadAccess && all.ValidAppVersion);
            Assert.Equal("Dana", all.Profile.FirstName);
            var some = Login("lpark", "maple17");
            Assert.True(some.MobileLoginAccess && some.ClaimsDesktopAccess);
            Assert.False(some.WarrantyForeverAccess || some.AttachmentUploadAccess);

            // Raising LowestAppVersion to "1.1" makes the running app fail both the version check
            // and ValidAppVersion at login.
            Assert.True(await eBusinessManager.AuthenticateAppVersion());
            _seed.LowestAppVersion = "1.1";
            Assert.False(await eBusinessManager.AuthenticateAppVersion());
            Assert.False(Login("dcole", "orange42").ValidAppVersion);

            // A token cancelled before the call makes the task end as cancelled rather than
            // faulted.
            var cancelled = new CancellationTokenSource();
            cancelled.Cancel();
            var task = eBusinessManager.AuthenticateMobileLogin("dcole", "orange42", cancelled);
            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => task);
            Assert.True(task.IsCanceled);
        }

        [Fact]
        public async Task CustomerLoginFindsTheAgreementByVinNameAndZip()
        {
            // The VIN must match exactly, so a prefixed VIN fails. The first name matches
            // regardless of case ("alice"). A different zip fails.
            var customer = await eBusinessManager.AuthenticateCustomerLogin("XE1010001", "Alice", "Moreno", "62701", "", new CancellationTokenSource());
            Assert.False(customer.MobileLoginAccess);
            customer = await eBusinessManager.AuthenticateCustomerLogin("E1010001", "alice", "Moreno", "62701", "", new CancellationTokenSource());
            Assert.True(customer.MobileLoginAccess);
            Assert.NotEqual(0, customer.LoginID);
            // Looking an agreement up by VIN, full name and zip gives the same RegistrationID that
            // the customer login returned.
            var agreement = await eBusinessManager.GetAgreement(new Agreement
            {
                Contract = new Contract { VehicleVin = "E1010001" }, Customer = new Customer { FullName = "Alice Moreno", Zip = "62701" }
            });
            Assert.Equal("WF100100", agreement.Contract.AgreementNumber);
            Assert.Equal(customer.RegistrationID, agreement.Contract.RegistrationID);
            Assert.False((await eBusinessManager.AuthenticateCustomerLogin("E1010001", "Alice", "Moreno", "62702", "", new CancellationTokenSource())).MobileLoginAccess);
        }

        [Fact]
        public async Task AgreementListsFilterByDealerAndPageByTwenty()
        {
            // Both counts lie between 21 and 39, so there are exactly two non-empty pages of 20.
            // Page 2 holds the rest and page 3 is empty. The arguments are page, dealer group and
            // dealership, and 0 means no filter, since (1, 0, 0) returns a full page.
            int claims = _seed.Agreements.Count(_seed.HasClaims), ppm = _seed.Agreements.Count(_seed.HasPPM);
            Assert.InRange(claims, 21, 39);
            Assert.InRange(ppm, 21, 39);
            Assert.Equal(20, (await eBusinessManager.GetAgreementsWithClaimActivity(1, 0, 0)).Items.Count);
            Assert.Equal(claims - 20, (await eBusinessManager.GetAgreementsWithClaimActivity(2, 0, 0)).Items.Count);
            Assert.Empty((await eBusinessManager.GetAgreementsWithClaimActivity(3, 0, 0)).Items);
            var lastPpm = (await eBusinessManager.GetAgreementsWithPrePaidMaintenance(2, 0, 0)).Items;
            Assert.Equal(ppm - 20, lastPpm.Count);
            Assert.All(lastPpm, a => Assert.NotEmpty(a.PPMServices));

            // Group 1 has three dealerships. Filtering on the group returns only agreements whose
            // dealer is one of them.
            var group = (await eBusinessManager.GetDealershipList(1, new CancellationTokenSource())).Items.Select(d => d.ID).ToList();
            Assert.Equal(3, group.Count);
            var inGroup = (await eBusinessManager.GetAgreementsWithClaimActivity(1, 1, 0)).Items;
            Assert.Equal(_seed.Agreements.Count(a => _seed.HasClaims(a) && group.Contains(a.Dealer)), inGroup.Count);
            Assert.All(inGroup, a => Assert.Contains(a.Contract.DealerID, group));
            var atDealer = (await eBusinessManager.GetAgreementsWithPrePaidMaintenance(1, 1, 101)).Items;
            Assert.NotEmpty(atDealer);
            Assert.All(atDealer, a => Assert.Equal("Lakeside Honda", a.Contract.DealerName));
        }

        [Fact]
        public async Task SearchGroupsResultsByFieldName()
        {
            // An empty FieldName searches every field. Each result carries the group it matched in
            // and the value that was typed. "Moreno" matches customers only.
            var mixed = await eBusinessManager.SearchAgreementsWithClaimActivity_ByValue(1, new SearchCriteria { FieldName = "", FieldValue = "p" }, new CancellationTokenSource());
            Assert.Equal(new[] { "Agreement Numbers", "Customers", "VINs" }, mixed.Items.Select(r => r.SearchCriteria.FieldName).Distinct().OrderBy(n => n));
            Assert.All(mixed.Items, r => Assert.Equal("p", r.SearchCriteria.FieldValue));
            var one = await eBusinessManager.SearchAgreementsWithClaimActivity_ByValue(1, new SearchCriteria { FieldName = "", FieldValue = "Moreno" }, new CancellationTokenSource());
            Assert.Equal("Customers", Assert.Single(one.Items).SearchCriteria.FieldName);

            // "0" matches more than 20 in each of three groups, so page 1 caps every group at 20.
            // Page 2 with one result's SearchCriteria continues only that group.
            var page1 = await eBusinessManager.SearchAgreementsWithPrePaidMaintenance_ByValue(1, new SearchCriteria { FieldName = "", FieldValue = "0" }, new CancellationTokenSource());
            var groups = page1.Items.GroupBy(r => r.SearchCriteria.FieldName).ToDictionary(g => g.Key, g => g.Count());
            Assert.Equal(new[] { "Agreement Numbers", "Card Numbers", "VINs" }, groups.Keys.OrderBy(k => k));
            Assert.All(groups.Values, count => Assert.Equal(20, count));
            var page2 = await eBusinessManager.SearchAgreementsWithPrePaidMaintenance_ByValue(2, page1.Items[0].SearchCriteria, new CancellationTokenSource());
            Assert.Equal(_seed.Agreements.Count(_seed.HasPPM) - 20, page2.Items.Count);
            Assert.All(page2.Items, r => Assert.Equal(page1.Items[0].SearchCriteria.FieldName, r.SearchCriteria.FieldName));
        }

        [Fact]
        public async Task CardNumberRegisteredIsReadBackByGetAgreement()
        {
            // Picks a PPM agreement with no card number that is not marked NoCard. Its card image
            // can be downloaded before any number is registered.
            var unregistered = _seed.Agreements.First(a => _seed.HasPPM(a) && a.Card == "" && !a.NoCard);
            var agreement = await eBusinessManager.GetAgreement(new Agreement { Contract = new Contract { AgreementNumber = unregistered.Number } });
            Assert.Equal("", agreement.Contract.SRPCardNumber);
            Assert.NotEmpty((await eBusinessManager.DownloadMaintenanceCard(agreement)).Data.HighResolution);

            var taken = _seed.Agreements.First(a => a.Card != "").Card;
            // A number already held by another agreement is refused. A new number is accepted and
            // read back by GetAgreement.
            Assert.False(await eBusinessManager.AddCustomerSRPCardNumber(agreement, taken, new CancellationTokenSource()));
            Assert.True(await eBusinessManager.AddCustomerSRPCardNumber(agreement, "7001000000999999", new CancellationTokenSource()));
            Assert.Equal("7001000000999999", (await eBusinessManager.GetAgreement(agreement)).Contract.SRPCardNumber);
        }

        [Fact]
        public async Task UploadIsListedAfterwardsWithItsData()
        {
            var agreement = await eBusinessManager.GetAgreement(new Agreement { Contract = new Contract { AgreementNumber = "WF100102" } });
            int before = (await eBusinessManager.GetAttachmentHistory(agreement)).Items.Count;
            // 60000 bytes cycling through 0 to 255, base64-encoded. The progress callback keeps
            // the latest sent and total values.
            var data = Convert.ToBase64String(Enumerable.Range(0, 60000).Select(i => (byte)i).ToArray());
            long sent = 0, total = -1;

            User.Instance.Login(Login("lpark", "maple17"));
            // An account without upload access gets 0 instead of an attachment id.
            Assert.Equal(0, await eBusinessManager.UploadAttachment(data, "Refused", "bin", agreement, null));
            User.Instance.Login(Login("dcole", "orange42"));
            int id = await eBusinessManager.UploadAttachment(data, "Oil leak photo", "png", agreement, (s, t) => { sent = s; total = t; });

            Assert.True(id > 0);
            // The final progress report counts everything sent. Its total exceeds the base64
            // text's length.
            Assert.Equal(total, sent);
            Assert.True(total > data.Length);
            var history = (await eBusinessManager.GetAttachmentHistory(agreement)).Items;
            Assert.Equal(before + 1, history.Count);
            // The history entry shows the signed-in profile as AddedBy and empty Data. The
            // download and the thumbnail return the full data, and the file name keeps the given
            // extension.
            var listed = Assert.Single(history, a => a.ID == id);
            Assert.Equal(("Oil leak photo", "Dana Cole", ""), (listed.Description, listed.AddedBy, listed.Data));
            var download = await eBusinessManager.DownloadAttachment(agreement, listed, new CancellationTokenSource());
            Assert.Equal(data, download.Data);
            Assert.EndsWith(".png", download.FileName);
            Assert.Equal(data, await eBusinessManager.DownloadAttachmentThumbnail(agreement, listed));
        }

        [Fact]
        public void DashboardFiguresFollowTheReportDateAndDealership()
        {
            User.Instance.Login(Login("dcole", "orange42"));
            // With no DashboardFilter set, figures are for today: ContractCountToday counts
            // agreements with DaysAgo 0, and ContractCountITD counts all of them.
            var today = new DashboardBroker().GetContractQuickFacts();
            Assert.Equal(_seed.Agreements.Count(a => a.DaysAgo == 0), today.ContractCountToday);
            Assert.Equal(_seed.Agreements.Count, today.ContractCountITD);

            // Moving ReportDate back 30 days counts that day's agreements as "today" and only
            // agreements at least 30 days old as ITD.
            User.Instance.DashboardFilter = new DashboardFilter { ReportDate = DateTime.Today.AddDays(-30) };
            var earlier = new DashboardBroker().GetContractQuickFacts();
            Assert.Equal(_seed.Agreements.Count(a => a.DaysAgo == 30), earlier.ContractCountToday);
            Assert.Equal(_seed.Agreements.Count(a => a.DaysAgo >= 30), earlier.ContractCountITD);
            Assert.True(earlier.ContractCountITD < today.ContractCountITD);

            // The dealership name narrows ITD to dealer 101. The rolling trend has 13 rows, and
            // the ITD product-group subtotals add up to the same count.
            var honda = new DashboardBroker().GetContractQuickFacts("", "Lakeside Honda");
            Assert.Equal(_seed.Agreements.Count(a => a.DaysAgo >= 30 && a.Dealer == 101), honda.ContractCountITD);
            Assert.Equal(13, new DashboardBroker().GetRollingTrend().Table1.Length);
            Assert.Equal(honda.ContractCountITD, new DashboardBroker().GetTopProductGroups(1, "", "Lakeside Honda", "ITD").Table1.Sum(r => r.SubTotal));

            // A profile with a wrong password makes the broker's call throw.
            User.Instance.Login(new UserAccess { Profile = new Profile { UserName = "dcole", UserPassword = "wrong" } });
            Assert.ThrowsAny<Exception>(() => new DashboardBroker().GetContractQuickFacts());
        }
    }
}
