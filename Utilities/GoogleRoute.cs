/*
 * Plain data holder for a driving route: its polylines, total distance in meters, total time in
 * seconds and bounding-box corners.
 */
using System.Collections.Generic;

namespace Utilities
{
    public class GoogleRoute
    {
        public List<string> polylines = new List<string>();

        public string polyline;
        public int totalDistanceMeters;
        public int totalTimeSeconds;
        public double boundNortheastLatitude;
        public double boundNortheastLongitude;
        public double boundSouthwestLatitude;
        public double boundSouthwestLongitude;
    }
}
