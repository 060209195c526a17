/*
 * Wraps two Google Maps web services, geocoding and driving directions. Each call builds a
 * dictionary of query parameters and passes it with a base URL to TalderoNetwork.doGetFromUrl,
 * which returns the JSON reply as a dictionary. Geocoding turns the first result into an Address.
 * The two directions methods differ only in whether waypoints are sent. Both copy the first
 * route's bounds and overview polyline into a GoogleRoute and total its legs through a shared
 * helper. Callers learn of failure through the optional failure callback and a null result.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json.Linq;
using System.Globalization;
using System.Diagnostics;

namespace Utilities
{
    public static class GoogleAPI
    {
        /// <summary>
        /// Base URLs end in "?" so the network helper can append the parameter dictionary as a
        /// query string.
        /// </summary>
        private const string baseURLGeocode = "https://maps.googleapis.com/maps/api/geocode/json?";
        private const string baseURLDirections = "https://maps.googleapis.com/maps/api/directions/json?";


        /// <summary>
        /// Resolves free text to an Address, biased toward the box given by the two corner points.
        /// The plain Action callback gets no reason, unlike the directions methods.
        /// </summary>
        public static async Task<Address> geocodeAddress(string address, double northeastBoundLocationLatitude, double northeastBoundLocationLongitude, double southwestBoundLocationLatitude, double southwestBoundLocationLongitude, string googleApiKey, Action failure)
        {
            var parameters = new Dictionary<string, string>();
            // The address is URL-encoded here because it can hold spaces, commas and other
            // reserved characters.
            parameters["address"] = WebUtility.UrlEncode(address);
            parameters["key"] = googleApiKey;
            // Invariant culture keeps a dot as the decimal separator whatever the device locale.
            // For example, corners (10.5, 20.25) and (9.75, 19.5) become "10.5,20.25|9.75,19.5"
            // before encoding, and the encoding also escapes the pipe.
            parameters["bounds"] = WebUtility.UrlEncode(String.Format(CultureInfo.InvariantCulture, "{0},{1}|{2},{3}", northeastBoundLocationLatitude, northeastBoundLocationLongitude, southwestBoundLocationLatitude, southwestBoundLocationLongitude));
            // The lambda handles failures the network helper reports. The value it returns is then
            // checked for null before any field is read.
            Dictionary<string, object> response = await TalderoNetwork.doGetFromUrl<Dictionary<string, object>>(baseURLGeocode, parameters, reason =>
            {
                Debugger.Break();
                if (failure != null)
                {
                    failure();
                }
            }, 10).ConfigureAwait(false);

                // A null response means the request produced no parsed body, so the method returns
                // null without calling failure a second time from this point.
                if (response == null)
                    return null;
                // The dictionary indexer requires a "status" key; any value other than "OK", such
                // as a no-results status, counts as a failure.
                if (!response["status"].ToString().Equals("OK"))
                {
                    if (failure != null)
                    {
                        failure();
                    }
                    return null;
                }
                else
                {
                    // Only the first match is used. An empty results array would throw from the
                    // JArray indexer here, since nothing catches it.
                    return new Address((response["results"] as JArray)[0] as JObject);
                }
        }

        /// <summary>
        /// Asks for a driving route between two coordinates and fills a GoogleRoute with bounds,
        /// encoded polyline, total meters and total seconds. On failure it returns null; failure
        /// receives either the network helper's reason or InternalError for a non-OK status.
        /// </summary>
        public static async Task<GoogleRoute> GetRoute(double originLat, double originLng, double destinationLat, double destinationLng, string googleApiKey, Action<FailureReason> failure)
        {
            var parameters = new Dictionary<string, string>();
            parameters["mode"] = "driving";
            // Invariant culture gives "lat,lng" with dot decimals, for example "52.37,4.89".
            parameters["origin"] = String.Format(CultureInfo.InvariantCulture, "{0},{1}", originLat, originLng);
            parameters["destination"] = String.Format(CultureInfo.InvariantCulture, "{0},{1}", destinationLat, destinationLng);
            parameters["key"] = googleApiKey;

            TalderoLogger.Info("Route", "GoogleAPI: GetRoute will call for directions");

            Dictionary<string, object> response = await TalderoNetwork.doGetFromUrl<Dictionary<string, object>>(baseURLDirections, parameters, reason =>
            {
                TalderoLogger.Error("Route", "GoogleAPI: GetRoute got a error: " + reason.ToString());
                if (failure != null)
                {
                    failure(reason);
                }
            }, 10).ConfigureAwait(false);

            {
                TalderoLogger.Info("Route", "GoogleAPI: GetRoute will continue with directions");

                if (response == null) { 
                    TalderoLogger.Info("Route", "GoogleAPI: GetRoute will return with null");
                    return null;
                }
                if (!response["status"].ToString().Equals("OK"))
                {
                    TalderoLogger.Error("Route", "GoogleAPI: GetRoute got a error for directions " + response["status"]?.ToString());
                    if (failure != null)
                    {
                        // A reply that arrived but was not "OK" is reported as InternalError,
                        // because the status string does not map to a FailureReason.
                        failure(FailureReason.InternalError);
                    }
                    return null;
                }
                else
                {
                    // The first route is taken before the try block, so only the parsing of its
                    // fields is covered by the catch below.
                    var route = (response["routes"] as JArray)[0] as JObject;
                    try
                    {
                        // Missing keys or unparsable numbers in bounds or overview_polyline raise
                        // exceptions here. The catch turns them into a logged error and a null
                        // result without calling failure.
                        var result = new GoogleRoute
                        {
                            boundNortheastLatitude = Double.Parse(route["bounds"]["northeast"]["lat"].ToString()),
                            boundNortheastLongitude = Double.Parse(route["bounds"]["northeast"]["lng"].ToString()),
                            boundSouthwestLatitude = Double.Parse(route["bounds"]["southwest"]["lat"].ToString()),
                            boundSouthwestLongitude = Double.Parse(route["bounds"]["southwest"]["lng"].ToString()),
                            polyline = route["overview_polyline"]["points"].ToString()
                        };

                        // Calculate distance and duration
                        Tuple<int, int> distanceAndDuration = calculateTotalDistanceAndDuration(route);
                        // Item1 is the sum of leg distances in meters and Item2 the sum of leg
                        // durations in seconds.
                        result.totalDistanceMeters = distanceAndDuration.Item1;
                        result.totalTimeSeconds = distanceAndDuration.Item2;

                        TalderoLogger.Info("Route", "GoogleAPI: GetRoute is returning");
                        return result;
                    }
                    catch (Exception e)
                    {
                        TalderoLogger.Error("Route", "GoogleAPI: GetRoute got a error for route " + e);
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as GetRoute, but routes through the given stops in list order. Each tuple is
        /// read as (latitude, longitude).
        /// </summary>
        public static async Task<GoogleRoute> GetRouteMultiplePoints(double originLat, double originLng, double destinationLat, double destinationLng, List<Tuple<double, double>> stops, string googleApiKey, Action<FailureReason> failure)
        {
            var parameters = new Dictionary<string, string>();
            parameters["mode"] = "driving";
            parameters["origin"] = string.Format(CultureInfo.InvariantCulture, "{0},{1}", originLat, originLng);
            parameters["destination"] = string.Format(CultureInfo.InvariantCulture, "{0},{1}", destinationLat, destinationLng);
            // Each stop is added with a leading pipe, and the first pipe is cut afterwards. For
            // example, stops (1.5, 2) and (3, 4) build "|1.5,2|3,4", which becomes "1.5,2|3,4".
            parameters["waypoints"] = "";
            foreach (Tuple<double, double> stop in stops)
            {
                parameters["waypoints"] += String.Format(CultureInfo.InvariantCulture, "|{0},{1}", stop.Item1, stop.Item2);
            }
            // The stops list must hold at least one entry. With an empty list, Substring(1) on an
            // empty string throws ArgumentOutOfRangeException.
            parameters["waypoints"] = parameters["waypoints"].Substring(1);
            parameters["key"] = googleApiKey;

            TalderoLogger.Info("Route", "GoogleAPI: GetRoute will call for directions");

            Dictionary<string, object> response = await TalderoNetwork.doGetFromUrl<Dictionary<string, object>>(baseURLDirections, parameters, reason =>
            {
                TalderoLogger.Error("Route", "GoogleAPI: GetRoute got a error: " + reason.ToString());
                if (failure != null)
                {
                    failure(reason);
                }
            }, 10).ConfigureAwait(false);

            {
                TalderoLogger.Info("Route", "GoogleAPI: GetRoute will continue with directions");

                if (response == null)
                {
                    TalderoLogger.Info("Route", "GoogleAPI: GetRoute will return with null");
                    return null;
                }
                if (!response["status"].ToString().Equals("OK"))
                {
                    TalderoLogger.Error("Route", "GoogleAPI: GetRoute got a error for directions " + response["status"]);
                    if (failure != null)
                    {
                        failure(FailureReason.InternalError);
                    }
                    return null;
                }
                else
                {
                    // As in GetRoute, only the first route is read. The distance helper sums every
                    // leg, so the totals cover all stops.
                    var route = (response["routes"] as JArray)[0] as JObject;
                    try
                    {
                        var result = new GoogleRoute
                        {
                            boundNortheastLatitude = Double.Parse(route["bounds"]["northeast"]["lat"].ToString()),
                            boundNortheastLongitude = Double.Parse(route["bounds"]["northeast"]["lng"].ToString()),
                            boundSouthwestLatitude = Double.Parse(route["bounds"]["southwest"]["lat"].ToString()),
                            boundSouthwestLongitude = Double.Parse(route["bounds"]["southwest"]["lng"].ToString()),
                            polyline = route["overview_polyline"]["points"].ToString()
                        };

                        // Calculate distance and duration
                        Tuple<int, int> distanceAndDuration = calculateTotalDistanceAndDuration(route);
                        result.totalDistanceMeters = distanceAndDuration.Item1;
                        result.totalTimeSeconds = distanceAndDuration.Item2;

                        TalderoLogger.Info("Route", "GoogleAPI: GetRoute is returning");
                        return result;
                    }
                    catch (Exception e)
                    {
                        TalderoLogger.Error("Route", "GoogleAPI: GetRoute got a error for route " + e);
                        return null;
                    }
                }
            }
        }

        // helpers
        private static Tuple<int, int> calculateTotalDistanceAndDuration(JObject route)
        {
            // The as cast yields null when "legs" is missing or not an array, and the is test then
            // returns (0, 0).
            JArray legs = route["legs"] as JArray;
            if (!(legs is JArray))
            {
                return new Tuple<int, int>(0, 0);
            }
            int distance = 0;
            int duration = 0;
            // Legs with values of 1200 m/180 s and 800 m/120 s give (2000, 300). A leg missing
            // either value throws, which the callers' catch turns into a null route.
            foreach (var leg in legs)
            {
                distance += int.Parse(leg["distance"]["value"].ToString());
                duration += int.Parse(leg["duration"]["value"].ToString());
            }
            return new Tuple<int, int>(distance, duration);
        }


        private static Tuple<int, int> calculateTotalDistanceAndDurationWithStops(JObject route)
        {
            JArray legs = route["legs"] as JArray;
            if (!(legs is JArray))
            {
                return new Tuple<int, int>(0, 0);
            }
            int distance = int.Parse(legs[0]["distance"]["value"].ToString());
            int duration = int.Parse(legs[0]["duration"]["value"].ToString());

            return new Tuple<int, int>(distance, duration);
        }

    }
}
