// Stand-in of the back-end web services: the Dashboard and eBusiness ASMX services and the two Google Maps XML calls.
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using MELBETRA.PortableLibrary;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace MELBETRA.Server
{
    /// <summary>A request's parameters, from the query string or a posted form.</summary>
    public class Args
    {
        readonly HttpRequest _request;
        readonly IFormCollection _form;

        public Args(HttpRequest request, IFormCollection form) { _request = request; _form = form; }

        public string S(string name) => (string)_form?[name] ?? (string)_request.Query[name] ?? "";
        public int I(string name) => int.TryParse(S(name), NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : 0;
        public double D(string name) => double.Parse(S(name), CultureInfo.InvariantCulture);
    }

    public static class StandInServer
    {
        public const string EBusinessNamespace = "http://www.warrantyservices.example/WebServices/eBusiness/";
        public const string DashboardNamespace = "http://www.warrantyservices.example/WebServices/Dashboard/";

        static readonly ConcurrentDictionary<(Type, string), XmlSerializer> Serializers = new();

        /// <summary>The seed of the server started last; a test may change it.</summary>
        public static Seed Seed { get; private set; }

        /// <summary>Starts the server on 127.0.0.1 (port 0: a free one); stop it with StopAsync or Dispose.</summary>
        public static (WebApplication App, string Url) Start(int port = 0, string seedFile = null)
        {
            var seed = Seed = Seed.Load(seedFile ?? Path.Combine(AppContext.BaseDirectory, "seed", "seed.json"));
            var eBusiness = new EBusinessService(seed);
            var dashboard = new DashboardService(seed);

            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
            builder.Services.Configure<FormOptions>(o => o.ValueLengthLimit = int.MaxValue);
            var app = builder.Build();

            app.MapMethods("/WebServices/eBusiness/eBusinessService.asmx/{method}", new[] { "GET", "POST" }, async (HttpRequest request, string method) =>
            {
                var args = new Args(request, request.HasFormContentType ? await request.ReadFormAsync() : null);
                if (!eBusiness.Methods.TryGetValue(method, out var call))
                    return Results.NotFound();
                lock (seed)
                    return Xml(call(args), EBusinessNamespace);
            });
            app.MapMethods("/WebServices/Dashboard/DashboardService.asmx/{method}", new[] { "GET", "POST" }, async (HttpRequest request, string method) =>
            {
                var args = new Args(request, request.HasFormContentType ? await request.ReadFormAsync() : null);
                if (method == "Authenticate")
                    return Xml(dashboard.Authorized(args), DashboardNamespace);
                if (!dashboard.Authorized(args))
                    return Results.StatusCode(401);
                lock (seed)
                {
                    var result = dashboard.Call(method, args);
                    return result == null ? Results.NotFound() : Xml(result, DashboardNamespace);
                }
            });
            app.MapGet("/maps/api/geocode/xml", (HttpRequest request) => Xml(Geocode(seed, new Args(request, null).S("address")), ""));
            app.MapGet("/maps/api/distancematrix/xml", (HttpRequest request) =>
            {
                var args = new Args(request, null);
                return Xml(Distance(seed, args.S("origins"), args.S("destinations")), "");
            });

            app.Start();
            return (app, app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>().Addresses.First());
        }

        /// <summary>The answer in XML, serialized with its 002 class; a bool, int or string in the ASMX scalar shape.</summary>
        static IResult Xml(object value, string ns)
        {
            var root = value switch { bool => "boolean", int => "int", string => "string", _ => null };
            var serializer = Serializers.GetOrAdd((value.GetType(), root == null ? null : ns), key =>
                root == null ? new XmlSerializer(key.Item1) : new XmlSerializer(key.Item1, new XmlRootAttribute(root) { Namespace = key.Item2 }));
            var stream = new MemoryStream();
            using (var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                serializer.Serialize(writer, value);
            return Results.Bytes(stream.ToArray(), "text/xml; charset=utf-8");
        }

        /// <summary>Great-circle distance in miles (haversine).</summary>
        public static double Miles(double lat1, double lng1, double lat2, double lng2)
        {
            double r = Math.PI / 180, dLat = (lat2 - lat1) * r, dLng = (lng2 - lng1) * r;
            double h = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(lat1 * r) * Math.Cos(lat2 * r) * Math.Pow(Math.Sin(dLng / 2), 2);
            return 2 * 3958.8 * Math.Asin(Math.Sqrt(h));
        }

        /// <summary>A seed place whose ZIP is the address, or whose city starts it ("Peoria" or "Peoria, IL").</summary>
        static GeocodeResponse Geocode(Seed seed, string address)
        {
            address = address.Trim();
            // Only seed places are found: an exact ZIP, or the text before the first comma equal
            // to a city. The Google Geocoding service resolves any address, so addresses it would
            // find still give ZERO_RESULTS here.
            var place = seed.Places.FirstOrDefault(p => p.Zip == address || address.Split(',')[0].Trim().Equals(p.City, StringComparison.OrdinalIgnoreCase));
            if (place == null)
                return new GeocodeResponse { status = "ZERO_RESULTS" };
            var names = place.Zip == address ? new[] { place.Zip, place.City, place.State } : new[] { place.City, place.State, place.Zip };
            return new GeocodeResponse
            {
                status = "OK",
                result = new GeocodeResponseResult
                {
                    address_component = names.Select(n => new GeocodeResponseResultAddress_component { long_name = n, short_name = n }).ToArray(),
                    geometry = new GeocodeResponseResultGeometry { location = new GeocodeResponseResultGeometryLocation { lat = (float)place.Lat, lng = (float)place.Lng } }
                }
            };
        }

        static DistanceMatrixResponse Distance(Seed seed, string origins, string destinations)
        {
            double[] o = origins.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            double[] d = destinations.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            // Only the first latitude,longitude pair on each side is read, and the distance is a
            // straight line. The Google Distance Matrix service accepts several origins and
            // destinations separated by pipes, accepts addresses, and measures along roads.
            double miles = Miles(o[0], o[1], d[0], d[1]);
            string Near(double[] p)
            {
                var place = seed.Places.OrderBy(x => Miles(p[0], p[1], x.Lat, x.Lng)).First();
                return $"{place.City}, {place.State} {place.Zip}, USA";
            }
            // The duration assumes a steady 40 miles an hour over that straight line: 20 miles
            // gives 1800 seconds, shown as "30 mins". Google reports an estimated driving time
            // instead.
            long seconds = (long)(miles / 40 * 3600);
            return new DistanceMatrixResponse
            {
                status = "OK", origin_address = Near(o), destination_address = Near(d),
                row = new[] { new DistanceMatrixResponseRow { element = new[] { new DistanceMatrixResponseRowElement
                {
                    status = "OK",
                    duration = new DistanceMatrixResponseRowElementValue { value = seconds, text = seconds < 3600 ? $"{Math.Max(1, seconds / 60)} mins" : $"{seconds / 3600} hours {seconds % 3600 / 60} mins" },
                    distance = new DistanceMatrixResponseRowElementValue { value = (long)(miles * 1609.344), text = miles.ToString("0.0", CultureInfo.InvariantCulture) + " mi" }
                } } } }
            };
        }
    }
}
