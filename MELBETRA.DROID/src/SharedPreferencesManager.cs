/*
 * Keeps login details and tutorial flags in three private shared-preference files, one each for
 * client credentials, customer credentials and viewed tutorials. Each Load reads one key to decide
 * whether anything is saved and returns null when it is absent; Save writes all fields of a set
 * together, and Delete empties the whole file. Tutorial flags are ints keyed by the
 * UserOnboardingType member's name, set once by SetViewedTutorial and read by the two Viewed
 * methods.
 */
using System;
using Android.Content;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Saved login credentials (null when none are saved) and whether each tutorial was viewed.
    /// </summary>
    public static class SharedPreferencesManager
    {
        /// <summary>
        /// These three are preference file names, not keys; each group of values lives in its own
        /// file so Delete can clear one group without touching the others.
        /// </summary>
        const string CLIENT_LOGIN_CREDENTIALS = "CLIENT_LOGIN_CREDENTIALS";
        const string CUSTOMER_LOGIN_CREDENTIALS = "CUSTOMER_LOGIN_CREDENTIALS";
        const string VIEWED_TUTORIALS = "VIEWED_TUTORIALS";
        /// <summary>
        /// Keys inside the credentials files; the client file uses the first two, the customer file
        /// the last five.
        /// </summary>
        const string USER_NAME = "USER_NAME";
        const string PASSWORD = "PASSWORD";
        const string LAST_EIGHT_VIN = "LAST_EIGHT_VIN";
        const string FIRST_NAME = "FIRST_NAME";
        const string LAST_NAME = "LAST_NAME";
        const string ZIP_CODE = "ZIP_CODE";
        const string PHONE_NUMBER = "PHONE_NUMBER";

        /// <summary>
        /// Every call asks the context again; Android returns the same store for the same name, so
        /// a value written through one call is seen by the next.
        /// </summary>
        static ISharedPreferences Preferences(Context context, string name)
        {
            return context.GetSharedPreferences(name, FileCreationMode.Private);
        }

        public static Tuple<string, string> LoadClientLoginCredentials(Context context)
        {
            var credentials = Preferences(context, CLIENT_LOGIN_CREDENTIALS);
            // USER_NAME alone decides whether credentials exist; a saved name with no password
            // comes back with an empty password.
            var userName = credentials.GetString(USER_NAME, null);
            if (userName == null)
            {
                return null;
            }
            return new Tuple<string, string>(userName, credentials.GetString(PASSWORD, string.Empty));
        }

        /// <summary>
        /// Putting a null user name removes that key, so a later load returns null as if nothing
        /// were saved.
        /// </summary>
        public static void SaveClientLoginCredentials(Context context, string userName, string password)
        {
            var editor = Preferences(context, CLIENT_LOGIN_CREDENTIALS).Edit();
            editor.PutString(USER_NAME, userName);
            editor.PutString(PASSWORD, password);
            // Apply updates the in-memory store at once and writes the file in the background, so
            // a load right after this call already sees the new values.
            editor.Apply();
        }

        public static void DeleteClientLoginCredentials(Context context)
        {
            // Clear removes every key in the client credentials file only; customer credentials
            // and tutorial flags are kept.
            Preferences(context, CLIENT_LOGIN_CREDENTIALS).Edit().Clear().Apply();
        }

        /// <summary>
        /// Items: last eight of the VIN, first name, last name, ZIP code and phone number (the
        /// arguments of AuthenticateCustomerLogin; the login form leaves the phone number empty).
        /// </summary>
        public static Tuple<string, string, string, string, string> LoadCustomerLoginCredentials(Context context)
        {
            var credentials = Preferences(context, CUSTOMER_LOGIN_CREDENTIALS);
            // The VIN key decides whether customer credentials exist; the other four fall back to
            // empty strings, so a saved set with a null phone number loads as "".
            var lastEightVin = credentials.GetString(LAST_EIGHT_VIN, null);
            if (lastEightVin == null)
            {
                return null;
            }
            // Items come back in the same order as SaveCustomerLoginCredentials takes its
            // arguments.
            return new Tuple<string, string, string, string, string>(lastEightVin,
                credentials.GetString(FIRST_NAME, string.Empty),
                credentials.GetString(LAST_NAME, string.Empty),
                credentials.GetString(ZIP_CODE, string.Empty),
                credentials.GetString(PHONE_NUMBER, string.Empty));
        }

        public static void SaveCustomerLoginCredentials(Context context, string lastEightVin, string firstName, string lastName, string zipCode, string phoneNumber)
        {
            var editor = Preferences(context, CUSTOMER_LOGIN_CREDENTIALS).Edit();
            editor.PutString(LAST_EIGHT_VIN, lastEightVin);
            editor.PutString(FIRST_NAME, firstName);
            editor.PutString(LAST_NAME, lastName);
            editor.PutString(ZIP_CODE, zipCode);
            editor.PutString(PHONE_NUMBER, phoneNumber);
            editor.Apply();
        }

        /// <summary>
        /// Empties only the customer credentials file.
        /// </summary>
        public static void DeleteCustomerLoginCredentials(Context context)
        {
            Preferences(context, CUSTOMER_LOGIN_CREDENTIALS).Edit().Clear().Apply();
        }

        public static bool ClientViewedTutorial(Context context)
        {
            return ViewedTutorial(context, UserOnboardingType.Client);
        }

        public static bool CustomerViewedTutorial(Context context)
        {
            return ViewedTutorial(context, UserOnboardingType.Customer);
        }

        static bool ViewedTutorial(Context context, UserOnboardingType onboardingType)
        {
            // The key is the enum name, "Client" or "Customer"; a missing key reads as 0, so a
            // user counts as having seen the tutorial only after SetViewedTutorial stored 1.
            return Preferences(context, VIEWED_TUTORIALS).GetInt(onboardingType.ToString(), 0) == 1;
        }

        public static void SetViewedTutorial(Context context, UserOnboardingType onboardingType)
        {
            var editor = Preferences(context, VIEWED_TUTORIALS).Edit();
            // Only 1 is ever written; there is no call here that clears a flag back to 0.
            editor.PutInt(onboardingType.ToString(), 1);
            editor.Apply();
        }
    }
}
