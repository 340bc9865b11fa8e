// Stand-in of the back-end web services: the eBusiness service, one entry a method, its parameters named after eBusinessManager's arguments.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using MELBETRA.PortableLibrary;

namespace MELBETRA.Server
{
    public class EBusinessService
    {
        public const int PageSize = 20;
        static readonly string[] ImageExtensions = { ".png", ".jpg", ".jpeg", ".gif", ".bmp" };

        readonly Seed s;
        public readonly Dictionary<string, Func<Args, object>> Methods;

        public EBusinessService(Seed seed)
        {
            s = seed;
            Methods = new Dictionary<string, Func<Args, object>>(StringComparer.OrdinalIgnoreCase)
            {
                ["AuthenticateAppVersion"] = q => ValidVersion(q),
                ["AuthenticateMobileLogin"] = MobileLogin,
                ["AuthenticateCustomerLogin"] = CustomerLogin,
                ["AddDevice"] = AddDevice,
                ["AddUserRegistrationDevice"] = q => LinkDevice(q, s.Users.Any(u => u.UserName == q.S("userName")) ? q.S("userName") : null, 0),
                ["AddCustomerLoginDevice"] = q => LinkDevice(q, null, s.CustomerLogins.Any(l => l.ID == q.I("loginID")) ? q.I("loginID") : 0),
                ["DownloadUserGuide"] = q => s.ReadBase64(s.UserGuide),
                ["GetAgreement"] = q => s.ToAgreement(Find(q)),
                ["GetAgreementsWithClaimActivity"] = q => List(q, s.HasClaims, a => s.Claims.Where(c => c.Agreement == a.Number).Min(c => c.DaysAgo)),
                ["GetAgreementsWithPrePaidMaintenance"] = q => List(q, s.HasPPM, a => a.DaysAgo),
                ["SearchAgreementsWithClaimActivity_ByValue"] = q => Search(q, s.HasClaims, "Customers", "Agreement Numbers", "VINs"),
                ["SearchAgreementsWithPrePaidMaintenance_ByValue"] = q => Search(q, s.HasPPM, "Customers", "Agreement Numbers", "VINs", "Card Numbers"),
                ["GetDealerGroupList"] = q => new DealerGroupList { Items = s.DealerGroups },
                ["GetDealershipList"] = q => new DealershipList
                {
                    Items = s.Dealerships.Where(d => q.I("dealerGroupID") == 0 || d.Group == q.I("dealerGroupID")).Select(s.ToDealership).ToList()
                },
                ["GetNoteHistory"] = q => new NoteList
                {
                    Items = s.Notes.Where(n => n.Agreement == q.S("agreementNumber")).OrderBy(n => n.DaysAgo).Select(n => new Note
                    {
                        ID = s.Notes.IndexOf(n) + 1, DateOpened = Seed.Day(n.DaysAgo), OpenedBy = n.By, DateModified = Seed.Day(n.DaysAgo), ModifiedBy = n.By, Text = n.Text, NoteType = n.Type
                    }).ToList()
                },
                ["GetAttachmentHistory"] = q => new AttachmentList
                {
                    Items = s.Attachments.Where(a => a.Agreement == q.S("agreementNumber")).OrderBy(a => a.DaysAgo).ThenByDescending(a => a.ID).Select(a => ToAttachment(a, "")).ToList()
                },
                ["DownloadAttachmentThumbnail"] = q =>
                {
                    var attachment = FindAttachment(q);
                    return ImageExtensions.Contains(Path.GetExtension(attachment.File).ToLowerInvariant()) ? attachment.Data : "";
                },
                ["DownloadAttachment"] = q =>
                {
                    var attachment = FindAttachment(q);
                    return ToAttachment(attachment, attachment.Data);
                },
                ["UploadAttachment"] = Upload,
                ["GetNearbyDealershipList"] = q => new DealershipList
                {
                    Items = ByDistance(q).Where(x => x.Miles <= q.I("maxDistance")).Select(x => s.ToDealership(x.Dealership)).ToList()
                },
                ["GetNearestDealership"] = q => s.ToDealership(ByDistance(q).First().Dealership),
                ["DownloadMaintenanceCard"] = q =>
                {
                    var family = s.Product(Find(q)).Family;
                    var design = s.CardDesigns.FirstOrDefault(c => c.Family == family) ?? s.CardDesigns[0];
                    return new MaintenanceCard
                    {
                        Data = new MaintenanceCardData { HighResolution = s.ReadBase64(design.Image) },
                        Color = new MaintenanceCardColor { Primary = int.Parse(design.Color.TrimStart('#'), NumberStyles.HexNumber) }
                    };
                },
                ["AddCustomerSRPCardNumber"] = q =>
                {
                    var agreement = Find(q);
                    var card = q.S("cardNumber").Trim();
                    if (card == "" || s.Agreements.Any(a => a != agreement && a.Card == card))
                        return false;
                    agreement.Card = card;
                    return true;
                },
            };
        }

        bool ValidVersion(Args q) =>
            Version.TryParse(q.S("appVersion"), out var app) && Version.TryParse(s.LowestAppVersion, out var lowest) && app >= lowest;

        object MobileLogin(Args q)
        {
            var u = s.User(q.S("userName"), q.S("password"));
            if (u == null || !u.MobileLogin)
                return new UserAccess { ValidAppVersion = ValidVersion(q) };
            return new UserAccess
            {
                MobileLoginAccess = true, DashboardAccess = u.Dashboard, WarrantyForeverAccess = u.WarrantyForever, PPMDesktopAccess = u.PPMDesktop,
                ClaimsDesktopAccess = u.ClaimsDesktop, AttachmentUploadAccess = u.AttachmentUpload, ValidAppVersion = ValidVersion(q), UploadID = u.UploadID,
                Profile = new Profile { UserName = u.UserName, UserPassword = u.Password, FirstName = u.FirstName, LastName = u.LastName }
            };
        }

        /// <summary>The agreement whose VIN ends with the last eight given and whose customer has the name and ZIP;
        /// of several, the one with pre-paid maintenance services.</summary>
        SeedAgreement Match(string lastEightVin, string fullName, string zip)
        {
            lastEightVin = lastEightVin.Trim().ToUpperInvariant();
            return lastEightVin.Length != 8 ? null : s.Agreements.Where(a =>
            {
                var c = s.Customers.First(c => c.ID == a.Customer);
                return a.Vin.EndsWith(lastEightVin) && c.FullName.Equals(fullName.Trim(), StringComparison.OrdinalIgnoreCase) && c.Zip == zip.Trim();
            }).OrderBy(a => s.HasPPM(a) ? 0 : 1).FirstOrDefault();
        }

        /// <summary>A matching agreement (and phone, when one is given) logs the customer in.</summary>
        object CustomerLogin(Args q)
        {
            string phone = new string(q.S("phoneNumber").Where(char.IsDigit).ToArray());
            var agreement = Match(q.S("lastEightVin"), $"{q.S("firstName").Trim()} {q.S("lastName").Trim()}", q.S("zipCode"));
            if (agreement != null && phone != "" && s.Customers.First(c => c.ID == agreement.Customer).PrimaryPhone != phone)
                agreement = null;
            if (agreement == null)
                return new UserAccess { ValidAppVersion = ValidVersion(q) };
            var login = s.CustomerLogins.FirstOrDefault(l => l.Agreement == agreement.Number);
            if (login == null)
                s.CustomerLogins.Add(login = new SeedLogin { ID = s.CustomerLogins.Count + 1, Agreement = agreement.Number });
            return new UserAccess
            {
                MobileLoginAccess = true, ValidAppVersion = ValidVersion(q), RegistrationID = s.RegistrationID(agreement), LoginID = login.ID,
                Profile = new Profile { FirstName = q.S("firstName").Trim(), LastName = q.S("lastName").Trim() }
            };
        }

        object AddDevice(Args q)
        {
            if (q.S("token") == "")
                return 0;
            var device = s.PushDevices.FirstOrDefault(d => d.Token == q.S("token"));
            if (device == null)
                s.PushDevices.Add(device = new SeedDevice { ID = s.PushDevices.Select(d => d.ID).DefaultIfEmpty().Max() + 1, Token = q.S("token"), PackageName = q.S("packageName") });
            return device.ID;
        }

        object LinkDevice(Args q, string userName, int loginID)
        {
            var device = s.PushDevices.FirstOrDefault(d => d.ID == q.I("deviceID"));
            if (device == null || (userName == null && loginID == 0))
                return false;
            device.UserName = userName;
            device.LoginID = loginID;
            return true;
        }

        /// <summary>By agreement number, or for a customer by the last eight of the VIN, the full name and the ZIP.</summary>
        SeedAgreement Find(Args q) => q.S("agreementNumber") != ""
            ? s.Agreement(q.S("agreementNumber"))
            : Match(q.S("vehicleVin"), q.S("fullName"), q.S("zip")) ?? throw new KeyNotFoundException("No such agreement");

        SeedAttachment FindAttachment(Args q) => s.Attachments.First(a => a.Agreement == q.S("agreementNumber") && a.ID == q.I("attachmentID"));

        static Attachment ToAttachment(SeedAttachment a, string data) => new Attachment
        {
            ID = a.ID, Description = a.Description, FileName = a.File, AddDate = Seed.Day(a.DaysAgo), Data = data, AddedBy = a.By
        };

        static IEnumerable<T> Page<T>(IEnumerable<T> items, int page) => items.Skip((Math.Max(page, 1) - 1) * PageSize).Take(PageSize);

        AgreementList List(Args q, Func<SeedAgreement, bool> kind, Func<SeedAgreement, int> daysAgo)
        {
            int group = q.I("dealerGroupID"), dealership = q.I("dealershipID");
            var items = s.Agreements.Where(kind)
                .Where(a => (dealership == 0 || a.Dealer == dealership) && (group == 0 || s.Dealership(a.Dealer).Group == group))
                .OrderBy(daysAgo).ThenBy(a => a.Number);
            return new AgreementList { Items = Page(items, q.I("pageNumber")).Select(s.ToAgreement).ToList() };
        }

        /// <summary>An empty field name searches every kind (a page of each); a field name, that kind alone.</summary>
        SearchResultList Search(Args q, Func<SeedAgreement, bool> kind, params string[] fields)
        {
            string field = q.S("fieldName"), value = q.S("fieldValue").Trim();
            string Text(SeedAgreement a, string f) => f switch
            {
                "Customers" => s.Customers.First(c => c.ID == a.Customer).FullName,
                "Agreement Numbers" => a.Number,
                "VINs" => a.Vin,
                _ => a.Card
            };
            return new SearchResultList
            {
                Items = fields.Where(f => field == "" || f == field).SelectMany(f =>
                    Page(s.Agreements.Where(kind).Where(a => value != "" && Text(a, f).Contains(value, StringComparison.OrdinalIgnoreCase)), q.I("pageNumber"))
                    .Select(a => new SearchResult { Agreement = s.ToAgreement(a), SearchCriteria = new SearchCriteria { FieldName = f, FieldValue = value } })).ToList()
            };
        }

        object Upload(Args q)
        {
            var u = s.User(q.S("userName"), q.S("password"));
            if (u == null || !u.AttachmentUpload)
                return 0;
            var agreement = Find(q);
            int id = s.Attachments.Select(a => a.ID).DefaultIfEmpty().Max() + 1;
            s.Attachments.Add(new SeedAttachment
            {
                ID = id, Agreement = agreement.Number, Description = q.S("description"), File = $"attachment{id}.{q.S("extension").TrimStart('.')}",
                By = $"{u.FirstName} {u.LastName}", Data = q.S("attachmentData")
            });
            return id;
        }

        IEnumerable<(SeedDealership Dealership, double Miles)> ByDistance(Args q) =>
            s.Dealerships.Select(d => (d, StandInServer.Miles(q.D("latitude"), q.D("longitude"), d.Lat, d.Lng))).OrderBy(x => x.Item2);
    }
}
