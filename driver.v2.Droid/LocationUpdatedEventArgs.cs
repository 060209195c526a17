/*
 * Carries one location fix to LocationUpdated handlers; it is null until a non-null fix has been
 * published.
 */
using System;
using Android.Locations;

namespace driver.v2.Droid
{
    public class LocationUpdatedEventArgs : EventArgs
    {
        public LocationUpdatedEventArgs(Location location)
        {
            Location = location;
        }

        public Location Location { get; }
    }
}
