/*
 * Maps each driver-app action to one back-end endpoint under a single base address and posts the
 * caller's form fields there through TalderoNetwork. Every address is a static string built once,
 * when the class is first used, by appending a path to appbaseV1Url, and no method keeps any state
 * between calls. A call takes the caller's dictionary of fields, goes through one wrapper into the
 * network layer, and ends in either the failure callback with a FailureReason or the success
 * callback, which expects the reply as the type named in that wrapper's signature. Because the
 * addresses are fixed strings, pointing the app at another server means changing only the base
 * address.
 */
using System;
using System.Collections.Generic;
using Utilities;
using Communication.APIReturn;
using Newtonsoft.Json;
using Communication.APIReturn.OldVersion;

namespace Communication {
	/// <summary>
	/// Thin static wrappers, one per back-end endpoint. Each one posts the caller's form fields to
	/// a fixed URL and hands the callbacks straight to TalderoNetwork. The only exceptions are the
	/// two picture uploads and ridePaidInCash. No method checks or changes the fields it is given,
	/// so the caller must supply every parameter an endpoint expects.
	/// </summary>
	public static class UrlHandler {
        #region Url configurations References

        /// <summary>
        /// Declared before every other address because static field initializers run in textual
        /// order. If it were moved below them, each concatenation would read null and leave a bare
        /// path such as driver/user/login. It is public, so other classes can build addresses on
        /// the same base.
        /// </summary>
        public static readonly string appbaseV1Url = "https://pilot.example/api/v1/";

        // Driver related Apis
        static readonly string DriverLoginUrl = appbaseV1Url + "driver/user/login";
        /// <summary>
        /// Differs from DriverLoginUrl only in path; both wrappers that use these two addresses
        /// expect TalderoDriverLoginInfo, so a resync reply can be handled like a login reply.
        /// </summary>
        static readonly string DriverLoginResynchUrl = appbaseV1Url + "driver/user/login_resync";
        static readonly string CheckForPwdRecoveryUrl = appbaseV1Url + "common/email_for_recovery";
        static readonly string UpdatePasswordUrl = appbaseV1Url + "common/update_password";
        static readonly string UpdateDriverProfileUrl = appbaseV1Url + "driver/user/update_profile";
        static readonly string UpdateVehicleProfileUrl = appbaseV1Url + "driver/vehicle/update_profile";
        static readonly string DriverLogoutUrl = appbaseV1Url + "driver/user/logout";
        static readonly string GetDriverReviewUrl = appbaseV1Url + "common/get_driver_ratings";
        static readonly string GetAppInfoUrl = appbaseV1Url + "common/get_app_info";
        static readonly string GetAreasAndCategoriesUrl = appbaseV1Url + "common/get_areas_and_categories";
        static readonly string UpdatePubSubModeUrl = appbaseV1Url + "common/update_receive_mode";
        static readonly string DriverDashboardUrl = appbaseV1Url + "driver/dashboard";
        static readonly string UpdateDriverLocationUrl = appbaseV1Url + "driver/update_driver_location";
        static readonly string UpdateDriverAvailabilityUrl = appbaseV1Url + "driver/update_availability";
        /// <summary>
        /// Paths mix hyphens and underscores (accept-ride, payment-received, cancellation-reason,
        /// cancel-ride, arrived-stop). Each string is sent unchanged, so it must match the server's
        /// spelling exactly.
        /// </summary>
        static readonly string AcceptRideRequestUrl = appbaseV1Url + "driver/accept-ride";
        /// <summary>
        /// Unlike the other driver paths, this one sits under its own sinch/driver prefix rather
        /// than directly under driver/.
        /// </summary>
        static readonly string ConnectToRiderUrl = appbaseV1Url + "sinch/driver/connect_to_rider";
        static readonly string DriverArrivedRequestUrl = appbaseV1Url + "driver/arrived";
        static readonly string TripStartedRequestUrl = appbaseV1Url + "driver/begin_ride";
        static readonly string AddTollTripUrl = appbaseV1Url + "driver/add_toll";
        static readonly string EndTripRequestUrl = appbaseV1Url + "driver/end_ride";
        static readonly string GetRideListUrl = appbaseV1Url + "driver/get_ride_list";
        static readonly string GetDriverEarningsUrl = appbaseV1Url + "driver/earnings";
        static readonly string GetRideInfoUrl = appbaseV1Url + "driver/get_ride_information";
        static readonly string RidePaidInCashUrl = appbaseV1Url + "driver/payment-received";
        static readonly string GetCancellationReasonUrl = appbaseV1Url + "driver/cancellation-reason";
        static readonly string CancelRideUrl = appbaseV1Url + "driver/cancel-ride";
        static readonly string CheckNewDriverInfoUrl = appbaseV1Url + "common/valid_new_driver";
        static readonly string ChecknewPhoneInfoUrl = appbaseV1Url + "common/valid_new_user";
        static readonly string RegisterDriverUrl = appbaseV1Url + "driver/user/register";
        static readonly string UpdateDriverImageUrl = appbaseV1Url + "driver/user/upload_profile_image";
        static readonly string UpdateVehicleImageUrl = appbaseV1Url + "driver/vehicle/upload_image";
        static readonly string EnrollDriverACHPayoutUrl = appbaseV1Url + "driver/user/enroll_ach_payout";
        static readonly string UpdateDriverPayoutAddressUrl = appbaseV1Url + "driver/user/update_ach_payout_address";
        static readonly string GetDriverPayoutInfoUrl = appbaseV1Url + "driver/user/get_ach_payout_info";
        static readonly string GetPayoutHistoryUrl = appbaseV1Url + "driver/user/payout/list";
        static readonly string RequestFullPayoutUrl = appbaseV1Url + "driver/user/payout/request";
        /// <summary>
        /// From here on the field names drop the Url suffix. Several of them (AirportStatus,
        /// AppVersion, GetReports, GetEvents) also look like method or type names, so a rename must
        /// check every method that posts to them.
        /// </summary>
        static readonly string AirportStatus = appbaseV1Url + "driver/get_airport_status";
        static readonly string UpdateAirport = appbaseV1Url + "driver/update_airport_status";
        /// <summary>
        /// Two wrappers, GetVersion and GetAppVersion, post to this one address but expect
        /// different reply types.
        /// </summary>
        static readonly string AppVersion= appbaseV1Url + "common/get_app_version";
        static readonly string GetReports = appbaseV1Url + "driver/get_reports";
        static readonly string GetEvents = appbaseV1Url + "driver/get_events";
        static readonly string AddReport = appbaseV1Url + "driver/add_reports";
        static readonly string GetRideLaterList = appbaseV1Url + "driver/get_ride_later_list";
        static readonly string GetDriverRideLaterList = appbaseV1Url + "driver/get_driver_ride_later_list";
        /// <summary>
        /// AssignLaterRide and CancelLaterRide are the scheduled-ride counterparts of
        /// AcceptRideRequestUrl and CancelRideUrl, and their wrappers reuse the same reply types.
        /// </summary>
        static readonly string AssignLaterRide = appbaseV1Url + "driver/assign_later_ride";      
        static readonly string CancelLaterRide = appbaseV1Url + "driver/cancel_later_ride";     
        static readonly string ArrivedStop = appbaseV1Url + "driver/arrived-stop";

        // Common Points
        static JsonSerializer serializer = new JsonSerializer ();

        #endregion

		/// <summary>
		/// Gets the areas and categories.
		/// </summary>
		/// <param name="onFailure">On failure.</param>
		/// <param name="onSuccess">On success.</param>
		public static void GetAreasAndCategories(Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoAreasAndCategoriesInfo>> onSuccess)
		{
            // A fresh, empty dictionary is posted, so this endpoint gets no form fields. This is
            // the only wrapper in the class without a parms argument.
            var parms = new Dictionary<string, string>();
            // The reply is expected as TalderoAreasAndCategoriesInfo wrapped in TalderoCommReturn;
            // any failure goes to onFailure instead.
            TalderoNetwork.doPostFromUrl (GetAreasAndCategoriesUrl, parms, onFailure, onSuccess);
        }

        /// <summary>
        /// Shares the AppVersion address with GetAppVersion below but asks the network layer for a
        /// GetAppVersion reply instead of AppVersionResponse. The same server reply is therefore
        /// read into whichever type the caller chose.
        /// </summary>
        public static void GetVersion(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<GetAppVersion>> onSuccess)
        {
            TalderoNetwork.doPostFromUrl(AppVersion, parms, onFailure, onSuccess);
        }
        public static void GetAirportStatus(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<AirportStatusResponse>> onSuccess)
        {
            // Reads the airport status, and UpdateAirportStatus writes it through a different
            // path. Both expect AirportStatusResponse, so one handler can process either reply.
            TalderoNetwork.doPostFromUrl(AirportStatus, parms, onFailure, onSuccess);
        }

		public static void GetReportsNews(Dictionary<string, string> parms,Action<FailureReason> onFailure, Action<TalderoCommReturn<ReportsResponse>> onSuccess)
		{
            // Reading reports and adding a report (AddReports) both expect ReportsResponse, so
            // after an add the caller gets the same shape of data as a fetch.
            TalderoNetwork.doPostFromUrl(GetReports, parms, onFailure, onSuccess);
        }

        public static void GetTodayEvents(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<EventsResponse>> onSuccess)
        {
            // Posts to get_events, and the fields for that endpoint come entirely from the caller.
            TalderoNetwork.doPostFromUrl(GetEvents, parms, onFailure, onSuccess);
        }

        public static void AddReports(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<ReportsResponse>> onSuccess)
        {
            TalderoNetwork.doPostFromUrl(AddReport, parms, onFailure, onSuccess);
        }

        public static void GetAppVersion(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<AppVersionResponse>> onSuccess)
        {
            // Same address as GetVersion; only the expected reply type, AppVersionResponse,
            // differs.
            TalderoNetwork.doPostFromUrl(AppVersion, parms, onFailure, onSuccess);
        }

        public static void UpdateAirportStatus(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<AirportStatusResponse>> onSuccess)
        {
            TalderoNetwork.doPostFromUrl(UpdateAirport, parms, onFailure, onSuccess);
        }

        /// <summary>
        /// Checks the info for new driver.
        /// </summary>
        /// <param name="onFailure">On failure.</param>
        /// <param name="onSuccess">On success.</param>
        public static void CheckInfoForNewDriver(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoCheckInfoForNewDriverInfo>> onSuccess)
        {
            // Checks the details of a new driver through valid_new_driver, while
            // CheckPhoneNewDriver uses valid_new_user. Both expect
            // TalderoCheckInfoForNewDriverInfo, so one callback type serves both checks.
            TalderoNetwork.doPostFromUrl(CheckNewDriverInfoUrl, parms, onFailure, onSuccess);
        }

        public static void CheckPhoneNewDriver(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoCheckInfoForNewDriverInfo>> onSuccess)
        {
            TalderoNetwork.doPostFromUrl(ChecknewPhoneInfoUrl, parms, onFailure, onSuccess);
        }


        /// <summary>
        /// Signing in, updating the driver profile, updating the vehicle profile and both picture
        /// uploads all reply with TalderoDriverLoginInfo. Their results can therefore be handled
        /// the same way as a fresh sign-in.
        /// </summary>
        public static void DriverLogin(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoDriverLoginInfo>> onSuccess)
        {
            // Which credentials the endpoint needs is set by the fields the caller supplies; this
            // wrapper only chooses the address.
            TalderoNetwork.doPostFromUrl (DriverLoginUrl, parms, onFailure, onSuccess);
        }

        public static void DriverLoginResynch(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoDriverLoginInfo>> onSuccess)
        {
            TalderoNetwork.doPostFromUrl (DriverLoginResynchUrl, parms, onFailure, onSuccess);
        }

        public static void DriverCheckForPasswordRecovery(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoValidationCodeInfo>> onSuccess)
        {
            // The recovery check expects TalderoValidationCodeInfo, while UpdatePasswordRecovery
            // below expects an untyped object, so only the check gives the caller typed data.
            TalderoNetwork.doPostFromUrl (CheckForPwdRecoveryUrl, parms, onFailure, onSuccess);
        }

        public static void UpdatePasswordRecovery(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<object>> onSuccess)
        {
            // The success reply is typed as object, so the caller gets no structured
            // password-update data back.
            TalderoNetwork.doPostFromUrl (UpdatePasswordUrl, parms, onFailure, onSuccess);
        }

        public static void UpdateDriverProfile(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoDriverLoginInfo>> onSuccess)
        {
            // Profile and vehicle updates expect TalderoDriverLoginInfo, the same type as a login
            // reply.
            TalderoNetwork.doPostFromUrl (UpdateDriverProfileUrl, parms, onFailure, onSuccess);
        }

        public static void UpdateVehicleProfile(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoDriverLoginInfo>> onSuccess)
        {
            TalderoNetwork.doPostFromUrl (UpdateVehicleProfileUrl, parms, onFailure, onSuccess);
        }

        public static void EnrollDriverAchPayment(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<object>> onSuccess)
        {
            // This is the only plain post that passes doPostFromUrl a fifth argument, 100, the
            // same value both picture uploads give doPostFilesFromUrl. Every other wrapper uses
            // the overload without it.
            TalderoNetwork.doPostFromUrl (EnrollDriverACHPayoutUrl, parms, onFailure, onSuccess, 100);
        }

        public static void UpdateDriverPaymentAddress(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<object>> onSuccess)
        {
            // The payout address update, like enrollment, expects an untyped object.
            TalderoNetwork.doPostFromUrl (UpdateDriverPayoutAddressUrl, parms, onFailure, onSuccess);
        }

        public static void GetDriverPaymentAddress(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoACHPayoutInfo>> onSuccess)
        {
            // Of the three ACH payout calls, only this read of get_ach_payout_info expects a typed
            // reply, TalderoACHPayoutInfo.
            TalderoNetwork.doPostFromUrl(GetDriverPayoutInfoUrl, parms, onFailure, onSuccess);
        }

        public static void DriverLogout(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<object>> onSuccess)
        {
            // Logout replies with an untyped object, so the success callback only signals that the
            // call finished without a failure.
            TalderoNetwork.doPostFromUrl (DriverLogoutUrl, parms, onFailure, onSuccess);
        }

        public static void GetDriverRating(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoDriverReviewInfo>> onSuccess)
        {
            // Posts to common/get_driver_ratings, and the reply is expected as
            // TalderoDriverReviewInfo.
            TalderoNetwork.doPostFromUrl (GetDriverReviewUrl, parms, onFailure, onSuccess);
        }

        /// <summary>
        /// Gets the app info.
        /// </summary>
        /// <param name="parms">Parms.</param>
        /// <param name="onFailure">On failure.</param>
        /// <param name="onSuccess">On success.</param>
        public static void GetAppInfo(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoAppInfo>> onSuccess)
        {
            // Posts to common/get_app_info with the caller's fields; the reply is expected as
            // TalderoAppInfo.
            TalderoNetwork.doPostFromUrl (GetAppInfoUrl, parms, onFailure, onSuccess);
        }
		
		/// <summary>
		/// Updates the pub sub mode.
		/// </summary>
		/// <param name="onFailure">On failure.</param>
		/// <param name="onSuccess">On success.</param>
		public static void updatePubSubMode(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoPubSubCommInfo>> onSuccess)
		{
            // The receive-mode update expects TalderoPubSubCommInfo, which makes it the only
            // common/ endpoint here with that reply type.
            TalderoNetwork.doPostFromUrl (UpdatePubSubModeUrl, parms, onFailure, onSuccess);
        }


        /// <summary>
        /// The dashboard reply type differs from getRideInfo's reply type,
        /// TalderoDriverDashboardRideInfo, which carries the information for a single ride.
        /// </summary>
        public static void getDriverDashboard(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoDriverDashboardInfo>> onSuccess)
        {
            // Posts to driver/dashboard; no fields are added beyond those in parms.
            TalderoNetwork.doPostFromUrl (DriverDashboardUrl, parms, onFailure, onSuccess);
        }

        public static void updateDriverLocation(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoUpdateDriverLocationInfo>> onSuccess)
        {
            // Each location update is a separate post, so how often locations are sent depends
            // only on how often callers invoke this.
            TalderoNetwork.doPostFromUrl (UpdateDriverLocationUrl, parms, onFailure, onSuccess);
        }

        public static void updateDriverAvailability(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoUpdateDriverAvailabilityInfo>> onSuccess)
        {
            // Availability changes expect TalderoUpdateDriverAvailabilityInfo, a different type
            // from the location reply.
            TalderoNetwork.doPostFromUrl (UpdateDriverAvailabilityUrl, parms, onFailure, onSuccess);
        }

        public static void acceptRide(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoAcceptRideResponse>> onSuccess)
        {
            // The reply type TalderoAcceptRideResponse is shared with assignLaterRide.
            TalderoNetwork.doPostFromUrl (AcceptRideRequestUrl, parms, onFailure, onSuccess);
        }

        public static void GetConnectionToRider(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoConnectToRiderInfo>> onSuccess)
        {
			// The reply is expected as TalderoConnectToRiderInfo.
			TalderoNetwork.doPostFromUrl (ConnectToRiderUrl, parms, onFailure, onSuccess);
		} 

        public static void driverArrived(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoDriverArrivedResponse>> onSuccess)
        {
            // Arrival at pickup expects TalderoDriverArrivedResponse. Arrival at a stop
            // (arrivedStop) expects only an untyped object.
            TalderoNetwork.doPostFromUrl (DriverArrivedRequestUrl, parms, onFailure, onSuccess);
        }

        public static void tripStarted(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<object>> onSuccess)
        {
            // Begin-ride replies with an untyped object, so the caller gets no trip data until
            // tripEnded.
            TalderoNetwork.doPostFromUrl (TripStartedRequestUrl, parms, onFailure, onSuccess);
        }

        public static void addTollToTrip(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<object>> onSuccess)
        {
            // Posts to driver/add_toll; all toll details come from the caller's fields.
            TalderoNetwork.doPostFromUrl (AddTollTripUrl, parms, onFailure, onSuccess);
        }

        /// <summary>
        /// Only trip end returns a typed body, TalderoEndTripInfo. Trip start and toll addition
        /// return an untyped object.
        /// </summary>
        public static void tripEnded(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoEndTripInfo>> onSuccess)
        {
            // The end_ride reply is expected as TalderoEndTripInfo.
            TalderoNetwork.doPostFromUrl (EndTripRequestUrl, parms, onFailure, onSuccess);
        }

        public static void getRideList(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoRideListInfo>> onSuccess)
        {
            // This ride list shares TalderoRideListInfo with both later-ride lists, so one display
            // path can render all three.
            TalderoNetwork.doPostFromUrl (GetRideListUrl, parms, onFailure, onSuccess);
        }

        public static void getDriverEarnings(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoDriverEarnings>> onSuccess)
        {
            // Posts to driver/earnings, and the reply is expected as TalderoDriverEarnings.
            TalderoNetwork.doPostFromUrl (GetDriverEarningsUrl, parms, onFailure, onSuccess);
        }

        public static void getRideInfo(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoDriverDashboardRideInfo>> onSuccess)
        {
            // The single-ride information endpoint expects TalderoDriverDashboardRideInfo.
            TalderoNetwork.doPostFromUrl (GetRideInfoUrl, parms, onFailure, onSuccess);
        }

        /// <summary>
        /// This is the only method whose success callback receives a response object rather than a
        /// TalderoCommReturn wrapper.
        /// </summary>
        public static void ridePaidInCash(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoRidePaidInCashResponse> onSuccess)
        {
            // The network layer delivers the raw reply as a string-keyed dictionary here, and the
            // lambda builds the response from it. Any change to how the reply is parsed belongs in
            // TalderoRidePaidInCashResponse.
            TalderoNetwork.doPostFromUrl (RidePaidInCashUrl, parms, onFailure, (Dictionary<string, object> ret) => {
                // The null check lets a caller pass no success callback; the reply is then dropped
                // without building a response. The other wrappers hand onSuccess on without such a
                // check.
                if (onSuccess != null) {
                    // A new response object is built for every successful reply, from the
                    // dictionary as the network layer delivered it. This method does not read the
                    // dictionary itself.
                    onSuccess (new TalderoRidePaidInCashResponse (ret));
                }
            });
        }

        public static void getCancellationReason(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoCancellationReasonResponse>> onSuccess)
        {
            // Cancellation reasons are fetched through their own endpoint; the caller chooses what
            // to send to cancelRide.
            TalderoNetwork.doPostFromUrl (GetCancellationReasonUrl, parms, onFailure, onSuccess);
        }

        public static void cancelRide(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoCancelRideResponse>> onSuccess)
        {
            // Cancelling an active ride expects TalderoCancelRideResponse, the same type as
            // cancelLaterRide.
            TalderoNetwork.doPostFromUrl (CancelRideUrl, parms, onFailure, onSuccess);
        }

        public static void registerDriver(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoNewDriverInfo>> onSuccess)
        {
            // Registration expects TalderoNewDriverInfo, not the login reply type used by profile
            // updates.
            TalderoNetwork.doPostFromUrl (RegisterDriverUrl, parms, onFailure, onSuccess);
        }

		/// <summary>
		/// Updates the driver image.
		/// </summary>
		/// <param name="parms">Parms.</param>
		/// <param name="onFailure">On failure.</param>
		/// <param name="jpegPicture">Jpeg picture.</param>
		/// <param name="onSuccess">On success.</param>
		public static void updateDriverPicture(Dictionary<string, string> parms, byte[] jpegPicture, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoDriverLoginInfo>> onSuccess)
		{
            // A new dictionary is made on each call, so the fixed key below cannot collide with an
            // earlier upload; the map holds exactly one entry.
            Dictionary<string, string> files = new Dictionary<string, string> ();
            // The bytes are sent as base64 text because the file map holds strings. n bytes become
            // 4 × ceil(n/3) characters, so a 30,000-byte picture is sent as 40,000 characters. A
            // null array makes Convert.ToBase64String throw ArgumentNullException before any
            // request starts, and an empty array gives an empty string. Nothing here checks that
            // the bytes are a JPEG.
            files.Add ("picture.b64", Convert.ToBase64String (jpegPicture));
            // Uses the file-posting call instead of doPostFromUrl, passing the form fields and the
            // one-entry file map separately, together with the extra argument 100.
            TalderoNetwork.doPostFilesFromUrl (UpdateDriverImageUrl, parms, files, onFailure, onSuccess, 100);
        }

        /// <summary>
        /// Updates the vehicle image.
        /// </summary>
        /// <param name="parms">Parms.</param>
		/// <param name="jpegPicture">Jpeg picture.</param>
		/// <param name="onFailure">On failure.</param>
		/// <param name="onSuccess">On success.</param>
		public static void updateVehiclePicture(Dictionary<string, string> parms, byte[] jpegPicture, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoDriverLoginInfo>> onSuccess)
		{
            // Same construction as updateDriverPicture: one entry, under the same key, in a new
            // map per call.
            Dictionary<string, string> files = new Dictionary<string, string> ();
            // The same base64 rules hold here: a null array throws before posting, and 3 bytes
            // become 4 characters.
            files.Add ("picture.b64", Convert.ToBase64String (jpegPicture));
            // Differs from the driver picture upload only in the address; both expect
            // TalderoDriverLoginInfo.
            TalderoNetwork.doPostFilesFromUrl (UpdateVehicleImageUrl, parms, files, onFailure, onSuccess, 100);
        }

        public static void getPayoutHistory(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoDriverPayoutHistory>> onSuccess)
        {
            // Payout history expects TalderoDriverPayoutHistory, the same type as
            // requestFullPayout.
            TalderoNetwork.doPostFromUrl (GetPayoutHistoryUrl, parms, onFailure, onSuccess);
        }

        /// <summary>
        /// Requesting a full payout replies with the same TalderoDriverPayoutHistory type as
        /// getPayoutHistory, so the caller receives a payout list in both cases.
        /// </summary>
        public static void requestFullPayout(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoDriverPayoutHistory>> onSuccess)
        {
            // Posts to payout/request with the caller's fields; this wrapper does not compute any
            // amount.
            TalderoNetwork.doPostFromUrl (RequestFullPayoutUrl, parms, onFailure, onSuccess);
        }

        /// <summary>
        /// The open later-ride list and the driver's own later-ride list hit different endpoints
        /// but share TalderoRideListInfo with getRideList.
        /// </summary>
        public static void getRideLaterList(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoRideListInfo>> onSuccess)
        {
            // Posts to get_ride_later_list, the open scheduled rides.
            TalderoNetwork.doPostFromUrl(GetRideLaterList, parms, onFailure, onSuccess);
        }

        public static void getDriverRideLaterList(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoRideListInfo>> onSuccess)
        {
            // Posts to get_driver_ride_later_list, the driver's own scheduled rides, with the same
            // reply type as the call above.
            TalderoNetwork.doPostFromUrl(GetDriverRideLaterList, parms, onFailure, onSuccess);
        }

        /// <summary>
        /// Assigning a scheduled ride replies with the same TalderoAcceptRideResponse as accepting
        /// an immediate ride.
        /// </summary>
        public static void assignLaterRide(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoAcceptRideResponse>> onSuccess)
        {
            // Posts to assign_later_ride; which ride is assigned comes entirely from the caller's
            // fields.
            TalderoNetwork.doPostFromUrl(AssignLaterRide, parms, onFailure, onSuccess);
        }

        /// <summary>
        /// Cancelling a scheduled ride uses TalderoCancelRideResponse, the same reply type as
        /// cancelRide for an active ride.
        /// </summary>
        public static void cancelLaterRide(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<TalderoCancelRideResponse>> onSuccess)
        {
            // Posts to cancel_later_ride; any reason the endpoint needs must be in parms.
            TalderoNetwork.doPostFromUrl(CancelLaterRide, parms, onFailure, onSuccess);
        }



        public static void arrivedStop(Dictionary<string, string> parms, Action<FailureReason> onFailure, Action<TalderoCommReturn<object>> onSuccess)
        {
            // Arriving at a stop replies with an untyped object, unlike driverArrived, so the
            // success callback gets no typed stop data.
            TalderoNetwork.doPostFromUrl(ArrivedStop , parms, onFailure, onSuccess);
        }
    }
}
