// Stand-in of the back-end web services: the seed data they answer from (seed/seed.json and the files it names).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using MELBETRA.PortableLibrary;

namespace MELBETRA.Server
{
    public class SeedUser { public string UserName, Password, FirstName, LastName; public int UploadID; public bool MobileLogin, Dashboard, WarrantyForever, PPMDesktop, ClaimsDesktop, AttachmentUpload; }
    public class SeedDealership { public int ID, Group; public string Name, Address, City, State, Zip, Phone; public double Lat, Lng; }
    public class SeedPlace { public string City, State, Zip; public double Lat, Lng; }
    public class SeedService { public string Name; public int Count; public decimal Cost; }
    public class SeedProduct { public int ID, Term, Miles, MFGTerm, MFGMiles; public string Name, Family, Group, PlanType, Form; public decimal Deductible; public bool DealerProgram; public List<SeedService> Services = new(); }
    public class SeedCardDesign { public string Family, Image, Color; }
    public class SeedAgreement { public string Number, Vin, Make, Model, Status = "Active", Card = ""; public int Customer, Dealer, Product, DaysAgo, Year, Odometer; public bool NoCard; }
    public class SeedRepair { public string Name, Assembly; public decimal Parts, Labor; }
    public class SeedClaim { public string Agreement, Status; public int DaysAgo, Odometer; public int? PaidDaysAgo; public List<string> Repairs; }
    public class SeedRedemption { public string Agreement, Service, Ro, By; public int DaysAgo, Mileage; public decimal Upsell; }
    public class SeedNote { public string Agreement, By, Type, Text; public int DaysAgo; }
    public class SeedAttachment { public int ID, DaysAgo; public string Agreement, Description, File, By, Data; }
    public class SeedCall { public int Dealer, DaysAgo; public string Kind; public bool FirstTime, Converted; }
    public class SeedDevice { public int ID, LoginID; public string Token, PackageName, UserName; }
    public class SeedLogin { public int ID; public string Agreement; }

    /// <summary>The loaded seed; answers are computed from it, and uploads, card numbers and devices change it.</summary>
    public class Seed
    {
        public string LowestAppVersion, UserGuide;
        public List<SeedUser> Users;
        public List<DealerGroup> DealerGroups;
        public List<SeedDealership> Dealerships;
        public List<SeedPlace> Places;
        public List<SeedProduct> Products;
        public List<SeedCardDesign> CardDesigns;
        public List<Customer> Customers;
        public List<SeedAgreement> Agreements;
        public List<SeedRepair> Repairs;
        public List<SeedClaim> Claims;
        public List<SeedRedemption> Redemptions;
        public List<SeedNote> Notes;
        public List<SeedAttachment> Attachments;
        public List<SeedCall> Calls;
        public List<SeedDevice> PushDevices;
        public List<SeedLogin> CustomerLogins = new();
        public string Folder;

        public static Seed Load(string file)
        {
            var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(file), new JsonSerializerOptions { IncludeFields = true, PropertyNameCaseInsensitive = true });
            seed.Folder = Path.GetDirectoryName(Path.GetFullPath(file));
            foreach (var a in seed.Attachments)
                a.Data = seed.ReadBase64(a.File);
            return seed;
        }

        public string ReadBase64(string file) => Convert.ToBase64String(File.ReadAllBytes(Path.Combine(Folder, file)));

        public static DateTime Day(int daysAgo) => DateTime.SpecifyKind(DateTime.Today.AddDays(-daysAgo), DateTimeKind.Unspecified);
        public static string Text(DateTime date) => date.ToString("M/d/yyyy", CultureInfo.InvariantCulture);
        public static string Money(decimal value) => value.ToString("C", CultureInfo.GetCultureInfo("en-US"));

        public SeedUser User(string userName, string password) => Users.FirstOrDefault(u => u.UserName == userName && u.Password == password);
        public SeedDealership Dealership(int id) => Dealerships.First(d => d.ID == id);
        public SeedProduct Product(SeedAgreement a) => Products.First(p => p.ID == a.Product);
        public SeedAgreement Agreement(string number) => Agreements.First(a => a.Number == number);
        public DateTime Expiration(SeedAgreement a) => Day(a.DaysAgo).AddMonths(Product(a).Term);
        public int RegistrationID(SeedAgreement a) => 5000 + Agreements.IndexOf(a) + 1;
        public bool HasPPM(SeedAgreement a) => Product(a).Services.Count > 0;
        public bool HasClaims(SeedAgreement a) => Claims.Any(c => c.Agreement == a.Number);
        public string Status(SeedAgreement a) => a.Status != "Active" ? a.Status : Expiration(a) < DateTime.Today ? "Expired" : "Active";

        public Dealership ToDealership(SeedDealership d) => new Dealership
        {
            ID = d.ID, Name = d.Name, Address = $"{d.Address}, {d.City}, {d.State} {d.Zip}", Phone = d.Phone, Latitude = d.Lat, Longitude = d.Lng
        };

        /// <summary>Parts and labour of the repairs, 6.25% tax on parts, less the deductible; nothing for a denied claim.</summary>
        public decimal Approved(SeedClaim c)
        {
            var repairs = c.Repairs.Select(n => Repairs.First(r => r.Name == n)).ToList();
            decimal parts = repairs.Sum(r => r.Parts);
            return c.Status == "Denied" ? 0 : parts + repairs.Sum(r => r.Labor) + Math.Round(parts * 0.0625m, 2) - Product(Agreement(c.Agreement)).Deductible;
        }

        public Claim ToClaim(SeedClaim c, SeedAgreement a)
        {
            var repairs = c.Repairs.Select(n => Repairs.First(r => r.Name == n)).ToList();
            decimal parts = repairs.Sum(r => r.Parts), labor = repairs.Sum(r => r.Labor), tax = Math.Round(parts * 0.0625m, 2);
            decimal deductible = Product(a).Deductible, gross = parts + labor, actual = Approved(c);
            var d = Dealership(a.Dealer);
            return new Claim
            {
                ID = Claims.IndexOf(c) + 1, ClaimOdometer = c.Odometer, ApprovalCode = c.Status == "Denied" ? "" : $"A{Claims.IndexOf(c) + 7001}",
                ApprovedAmount = Money(actual), ActualAmount = c.PaidDaysAgo == null ? Money(0) : Money(actual), ClaimDate = Text(Day(c.DaysAgo)),
                ClaimDeductible = Money(deductible), ClaimStatus = c.Status, DeductibleDiscount = Money(0), GrossAmount = Money(gross),
                PaidDate = c.PaidDaysAgo == null ? "" : Text(Day(c.PaidDaysAgo.Value)), RepairFacility = d.Name, RepairFacilityFax = "", RepairFacilityPhone = d.Phone,
                SalesTax = Money(tax), SalesTaxRate = "6.25%", TaxablePartsLabor = Money(parts),
                Complaints = repairs.Select((r, i) => new Complaint
                {
                    DetailID = (Claims.IndexOf(c) + 1) * 10 + i, LineNumber = i + 1, AssemblyDescription = r.Assembly, ComponentDescription = r.Name,
                    LaborAmount = Money(r.Labor), OtherAmount = Money(0), PartsAmount = Money(r.Parts)
                }).ToList()
            };
        }

        public Agreement ToAgreement(SeedAgreement a)
        {
            var p = Product(a);
            var d = Dealership(a.Dealer);
            var i = Agreements.IndexOf(a) + 1;
            var redemptions = Redemptions.Where(r => r.Agreement == a.Number).OrderByDescending(r => r.DaysAgo).ToList();
            return new Agreement
            {
                Customer = Customers.First(c => c.ID == a.Customer),
                Contract = new Contract
                {
                    ID = i, LegacyCode = $"L{i:D5}", AgreementNumber = a.Number, ContractStatus = Status(a), VehicleVin = a.Vin, VehicleYear = a.Year.ToString(),
                    VehicleMake = a.Make, VehicleModel = a.Model, VehicleOdometer = a.Odometer, ExpirationOdometer = (a.Odometer + p.Miles).ToString("N0", CultureInfo.InvariantCulture),
                    AgreementDate = Text(Day(a.DaysAgo)), InServiceDate = Text(Day(a.DaysAgo)), ExpirationDate = Text(Expiration(a)),
                    PlanTerm = $"{p.Term} Months", PlanMileage = p.Miles.ToString("N0", CultureInfo.InvariantCulture) + " Miles", ProductID = p.ID, PlanType = p.PlanType,
                    ProductName = p.Name, ProductFamily = p.Family, ProductFamilyPublicName = p.Family, ProductGroup = p.Group, ProductType = p.Group,
                    Deductible = Money(p.Deductible), FormID = p.ID, FormNumber = p.Form, MFGTerm = p.MFGTerm, MFGMiles = p.MFGMiles,
                    DealerID = d.ID, DealerName = d.Name, DealerAddress = d.Address, DealerCity = d.City, DealerState = d.State, DealerZipCode = d.Zip, DealerPhone = d.Phone,
                    IsRegistration = a.Card != "", SRPCardNumber = a.Card, ScheduleID = p.ID, RegistrationID = RegistrationID(a), IsDealerProgram = p.DealerProgram,
                    IsNoCardIssued = a.NoCard, AppDescription = p.Name
                },
                Claims = Claims.Where(c => c.Agreement == a.Number).OrderByDescending(c => Day(c.DaysAgo)).Select(c => ToClaim(c, a)).ToList(),
                PPMServices = p.Services.Select((s, k) =>
                {
                    int used = redemptions.Count(r => r.Service == s.Name);
                    return new PPMService
                    {
                        PPMID = p.ID * 100 + k, DealerID = d.ID, DealerServiceName = s.Name, RedemptionsAllowed = s.Count, CostPerRedemption = s.Cost,
                        NonReimbursed = p.DealerProgram, TotalValue = s.Count * s.Cost, ReimbursedAmount = p.DealerProgram ? 0 : used * s.Cost,
                        NonReimbursedAmount = p.DealerProgram ? used * s.Cost : 0, QuantityRedeemed = used, RedemptionsRemaining = s.Count - used,
                        TotalValueRemaining = (s.Count - used) * s.Cost, ExpirationDate = Expiration(a), IsDealerProgram = p.DealerProgram
                    };
                }).ToList(),
                PPMRedemptions = redemptions.Select(r =>
                {
                    var k = p.Services.FindIndex(s => s.Name == r.Service);
                    return new PPMRedemption
                    {
                        ID = Redemptions.IndexOf(r) + 1, PPMID = p.ID * 100 + k, DateRedeemed = Day(r.DaysAgo), RONumber = r.Ro, Mileage = r.Mileage,
                        LoggedInUser = r.By, DealerServiceName = r.Service, Value = p.Services[k].Cost, ClaimDate = Day(r.DaysAgo), RedemptionGroupID = Redemptions.IndexOf(r) + 1,
                        UpsellBy = r.Upsell > 0 ? r.By : "", UpsellAmount = r.Upsell, IsDealerProgram = p.DealerProgram
                    };
                }).ToList()
            };
        }
    }
}
