using Android.Locations;
using MELBETRA.PortableLibrary;
using System;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Xml;
using System.Xml.Serialization;

namespace MELBETRA.DROID
{
    public class LocationUpdatedEventArgs : EventArgs
    {
        Location _location;

        public LocationUpdatedEventArgs(Location location)
        {
            _location = location;
        }

        public Location Location => _location;
    }

    /// <summary>
    /// All calls share one HttpClient whose base address makes the relative "geocode/..." and
    /// "distancematrix/..." paths resolve under the Maps API root.
    /// </summary>
    public static class GoogleMapsManager
    {
        #region Data

        static HttpClient _httpClient;
        static readonly string API_KEY;

        #endregion

        #region Constructors

        static GoogleMapsManager()
        {
            API_KEY = "YOUR_GOOGLE_MAPS_API_KEY";
            _httpClient = new HttpClient();
            // Requests may wait up to five minutes before timing out, so a slow network holds the
            // awaiting caller that long.
            _httpClient.Timeout = new TimeSpan(0, 5, 0);
            _httpClient.BaseAddress = new Uri(Environment.GetEnvironmentVariable("MELBETRA_MAPS_URL") ?? "https://maps.googleapis.com/maps/api/");
        }

        #endregion

        #region Methods

        /// <summary>
        /// Builds an XML geocode request for the address and returns the deserialized response; a
        /// network or parse failure propagates to the caller.
        /// </summary>
        public static async System.Threading.Tasks.Task<GeocodeResponse> GeocodeAddress(
            string address)
        {
            var geocodeResponse = new GeocodeResponse();

            // The query parameters are appended in a fixed order, each separated by "&", so any
            // new parameter needs its own separator.
            var sbRequestUri = new StringBuilder("geocode/xml");

            // Add the start of the query string parameters.
            sbRequestUri.Append("?");

            // Add the required parameter to filter the response content.
            sbRequestUri
                .Append(string.Format("address={0}", HttpUtility.UrlEncode(address)));

            // Add the requried parameter for the unit system.
            sbRequestUri.Append("&");

            sbRequestUri.Append("units=imperial");

            // Add the required parameter for the language.
            sbRequestUri.Append("&");

            sbRequestUri.Append("language=en");

            sbRequestUri.Append("&");

            // Add the required parameter for the application's key.
            sbRequestUri.Append(string.Format("key={0}", API_KEY));

            // Only the key is not URL-encoded; the address is encoded so spaces and commas survive
            // in the query string.
            try
            {
                // Call the endpoint.
                using (var stream =
                    await _httpClient.GetStreamAsync(sbRequestUri.ToString()))
                {
                    // Read and deserialize the response.
                    using (var reader = new StreamReader(stream))
                    {
                        using (var xml = XmlReader.Create(reader))
                        {
                            XmlSerializer xmlSerializer =
                                new XmlSerializer(typeof(GeocodeResponse));

                            geocodeResponse =
                                (GeocodeResponse)xmlSerializer.Deserialize(xml);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrowing this way resets the exception's stack trace to this line.
                throw ex;
            }

            return geocodeResponse;
        }

        /// <summary>
        /// Requests the driving distance between one origin and one destination, both given as
        /// decimal degrees, and returns the deserialized XML response.
        /// </summary>
        public static async System.Threading.Tasks.Task<DistanceMatrixResponse> GetDistance(
            double originLatitude, double originLongitude,
            double destinationLatitude, double destinationLongitude)
        {
            var distanceMatrixResponse = new DistanceMatrixResponse();

            var sbRequestUri = new StringBuilder("distancematrix/xml");

            // Add the start of the query string parameters.
            sbRequestUri.Append("?");

            // Add the required origin lattitude and longitude parameters.
            sbRequestUri
                .Append(string.Format(CultureInfo.InvariantCulture, "origins={0},{1}",
                    originLatitude, originLongitude));

            // Add the required destination lattitude and longitude parameters.
            sbRequestUri.Append("&");

            sbRequestUri.Append(
                string.Format(CultureInfo.InvariantCulture, "destinations={0},{1}",
                    destinationLatitude, destinationLongitude));

            // Add the required parameter for the unit system.
            sbRequestUri.Append("&");

            sbRequestUri.Append("units=imperial");

            // Add the required parameter for the language.
            sbRequestUri.Append("&");

            sbRequestUri.Append("language=en");

            sbRequestUri.Append("&");

            // Add the required parameter for the application's key.
            sbRequestUri.Append(string.Format("key={0}", API_KEY));

            try
            {
                // Call the endpoint.
                using (var stream =
                    await _httpClient.GetStreamAsync(sbRequestUri.ToString()))
                {
                    // Read and deserialize the response.
                    using (var reader = new StreamReader(stream))
                    {
                        using (var xml = XmlReader.Create(reader))
                        {
                            XmlSerializer xmlSerializer =
                                new XmlSerializer(typeof(DistanceMatrixResponse));

                            distanceMatrixResponse =
                                (DistanceMatrixResponse)xmlSerializer.Deserialize(xml);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

            return distanceMatrixResponse;
        }

        #endregion
    }
}
