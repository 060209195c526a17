/*
 * Keeps the logged-in driver's session data in one private instance, reached through static
 * accessors and setters. Saving login info drives the session: a Logged status starts the profile
 * and vehicle picture downloads and announces the login, while any other non-null status clears
 * the info and announces a logout. The store also holds app info, lookup lists, pickups, an on-job
 * flag and the ride merchant. setDriverDashboard turns availability strings into on-job, off-job
 * and on-trip notifications. Most driver accessors dereference the login info without a check, so
 * they need a saved login first; isLogged and LocationId handle the null case.
 */
using Communication.APIReturn;
using Communication.OpenData;
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Utilities;
using Taldero;
using Taldero.Common;

namespace Model
{
    public class TalderoDataStore
    {
        #region Private Attributes
        /// <summary>
        /// Created eagerly; the private constructor keeps this the only instance behind the static
        /// members.
        /// </summary>
        private static TalderoDataStore instance = new TalderoDataStore();
        private TalderoDataStore() { }

        // Internal variables
        private LoadState _profilePictureState = LoadState.NoData;
        /// <summary>
        /// The picture bytes are set only by a successful download; _profilePictureState shows
        /// whether they are current.
        /// </summary>
        private byte[] _profilePicture;
        private LoadState _vehiclePictureState = LoadState.NoData;
        private byte[] _vehiclePicture;
        /// <summary>
        /// Empty until setCity is called.
        /// </summary>
        private string _city = "";
        private TalderoDriverLoginInfo _loginInfo = null;
        /// <summary>
        /// Assigned only through setRideMerchant, under syncObject.
        /// </summary>
        private IRideMerchant rideMerchant;

        private TalderoAppInfo _appInfo = null;
        /// <summary>
        /// The arrays start empty so accessors return an empty array, not null, before their
        /// setters run.
        /// </summary>
        private TalderoAreaItem[] _servingAreas = new TalderoAreaItem[0];

        private TalderoCategoryItem[] _vehicleCategories = new TalderoCategoryItem[0];
        private TalderoVehicleTypeItem[] _vehicleTypes = new TalderoVehicleTypeItem[0];
        private TalderoVehicleModelItem[] _vehicleModels = new TalderoVehicleModelItem[0];
        private TalderoVehicleBrandItem[] _vehicleBrands = new TalderoVehicleBrandItem[0];

        private TalderoRideListItem[] _myPickups = new TalderoRideListItem[0];
        private bool _onJob = false;

        /// <summary>
        /// Used only by setRideMerchant.
        /// </summary>
        private object syncObject = new object();
        #endregion
        #region Public Accessors
        // Public accessors
        public static LoadState profilePictureState { get { return instance._profilePictureState; } }
        public static byte[] profilePicture { get { return instance._profilePicture; } }
        public static LoadState vehiclePictureState { get { return instance._vehiclePictureState; } }
        public static byte[] vehiclePicture { get { return instance._vehiclePicture; } }
        public static string city { get { return instance._city; } }
        private TalderoDriverLoginInfo loginInfo
        {
            get
            {
                return _loginInfo;
            }
            set
            {
                _loginInfo = value;
                // _logOut assigns null through this setter; this null check stops that call from
                // re-entering _logOut.
                if (_loginInfo != null)
                {
                    if (_loginInfo.status == TalderoCommLoginStatus.Logged)
                    {
                        this._loadProfilePicture();
                        this._loadVehiclePicture();
                        TalderoNotificationCenter.PublishUserLoggedIn();
                    }
                    else
                    {
                        // Any status other than Logged causes the info just given to be replaced
                        // by null, and listeners are told the user logged out.
                        this._logOut();
                    }
                }
            }
        }
        private TalderoAppInfo appInfo
        {
            get
            {
                return _appInfo;
            }

            set
            {
                _appInfo = value;
                // This reads loginInfo.status, so a login info must be saved before setApInfo. The
                // app info is stored first and kept even when the resulting logout follows.
                if (loginInfo.status == TalderoCommLoginStatus.Logged)
                {
                    TalderoNotificationCenter.PublishGotAppInfo();
                }
                else
                {
                    this._logOut();
                }
            }
        }
        public static TalderoAreaItem[] servingAreas { get { return instance._servingAreas; } }
        public static TalderoCategoryItem[] vehicleCategories { get { return instance._vehicleCategories; } }
        public static TalderoVehicleTypeItem[] vehicleTypes { get { return instance._vehicleTypes; } }
        public static TalderoVehicleModelItem[] vehicleModels { get { return instance._vehicleModels; } }
        public static TalderoVehicleBrandItem[] vehicleBrands { get { return instance._vehicleBrands; } }
        public static TalderoRideListItem[] myPickups { get { return instance._myPickups; } }
        #endregion

        #region Internal Methods
        private void _logOut()
        {
            this.loginInfo = null;
            TalderoNotificationCenter.PublishUserLoggedOut();
        }

        private void _saveUserInfo(TalderoDriverLoginInfo loginInf)
        {
            this.loginInfo = loginInf;
        }

        private void _loadProfilePicture()
        {
            // Without an image reference, no request is made and the state stays as it was (NoData
            // at start).
            if (_loginInfo?.driverImage != null)
            {
                this._profilePictureState = LoadState.Loading;
                TalderoNetwork.doGetFileUrl(_loginInfo.driverImage,
                    (FailureReason failureReason) => {
                        // NotFound maps to NotLoaded and every other reason to Failure. Both paths
                        // publish ImageLoaded so listeners can re-read the state.
                        if (failureReason == FailureReason.NotFound)
                        {
                            this._profilePictureState = LoadState.NotLoaded;
                        }
                        else
                        {
                            this._profilePictureState = LoadState.Failure;
                        }
                        TalderoNotificationCenter.PublishImageLoaded();
                    },
                    (byte[] image) => {
                        // The bytes are assigned before the state changes to Loaded and before the
                        // notification goes out.
                        this._profilePicture = image;
                        this._profilePictureState = LoadState.Loaded;
                        TalderoNotificationCenter.PublishImageLoaded();
                    },
                    10
                    );
            }
        }
        private void _loadVehiclePicture()
        {
            if (_loginInfo?.vehicleImage != null)
            {
                this._vehiclePictureState = LoadState.Loading;
                TalderoNetwork.doGetFileUrl(_loginInfo.vehicleImage,
                    (FailureReason failureReason) => {
                        if (failureReason == FailureReason.NotFound)
                        {
                            this._vehiclePictureState = LoadState.NotLoaded;
                        }
                        else
                        {
                            this._vehiclePictureState = LoadState.Failure;
                        }
                        TalderoNotificationCenter.PublishImageLoaded();
                    },
                    (byte[] image) => {
                        this._vehiclePicture = image;
                        this._vehiclePictureState = LoadState.Loaded;
                        TalderoNotificationCenter.PublishImageLoaded();
                    },
                    10
                    );
            }

        }
        #endregion

        #region Data Accessors
        // Private Data Accessors
        public static string xmppUserName { get { return instance.loginInfo.driverId; } }
        /// <summary>
        /// This dereferences loginInfo directly, while the host accessors below use ?. and return
        /// null until setApInfo runs.
        /// </summary>
        public static string xmppUserPassword { get { return instance.loginInfo.secKey; } }
        public static string xmppHostName { get { return instance.appInfo?.XmppHostName; } }
        public static string xmppHostUrl { get { return instance.appInfo?.XmppHostUrl; } }
        // Public data accessors

        public static bool isLogged
        {
            get
            {
                // Null-safe, so this can be checked before reading the accessors that need a login
                // info.
                return instance.loginInfo != null && instance.loginInfo.status == TalderoCommLoginStatus.Logged;
            }
        }
        public static string userId { get { return instance.loginInfo.driverId; } }

        public static string LocationId
        {
            get
            {
                // Returns an empty string when no login info is saved, instead of throwing.
                if (instance.loginInfo != null)
                {
                    return instance.loginInfo.driverLocationId;
                }
                return "";
            }
        }
        public static string email { get { return instance.loginInfo.email; } }
        public static string firstName { get { return instance.loginInfo.driverName; } }
        public static string lastName { get { return instance.loginInfo.driverLastName; } }
        public static string motdMessage { get { return instance.loginInfo.MOTD?.message; } }
        /// <summary>
        /// Reads the backing field rather than the property; the value is the same and the setter
        /// logic is not involved.
        /// </summary>
        public static string extraDriverLicense { get { return instance._loginInfo.driverExtra?.license; } }
        /// <summary>
        /// Falls back to Invalid when the login info carries no driverExtra.
        /// </summary>
        public static TalderoExtraDriverLicenseType extraDriverLicenseType { get { return instance._loginInfo.driverExtra?.licenseType ?? TalderoExtraDriverLicenseType.Invalid; } }
        public static bool isWheelchairTrained { get { return instance._loginInfo.driverExtra?.isWheelchairAccessible ?? false; } }

        public static string extraVehicleLicense
        {
            get
            {
                // Returns "" with no login info, but null when the login info has no vehicleExtra.
                if (instance._loginInfo != null)
                {
                    return instance._loginInfo.vehicleExtra?.license;
                }
                return "";
            }
        }

        public static TalderoExtraVehicleLicenseType extraVehicleLicenseType { get { return instance._loginInfo.vehicleExtra?.licenseType ?? TalderoExtraVehicleLicenseType.Invalid; } }

        public static string countryCode { get { return instance._loginInfo.countryCode; } }
        public static string phoneNumber { get { return instance._loginInfo.phoneNumber; } }
        /// <summary>
        /// Joins the two fields with a slash, e.g. model "Camry" and number "7X21" give
        /// "Camry/7X21".
        /// </summary>
        public static string vehicleDescription { get { return instance.loginInfo.vehicleModel + "/" + instance.loginInfo.vehicleNumber; } }
        public static string vehicleTypeId { get { return instance.loginInfo.vehicleTypeId; } }
        public static string vehicleMakerId { get { return instance.loginInfo.vehicleMakerId; } }
        public static string vehicleModelId { get { return instance.loginInfo.vehicleModelId; } }
        public static bool onJob { get { return instance._onJob; } }
        public static bool isVerified { get { return instance.loginInfo.isVerified;} }
        /// <summary>
        /// Pauses an attached debugger when no merchant has been set, then returns null.
        /// </summary>
        public static string rideMerchantName { get { 
                if (instance.rideMerchant == null)
                {
                    Debugger.Break();
                    return null;
                }
                return instance.rideMerchant.MerchantName;
            } 
        }
        #endregion
        #region Public Methods

        /// <summary>
        /// Does the same as _logOut; the null assignment goes through the loginInfo setter, which
        /// then does nothing more.
        /// </summary>
        public static void logOut()
        {
            instance.loginInfo = null;
            TalderoNotificationCenter.PublishUserLoggedOut();
        }


        public static void saveUserInfo(TalderoDriverLoginInfo loginInfo)
        {
            instance._saveUserInfo(loginInfo);
        }

        /// <summary>
        /// Goes through the appInfo setter, so the login-status check and the resulting
        /// notification or logout happen here.
        /// </summary>
        public static void setApInfo(TalderoAppInfo appInfo)
        {
            instance.appInfo = appInfo;
        }

        /// <summary>
        /// This and the setters below store the caller's array reference as given; passing null
        /// replaces the empty default.
        /// </summary>
        public static void setServingAreas(TalderoAreaItem[] areas)
        {
            instance._servingAreas = areas;
        }

        public static void setMyPickups(TalderoRideListItem[] pickups)
        {
            instance._myPickups = pickups;
        }

        public static void setCity(string city)
        {
            instance._city = city;
        }

        public static void setVehicleCategories(TalderoCategoryItem[] vehicleCategories)
        {
            instance._vehicleCategories = vehicleCategories;
        }

        public static void setVehicleTypes(TalderoVehicleTypeItem[] vehicleTypes)
        {
            instance._vehicleTypes = vehicleTypes;
        }

        public static void setVehicleBrands(TalderoVehicleBrandItem[] vehicleBrands)
        {
            instance._vehicleBrands = vehicleBrands;
        }

        public static void setVehicleModels(TalderoVehicleModelItem[] vehicleModels)
        {
            instance._vehicleModels = vehicleModels;
        }

        public static void setRideMerchant(IRideMerchant rideMerchant)
        {
            lock (instance.syncObject)
            {
                // A simulated merchant never replaces one already set, but any merchant is
                // accepted while none is set, and a non-simulated one always replaces the current
                // one. Example: real merchant set, then a simulated one arrives, and the real one
                // is kept.
                if (rideMerchant.IsSimulated && instance.rideMerchant != null)
                {
                    return;
                }
                instance.rideMerchant = rideMerchant;
            }
        }

        /// <summary>
        /// Asks the merchant whether the medallion for extraVehicleLicense is available and reports
        /// the meter as on when it is not (available=false gives isMeterOn(true)). A ride merchant
        /// must be set before this call.
        /// </summary>
        public static void CheckMeterOn(Action<bool> isMeterOn, Action failure)
        {
            instance.rideMerchant.CheckMedallionAvailability(extraVehicleLicense,
                (bool available) => isMeterOn(!available),
                (RideMerchantFailureReason reason) =>
                {
                    // The failure reason is only logged; the caller's failure callback gets no
                    // arguments.
                    TalderoLogger.Error("Flow", $"Could not get availability status of medallion {extraVehicleLicense}, reason:{reason}");
                    failure.Invoke();
                });
        }
        #endregion
        #region Driver Dashboard Methods
        /// <summary>
        /// Maps availability, availabilityString and rideStatusString to a driver state. Yes/No/No
        /// is an active ride (on job, applied only when not resyncing). Yes/No/Yes is a trip
        /// started (always applied). Yes/Yes/No is on job with no ride (applied only when
        /// resyncing). No/Yes/No is off job (applied only when resyncing). Any other combination is
        /// only logged.
        /// </summary>
        public static void setDriverDashboard(TalderoDriverDashboardInfo dashboard, bool resynching = false)
        {
            if (dashboard.availability == TalderoDriverAvailability.Yes &&
                dashboard.availabilityString == "No" &&
                dashboard.rideStatusString == "No")
            {
                Diagnostic.Debug("Has an active ride!");
                if (!resynching)
                {
                    driverIsOnJob(dashboard.driverId);
                }
            }
            else if (dashboard.availability == TalderoDriverAvailability.Yes &&
                dashboard.availabilityString == "No" &&
                dashboard.rideStatusString == "Yes")
            {
                Diagnostic.Debug("Trip Started!");
                driverIsOnTrip(dashboard.driverId);
            }
            else if (dashboard.availability == TalderoDriverAvailability.Yes &&
                    dashboard.availabilityString == "Yes" &&
                    dashboard.rideStatusString == "No")
            {
                Diagnostic.Debug("It is On Job but no active ride");
                if (resynching)
                {
                    driverIsOnJob(dashboard.driverId);
                }
            }
            else if (dashboard.availability == TalderoDriverAvailability.No &&
                    dashboard.availabilityString == "Yes" &&
                    dashboard.rideStatusString == "No")
            {
                Diagnostic.Debug("It is Off Job");
                if (resynching)
                {
                    driverIsOffJob(dashboard.driverId);
                }
            }
            else
            {
                Diagnostic.Debug($"Unexpected dashboard status: avail={dashboard.availability}, availStr={dashboard.availabilityString}, rideStatus={dashboard.rideStatusString}");
            }
        }

        /// <summary>
        /// Ignores other driver ids; the comparison reads userId, which needs a saved login info.
        /// </summary>
        public static void driverIsOnJob(string driverId)
        {
            if (driverId == userId)
            {
                instance._onJob = true;
                TalderoNotificationCenter.PublishDriverOnJob();
            }
        }

        public static void driverIsOffJob(string driverId)
        {
            if (driverId == userId)
            {
                instance._onJob = false;
                TalderoNotificationCenter.PublishDriverOffJob();
            }
        }

        /// <summary>
        /// A trip also sets the on-job flag, but it publishes a trip-started notification, not an
        /// on-job one.
        /// </summary>
        public static void driverIsOnTrip(string driverId)
        {
            if (driverId == userId)
            {
                instance._onJob = true;
                TalderoNotificationCenter.PublishOnTripStarted();
            }
        }
        #endregion
        public static void setDriverPositionInfo(TalderoUpdateDriverLocationInfo info)
        {
            // Only logs; the location update result is not stored.
            Diagnostic.Debug("Got position update return... what to do?");
        }

        public static string getDeviceTokenFor(string email)
        {
            return email.ToLower().Trim();
        }
    }
}
