/*
 * Converts between Google's encoded polyline strings and CoordinateEntity sequences, and tests
 * whether a point lies on a path by comparing great-circle distances. Decode and Encode mirror
 * each other. Each coordinate is scaled by 100000, stored as a delta from the previous point, has
 * its sign folded into the low bit, and is written as 5-bit chunks offset by 63. The path tests
 * walk consecutive pairs of points and call the private haversine distance, which returns
 * kilometers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Utilities
{
    public static class GooglePoints
    {
        /// <summary>
        /// Decode is an iterator, so the argument check and all decoding run only when the result
        /// is enumerated, not when Decode is called.
        /// </summary>
        public static IEnumerable<CoordinateEntity> Decode(string encodedPoints)
        {
            if (String.IsNullOrEmpty(encodedPoints))
            {
                throw new ArgumentNullException("encodedPoints");
            }

            char[] polylineChars = encodedPoints.ToCharArray();
            int index = 0;

            int currentLat = 0;
            int currentLng = 0;
            int next5bits;

            while (index < polylineChars.Length)
            {
                // calculate next latitude
                int sum = 0;
                int shifter = 0;
                do
                {
                    // Each character minus 63 gives six bits. The low five carry data, least
                    // significant chunk first, and bit 32 marks that another chunk follows.
                    next5bits = polylineChars[index++] - 63;
                    sum |= (next5bits & 31) << shifter;
                    shifter += 5;
                } while (next5bits >= 32 && index < polylineChars.Length);

                // If the latitude uses up the last character, decoding stops, so a latitude with
                // no longitude after it yields no coordinate.
                if (index >= polylineChars.Length)
                    break;

                // An odd sum marks a negative delta. For example, the sum 357 is odd, so ~(357 >>
                // 1) = ~178 = -179, which is -0.00179 degrees.
                currentLat += (sum & 1) == 1 ? ~(sum >> 1) : (sum >> 1);

                //calculate next longitude
                sum = 0;
                shifter = 0;
                do
                {
                    next5bits = polylineChars[index++] - 63;
                    sum |= (next5bits & 31) << shifter;
                    shifter += 5;
                } while (next5bits >= 32 && index < polylineChars.Length);

                // Unlike the latitude check, this stops only when the string ends while a chunk
                // still signals more, so a longitude ending exactly at the last character is still
                // yielded.
                if (index >= polylineChars.Length && next5bits >= 32)
                    break;

                currentLng += (sum & 1) == 1 ? ~(sum >> 1) : (sum >> 1);

                CoordinateEntity coordinate = new CoordinateEntity
                {
                    Latitude = Convert.ToDouble(currentLat) / 100000.0,
                    Longitude = Convert.ToDouble(currentLng) / 100000.0
                };

                yield return coordinate;
            }
        }

        /// <summary>
        /// A point P counts as on segment AB when d(A,P) + d(P,B) equals d(A,B) after both sides
        /// are rounded to tolerance decimal places of kilometers. The default of 2 compares to 0.01
        /// km. A path with fewer than two points returns false.
        /// </summary>
        public static bool isLocationOnEdge(List<CoordinateEntity> path, CoordinateEntity point, int tolerance = 2)
        {
            CoordinateEntity newPoint = new CoordinateEntity(point.Latitude, point.Longitude);
           
            for (int i = 0; i < path.Count - 1; i++)
            {
                CoordinateEntity startCoords = new CoordinateEntity(path[i].Latitude, path[i].Longitude);
                CoordinateEntity endCoords = new CoordinateEntity(path[i + 1].Latitude, path[i + 1].Longitude);

                if (Math.Round(distance(startCoords.Latitude, startCoords.Longitude, newPoint.Latitude, newPoint.Longitude, 'M') + distance(endCoords.Latitude, endCoords.Longitude, newPoint.Latitude, newPoint.Longitude, 'M'), tolerance)
                    == Math.Round(distance(startCoords.Latitude, startCoords.Longitude, endCoords.Latitude, endCoords.Longitude, 'M'), tolerance))
                {
                    return true;
                }

            }
            return false;

        }

        /// <summary>
        /// Returns the meters along the path from its first point to the point, through the first
        /// segment that passes the same test as isLocationOnEdge. It returns null if no segment
        /// matches. Casting to int truncates the fraction.
        /// </summary>
        public static int? distanceIsLocationOnEdge(List<CoordinateEntity> path, CoordinateEntity point, int tolerance = 2)
        {
            CoordinateEntity newPoint = new CoordinateEntity(point.Latitude, point.Longitude);
            double totalDistance = 0;
            for (int i = 0; i < path.Count - 1; i++)
            {
                CoordinateEntity startCoords = new CoordinateEntity(path[i].Latitude, path[i].Longitude);
                CoordinateEntity endCoords = new CoordinateEntity(path[i + 1].Latitude, path[i + 1].Longitude);

                if (Math.Round(distance(startCoords.Latitude, startCoords.Longitude, newPoint.Latitude, newPoint.Longitude, 'M') + distance(endCoords.Latitude, endCoords.Longitude, newPoint.Latitude, newPoint.Longitude, 'M'), tolerance)
                    == Math.Round(distance(startCoords.Latitude, startCoords.Longitude, endCoords.Latitude, endCoords.Longitude, 'M'), tolerance))
                {
                    // Adds only the part of the matching segment from its start to the point. The
                    // factor of 1000 turns kilometers into meters.
                    totalDistance = totalDistance + distance(startCoords.Latitude, startCoords.Longitude, newPoint.Latitude, newPoint.Longitude, 'M') * 1000;
                    return (int) totalDistance;
                }
                else
                {
                    totalDistance = totalDistance + distance(startCoords.Latitude, startCoords.Longitude, endCoords.Latitude, endCoords.Longitude, 'M') * 1000;
                }

            }
            return null;

        }

       
        /// <summary>
        /// Haversine great-circle distance on a sphere of radius 6372.8 km. The result is in
        /// kilometers.
        /// </summary>
        private static double distance(double lat1, double lon1, double lat2, double lon2, char unit = 'M')
        {
            double R = 6372.8; // In kilometers

            double dLat = toRadians(lat2 - lat1);
            double dLon = toRadians(lon2 - lon1);
            lat1 = toRadians(lat1);
            lat2 = toRadians(lat2);

            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Sin(dLon / 2) * Math.Sin(dLon / 2) * Math.Cos(lat1) * Math.Cos(lat2);
            double c = 2 * Math.Asin(Math.Sqrt(a));
            return R * c;
        }

        private static double deg2rad(double deg)
        {
            return (deg * Math.PI / 180.0);
        }

        private static double rad2deg(double rad)
        {
            return (rad / Math.PI * 180.0);
        }

        private static double toRadians(double angle)
        {
            return (Math.PI * angle) / 180;

        }

        /// <summary>
        /// Builds the string that Decode reads back. Consecutive points are stored as deltas, so
        /// the first point is encoded relative to (0, 0).
        /// </summary>
        public static string Encode(IEnumerable<CoordinateEntity> points)
        {
            StringBuilder str = new StringBuilder();

            Action<int> encode = diff =>
            {
                // Doubling the delta frees the low bit for the sign, and inverting negative values
                // sets that bit. For example, -179 gives -358, which inverts to 357.
                int shifted = diff << 1;
                if (diff < 0)
                    shifted = ~shifted;
                int rem = shifted;
                // 357 writes chunk 5 with the continuation bit as (32 | 5) + 63 = 100 ('d'), then
                // leaves 11, which is written as 74 ('J'), so -179 encodes as "dJ".
                while (rem >= 0x20)
                {
                    str.Append((char)((0x20 | (rem & 0x1f)) + 63));
                    rem >>= 5;
                }

                str.Append((char)(rem + 63));
            };

            int lastLat = 0;
            int lastLng = 0;
            foreach (var point in points)
            {
                // Rounding to five decimals before taking deltas keeps rounding error from adding
                // up along the path.
                int lat = (int)Math.Round(point.Latitude * 1E5);
                int lng = (int)Math.Round(point.Longitude * 1E5);
                encode(lat - lastLat);
                encode(lng - lastLng);
                lastLat = lat;
                lastLng = lng;
            }

            return str.ToString();
        }

    }
}
