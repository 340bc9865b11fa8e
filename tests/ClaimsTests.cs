using System;
using System.IO;
using System.Linq;
using MELBETRA.Server;
using StandIn;
using Xunit;

namespace MELBETRA.Tests
{
    /// <summary>Claims Desktop on the device, from the launcher, against the stand-in server and its seed.</summary>
    public class ClaimsTests
    {
        /// <summary>
        /// Every agreement card shows its customer name after this label, so counting the label
        /// counts the cards, and Card plus a name checks that the name sits on a card rather than
        /// elsewhere on screen.
        /// </summary>
        const string Card = "agreementCustomerNameTextView: ";

        /// <summary>
        /// Builds the session with the given screen size and seed edit and signs in as the given
        /// user. It opens the first home item and returns only once the Claims Desktop title and
        /// Updated are shown, so each test starts from a loaded first page.
        /// </summary>
        static AppSession Open(bool largeScreen = false, Action<Seed> seed = null, string userName = "dcole", string password = "orange42")
        {
            var app = new AppSession(largeScreen, seed);
            app.LoginAsClient(userName, password);
            app.Do("item home_list 0");
            app.WaitFor("== Claims Desktop ==", "Updated");
            return app;
        }

        /// <summary>
        /// Counts occurrences by splitting: pieces minus one. For example, "a-b-c" split on "-"
        /// gives 3 pieces, so 2, and an absent text gives 1 piece, so 0.
        /// </summary>
        static int Count(string screen, string text) => screen.Split(text).Length - 1;

        /// <summary>The part of the search screen under one group's header, up to the next header.</summary>
        static string Group(string screen, string title) =>
            screen.Split("searchListHeaderTextView: ").FirstOrDefault(s => s.StartsWith(title)) ?? "";


        [Fact]
        public void ListShowsAgreementCardsPagesAndRefreshes()
        {
            using (var app = Open())
            {
                // Taken before the seed is changed; once the list is fully scrolled it must show
                // exactly this many cards.
                int withClaims = app.Seed.Agreements.Count(app.Seed.HasClaims);
                var screen = app.WaitFor("Alice Moreno", "WF100100", "Warranty Forever", "ACTIVE", "CANCELLED");
                // The first page holds 20 cards, and the row after them, #20, is the loading
                // indicator for the next page.
                Assert.Equal(20, Count(screen, Card));
                Assert.Contains("#20\n  confirmationProgressBar: (loading)", screen);

                // Scrolling fetches the rest, so the card count reaches every agreement with
                // claims and the loading row is gone.
                screen = app.Do("scroll ClaimsDesktopListRecyclerView");
                Assert.Equal(withClaims, Count(screen, Card));
                Assert.Contains("Yusuf Amini", screen);
                Assert.DoesNotContain("(loading)", screen);

                // A refresh made offline must raise Connection Error; the neutral button below
                // dismisses it.
                app.Offline(() =>
                {
                    app.Do("refresh ClaimsDesktopSwipeRefreshLayout");
                    app.WaitFor("-- dialog: Connection Error --");
                });
                app.Do("button neutral");
                // Dropping the claims of Alice Moreno's agreement, WF100100, on the server under
                // the seed lock makes the next refresh leave her card out while Carla Jensen's
                // stays.
                lock (app.Seed) app.Seed.Claims.RemoveAll(c => c.Agreement == "WF100100");
                app.Do("refresh ClaimsDesktopSwipeRefreshLayout");
                // The wait is on Updating... going away rather than on a text appearing, because
                // the check is that a name is absent.
                screen = app.WaitUntil(s => !s.Contains("Updating..."), "the refreshed list");
                Assert.DoesNotContain("Alice Moreno", screen);
                Assert.Contains(Card + "Carla Jensen", screen);
            }
        }

        [Fact]
        public void ListEndsPagingOnAnEmptyPage()
        {
            // The test expects 20 cards to remain once these four agreements lose their claims, so
            // the page after the first comes back empty and the list must stop showing the loading
            // row.
            using (var app = Open(seed: s => s.Claims.RemoveAll(c => new[] { "WF100121", "PT100122", "WF100123", "TW100124" }.Contains(c.Agreement))))
            {
                var screen = app.WaitFor("(loading)");
                Assert.Equal(20, Count(screen, Card));
                screen = app.Do("scroll ClaimsDesktopListRecyclerView");
                Assert.Equal(20, Count(screen, Card));
                Assert.DoesNotContain("(loading)", screen);
            }
        }

        [Fact]
        public void FilterByDealerGroupAndDealershipThenClearIt()
        {
            // Summit Kia (302) keeps no agreement with claims.
            using (var app = Open(seed: s => s.Claims.RemoveAll(c => s.Agreement(c.Agreement).Dealer == 302)))
            {
                app.Do("tap ClaimsDesktopFilterClaimsButton");
                // The dealer group picker shows Loading list... while the server stalls, and the
                // positive button is pressed before it answers, so the picker must leave a pending
                // load.
                app.WhileServerWaits(() =>
                {
                    app.Do("item filterRecyclerView 0");
                    app.WaitFor("Loading list...");
                    app.Do("button positive");
                });
                // Offline, the picker fails with Connection Error, and after its neutral button no
                // loading text may remain.
                app.Offline(() =>
                {
                    app.Do("item filterRecyclerView 0");
                    app.WaitFor("-- dialog: Connection Error --");
                });
                Assert.DoesNotContain("Loading list...", app.Do("button neutral"));
                var screen = app.Do("item filterRecyclerView 0");
                Assert.Contains("-- dialog: Select Dealer Group --", screen);
                Assert.Contains("All Dealer Groups", screen);
                // Choice 3 is Summit Dealer Network, as the next assert checks; the dealership
                // list then holds only that group's dealers.
                app.Do("choose 3");
                screen = app.Do("button positive");
                Assert.Contains("filterRowDetailTextView: Summit Dealer Network", screen);
                screen = app.Do("item filterRecyclerView 1");
                Assert.Contains("Summit Hyundai", screen);
                Assert.DoesNotContain("Lakeside Honda", screen);
                // Choice 2 is Summit Kia, dealer 302, whose claims the seed edit removed. Applying
                // the filter must therefore show the empty message together with the clear-filter
                // button.
                app.Do("choose 2");
                app.Do("button positive");
                app.Do("tap applyFilterButton");
                app.WaitFor("No Agreements To Display", "ClaimsDesktopClearFilterClaimsButton");

                // The filter screen keeps the group chosen before, so only the dealership changes,
                // to choice 1, Summit Hyundai (dealer 301).
                app.Do("tap ClaimsDesktopFilterClaimsButton");
                app.Do("item filterRecyclerView 1");
                app.Do("choose 1");
                app.Do("button positive");
                app.Do("tap applyFilterButton");
                screen = app.WaitFor("Updated");
                // The expected cards come from the seed: every dealer 301 agreement that has
                // claims, each shown once.
                var hyundai = app.Seed.Agreements.Where(a => a.Dealer == 301 && app.Seed.HasClaims(a)).ToList();
                Assert.Equal(hyundai.Count, Count(screen, Card));
                Assert.All(hyundai, a => Assert.Contains(a.Number, screen));

                // Clearing returns to the unfiltered first page of 20 cards and hides the clear
                // button.
                app.Do("tap ClaimsDesktopClearFilterClaimsButton");
                screen = app.WaitFor(Card + "Alice Moreno");
                Assert.Equal(20, Count(screen, Card));
                Assert.DoesNotContain("ClaimsDesktopClearFilterClaimsButton", screen);
            }
        }

        [Fact]
        public void DetailsShowTheAgreementAndItsClaimsAndCallTheCustomer()
        {
            using (var app = Open())
            {
                // The first opening of details happens offline, so Claim History shows with
                // Connection Error; after dismissing it and going back, the second try loads.
                app.Offline(() =>
                {
                    app.Do("item ClaimsDesktopListRecyclerView 0");
                    app.WaitFor("== Claim History ==", "-- dialog: Connection Error --");
                });
                app.Do("button neutral");
                app.Do("back");
                app.Do("item ClaimsDesktopListRecyclerView 0");
                var screen = app.WaitFor("== Claim History ==", "claimNumberTextView");
                Assert.Contains("agreementCustomerNameTextView: Alice Moreno", screen);
                Assert.Contains("agreementDealershipTextView: Lakeside Honda", screen);
                Assert.Contains("agreementPlanTextView: Warranty Forever Platinum", screen);
                Assert.Contains("agreementVinTextView: 1HGCV1F3XE1010001", screen);
                // Odometers show thousands separators, and the claim amount shows a dollar sign
                // and two decimals.
                Assert.Contains("agreementOdometerTextView: 12,000", screen);
                Assert.Contains("claimNumberTextView: A7001", screen);
                Assert.Contains("claimStatusTextView: PAID", screen);
                Assert.Contains("claimAmountTextView: Claim Amount: $341.34", screen);
                Assert.Contains("claimOdometerTextView: 12,300 mi.", screen);

                // Tapping the phone asks first; answering negative must open nothing outside the
                // app.
                screen = app.Do("tap agreementPhoneTextView");
                Assert.Contains("-- dialog: Contact Customer --\nCall (217)-555-1000?", screen);
                screen = app.Do("button negative");
                Assert.DoesNotContain("opened outside", screen);
                // Positive is pressed twice before the call intent is awaited. The number is
                // dialed with its punctuation stripped, so (217)-555-1000 becomes tel:2175551000.
                app.Do("tap agreementPhoneTextView");
                app.Do("button positive");
                app.Do("button positive");
                app.WaitFor("opened outside the app: android.intent.action.CALL tel:2175551000");
            }
        }

        [Fact]
        public void ClaimShowsItsComplaints()
        {
            using (var app = Open())
            {
                // Row 1's agreement has claim A7002; item 1 of its complaint history opens Claim
                // Details, which lists two complaints with their parts and labor amount.
                app.Do("item ClaimsDesktopListRecyclerView 1");
                app.WaitFor("claimNumberTextView: A7002");
                app.Do("item complaintHistoryRecyclerView 1");
                var screen = app.WaitFor("== Claim Details ==");
                Assert.Contains("claimRepairFacilityTextView: Lakeside Chevrolet", screen);
                Assert.Contains("Complaint 1", screen);
                Assert.Contains("Transmission Solenoid", screen);
                Assert.Contains("Complaint 2", screen);
                Assert.Contains("Starter Motor", screen);
                Assert.Contains("Labor Amount: $90.00", screen);
            }
        }

        [Fact]
        public void NotesListRefreshesAndSayWhenThereAreNone()
        {
            using (var app = Open())
            {
                app.Do("item ClaimsDesktopListRecyclerView 0");
                app.WaitFor("claimNumberTextView");
                // Notes open from the history screen's menu and show the seed's note for WF100100
                // with its author and type.
                app.Do("menu actionNotes");
                var screen = app.WaitFor("== Agreement Notes ==", "Updated");
                Assert.Contains("Customer called about a coolant leak. Pre-authorization requested.", screen);
                Assert.Contains("noteOpenedByTextView: Lee Park", screen);
                Assert.Contains("noteTypeTextView: General", screen);

                app.Offline(() =>
                {
                    app.Do("refresh SwipeRefreshLayout");
                    app.WaitFor("-- dialog: Connection Error --");
                });
                app.Do("button neutral");
                // A note added to the seed under its lock, with markup in its text, must appear
                // after the refresh as plain text, Claim approved.
                lock (app.Seed) app.Seed.Notes.Add(new SeedNote { Agreement = "WF100100", By = "Dana Cole", Type = "Claim", Text = "Claim <i>approved</i>." });
                app.Do("refresh SwipeRefreshLayout");
                app.WaitFor("Claim approved.");

                // Two backs lead from notes to the list; row 2's agreement has no notes in the
                // seed, so the empty message shows.
                app.Do("back");
                app.Do("back");
                app.Do("item ClaimsDesktopListRecyclerView 2");
                app.WaitFor("claimNumberTextView");
                app.Do("menu actionNotes");
                app.WaitFor("No Notes To Display");
            }
        }

        [Fact]
        public void AttachmentsShowDetailsDownloadAndCancelADownload()
        {
            using (var app = Open())
            {
                app.Do("item ClaimsDesktopListRecyclerView 0");
                app.WaitFor("claimNumberTextView");
                app.Do("menu actionAttachments");
                // The first agreement holds two seed attachments, each shown with a thumbnail
                // image.
                var screen = app.WaitFor("== Agreement Attachments ==", "agreementAttachmentName: Repair estimate", "agreementAttachmentName: Odometer photo");
                Assert.Contains("agreementAttachmentThumbnail: <image", screen);

                // The details dialog names the file and who added it; its positive button hands
                // estimate.pdf to a chooser as application/pdf.
                screen = app.Do("tap agreementAttachmentDetailsImageView");
                Assert.Contains("-- dialog: Details --", screen);
                Assert.Contains("File Name: estimate.pdf", screen);
                Assert.Contains("Added By: Lee Park", screen);
                app.Do("button positive");
                app.WaitFor("android.intent.action.CHOOSER", "files/estimate.pdf application/pdf");

                // A download started while the server stalls is cancelled with the dialog's
                // positive button; afterwards neither the progress text nor an opened file may
                // remain.
                app.WhileServerWaits(() =>
                {
                    app.Do("tap agreementAttachmentDownloadImageView");
                    app.WaitFor("Downloading...");
                    app.Do("button positive");
                });
                screen = app.Do("screen");
                Assert.DoesNotContain("Downloading...", screen);
                Assert.DoesNotContain("opened outside", screen);

                // Offline, both a refresh and a download must fail with Connection Error, each
                // dismissed with neutral; the last refresh, online, must show the Updated
                // timestamp again.
                app.Offline(() =>
                {
                    app.Do("refresh agreementdocuments_attachments_swiperefreshlayout");
                    app.WaitFor("-- dialog: Connection Error --");
                    app.Do("button neutral");
                    app.Do("tap agreementAttachmentDownloadImageView");
                    app.WaitFor("-- dialog: Connection Error --");
                });
                Assert.DoesNotContain("Downloading...", app.Do("button neutral"));
                app.Do("refresh agreementdocuments_attachments_swiperefreshlayout");
                app.WaitFor("attachments_refresh_timestamp: Updated");
            }
        }

        [Fact]
        public void AddAnAttachmentPickedPhotographedOrFilmed()
        {
            using (var app = Open())
            {
                // Before each attempt below, the file command gives the session the file to add,
                // and a choice in the Add Attachment dialog picks the source. Choices 0 and 1 need
                // one more positive press before the description is asked.
                string picture = Path.Combine(app.Seed.Folder, "photo.png");
                app.Do("item ClaimsDesktopListRecyclerView 2");
                app.WaitFor("claimNumberTextView");
                app.Do("menu actionAttachments");
                app.WaitFor("No Attachments To Display");

                // gone.png is never written, so adding it ends in the Error dialog instead of an
                // upload.
                app.Do("file " + Path.Combine(app.DataFolder, "gone.png"));
                app.Do("tap cr_attachments_fab");
                app.Do("choose 2");
                app.WaitFor("-- dialog: Attachment Description --");
                app.Do("type agreementdocuments_attachments_description_edittext Gone");
                app.Do("button positive");
                app.WaitFor("-- dialog: Error --");
                app.Do("button neutral");
                // Offline, the upload ends in Upload Failed and Connection Error. After both are
                // dismissed, the seed must hold no attachment for TW100103, the agreement of row
                // 2.
                app.Offline(() =>
                {
                    app.Do("file " + picture);
                    app.Do("tap cr_attachments_fab");
                    app.Do("choose 2");
                    app.WaitFor("-- dialog: Attachment Description --");
                    app.Do("type agreementdocuments_attachments_description_edittext Brake photo");
                    app.Do("button positive");
                    app.WaitFor("-- dialog: Upload Failed --", "-- dialog: Connection Error --");
                });
                app.Do("button neutral");
                app.Do("button positive");
                Assert.DoesNotContain(app.Seed.Attachments, a => a.Agreement == "TW100103");

                app.Do("file " + picture);
                var screen = app.Do("tap cr_attachments_fab");
                Assert.Contains("-- dialog: Add Attachment --", screen);
                Assert.Contains("Choose From Library", screen);
                app.Do("choose 2");
                app.WaitFor("-- dialog: Attachment Description --");
                // An empty description is refused with an inline Invalid Description error, and
                // the dialog stays open for typing.
                screen = app.Do("button positive");
                Assert.Contains("agreementdocuments_attachments_description_edittext: [__] ! Invalid Description", screen);
                app.Do("type agreementdocuments_attachments_description_edittext Brake photo");
                // Progress reaches 100/100 while the server stalls, so Upload Success and the new
                // row appear only once it answers.
                app.WhileServerWaits(() =>
                {
                    app.Do("button positive");
                    app.WaitFor("Uploading... (100/100)");
                });
                screen = app.WaitFor("-- dialog: Upload Success --", "agreementAttachmentName: Brake photo");
                Assert.Contains("The attachment was uploaded successfully.", screen);
                app.Do("button positive");

                app.Do("file " + picture);
                app.Do("tap cr_attachments_fab");
                app.Do("choose 0");
                app.Do("button positive");
                app.WaitFor("-- dialog: Attachment Description --");
                app.Do("type agreementdocuments_attachments_description_edittext Odometer");
                app.Do("button positive");
                screen = app.WaitFor("Upload Success", "agreementAttachmentName: Odometer");
                // Brake photo and Odometer, each with a thumbnail; the agreement had no
                // attachments before.
                Assert.Equal(2, Count(screen, "agreementAttachmentThumbnail: <image"));
                app.Do("button positive");

                string clip = Path.Combine(app.DataFolder, "clip.mp4");
                // The clip is a short fixed byte array; the test checks only that the stored
                // attachment's file name ends in .mp4.
                File.WriteAllBytes(clip, new byte[] { 0, 0, 0, 24, 102, 116, 121, 112 });
                app.Do("file " + clip);
                app.Do("tap cr_attachments_fab");
                app.Do("choose 1");
                app.Do("button positive");
                app.WaitFor("-- dialog: Attachment Description --");
                app.Do("type agreementdocuments_attachments_description_edittext Engine noise");
                app.Do("button positive");
                app.WaitFor("Upload Success", "agreementAttachmentName: Engine noise");
                Assert.EndsWith(".mp4", app.Seed.Attachments.Last().File);
            }
        }

        [Fact]
        public void AttachmentsOfferNoUploadWithoutUploadAccess()
        {
            // Signs in as lpark instead of the default user; for this account the attachments list
            // loads but has no add button.
            using (var app = Open(userName: "lpark", password: "maple17"))
            {
                app.Do("item ClaimsDesktopListRecyclerView 0");
                app.WaitFor("claimNumberTextView");
                app.Do("menu actionAttachments");
                var screen = app.WaitFor("agreementAttachmentName: Repair estimate");
                Assert.DoesNotContain("cr_attachments_fab", screen);
            }
        }

        [Fact]
        public void SearchGroupsResultsShowsMoreAndOpensDetails()
        {
            using (var app = Open())
            {
                // The search field shows its hint until text is typed; while the server stalls,
                // the hint gives way to a loading row.
                var screen = app.Do("menu ClaimsDesktopSearchMenu");
                Assert.Contains("Search agreements by customer name, agreement number or VIN", screen);
                app.WhileServerWaits(() =>
                {
                    app.Do("type search_src_text 1001");
                    Assert.DoesNotContain("Search agreements by", app.WaitFor("confirmationProgressBar: (loading)"));
                });
                // For 1001 the agreement number group is cut to three cards with SHOW MORE, and
                // Carla Jensen's agreement matches by VIN.
                screen = app.WaitFor("Matching Agreement Numbers", "Matching VINs");
                Assert.Equal(3, Count(Group(screen, "Matching Agreement Numbers"), Card));
                Assert.Contains("(SHOW MORE)", Group(screen, "Matching Agreement Numbers"));
                Assert.Contains(Card + "Carla Jensen", Group(screen, "Matching VINs"));

                // More Results shows 20 cards and a loading row. The offline scroll fails, and the
                // next scroll brings the total to 24 with no loading row left.
                app.Do("tap searchListHeaderShowMoreButton");
                screen = app.WaitFor("== More Results ==", "Showing 20+ Agreement Numbers matching \"1001\"", "(loading)");
                Assert.Equal(20, Count(screen, Card));
                app.Offline(() =>
                {
                    app.Do("scroll searchResults_list");
                    app.WaitFor("-- dialog: Connection Error --");
                });
                app.Do("button neutral");
                screen = app.Do("scroll searchResults_list");
                Assert.Equal(24, Count(screen, Card));
                Assert.DoesNotContain("(loading)", screen);
                // Item 24 opens agreement TW100124.
                app.Do("item searchResults_list 24");
                app.WaitFor("== Claim History ==", "agreementNumberTextView: TW100124");

                app.Do("back");
                app.Do("back");
                // Back twice returns to the search field; alice matches a customer, and item 1 of
                // that list opens WF100100.
                app.Do("type search_src_text alice");
                app.WaitFor("Matching Customers");
                app.Do("item customerSearchListRecyclerView 1");
                app.WaitFor("== Claim History ==", "agreementNumberTextView: WF100100");

                app.Do("back");
                // The same query fails offline with Connection Error and, online, finds nothing
                // and says so.
                app.Offline(() =>
                {
                    app.Do("type search_src_text zzz");
                    app.WaitFor("-- dialog: Connection Error --");
                });
                app.Do("button neutral");
                app.Do("type search_src_text zzz");
                app.WaitFor("No Results Found");
            }
        }

        [Fact]
        public void SearchShowsAtMostThreeAGroupInTheServersOrder()
        {
            using (var app = Open())
            {
                app.Do("menu ClaimsDesktopSearchMenu");
                // A single letter matches in all three groups, which must come in the server's
                // order (customers, agreement numbers, VINs), each cut to three cards.
                app.Do("type search_src_text t");
                var screen = app.WaitFor("Matching VINs");
                int customers = screen.IndexOf("Matching Customers"), numbers = screen.IndexOf("Matching Agreement Numbers");
                Assert.True(customers >= 0 && customers < numbers && numbers < screen.IndexOf("Matching VINs"));
                foreach (var title in new[] { "Matching Customers", "Matching Agreement Numbers", "Matching VINs" })
                    Assert.Equal(3, Count(Group(screen, title), Card));

                // For an, only customers match, exactly three, so no SHOW MORE appears.
                app.Do("type search_src_text an");
                screen = app.WaitFor("Matching Customers");
                Assert.Equal(3, Count(screen, Card));
                Assert.DoesNotContain("SHOW MORE", screen);

                // 10011 matches 10 agreement numbers, fewer than a page of 20, so More Results
                // shows all 10 with no loading row.
                app.Do("type search_src_text 10011");
                app.WaitFor("Matching Agreement Numbers");
                app.Do("tap searchListHeaderShowMoreButton");
                screen = app.WaitFor("Showing 10 Agreement Numbers matching \"10011\"");
                Assert.Equal(10, Count(screen, Card));
                Assert.DoesNotContain("(loading)", screen);
            }
        }

        [Fact]
        public void ScannedVinIsSearched()
        {
            using (var app = Open())
            {
                app.Do("menu ClaimsDesktopSearchMenu");
                app.Do("menu action_barcode");
                app.WaitFor("== Scan Barcode ==");
                // The camera command feeds the scanned text; the scanner closes, puts the VIN into
                // the search field and searches it, finding Alice Moreno's agreement.
                app.Do("camera 1HGCV1F3XE1010001");
                var screen = app.WaitFor("Matching VINs", Card + "Alice Moreno");
                Assert.Contains("search_src_text: [1HGCV1F3XE1010001]", screen);
            }
        }

        [Fact]
        public void LargeScreenShowsListAndDetailsSideBySide()
        {
            using (var app = Open(largeScreen: true))
            {
                var screen = app.WaitFor("agreementDealershipTextView: Lakeside Honda", "claimNumberTextView: A7001");
                // The first agreement is selected on opening, so its customer name shows once more
                // in the details pane: 20 list cards plus 1.
                Assert.Equal(20 + 1, Count(screen, Card));
                Assert.Contains("menu: ClaimsDesktopSearchMenu=Search  ClaimsDesktopSingleNotesMenu=Notes  ClaimsDesktopSingleActivitesMenu=Attachments", screen);

                // Picking row 3 fills the details pane with PT100104 while the list screen stays.
                app.Do("item ClaimsDesktopListRecyclerView 3");
                screen = app.WaitFor("agreementNumberTextView: PT100104", "claimStatusTextView: OPEN");
                Assert.Contains("== Claims Desktop ==", screen);

                app.Do("menu ClaimsDesktopSingleNotesMenu");
                app.WaitFor("== Agreement Notes ==", "Waiting on the repair estimate.");
                app.Do("back");
                app.Do("menu ClaimsDesktopSingleActivitesMenu");
                app.WaitFor("== Agreement Attachments ==", "No Attachments To Display");
                app.Do("back");

                // A row picked while the details of another still load wins.
                app.WhileServerWaits(() =>
                {
                    app.Do("item ClaimsDesktopListRecyclerView 1");
                    app.Do("item ClaimsDesktopListRecyclerView 5");
                });
                // Rows 1 and 5 hold WF100102 and PT100106; only PT100106's VIN may be on screen
                // once both stalled answers are in.
                screen = app.WaitFor("agreementVinTextView: " + app.Seed.Agreement("PT100106").Vin, "claimNumberTextView");
                Assert.DoesNotContain(app.Seed.Agreement("WF100102").Vin, screen);

                // A filter that matches nothing leaves no agreement to select.
                lock (app.Seed) app.Seed.Claims.RemoveAll(c => app.Seed.Agreement(c.Agreement).Dealer == 302);
                app.Do("tap ClaimsDesktopFilterClaimsButton");
                app.Do("item filterRecyclerView 0");
                app.Do("choose 3");
                app.Do("button positive");
                app.Do("item filterRecyclerView 1");
                app.Do("choose 2");
                app.Do("button positive");
                app.Do("tap applyFilterButton");
                app.WaitFor("No Agreements To Display", "ToolBarBottomTimestampTextView: Updated");
                // With no agreement selected, the notes menu leaves the user on Claims Desktop.
                Assert.Contains("== Claims Desktop ==", app.Do("menu ClaimsDesktopSingleNotesMenu"));
            }
        }

        [Fact]
        public void UpAndBackLeaveEachScreen()
        {
            using (var app = Open())
            {
                app.Do("item ClaimsDesktopListRecyclerView 0");
                app.WaitFor("claimNumberTextView");
                app.Do("item complaintHistoryRecyclerView 1");
                app.WaitFor("== Claim Details ==");
                // Up (menu home) goes back one level each time: details to history, notes and
                // attachments to history, history to the list.
                app.Do("menu home");
                app.WaitFor("== Claim History ==");
                app.Do("menu actionNotes");
                app.WaitFor("== Agreement Notes ==");
                app.Do("menu home");
                app.Do("menu actionAttachments");
                app.WaitFor("== Agreement Attachments ==");
                app.Do("menu home");
                app.WaitFor("== Claim History ==");
                app.Do("menu home");
                app.WaitFor("== Claims Desktop ==");

                app.Do("tap ClaimsDesktopFilterClaimsButton");
                // The filter closes from its toolbar's close button without applying anything.
                Assert.DoesNotContain("Filter Claims", app.Do("tap closeToolbar"));

                app.Do("menu ClaimsDesktopSearchMenu");
                app.Do("type search_src_text 1001");
                app.WaitFor("Matching Agreement Numbers");
                app.Do("tap searchListHeaderShowMoreButton");
                app.WaitFor("== More Results ==");
                // Up from More Results returns to search, and back from the scanner keeps the
                // typed query, 1001.
                app.Do("menu home");
                app.Do("menu action_barcode");
                app.WaitFor("== Scan Barcode ==");
                app.Do("back");
                app.WaitFor("search_src_text: [1001]");
                app.Do("menu home");
                app.WaitFor("== Claims Desktop ==");
            }
        }
    }
}
