/*
 * Requests car routes from the HERE Routing v8 API and maps the answer into a GoogleRoute. Both
 * public methods build the query string by hand, fetch it as a dictionary through
 * TalderoNetwork.doGetFromUrl, reject a null body or one with a status key, and parse inside a try
 * block so malformed JSON yields null instead of an exception. GetRoute reads one section, while
 * GetRouteMultiplePoints adds via points and totals every section through the private summary
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Globalization;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Utilities;

namespace Utilities
{
    public static class HereAPI
    {
        private const string baseURLDirections = "https://router.hereapi.com/v8/routes?";

        /// <summary>
        /// Returns null on a network failure, an error body or unexpected JSON; failure is handed
        /// to the network error callback and called for a status body, but a parse exception is
        /// only logged.
        /// </summary>
        public static async Task<GoogleRoute> GetRoute(double originLat, double originLng, int heading, double destinationLat, double destinationLng, string hereApiKey, Action<FailureReason> failure)
        {
            // Stays empty; every value travels in the URL.
            Dictionary<string, string> parameters = new Dictionary<string, string>();

            string url = baseURLDirections;
            url += "transportMode=car";
            url += "&return=summary,polyline";
            url += "&origin=";
            // Invariant culture keeps a dot as the decimal separator on any device locale; the
            // heading goes in as the origin's course, e.g. 52.5,13.4;course=90.
            url += string.Format(CultureInfo.InvariantCulture, "{0},{1};course={2}", originLat, originLng, heading);
            url += "&destination=";
            url += string.Format(CultureInfo.InvariantCulture, "{0},{1}", destinationLat, destinationLng);
            url += "&apiKey=";
            url += hereApiKey;

            TalderoLogger.Info("Route", "HereAPI: GetRoute will call for directions");
            // ConfigureAwait(false) lets the rest of the method run without returning to the
            // caller's context.
            Dictionary<string, object> jsonObjDirections = await TalderoNetwork.doGetFromUrl<Dictionary<string, object>>(url, parameters, (reason) =>
            {
                TalderoLogger.Error("Route", "HereAPI: GetRoute got a error: " + reason);
                failure?.Invoke(reason);
            }, 10).ConfigureAwait(false);

            TalderoLogger.Info("Route", "HereAPI: GetRoute will continue with directions");
            // failure is not called here; only the error callback above passes it on.
            if (jsonObjDirections == null)
            {
                TalderoLogger.Info("Route", "HereAPI: GetRoute will return with null");
                return null;
            }
            // Any top-level status key counts as an error, whatever its value.
            if (jsonObjDirections.ContainsKey("status"))
            {
                TalderoLogger.Error("Route", "HereAPI: GetRoute got a error for directions " + jsonObjDirections["status"]);
                failure?.Invoke(FailureReason.InternalError);
                return null;
            }

            try
            {
                // Only the first route and its first section are read; an empty "routes" array
                // throws here and gives a null route.
                var firstRoute = (jsonObjDirections["routes"] as JArray)[0] as JObject;
                JObject section = (firstRoute["sections"] as JArray)[0]as JObject;

                var polyline = section["polyline"].ToString();
                // Both polyline and the single polylines entry hold the same string; the
                // collection initializer adds to the list made by the field initializer.
                GoogleRoute route = new GoogleRoute
                {
                    polyline = polyline,
                    polylines = { polyline }
                };
                
                // Totals come from this one section only, unlike GetRouteMultiplePoints, which
                // sums them.
                var totalDistanceAndDuration = calculateTotalDistanceAndDuration(section);
                route.totalDistanceMeters = totalDistanceAndDuration.Item1;
                route.totalTimeSeconds = totalDistanceAndDuration.Item2;
                TalderoLogger.Info("Route", "HereAPI: GetRoute is returning");
                return route;
            }
            catch (Exception e)
            {
                // Parse errors, such as a missing key or a non-integer summary value, are logged
                // and give null without calling failure.
                TalderoLogger.Error("Route", "HereAPI: GetRoute got a error for route " + e);
                return null;
            }
        }
        /// <summary>
        /// Same request and checks as GetRoute, plus one via parameter per stop in list order,
        /// written lat,lng like the origin, so Item1 is latitude; a null stops list throws before
        /// any request.
        /// </summary>
        public static async Task<GoogleRoute> GetRouteMultiplePoints(double originLat, double originLng, int heading, double destinationLat, double destinationLng, List<Tuple<double,double>> stops, string hereApiKey, Action<FailureReason> failure)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();

            string url = baseURLDirections;
            url += "transportMode=car";
            url += "&return=summary,polyline";
            url += "&origin=";
            url += string.Format(CultureInfo.InvariantCulture, "{0},{1};course={2}", originLat, originLng, heading);
            url += "&destination=";
            url += string.Format(CultureInfo.InvariantCulture, "{0},{1}", destinationLat, destinationLng);
            foreach (Tuple<double, double> stop in stops) {
                url += "&via=";
                url += string.Format(CultureInfo.InvariantCulture, "{0},{1}", stop.Item1, stop.Item2);
            }
            url += "&apiKey=";
            url += hereApiKey;

            TalderoLogger.Info("Route", "HereAPI: GetRoute will call for directions");
            Dictionary<string, object> jsonObjDirections = await TalderoNetwork.doGetFromUrl<Dictionary<string, object>>(url, parameters, (reason) =>
            {
                TalderoLogger.Error("Route", "HereAPI: GetRoute got a error: " + reason);
                failure?.Invoke(reason);
            }, 10).ConfigureAwait(false);

            TalderoLogger.Info("Route", "HereAPI: GetRoute will continue with directions");
            if (jsonObjDirections == null)
            {
                TalderoLogger.Info("Route", "HereAPI: GetRoute will return with null");
                return null;
            }
            if (jsonObjDirections.ContainsKey("status"))
            {
                TalderoLogger.Error("Route", "HereAPI: GetRoute got a error for directions " + jsonObjDirections["status"]);
                failure?.Invoke(FailureReason.InternalError);
                return null;
            }

            try
            {
                var route = (jsonObjDirections["routes"] as JArray)[0] as JObject;
                JArray sections = (route["sections"] as JArray);
                GoogleRoute googleRoute = new GoogleRoute();
                // Each section's polyline is added in order and only the first also goes to
                // polyline; an empty sections array leaves polyline null and totals (0,0).
                for (var i = 0; i < sections.Count; i++)
                {
                    var polyline = sections[i]["polyline"].ToString();
                    if (i == 0)
                    {
                        googleRoute.polyline = polyline;
                    }
                    googleRoute.polylines.Add(polyline);
                }

                // The totals add up every section, so with stops they cover the whole trip.
                var totalDistanceAndDuration = calculateTotalDistanceAndDurationWithStops(sections);
                googleRoute.totalDistanceMeters = totalDistanceAndDuration.Item1;
                googleRoute.totalTimeSeconds = totalDistanceAndDuration.Item2;
                TalderoLogger.Info("Route", "HereAPI: GetRoute is returning");
                return googleRoute;
            }
            catch (Exception e)
            {
                TalderoLogger.Error("Route", "HereAPI: GetRoute got a error for route " + e);
                return null;
            }
        }

        /// <summary>
        /// int.Parse throws on a missing or non-integer summary.length or summary.duration, which
        /// the callers' try blocks turn into a null route; the two values are stored as meters and
        /// seconds.
        /// </summary>
        private static Tuple<int, int> calculateTotalDistanceAndDuration(JObject section)
        {
            var summary = section["summary"] as JObject;
            var length = int.Parse(summary["length"].ToString());
            var duration = int.Parse(summary["duration"].ToString());
            return new Tuple<int, int>(length, duration);
        }
        /// <summary>
        /// Sums the summaries of every section; returns (0,0) for a null array.
        /// </summary>
        private static Tuple<int,int> calculateTotalDistanceAndDurationWithStops(JArray sections){
            if(sections == null){
                return new Tuple<int, int>(0,0);
            }
            // Example: sections of 1200 m/90 s and 800 m/60 s give (2000, 150).
            int length = 0, duration = 0;
            foreach (JObject section in sections) {
                var sectionTotals = calculateTotalDistanceAndDuration(section);
                length += sectionTotals.Item1;
                duration += sectionTotals.Item2;
            }
            return new Tuple<int, int>(length, duration);
        }
    }
}
