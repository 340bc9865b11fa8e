/*
 * Wraps every eBusiness web call in a small method that names the service method and lists its
 * query as alternating names and values. Url turns those pairs into an escaped query string on the
 * configured root URL. Get sends it in the URL, while Post splits the same string at '?' and sends
 * the query part as a form body. Both pass the response stream to Read, which reads a single
 * element for primitives and strings or deserializes a portable library type. UploadAttachment
 * builds its form separately so ProgressContent can report bytes as they are written. All calls
 * share one static HttpClient.
 */
using MELBETRA.PortableLibrary;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace MELBETRA.DROID
{
    /// <summary>
    /// The eBusiness web service. Each method is one call of
    /// {RootURL}/WebServices/eBusiness/eBusinessService.asmx/{Method}, its query (a login's, a posted
    /// form) named after the method's arguments; the XML answer is read with the portable library's classes, and bool,
    /// int and string answers come as one element (&lt;boolean&gt;true&lt;/boolean&gt;). A call
    /// cancelled through its CancellationTokenSource ends as a Canceled task.
    /// </summary>
    public static class eBusinessManager
    {
        #region Data

        /// <summary>
        /// One client serves every call, created once by the static constructor, so its settings,
        /// such as Timeout, apply to all methods.
        /// </summary>
        static HttpClient _httpClient;

        #endregion

        #region Constructors

        static eBusinessManager()
        {
            _httpClient = new HttpClient();
            // Five minutes; when it runs out the call fails with a TaskCanceledException, which
            // ExceptionHandler shows as a timeout.
            _httpClient.Timeout = new TimeSpan(0, 5, 0);
        }

        #endregion

        #region Methods

        public static Task<bool> AuthenticateAppVersion()
        {
            // CancellationToken.None: this call cannot be cancelled by the caller and ends only by
            // answer, error or timeout.
            return Get<bool>("AuthenticateAppVersion", CancellationToken.None, "appVersion", AppVersion());
        }

        public static Task<UserAccess> AuthenticateMobileLogin(string userName, string password, CancellationTokenSource cancellationTokenSource)
        {
            // Uses Post, so the user name, password and version travel in the request body; the
            // answer is deserialized into UserAccess.
            return Post<UserAccess>("AuthenticateMobileLogin", cancellationTokenSource.Token,
                "userName", userName, "password", password, "appVersion", AppVersion());
        }

        public static Task<UserAccess> AuthenticateCustomerLogin(string lastEightVin, string firstName, string lastName, string zipCode, string phoneNumber, CancellationTokenSource cancellationTokenSource)
        {
            // Sent by Get, so every value, including an empty phone number, appears in the query
            // string; a null value becomes an empty one, such as "phoneNumber=".
            return Get<UserAccess>("AuthenticateCustomerLogin", cancellationTokenSource.Token,
                "lastEightVin", lastEightVin, "firstName", firstName, "lastName", lastName, "zipCode", zipCode, "phoneNumber", phoneNumber, "appVersion", AppVersion());
        }

        public static Task<bool> AddUserRegistrationDevice(string userName, int deviceID)
        {
            // The int is formatted with the invariant culture, so 42 becomes "deviceID=42".
            return Get<bool>("AddUserRegistrationDevice", CancellationToken.None, "userName", userName, "deviceID", deviceID);
        }

        public static Task<bool> AddCustomerLoginDevice(int loginID, int deviceID)
        {
            return Get<bool>("AddCustomerLoginDevice", CancellationToken.None, "loginID", loginID, "deviceID", deviceID);
        }

        /// <summary>The user guide PDF, base64.</summary>
        public static Task<string> DownloadUserGuide(bool customerGuide)
        {
            // A bool is written as "True" or "False" by Convert.ToString.
            return Get<string>("DownloadUserGuide", CancellationToken.None, "customerGuide", customerGuide);
        }

        /// <summary>
        /// The agreement in full, found by its number; a customer's, which has none yet, by the
        /// last eight of the VIN, the full name and the ZIP.
        /// </summary>
        public static Task<Agreement> GetAgreement(Agreement agreement)
        {
            // Each field is sent whether set or not; a null one is sent empty, such as
            // "agreementNumber=", so the server can choose how to find the agreement.
            return Get<Agreement>("GetAgreement", CancellationToken.None, "agreementNumber", agreement.Contract.AgreementNumber,
                "vehicleVin", agreement.Contract.VehicleVin, "fullName", agreement.Customer.FullName, "zip", agreement.Customer.Zip);
        }

        /// <summary>Page pageNumber (from 1, 20 a page); 0 for the group or dealership means all.</summary>
        public static Task<AgreementList> GetAgreementsWithClaimActivity(int pageNumber, int dealerGroupID, int dealershipID)
        {
            // Sent as numbers; for example page 2 of all agreements is
            // "pageNumber=2&dealerGroupID=0&dealershipID=0".
            return Get<AgreementList>("GetAgreementsWithClaimActivity", CancellationToken.None,
                "pageNumber", pageNumber, "dealerGroupID", dealerGroupID, "dealershipID", dealershipID);
        }

        public static Task<AgreementList> GetAgreementsWithPrePaidMaintenance(int pageNumber, int dealerGroupID, int dealershipID)
        {
            // Same query as GetAgreementsWithClaimActivity, against the pre-paid maintenance
            // method.
            return Get<AgreementList>("GetAgreementsWithPrePaidMaintenance", CancellationToken.None,
                "pageNumber", pageNumber, "dealerGroupID", dealerGroupID, "dealershipID", dealershipID);
        }

        /// <summary>An empty FieldName searches every kind; each result carries the kind it was found by.</summary>
        public static Task<SearchResultList> SearchAgreementsWithClaimActivity_ByValue(int pageNumber, SearchCriteria searchCriteria, CancellationTokenSource cancellationTokenSource)
        {
            // A null FieldName or FieldValue is sent as an empty value, and a value with spaces or
            // '&' is escaped, so "A&B" becomes "A%26B".
            return Get<SearchResultList>("SearchAgreementsWithClaimActivity_ByValue", cancellationTokenSource.Token,
                "pageNumber", pageNumber, "fieldName", searchCriteria.FieldName, "fieldValue", searchCriteria.FieldValue);
        }

        public static Task<SearchResultList> SearchAgreementsWithPrePaidMaintenance_ByValue(int pageNumber, SearchCriteria searchCriteria, CancellationTokenSource cancellationTokenSource)
        {
            // Same query shape as the claim-activity search, with the caller's token able to
            // cancel it.
            return Get<SearchResultList>("SearchAgreementsWithPrePaidMaintenance_ByValue", cancellationTokenSource.Token,
                "pageNumber", pageNumber, "fieldName", searchCriteria.FieldName, "fieldValue", searchCriteria.FieldValue);
        }

        public static Task<DealerGroupList> GetDealerGroupList(CancellationTokenSource cancellationTokenSource)
        {
            // No query pairs, so the URL ends at the method name.
            return Get<DealerGroupList>("GetDealerGroupList", cancellationTokenSource.Token);
        }

        public static Task<DealershipList> GetDealershipList(int dealerGroupID, CancellationTokenSource cancellationTokenSource)
        {
            return Get<DealershipList>("GetDealershipList", cancellationTokenSource.Token, "dealerGroupID", dealerGroupID);
        }

        public static Task<NoteList> GetNoteHistory(Agreement agreement)
        {
            // Only the agreement number goes to the server; the other agreement fields are
            // ignored.
            return Get<NoteList>("GetNoteHistory", CancellationToken.None, "agreementNumber", agreement.Contract.AgreementNumber);
        }

        /// <summary>The agreement's attachments, without their data.</summary>
        public static Task<AttachmentList> GetAttachmentHistory(Agreement agreement)
        {
            return Get<AttachmentList>("GetAttachmentHistory", CancellationToken.None, "agreementNumber", agreement.Contract.AgreementNumber);
        }

        /// <summary>The thumbnail image, base64; empty when the attachment has none.</summary>
        public static Task<string> DownloadAttachmentThumbnail(Agreement agreement, Attachment attachment)
        {
            // The attachment's ID goes through the invariant-culture formatting like any other
            // value.
            return Get<string>("DownloadAttachmentThumbnail", CancellationToken.None,
                "agreementNumber", agreement.Contract.AgreementNumber, "attachmentID", attachment.ID);
        }

        public static Task<Attachment> DownloadAttachment(Agreement agreement, Attachment attachment, CancellationTokenSource cancellationTokenSource)
        {
            // Unlike the thumbnail call this one can be cancelled, through the caller's token
            // source.
            return Get<Attachment>("DownloadAttachment", cancellationTokenSource.Token,
                "agreementNumber", agreement.Contract.AgreementNumber, "attachmentID", attachment.ID);
        }

        /// <summary>
        /// Posts the file (base64) as a form for the logged-in user; progress gets (bytes sent,
        /// total) as the body goes out. The answer is the new attachment's ID, 0 when refused.
        /// </summary>
        public static async Task<int> UploadAttachment(string attachmentData, string description, string extension, Agreement agreement, Action<long, long> progress)
        {
            // The form is encoded up front into bytes so that its full length is known before
            // sending, which lets progress be reported against a fixed total; credentials come
            // from User.Instance at this moment.
            var form = await new FormUrlEncodedContent(new Dictionary<string, string>
            {
                { "attachmentData", attachmentData },
                { "description", description },
                { "extension", extension },
                { "agreementNumber", agreement.Contract.AgreementNumber },
                { "userName", User.Instance.UserName },
                { "password", User.Instance.UserPassword }
            }).ReadAsByteArrayAsync();

            // This post takes no cancellation token, so only the client timeout or an error ends
            // it early.
            using (var response = await _httpClient.PostAsync(Url("UploadAttachment"), new ProgressContent(form, progress)))
            {
                // A non-success status throws HttpRequestException before the body is read;
                // otherwise the body is read as one int element, such as "<int>57</int>" giving
                // 57.
                return Read<int>(await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync());
            }
        }

        public static Task<DealershipList> GetNearbyDealershipList(double latitude, double longitude, int maxDistance)
        {
            // Doubles use the invariant culture, so 40.5 is sent as "40.5" even where the device
            // locale writes "40,5".
            return Get<DealershipList>("GetNearbyDealershipList", CancellationToken.None,
                "latitude", latitude, "longitude", longitude, "maxDistance", maxDistance);
        }

        public static Task<Dealership> GetNearestDealership(double latitude, double longitude)
        {
            return Get<Dealership>("GetNearestDealership", CancellationToken.None, "latitude", latitude, "longitude", longitude);
        }

        public static Task<MaintenanceCard> DownloadMaintenanceCard(Agreement agreement)
        {
            return Get<MaintenanceCard>("DownloadMaintenanceCard", CancellationToken.None, "agreementNumber", agreement.Contract.AgreementNumber);
        }

        /// <summary>
        /// The bool answer is the single element of the response, read by Read.
        /// </summary>
        public static Task<bool> AddCustomerSRPCardNumber(Agreement agreement, string cardNumber, CancellationTokenSource cancellationTokenSource)
        {
            return Get<bool>("AddCustomerSRPCardNumber", cancellationTokenSource.Token,
                "agreementNumber", agreement.Contract.AgreementNumber, "cardNumber", cardNumber);
        }

        static string AppVersion()
        {
            // The versionName from the app's package info; it is sent with the login and version
            // checks.
            return Android.App.Application.Context.PackageManager.GetPackageInfo(Android.App.Application.Context.PackageName, 0).VersionName;
        }

        /// <summary>The method's URL; query holds name, value, name, value...</summary>
        static string Url(string method, params object[] query)
        {
            // For Url("GetDealershipList", "dealerGroupID", 12) the result is
            // "{RootURL}/WebServices/eBusiness/eBusinessService.asmx/GetDealershipList?dealerGroupID=12".
            var url = new StringBuilder(string.Format("{0}/WebServices/eBusiness/eBusinessService.asmx/{1}", Configuration.Settings.RootURL, method));
            // The query must hold an even count of items; an odd count makes query[i + 1] run past
            // the end and throw.
            for (int i = 0; i < query.Length; i += 2)
            {
                // Only values are escaped, names are appended as given; the first pair is preceded
                // by '?' and each later one by '&'.
                url.Append(i == 0 ? "?" : "&").Append(query[i]).Append("=")
                    .Append(Uri.EscapeDataString(Convert.ToString(query[i + 1], CultureInfo.InvariantCulture) ?? string.Empty));
            }
            return url.ToString();
        }

        static async Task<T> Get<T>(string method, CancellationToken cancellationToken, params object[] query)
        {
            // Disposing the response after Read releases the connection; the token can cancel both
            // the request and the body read.
            using (var response = await _httpClient.GetAsync(Url(method, query), cancellationToken))
            {
                // EnsureSuccessStatusCode throws on any non-2xx status, so Read only ever sees a
                // successful body.
                return Read<T>(await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync(cancellationToken));
            }
        }

        /// <summary>Posts the query as a form, so a password goes in the body and not in the URL.</summary>
        static async Task<T> Post<T>(string method, CancellationToken cancellationToken, params object[] query)
        {
            // Splitting at the first '?' gives the plain URL and the encoded query; a call with no
            // pairs has no '?', and request[1] would then be out of range, so Post needs at least
            // one pair.
            string[] request = Url(method, query).Split(new[] { '?' }, 2);
            // The query string, already escaped by Url, is exactly a form-urlencoded body.
            using (var response = await _httpClient.PostAsync(request[0], new StringContent(request[1], Encoding.UTF8, "application/x-www-form-urlencoded"), cancellationToken))
            {
                return Read<T>(await response.EnsureSuccessStatusCode().Content.ReadAsStreamAsync(cancellationToken));
            }
        }

        /// <summary>
        /// Reads one response body: a primitive or string is read as the root element's text,
        /// anything else is deserialized as type T.
        /// </summary>
        static T Read<T>(Stream stream)
        {
            using (var xml = XmlReader.Create(stream))
            {
                // string is not a primitive type, so it is checked on its own; bool, int and
                // double take this path.
                if (typeof(T).IsPrimitive || typeof(T) == typeof(string))
                {
                    // Skips the XML declaration and whitespace so the reader sits on the root
                    // element.
                    xml.MoveToContent();
                    // Converts the element's text to T, for example "<boolean>true</boolean>" to
                    // true; a text that does not parse as T throws.
                    return (T)xml.ReadElementContentAs(typeof(T), null);
                }
                // A serializer is created on every call; the root element must match what the
                // portable library type expects, or Deserialize throws.
                return (T)new XmlSerializer(typeof(T)).Deserialize(xml);
            }
        }

        #endregion

        /// <summary>A body written in 16 KB pieces, reporting the bytes sent after each.</summary>
        class ProgressContent : HttpContent
        {
            /// <summary>
            /// The whole encoded body, held in memory until the upload ends.
            /// </summary>
            readonly byte[] _data;
            readonly Action<long, long> _progress;

            public ProgressContent(byte[] data, Action<long, long> progress)
            {
                _data = data;
                _progress = progress;
                // Set here because this content replaces FormUrlEncodedContent, which would have
                // set it itself.
                Headers.ContentType = new MediaTypeHeaderValue("application/x-www-form-urlencoded");
            }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                // For 40,000 bytes this writes 16,384, 16,384 and 7,232, reporting (16384, 40000),
                // (32768, 40000) and (40000, 40000); empty data writes nothing and reports
                // nothing.
                for (int sent = 0; sent < _data.Length;)
                {
                    int count = Math.Min(16384, _data.Length - sent);
                    await stream.WriteAsync(_data, sent, count);
                    sent += count;
                    // A null progress action is allowed; the upload still runs without reports.
                    _progress?.Invoke(sent, _data.Length);
                }
            }

            /// <summary>
            /// Returning the length lets HttpClient send a Content-Length header instead of
            /// chunking the body.
            /// </summary>
            protected override bool TryComputeLength(out long length)
            {
                length = _data.Length;
                return true;
            }
        }
    }
}
