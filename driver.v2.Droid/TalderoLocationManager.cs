using System;
using Android.Locations;

namespace driver.v2.Droid
{
    /// <summary>
    /// Passes the fixes from the location provider to every screen and keeps the last one.
    /// </summary>
    public static class TalderoLocationManager
    {
        public static Location LastPublishedLocation { get; private set; }

        public static event EventHandler<LocationUpdatedEventArgs> LocationUpdated;

        /// <summary>
        /// A null fix (no last known location yet) keeps the previous one; the event is raised
        /// either way, with the last fix.
        /// </summary>
        public static void PublishLocationUpdate(object sender, Location loc)
        {
            if (loc != null)
            {
                LastPublishedLocation = loc;
            }
            LocationUpdated?.Invoke(sender, new LocationUpdatedEventArgs(LastPublishedLocation));
        }
    }
}
