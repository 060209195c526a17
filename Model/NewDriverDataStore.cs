/*
 * Holds the data a new driver enters during sign-up, plus the results of two asynchronous lookups:
 * driver info by driver license and vehicle info by vehicle license. For each lookup, the Start
 * method records the license being looked up and sets the state to Loading. The response handlers
 * (Save and NotFound) then compare the license they were given with the recorded one, so a late
 * response for an earlier license is dropped. State changes happen under syncObj, and the
 * notification is published after the lock is released. Start must run first: before it, the
 * recorded license is null and every response is ignored.
 */
using Communication.OpenData;
using System;
using Utilities;
using Taldero.Common;

namespace Model
{
    public static class NewDriverDataStore
    {
        /// <summary>
        /// Guards each license/state/info trio so that a response's license check and its state
        /// update happen as one step against a concurrent Start call.
        /// </summary>
        private static object syncObj = new Object();

        #region PublicAccessors

        /// <summary>
        /// Moves from NoData to Loading on Start, then to Loaded, Failure or NotLoaded when a
        /// matching response arrives.
        /// </summary>
        public static LoadState driverInfoState { get; private set; } = LoadState.NoData;
    public static LoadState vehicleInfoState { get; private set; } = LoadState.NoData;
    /// <summary>
    /// Sign-up form fields are written and read directly by callers; syncObj does not cover them.
    /// </summary>
    public static string driverId;
        public static string firstName;
        public static string lastName;
        public static string email;
        public static string phoneNumber;
        public static string password;
        public static string otp;
        public static string city = "New York";
        public static byte[] profilePicture;
        public static byte[] vehiclePicture;
        public static string vehicleTypeId;
        public static string vehicleMakeId;
        public static string vehicleModelId;

        #region Getters
        /// <summary>
        /// The license of the lookup in progress; only responses carrying this exact value are
        /// applied.
        /// </summary>
        public static string driverLicense { get; private set; }
        public static TalderoDriverInfo driverInfo { get; private set; }
        public static string vehicleLicense { get; private set; }
        public static TalderoVehicleInfo vehicleInfo { get; private set; }
        #endregion
        #endregion

        #region PublicMethods
        public static void StartLoadingDriverInfo(string driverLicense)
        {
            lock (syncObj)
            {
                NewDriverDataStore.driverLicense = driverLicense;
                driverInfoState = LoadState.Loading;
            }
            // Published outside the lock so listeners that read this store do not run while
            // syncObj is held.
            TalderoNotificationCenter.PublishDataLoaded();
        }

        public static void SaveDriverInfo(string license, TalderoDriverInfo info)
        {
            bool publish = false;
            lock (syncObj)
            {
                // Example: Start("A") then Start("B"); a late SaveDriverInfo("A", info) fails this
                // check because driverLicense is now "B", so nothing changes and nothing is
                // published.
                if (license.Equals(driverLicense))
                {
                    // A null info counts as a failed load, which is distinct from the not-found
                    // case handled by NotFoundDriverInfo.
                    if (info != null)
                    {
                        driverInfoState = LoadState.Loaded;
                        driverInfo = info;
                    }
                    else
                    {
                        driverInfoState = LoadState.Failure;
                    }
                    // Only a matching response publishes; stale ones stay silent.
                    publish = true;
                }
            }
            if (publish)
            {
                TalderoNotificationCenter.PublishDataLoaded();
            }
        }

        public static void NotFoundDriverInfo(string license)
        {
            bool publish = false;
            lock(syncObj)
            {
                if (license.Equals(driverLicense))
                {
                    driverInfoState = LoadState.NotLoaded;
                    publish = true;
                }
            }
            if (publish)
            {
                TalderoNotificationCenter.PublishDataLoaded();
            }
        }

        public static void StartLoadingVehicleInfo(string vehicleLicense)
        {
            lock (syncObj)
            {
                // A license beginning with "&" is recorded as an empty string, so only a response
                // carrying an empty license will match it later.
                NewDriverDataStore.vehicleLicense = vehicleLicense.StartsWith("&") ? "" : vehicleLicense;
                vehicleInfoState = LoadState.Loading;
            }
            TalderoNotificationCenter.PublishDataLoaded();
        }

        public static void SaveVehicleInfo(string license, TalderoVehicleInfo info)
        {
            bool publish = false;
            lock (syncObj)
            {
                if (license.Equals(vehicleLicense))
                {
                    if (info != null)
                    {
                        NewDriverDataStore.vehicleInfoState = LoadState.Loaded;
                        vehicleInfo = info;
                    }
                    else
                    {
                        vehicleInfoState = LoadState.Failure;
                    }
                    publish = true;
                }
            }
            if (publish)
            {
                TalderoNotificationCenter.PublishDataLoaded();
            }
        }

        public static void NotFoundVehicleInfo(string vehicleLicense)
        {
            lock (syncObj)
            {
                if (vehicleLicense.Equals(NewDriverDataStore.vehicleLicense))
                {
                    vehicleInfoState = LoadState.NotLoaded;
                }
            }
            // Publishes whether or not the license matched, unlike NotFoundDriverInfo.
            TalderoNotificationCenter.PublishDataLoaded();
        }
        #endregion
    }
}
