/*
 * Keeps the signed-in user's identity, credentials, access flags and saved filters in one
 * process-wide instance. Login fills it from a UserAccess, and Logout clears it.
 */
using System;

namespace MELBETRA.PortableLibrary
{
    public class User
    {
        private User() { }
        /// <summary>
        /// The empty static constructor keeps the type from being marked beforefieldinit, so its
        /// static fields are initialized on first use of the type.
        /// </summary>
        static User() { }
        /// <summary>
        /// Lazy builds the single instance on the first read of Instance; in its default mode, only
        /// one thread creates it.
        /// </summary>
        private static readonly Lazy<User> instance = new Lazy<User>(() => new User());
        public static User Instance { get { return instance.Value; } }

        /// <summary>
        /// Login overwrites identity and flags but leaves the three filters untouched. A filter
        /// from an earlier session therefore survives a new login unless Logout ran in between.
        /// </summary>
        public void Login(UserAccess userAccess)
        {
            this.UserName = userAccess.Profile.UserName;
            this.UserPassword = userAccess.Profile.UserPassword;
            this.FirstName = userAccess.Profile.FirstName;
            this.LastName = userAccess.Profile.LastName;

            this.IsLoggedIn = true;
            this.MobileLoginAccess = userAccess.MobileLoginAccess;
            this.DashboardAccess = userAccess.DashboardAccess;
            this.WarrantyForeverAccess = userAccess.WarrantyForeverAccess;
            this.PPMDesktopAccess = userAccess.PPMDesktopAccess;
            this.ClaimsDesktopAccess = userAccess.ClaimsDesktopAccess;
            this.AttachmentUploadAccess = userAccess.AttachmentUploadAccess;
            this.ValidAppVersion = userAccess.ValidAppVersion;
            this.RegistrationID = userAccess.RegistrationID;
            this.LoginID = userAccess.LoginID;
            this.UploadID = userAccess.UploadID;
        }

        public void Logout()
        {
            this.UserName = string.Empty;
            this.UserPassword = string.Empty;
            this.FirstName = string.Empty;
            this.LastName = string.Empty;

            this.IsLoggedIn = false;
            this.MobileLoginAccess = false;
            this.DashboardAccess = false;
            this.WarrantyForeverAccess = false;
            this.PPMDesktopAccess = false;
            this.ClaimsDesktopAccess = false;
            this.AttachmentUploadAccess = false;
            this.ValidAppVersion = false;
            this.UploadID = 0;
            this.RegistrationID = 0;
            this.LoginID = 0;

            // With DashboardFilter cleared, brokers built afterwards fall back to today's date and
            // empty dealer names.
            this.DashboardFilter = null;
            this.ClaimsDesktopFilter = null;
            this.PPMDesktopFilter = null;
        }

        /// <summary>
        /// Null until the first Login. DashboardBroker escapes this and the password into every
        /// request, so both must be set first.
        /// </summary>
        public string UserName { get; set; }
        public string UserPassword { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public bool IsLoggedIn { get; set; }
        public bool MobileLoginAccess { get; set; }
        public bool DashboardAccess { get; set; }
        public bool WarrantyForeverAccess { get; set; }
        public bool PPMDesktopAccess { get; set; }
        public bool ClaimsDesktopAccess { get; set; }
        public bool AttachmentUploadAccess { get; set; }
        public bool ValidAppVersion { get; set; }
        public int UploadID { get; set; }
        public int RegistrationID { get; set; }
        public int LoginID { get; set; }
        public DashboardFilter DashboardFilter { get; set; }
        public ClaimsDesktopFilter ClaimsDesktopFilter { get; set; }
        public PPMDesktopFilter PPMDesktopFilter { get; set; }
    }
}
