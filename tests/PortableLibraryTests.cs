/*
 * Checks the portable library on its own: string conversions and their fallbacks, the shared
 * `User.Instance` login and logout, filter equality, and reading `UserAccess` from namespaced XML.
 * `User.Instance` is one shared object, and the login test leaves it logged out.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using MELBETRA.PortableLibrary;
using Xunit;

namespace MELBETRA.Tests
{
    public class PortableLibraryTests
    {
        [Fact]
        public void GeneralConversionsParseAndFallBack()
        {
            // Only "1" and "True" count as true here; "-1" and "yes" are false.
            Assert.True(General.ConvertStringToBool("1"));
            Assert.True(General.ConvertStringToBool("True"));
            Assert.False(General.ConvertStringToBool("-1"));
            Assert.False(General.ConvertStringToBool("yes"));
            Assert.Equal(42, General.ConvertStringToInt("42"));
            // Input that cannot be parsed, or null, falls back to 0, 0.00m, 0f or
            // `DateTime.MinValue` instead of throwing.
            Assert.Equal(0, General.ConvertStringToInt("4x"));
            Assert.Equal(12.5m, General.ConvertStringToDecimal("12.5"));
            Assert.Equal(0.00m, General.ConvertStringToDecimal("n/a"));
            Assert.Equal(2.5f, General.ConvertStringToFloat("2.5"));
            Assert.Equal(0f, General.ConvertStringToFloat(null));
            Assert.Equal(new DateTime(2020, 3, 4), General.ConvertStringToDateTime("2020-03-04"));
            Assert.Equal(DateTime.MinValue, General.ConvertStringToDateTime("not a date"));
        }

        [Fact]
        public void LoginCopiesTheUserAccessAndLogoutClearsItWithTheFilters()
        {
            // Grants PPM desktop access but not claims desktop access, so both a copied flag and a
            // default flag are checked.
            var access = new UserAccess
            {
                MobileLoginAccess = true, DashboardAccess = true, PPMDesktopAccess = true, UploadID = 7, LoginID = 3,
                Profile = new Profile { UserName = "jdoe", UserPassword = "pw", FirstName = "Jane", LastName = "Doe" }
            };
            User.Instance.Login(access);
            // The filters are set after `Login`, so that clearing them in `Logout` can be
            // observed.
            User.Instance.DashboardFilter = new DashboardFilter();
            User.Instance.ClaimsDesktopFilter = new ClaimsDesktopFilter();
            User.Instance.PPMDesktopFilter = new PPMDesktopFilter();

            Assert.True(User.Instance.IsLoggedIn);
            Assert.Equal("jdoe", User.Instance.UserName);
            Assert.Equal("Doe", User.Instance.LastName);
            Assert.True(User.Instance.PPMDesktopAccess);
            Assert.False(User.Instance.ClaimsDesktopAccess);
            Assert.Equal(7, User.Instance.UploadID);

            // Logout must reset the name to an empty string, the flags to false and the IDs to
            // zero, and null all three filters.
            User.Instance.Logout();
            Assert.False(User.Instance.IsLoggedIn);
            Assert.Equal(string.Empty, User.Instance.UserName);
            Assert.False(User.Instance.DashboardAccess);
            Assert.Equal(0, User.Instance.LoginID);
            Assert.Null(User.Instance.DashboardFilter);
            Assert.Null(User.Instance.ClaimsDesktopFilter);
            Assert.Null(User.Instance.PPMDesktopFilter);
        }

        [Fact]
        public void FiltersEqualOnlyFiltersOfTheirOwnKind()
        {
            // Two default filters of the same kind are equal; a filter of another kind, or a
            // string, never is.
            Assert.True(new ClaimsDesktopFilter().Equals(new ClaimsDesktopFilter()));
            Assert.False(new ClaimsDesktopFilter().Equals(new PPMDesktopFilter()));
            Assert.False(new PPMDesktopFilter().Equals("All Dealerships"));
            Assert.False(new DashboardFilter().Equals(new ClaimsDesktopFilter()));
        }

        [Fact]
        public void UserAccessWithProfileIsReadFromItsNamespacedXml()
        {
            // Every element is in the document's default namespace. `DashboardAccess` is absent
            // and must read as false.
            const string xml =
                "<UserAccess xmlns=\"http://www.warrantyservices.example/WebServices/eBusiness/\">" +
                "<MobileLoginAccess>true</MobileLoginAccess><ClaimsDesktopAccess>true</ClaimsDesktopAccess>" +
                "<RegistrationStatus>OK</RegistrationStatus><LoginID>12</LoginID>" +
                "<Profile><UserName>jdoe</UserName><FirstName>Jane</FirstName></Profile></UserAccess>";
            var access = (UserAccess)new XmlSerializer(typeof(UserAccess)).Deserialize(new StringReader(xml));

            Assert.True(access.MobileLoginAccess);
            Assert.True(access.ClaimsDesktopAccess);
            Assert.False(access.DashboardAccess);
            Assert.Equal("OK", access.RegistrationStatus);
            Assert.Equal(12, access.LoginID);
            Assert.Equal("jdoe", access.Profile.UserName);
            Assert.Equal("Jane", access.Profile.FirstName);

            // A Profile outside the UserAccess namespace is not read.
            var foreign = (UserAccess)new XmlSerializer(typeof(UserAccess)).Deserialize(new StringReader(
                xml.Replace("<Profile>", "<Profile xmlns=\"\">")));
            // The Profile element in the empty namespace is skipped. The assertion relies on
            // `Profile` still being there, with an empty user name.
            Assert.Equal(string.Empty, foreign.Profile.UserName);
        }
    }
}
