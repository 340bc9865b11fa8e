using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using MELBETRA.PortableLibrary;

namespace MELBETRA.DROID
{
    /// <summary>
    /// Registers the device's push token with the eBusiness service.
    /// </summary>
    public static class FirebaseManager
    {
        static readonly HttpClient _httpClient = new HttpClient();

        /// <summary>
        /// Returns the device ID the server gives the token, 0 when it was not registered.
        /// </summary>
        public static async Task<int> AddDevice(string token, string packageName)
        {
            var requestUri = string.Format("{0}/WebServices/eBusiness/eBusinessService.asmx/AddDevice?token={1}&packageName={2}",
                Configuration.Settings.RootURL, Uri.EscapeDataString(token), Uri.EscapeDataString(packageName));

            using (var stream = await _httpClient.GetStreamAsync(requestUri))
            {
                using (var xml = XmlReader.Create(stream))
                {
                    xml.MoveToContent();
                    return xml.ReadElementContentAsInt();
                }
            }
        }
    }
}
