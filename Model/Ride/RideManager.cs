/*
 * Drives the driver's side of a ride against the server. Each public request method packs its
 * arguments into a string dictionary, hands it to a UrlHandler call, and turns the two
 * asynchronous callbacks into a per-request status enum or a success call. Transport failures go
 * through small mapping methods that keep internalError, connectionError and timeout and report
 * any other reason as unknown. The accept, arrived, started, ended, paid-in-cash and driver-cancel
 * requests also move the shared rideStatus and ride fields, and most of them then publish a
 * TalderoNotificationCenter event. The two events subscribed in the constructor rewrite the same
 * fields from server pushes, and the toll requests read the stored rideId.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using Communication;
using Communication.APIReturn;
using Communication.APIReturn.OldVersion;
using Communication.PubSub;
using Taldero;
using Taldero.Common;
using Utilities;

namespace Model.Ride
{
    /// <summary>
    /// This class handles the interaction with a ride for a driver:
    /// - Approaching the server.
    /// - Handling of responses.
    /// Message are sent to the server and responses are received asynchronously.
    /// The responsibility to update the UI is of the class using this one.
    /// </summary>
	public class RideManager
	{
        /// <summary>
        /// Fetches the driver's later rides. A transport failure is mapped through
        /// getRideListStatusFromFailure, and any other outcome is decided by the reply's success
        /// flag. The list data is handed to success as received, and no field of this manager
        /// changes. Either callback may be null, because both are invoked with ?.
        /// </summary>
        public void getRideLaterList(
            string driverId,
            Action<GetRideListRequestStatus> failure,
            Action<TalderoRideListInfo> success)
        {
            var paramsDic = new Dictionary<string, string> {
                { "driver_id", driverId }
            };

            UrlHandler.getRideLaterList(
                paramsDic,
                reason =>
                {
                    failure?.Invoke(getRideListStatusFromFailure(reason));
                },
                ret =>
                {
                    // A reply that arrives but carries success false becomes internalError,
                    // whatever its response code was, so the caller cannot tell server-side
                    // reasons apart here.
                    if (!ret.success)
                    {
                        failure?.Invoke(GetRideListRequestStatus.internalError);
                        return;
                    }
                    success?.Invoke(ret.data);
                });
        }

        /// <summary>
        /// Has the same request and failure shape as getRideLaterList but calls the driver's own
        /// later-ride endpoint. The difference is that a successful reply also feeds
        /// TalderoDataStore.
        /// </summary>
        public void getDriverRideLaterList (
            string driverId,
            Action<GetRideListRequestStatus> failure,
            Action<TalderoRideListInfo> success)
        {
            var paramsDic = new Dictionary<string, string> {
                { "driver_id", driverId }
            };

            UrlHandler.getDriverRideLaterList(
                paramsDic,
                reason =>
                {
                    failure?.Invoke(getRideListStatusFromFailure(reason));
                },
                ret =>
                {
                    if (!ret.success)
                    {
                        failure?.Invoke(GetRideListRequestStatus.internalError);
                        return;
                    }
                    // Stores the returned rides as the driver's pickups before success runs, so
                    // code called from the callback already reads the new list from the store.
                    TalderoDataStore.setMyPickups(ret.data.rides);
                    success?.Invoke(ret.data);
                });
        }

        /// <summary>
        /// Claims a later ride for the driver. Failure handling mirrors acceptRide, including the
        /// Driver_already_paired case and the ride-id check. A success only calls success:
        /// rideStatus, the ride fields and the notifications are left as they were.
        /// </summary>
        public void assignLaterRide (
            string driverId,
            string rideId,
            Action<AcceptRideRequestStatus> failure,
            Action success)
        {
            var paramsDic = new Dictionary<string, string> {
                { "driver_id", driverId },
                { "ride_id", rideId }
            };

            UrlHandler.assignLaterRide(
                paramsDic,
                reason =>
                {
                    failure?.Invoke(getStatusFromFailure(reason));
                },
                ret =>
                {
                    if (!ret.success)
                    {
                        // Driver_already_paired is the only response code told apart. It is
                        // surfaced as alreadyAccepted so the caller can react differently from a
                        // generic error, and every other unsuccessful code becomes internalError.
                        if (ret.responseCode == ResponseCode.Driver_already_paired)
                        {
                            failure?.Invoke(AcceptRideRequestStatus.alreadyAccepted);
                            return;
                        }
                        failure?.Invoke(AcceptRideRequestStatus.internalError);
                        return;
                    }

                    // Guards against a reply for a different ride than the one requested. For
                    // example, asking for ride "A" and getting data for "B" logs both ids and
                    // fails with unknown instead of reporting success.
                    if (ret.data.ride_id != rideId)
                    {
                        Diagnostic.Debug(string.Format("Expect to receive accept for ride {0} but received for {1}", rideId, ret.data.ride_id));
                        failure?.Invoke(AcceptRideRequestStatus.unknown);
                        return;
                    }
                    success?.Invoke();
                });
        }

        /// <summary>
        /// Cancels a later ride and shares its transport-failure mapping with cancelTrip. Unlike
        /// cancelTrip, it leaves rideStatus, rideId and lastCanceledRide untouched on success.
        /// </summary>
        public void cancelLaterRide (
            string driverId,
            string rideId,
            Action<CancelTripRequestStatus> failure,
            Action success)
        {
            var paramsDic = new Dictionary<string, string> {
                { "driver_id", driverId },
                { "ride_id", rideId }
            };

            UrlHandler.cancelLaterRide(
                paramsDic,
                reason =>
                {
                    failure?.Invoke(getCancelTripStatusFromFailure(reason));
                },
                ret =>
                {
                    if (!ret.success)
                    {
                        failure?.Invoke(CancelTripRequestStatus.internalError);
                        return;
                    }
                    success?.Invoke();
                });
        }

        /// <summary>
        /// Requests airport status for all locations. The failure and success callbacks go straight
        /// to UrlHandler, so callers receive the raw FailureReason and the full TalderoCommReturn,
        /// including its success flag, without any filtering here.
        /// </summary>
        public void getAirportStatus(
            string userId,
            Action<FailureReason> failure,
            Action<TalderoCommReturn<AirportStatusResponse>> success
        )
        {
            var paramsDic = new Dictionary<string, string> {
                { "user_id", userId },
                { "locations", "all" }
            };

            UrlHandler.GetAirportStatus(
                paramsDic, failure, success
            );
        }

        /// <summary>
        /// Posts an airport status update for one location id. The percent argument travels under
        /// the "status" key and the moving speed is sent as given; both are already strings. The
        /// callbacks pass through unchanged, as in getAirportStatus.
        /// </summary>
        public void updateAirportStatus(
            string userId, string id, string moving_speed, string percent,
            Action<FailureReason> failure,
            Action<TalderoCommReturn<AirportStatusResponse>> success
        )
        {
            var paramsDic = new Dictionary<string, string> {
                { "user_id", userId },
                { "id", id },
                { "moving_speed", moving_speed },
                { "status", percent },
                { "locations", "all" }
            };

            UrlHandler.UpdateAirportStatus(
                paramsDic, failure, success
            );
        }

        //=== Status
        public RideStatus rideStatus { get; private set; }

        //=== Passenger
        public bool paired { get; private set; }
        /// <summary>
        /// Set only from an acceptance reply. The dashboard handler never writes it, so it keeps
        /// the value of the last accepted ride.
        /// </summary>
        public bool doorman { get; private set; }
        /// <summary>
        /// The passenger fields are filled by gotRideRequestAcceptance or, for active dashboard
        /// statuses, by getPassengerInfo. Cancellation and trip end do not clear them.
        /// </summary>
        public string passengerId { get; private set; }
        private string userFirstName { get; set; }
        public string userNickName { get; private set; }
        public string userEmail { get; private set; }
        public string countryCode { get; private set; }
        /// <summary>
        /// When countryCode is "+1", this holds the number without that prefix. Otherwise it holds
        /// the whole number as received, and countryCode is empty.
        /// </summary>
        public string phoneNumber { get; private set; }
		public string userImage { get; private set; }
		private string userReview { get; set; }

		//=== Ride
		public string rideId { get; private set; }
        /// <summary>
        /// Falls back to regular when an acceptance reply has no fare type. The dashboard path
        /// parses its string without that fallback.
        /// </summary>
        public TalderoFareType fareType { get; private set; }

		//--- Pickup location
		public string pickupLocation { get; private set; }
		/// <summary>
		/// Latitude and longitude come straight from the acceptance reply or the dashboard snapshot
		/// and are stored as doubles.
		/// </summary>
		public double pickupLat { get; private set; }
		public double pickupLon { get; private set; }
		/// <summary>
		/// Taken from pickup_time on acceptance, or from pickupDate on a dashboard snapshot.
		/// </summary>
		private string pickupTime { get; set; }
        /// <summary>
        /// The acceptance path parses the reference type from a string with FromString. The
        /// dashboard path copies an enum that is already typed.
        /// </summary>
        public TalderoDriverDashboardRideInfo.ReferenceType pickupReferenceType { get; private set; }
        public string pickupReferenceAddress { get; private set; }
        public string pickupReference1 { get; private set; }
        public string pickupReference2 { get; private set; }

        //--- Drop location
        public string dropLocation { get; private set; }
		/// <summary>
		/// The drop coordinates follow the same two sources as the pickup ones and are not cleared
		/// when a ride ends.
		/// </summary>
		public double dropLat { get; private set; }
		public double dropLon { get; private set; }
        public TalderoDriverDashboardRideInfo.ReferenceType dropReferenceType { get; private set; }
        public string dropReferenceAddress { get; private set; }
        public string dropReference1 { get; private set; }
        public string dropReference2 { get; private set; }

        //--- Notes
        public string notesToDriver { get; set; }

        //--- Stops
        public TalderoAcceptRideResponse.Stop[] stops { get; set; }

        //--- Stop passes
        public int stop_index { get; set; }

        //=== Last cancel reason.
        private string lastCanceledRide { get; set; }

        //=== Constructor.
        public RideManager()
		{
            // A new manager starts with no ride. After that, the state changes only through
            // request callbacks, the public got* methods and the two subscribed events.
            rideStatus = RideStatus.NoRide;

            // Both handlers write the shared ride fields, so server pushes can change rideStatus,
            // rideId and paired between the caller's own requests.
            TalderoNotificationCenter.OnRideInfoFromDashboard += TalderoNotificationCenter_OnRideInfoFromDashboard;
            TalderoNotificationCenter.OnTripPairedExternally += TalderoNotificationCenter_OnTripPairedExternally;
        }

        /// <summary>
        /// Tells whether rideId is the ride most recently cancelled through either gotRideCanceled
        /// method. The static string.Equals compares ordinally and accepts nulls, so before any
        /// cancellation lastCanceledRide is null and only a null argument matches.
        /// </summary>
        public bool isLastCancelledRide(string rideId)
        {
            return string.Equals(rideId, lastCanceledRide);
        }

		/// <summary>
		/// Copies an accepted ride's reply into the manager's fields, resets paired, sets NewRide
		/// and then publishes OnNewRide. The publish comes last so that subscribers read fully
		/// populated fields.
		/// </summary>
		private void gotRideRequestAcceptance(TalderoAcceptRideResponse response)
		{
            TalderoLogger.Info("Flow", "Got TalderoAcceptRideResponse: " + response.jsonStringfy());

            //=== Passenger info
            passengerId = response.user_id;
            userFirstName = response.user_name;
            userNickName = response.nick_name;
            userEmail = response.user_email;
            // Splits off a "+1" prefix. For example, "+12223334444" gives countryCode "+1" and
            // phoneNumber "2223334444", while "+449998887777" keeps the whole string and an empty
            // countryCode.
            if (response.phone_number.StartsWith("+1", StringComparison.CurrentCulture))
            {
                countryCode = "+1";
                phoneNumber = response.phone_number.Substring(2);
            }
            else
            {
                countryCode = "";
                phoneNumber = response.phone_number;
            }
            userImage = response.user_image;
            userReview = response.user_review;

            //=== Ride info
            rideId = response.ride_id;
            // A null fare_type falls back to regular. Any other string is parsed into
            // TalderoFareType by FromString.
            fareType = (response.fare_type == null) ? TalderoFareType.regular : response.fare_type.FromString<TalderoFareType>();
            // A freshly accepted ride starts unpaired. Either OnTripPairedExternally for this
            // rideId or a later dashboard snapshot can set it to true.
            paired = false;

			//--- Pickup location
			pickupLocation = response.pickup_location;
            pickupReferenceType = response.pickupReferenceType.FromString<TalderoDriverDashboardRideInfo.ReferenceType>();
            pickupReferenceAddress = response.pickupReferenceAddress;
            pickupReference1 = response.pickupReference1;
            pickupReference2 = response.pickupReference2;
            pickupLat = response.pickup_lat;
			pickupLon = response.pickup_lon;
			pickupTime = response.pickup_time;

			//--- Drop location
			dropLocation = response.drop_loc;
			dropLat = response.drop_lat;
			dropLon = response.drop_lon;
            dropReferenceType = response.dropOffReferenceType.FromString<TalderoDriverDashboardRideInfo.ReferenceType>();
            dropReferenceAddress = response.dropOffReferenceAddress;
            dropReference1 = response.dropOffReference1;
            dropReference2 = response.dropOffReference2;

            doorman = response.doorman;

            //--- Stops
            stops = response.stops;

            //--- Stop passed
            stop_index = response.stop_index;

            // The status changes before the publish so that OnNewRide handlers see NewRide.
            rideStatus = RideStatus.NewRide;
            TalderoNotificationCenter.PublishOnNewRide();
        }

        /// <summary>
        /// Records the ride about to be accepted before the request goes out. This lets the
        /// external-pairing check and addToll work against this id, because acceptRide only sets
        /// rideId after a confirmed reply.
        /// </summary>
        public void willAcceptRide(string rideId)
        {
            this.rideId = rideId;
        }

        /// <summary>
        /// Marks arrival at pickup and notifies subscribers. The response body is not read.
        /// </summary>
        private void gotDriverArrived(TalderoDriverArrivedResponse response)
		{
            rideStatus = RideStatus.DriverArrived;
            TalderoNotificationCenter.PublishOnDriverArrived();
        }

		/// <summary>
		/// Reached from tripStarted's successful reply. It sets TripStarted before publishing so
		/// that subscribers see the new status.
		/// </summary>
		private void gotTripStarted()
		{
            rideStatus = RideStatus.TripStarted;
            TalderoNotificationCenter.PublishOnTripStarted();
        }

		/// <summary>
		/// Ends the ride locally by returning to NoRide and forwards the server's end-of-trip info
		/// to OnTripEnded subscribers. The ride and passenger fields keep their last values.
		/// </summary>
		private void gotTripEnded(TalderoEndTripInfo response)
		{
            rideStatus = RideStatus.NoRide;
            TalderoNotificationCenter.PublishOnTripEnded(response);
        }

        /// <summary>
        /// Handles a passenger cancellation. The state goes back to NoRide, the id is remembered
        /// for isLastCancelledRide, and rideId is cleared to an empty string, so pairing events for
        /// the old ride no longer match. No notification is published here.
        /// </summary>
        public void gotRideCanceledByPassenger(string canceledRideId)
        {
            //=== Passenger initiated
            rideStatus = RideStatus.NoRide;
            lastCanceledRide = canceledRideId;

            rideId = "";
        }
	
        /// <summary>
        /// Applies the same reset as the passenger case. It is reached from cancelTrip's success
        /// with the ride id the server returned.
        /// </summary>
        public void gotRideCanceledByDriver(string canceledRideId)
        {
            //=== Driver initiated
            rideStatus = RideStatus.NoRide;
            lastCanceledRide = canceledRideId;

            rideId = "";
        }
	
		/// <summary>
		/// A cash payment closes the ride with NoRide and then OnRidePaid. The response argument is
		/// not read.
		/// </summary>
		public void gotRidePaidInCash(TalderoRidePaidInCashResponse resp)
		{
			rideStatus = RideStatus.NoRide;
            TalderoNotificationCenter.PublishOnRidePaid();
		}

        //=== Initialize.
        void TalderoNotificationCenter_OnRideInfoFromDashboard(object obj)
        {
            // Handles a dashboard snapshot pushed through TalderoNotificationCenter, where the
            // payload is expected to be a TalderoDriverDashboardRideInfo.
            TalderoDriverDashboardRideInfo dashboardRideInfo = obj as TalderoDriverDashboardRideInfo;

            TalderoLogger.Info("Flow", "Got Dashboard: " + dashboardRideInfo.jsonStringfy());

            // The ride, location, notes and stop fields are overwritten for every snapshot,
            // including a NoRide one, before the status is examined.
            paired = dashboardRideInfo.isPaired;
            notesToDriver = dashboardRideInfo.notes;
            rideId = dashboardRideInfo.rideId;
            // Unlike the acceptance path, there is no null fallback here: the fare string goes
            // straight to FromString.
            fareType = dashboardRideInfo.fare_type.FromString<TalderoFareType>();
            //pickup
            pickupLocation = dashboardRideInfo.pickupLocation;
            pickupLat = dashboardRideInfo.pickupLatitude;
            pickupLon = dashboardRideInfo.pickupLongitude;
            pickupReferenceType = dashboardRideInfo.pickupReferenceType;
            pickupReferenceAddress = dashboardRideInfo.pickupReferenceAddress;
            pickupReference1 = dashboardRideInfo.pickupReference1;
            pickupReference2 = dashboardRideInfo.pickupReference2;
            //dropOff
            dropLocation = dashboardRideInfo.dropOffLocation;
            dropLat = dashboardRideInfo.dropOffLatitude;
            dropLon = dashboardRideInfo.dropOffLongitude;
            dropReferenceType = dashboardRideInfo.dropReferenceType;
            dropReferenceAddress = dashboardRideInfo.dropOffReferenceAddress;
            dropReference1 = dashboardRideInfo.dropOffReference1;
            dropReference2 = dashboardRideInfo.dropOffReference2;
            // After pickupDate fills pickupTime, the dashboard stops are converted into the
            // acceptance-reply Stop shape so that both paths share one stops array. A null stop
            // list leaves stops null, and a stop without a reference gets a null reference.
            pickupTime = dashboardRideInfo.pickupDate;
            // get stops
            stops = dashboardRideInfo.stops?.Select(t => new TalderoAcceptRideResponse.Stop {
                location_name = t.locationName,
                location = t.location,
                lat = t.geo.latitude,
                lon = t.geo.longitude,
                reference = t.reference == null ? null : new TalderoAcceptRideResponse.Reference {
                    address = t.reference.address,
                    reference1 = t.reference.reference1,
                    reference2 = t.reference.reference2,
                    referenceType = t.reference.type.GetString()
                },
                started_at = t.startedat,
                ended_at = t.endedat
            }).ToArray();
            // current stop index
            stop_index = dashboardRideInfo.stop_index;

            // A pending payment overrides whatever ride status the snapshot carries. rideStatus
            // becomes PaymentIsPending, OnPaymentPending is published and the switch is skipped,
            // so the passenger fields are not refreshed on this path.
            if (dashboardRideInfo.isPendingPayment)
            {
                rideStatus = RideStatus.PaymentIsPending;
                TalderoNotificationCenter.PublishOnPaymentPending();
                return;
            }

            // Active statuses refresh the passenger fields before publishing, so subscribers see
            // the current passenger. NoRide only resets the status and publishes nothing. An
            // unrecognised value calls Debugger.Break and leaves rideStatus as it was.
            switch (dashboardRideInfo.rideStatus)
            {
                case TalderoDriverDashboardRideInfo.RideStatus.NewRide:
                    rideStatus = RideStatus.NewRide;
                    getPassengerInfo(dashboardRideInfo);
                    TalderoNotificationCenter.PublishOnNewRide();
                    break;

                case TalderoDriverDashboardRideInfo.RideStatus.DriverArrived:
                    rideStatus = RideStatus.DriverArrived;
                    getPassengerInfo(dashboardRideInfo);
                    TalderoNotificationCenter.PublishOnDriverArrived();
                    break;

                case TalderoDriverDashboardRideInfo.RideStatus.TripStarted:
                    rideStatus = RideStatus.TripStarted;
                    getPassengerInfo(dashboardRideInfo);
                    TalderoNotificationCenter.PublishOnTripStarted();
                    break;

                case TalderoDriverDashboardRideInfo.RideStatus.NoRide:
                    rideStatus = RideStatus.NoRide;
                    break;

                default:
                    Debugger.Break();
                    break;
            }
        }

        /// <summary>
        /// Marks the current ride as paired when another source reports a pairing. A payload of
        /// another type, or one for a ride other than rideId, is ignored, and after a cancellation
        /// the empty rideId matches no real ride.
        /// </summary>
        void TalderoNotificationCenter_OnTripPairedExternally(object obj)
        {
            var ridePaired = obj as TalderoRidePaired;

            if (ridePaired != null && ridePaired.rideId == rideId)
            {
                paired = true;
            }
        }

        /// <summary>
        /// Copies passenger details from a dashboard snapshot. It is called only for the NewRide,
        /// DriverArrived and TripStarted statuses, never for NoRide or a pending payment.
        /// </summary>
        private void getPassengerInfo(TalderoDriverDashboardRideInfo rideInfo)
        {
            passengerId = rideInfo.passengerId;
            userFirstName = rideInfo.passengerFirstName;
            userNickName = rideInfo.passengerNickName;
            userEmail = rideInfo.userEmail;
            // Uses the same split as gotRideRequestAcceptance: only a leading "+1" moves into
            // countryCode, and any other prefix stays inside phoneNumber.
            if (rideInfo.userPhoneNumber.StartsWith("+1", StringComparison.CurrentCulture))
            {
                countryCode = "+1";
                phoneNumber = rideInfo.userPhoneNumber.Substring(2);
            }
            else
            {
                countryCode = "";
                phoneNumber = rideInfo.userPhoneNumber;
            }
            userImage = rideInfo.userImageUrl;
            // The snapshot's review value is kept as text through ToString.
            userReview = rideInfo.userReview.ToString();
        }

        //=== Server APIs
        public void acceptRide(
            string driverId,
            double latitude,
            double longitude,
            string rideId,
            string rideMerchant,
            Action<AcceptRideRequestStatus> failure,
            Action success)
        {
            // Sends the driver's position formatted with the invariant culture, so the decimal
            // separator is a dot; 40.5 stays "40.5" even where the device culture writes "40,5".
            // Only a successful reply naming the same ride reaches gotRideRequestAcceptance. That
            // call runs before success, so the callback already sees NewRide and the new fields.
            var paramsDic = new Dictionary<string, string> {
                { "driver_id", driverId },
                { "driver_lat", latitude.ToString(CultureInfo.InvariantCulture) },
                { "driver_lon", longitude.ToString(CultureInfo.InvariantCulture) },
                { "ride_id", rideId },
                { "ride_merchant", rideMerchant }
            };

            UrlHandler.acceptRide(
                paramsDic,
                reason =>
                {
                    failure?.Invoke(getStatusFromFailure(reason));
                },
                ret =>
                {
                    if (!ret.success)
                    {
                        if (ret.responseCode == ResponseCode.Driver_already_paired)
                        {
                            failure?.Invoke(AcceptRideRequestStatus.alreadyAccepted);
                            return;
                        }
                        failure?.Invoke(AcceptRideRequestStatus.internalError);
                        return;
                    }

                    // A reply for another ride fails as unknown and leaves every field as it was.
                    if (ret.data.ride_id != rideId)
                    {
                        Diagnostic.Debug(string.Format("Expect to receive accept for ride {0} but received for {1}", rideId, ret.data.ride_id));
                        failure?.Invoke(AcceptRideRequestStatus.unknown);
                        return;
                    }
                    gotRideRequestAcceptance(ret.data);
                    success?.Invoke();
                });
        }

        /// <summary>
        /// Maps a transport failure to the accept status. The three known reasons map one to one,
        /// and any other reason stays unknown. Each *FromFailure method below follows this pattern
        /// for its own enum.
        /// </summary>
        private AcceptRideRequestStatus getStatusFromFailure(FailureReason reason)
        {
            var ret = AcceptRideRequestStatus.unknown;
            switch (reason)
            {
                case FailureReason.internalError:
                    ret = AcceptRideRequestStatus.internalError;
                    break;

                case FailureReason.connectionError:
                    ret = AcceptRideRequestStatus.connectionError;
                    break;

                case FailureReason.timeout:
                    ret = AcceptRideRequestStatus.timeout;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Reports arrival at pickup. Ride_is_canceled is surfaced as rideIsCanceled so the caller
        /// can end the flow, and other unsuccessful codes become internalError. On success,
        /// DriverArrived is set and published before success runs.
        /// </summary>
        public void driverArrived(
            string driverId,
            string rideId,
            Action<DriverArrivedRequestStatus> failure,
            Action success)
        {
            var paramsDic = new Dictionary<string, string> {
                { "driver_id", driverId },
                { "ride_id", rideId }
            };

            UrlHandler.driverArrived(
                paramsDic,
                reason =>
                {
                    failure?.Invoke(getDriverArrivedStatusFromFailure(reason));
                },
                ret =>
                {
                    if (!ret.success)
                    {
                        if (ret.responseCode == ResponseCode.Ride_is_canceled)
                        {
                            failure?.Invoke(DriverArrivedRequestStatus.rideIsCanceled);
                            return;
                        }
                        failure?.Invoke(DriverArrivedRequestStatus.internalError);
                        return;
                    }

                    gotDriverArrived(ret.data);
                    success?.Invoke();
                });
        }

        /// <summary>
        /// Gives the same three-way mapping for the arrival request, with unknown for unlisted
        /// reasons.
        /// </summary>
        private DriverArrivedRequestStatus getDriverArrivedStatusFromFailure(FailureReason reason)
        {
            var ret = DriverArrivedRequestStatus.unknown;
            switch (reason)
            {
                case FailureReason.internalError:
                    ret = DriverArrivedRequestStatus.internalError;
                    break;

                case FailureReason.connectionError:
                    ret = DriverArrivedRequestStatus.connectionError;
                    break;

                case FailureReason.timeout:
                    ret = DriverArrivedRequestStatus.timeout;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Starts the trip by sending pickup and drop coordinates in the invariant culture. On
        /// success, gotTripStarted sets TripStarted and publishes it before success runs.
        /// </summary>
        public void tripStarted(
            string driverId,
            double pickUpLatitude,
            double pickUpLongitude,
            double dropOffLatitude,
            double dropOffLongitude,
            string rideId,
            Action<TripStartedRequestStatus> failure,
            Action success)
        {
            // The driver id travels under "user_id" here, as in tripEnded, getRideInfo and
            // getRideList, whereas most other requests use "driver_id".
            var paramsDic = new Dictionary<string, string> {
                { "user_id", driverId },
                { "drop_lat", dropOffLatitude.ToString(CultureInfo.InvariantCulture) },
                { "drop_lon", dropOffLongitude.ToString(CultureInfo.InvariantCulture) },
                { "pickup_lat", pickUpLatitude.ToString(CultureInfo.InvariantCulture) },
                { "pickup_lon", pickUpLongitude.ToString(CultureInfo.InvariantCulture) },
                { "ride_id", rideId }
            };

            UrlHandler.tripStarted(
                paramsDic,
                reason =>
                {
                    failure?.Invoke(getTripStartedStatusFromFailure(reason));
                },
                ret =>
                {
                    if (!ret.success)
                    {
                        // Ride_merchant_not_found is reported as noTripOnRideMerchant. Any other
                        // code is logged, a debugger break is requested, and the call fails with
                        // internalError.
                        if (ret.responseCode == ResponseCode.Ride_merchant_not_found)
                        {
                            failure?.Invoke(TripStartedRequestStatus.noTripOnRideMerchant);
                            return;
                        }
                        Diagnostic.Debug("Unexpected code = " + ret.responseCode);
                        Debugger.Break();
                        failure?.Invoke(TripStartedRequestStatus.internalError);
                        return;
                    }

                    gotTripStarted();
                    success?.Invoke();
                });
        }

        /// <summary>
        /// Maps transport failures for trip start, with unknown for unlisted reasons.
        /// </summary>
        private TripStartedRequestStatus getTripStartedStatusFromFailure(FailureReason reason)
        {
            var ret = TripStartedRequestStatus.unknown;
            switch (reason)
            {
                case FailureReason.internalError:
                    ret = TripStartedRequestStatus.internalError;
                    break;

                case FailureReason.connectionError:
                    ret = TripStartedRequestStatus.connectionError;
                    break;

                case FailureReason.timeout:
                    ret = TripStartedRequestStatus.timeout;
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Tells the server a stop was reached, through the arrivedStop endpoint with stopIndex and
        /// type as given strings. Failures carry no detail. Neither outcome changes stop_index or
        /// stops here; those come from acceptance or dashboard data.
        /// </summary>
        public void incrementStopIndex(
            string driverId,
            string rideId,
            string type,
            string stopIndex,
            Action failure,
            Action success
        )
        {
            var paramsDic = new Dictionary<string, string> {
                { "driver_id", driverId },
                { "ride_id", rideId },
                { "stopIndex", stopIndex },
                { "type", type }
            };

            UrlHandler.arrivedStop(
                paramsDic,
                reason => {
                    failure?.Invoke();
                },
                ret => {
                    if (!ret.success) {
                        failure?.Invoke();
                        return;
                    }
                    success?.Invoke();
                }
            );
        }

		/// <summary>
		/// Ends the trip, sending the ride history string and the final drop coordinates in the
		/// invariant culture. Any unsuccessful reply becomes internalError. On success,
		/// gotTripEnded resets rideStatus and publishes the end info before success runs.
		/// </summary>
		public void tripEnded(
            string driverId,
            string rideId,
            string rideHistory,
            double dropOffLatitude,
            double dropOffLongitude,
            Action<TripEndedRequestStatus> failure,
            Action success)
		{
			var paramsDic = new Dictionary<string, string> {
				{ "user_id", driverId },
				{ "ride_id", rideId },
				{ "drop_lat", dropOffLatitude.ToString(CultureInfo.InvariantCulture) },
				{ "drop_lon", dropOffLongitude.ToString(CultureInfo.InvariantCulture) },
				{ "ride_history", rideHistory }
			};

			UrlHandler.tripEnded(
			    paramsDic,
                reason =>
                {
                    failure?.Invoke(getTripEndedStatusFromFailure(reason));
                },
                ret =>
				{
					if (!ret.success)
					{
                        failure?.Invoke(TripEndedRequestStatus.internalError);
						return;
					}

					gotTripEnded(ret.data);
                    success?.Invoke();
				});
		}

		/// <summary>
		/// Maps transport failures for trip end, with unknown for unlisted reasons.
		/// </summary>
		private TripEndedRequestStatus getTripEndedStatusFromFailure(FailureReason reason)
		{
			var tripEndedStatus = TripEndedRequestStatus.unknown;
			switch (reason)
			{
				case FailureReason.internalError:
					tripEndedStatus = TripEndedRequestStatus.internalError;
					break;

				case FailureReason.connectionError:
					tripEndedStatus = TripEndedRequestStatus.connectionError;
					break;

				case FailureReason.timeout:
					tripEndedStatus = TripEndedRequestStatus.timeout;
					break;
			}

			return tripEndedStatus;
		}

	    /// <summary>
	    /// Fetches one ride's dashboard-style info for the caller. The result goes only to success
	    /// and does not update this manager, unlike a pushed dashboard snapshot, which rewrites the
	    /// fields.
	    /// </summary>
	    public void getRideInfo(
	        string driverId,
            string rideId,
            Action<GetRideInfoRequestStatus> failure,
            Action<TalderoDriverDashboardRideInfo> success)
	    {
	        var paramsDic = new Dictionary<string, string> {
	            { "user_id", driverId },
	            { "ride_id", rideId }
	        };

		    UrlHandler.getRideInfo(
		        paramsDic,
		        reason =>
		        {
		            failure?.Invoke(getRideInfoStatusFromFailure(reason));
		        },
		        ret =>
		        {
		            if (!ret.success)
		            {
		                failure?.Invoke(GetRideInfoRequestStatus.internalError);
		                return;
		            }

		            success?.Invoke(ret.data);
		        });
	    }

	    /// <summary>
	    /// Maps transport failures for the ride-info request, using the same three reasons.
	    /// </summary>
	    private GetRideInfoRequestStatus getRideInfoStatusFromFailure(FailureReason reason)
	    {
            var ret = GetRideInfoRequestStatus.unknown;
            switch (reason)
            {
                case FailureReason.internalError:
                    ret = GetRideInfoRequestStatus.internalError;
                    break;

                case FailureReason.connectionError:
                    ret = GetRideInfoRequestStatus.connectionError;
                    break;

                case FailureReason.timeout:
                    ret = GetRideInfoRequestStatus.timeout;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Reports a cash payment, with amount passed as an already formatted string. On success,
        /// gotRidePaidInCash closes the ride with NoRide and OnRidePaid before success runs.
        /// </summary>
        public void ridePaidInCash(
            string driverId,
            string rideId,
            string amount,
            Action<RidePaidInCashStatus> failure,
            Action success)
        {
            var paramsDic = new Dictionary<string, string> {
                { "driver_id", driverId },
                { "ride_id", rideId },
                { "amount", amount }
            };

            UrlHandler.ridePaidInCash(
                paramsDic,
                reason =>
                {
                    failure?.Invoke(onRidePaidInCashFailure(reason));
                },
                ret =>
                {
                    if (!ret.success)
                    {
                        failure?.Invoke(RidePaidInCashStatus.internalError);
                        return;
                    }

                    gotRidePaidInCash(ret);
                    success?.Invoke();
                });
        }

        /// <summary>
        /// Maps transport failures for the cash-payment request, with unknown for unlisted reasons.
        /// </summary>
        private RidePaidInCashStatus onRidePaidInCashFailure(FailureReason reason)
        {
            var ret = RidePaidInCashStatus.unknown;
            switch (reason)
            {
                case FailureReason.internalError:
                    ret = RidePaidInCashStatus.internalError;
                    break;

                case FailureReason.connectionError:
                    ret = RidePaidInCashStatus.connectionError;
                    break;

                case FailureReason.timeout:
                    ret = RidePaidInCashStatus.timeout;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Loads the cancellation reasons for a ride. Success receives only the reasons array from
        /// the reply, and nothing is stored in this manager.
        /// </summary>
        public void getCancellationReason(
            string driverId,
            string rideId,
            Action<GetCancellationReasonRequestStatus> failure,
            Action<TalderoCancellationReasonItem[]> success)
        {
            var paramsDic = new Dictionary<string, string> {
                { "driver_id", driverId },
                { "ride_id", rideId }
            };

            UrlHandler.getCancellationReason(
                paramsDic,
                reason =>
                {
                    failure?.Invoke(getCancellationReasonStatusFromFailure(reason));
                },
                ret =>
                {
                    if (!ret.success)
                    {
                        failure?.Invoke(GetCancellationReasonRequestStatus.internalError);
                        return;
                    }

                    success?.Invoke(ret.data.reasons);
                });
        }

        /// <summary>
        /// Maps transport failures for the cancellation-reason request.
        /// </summary>
        private GetCancellationReasonRequestStatus getCancellationReasonStatusFromFailure(FailureReason reason)
        {
            var ret = GetCancellationReasonRequestStatus.unknown;
            switch (reason)
            {
                case FailureReason.internalError:
                    ret = GetCancellationReasonRequestStatus.internalError;
                    break;

                case FailureReason.connectionError:
                    ret = GetCancellationReasonRequestStatus.connectionError;
                    break;

                case FailureReason.timeout:
                    ret = GetCancellationReasonRequestStatus.timeout;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Cancels the current ride with the chosen reason id. On success, gotRideCanceledByDriver
        /// records the ride id returned by the server, not the one passed in, as the last cancelled
        /// ride. It also clears rideId and sets NoRide before success runs, and no notification is
        /// published.
        /// </summary>
        public void cancelTrip(
            string driverId,
            string rideId,
            string reasonId,
            Action<CancelTripRequestStatus> failure,
            Action success)
        {
            var paramsDic = new Dictionary<string, string> {
                { "driver_id", driverId },
                { "ride_id", rideId },
                { "reason", reasonId }
            };

            UrlHandler.cancelRide(
                paramsDic,
                reason =>
                {
                    failure?.Invoke(getCancelTripStatusFromFailure(reason));
                },
                ret =>
                {
                    if (!ret.success)
                    {
                        failure?.Invoke(CancelTripRequestStatus.internalError);
                        return;
                    }

                    gotRideCanceledByDriver(ret.data.rideId);
                    success?.Invoke();
                });
        }

        /// <summary>
        /// Shared by cancelTrip and cancelLaterRide, so both report transport failures with the
        /// same CancelTripRequestStatus values.
        /// </summary>
        private CancelTripRequestStatus getCancelTripStatusFromFailure(FailureReason reason)
        {
            var ret = CancelTripRequestStatus.unknown;
            switch (reason)
            {
                case FailureReason.internalError:
                    ret = CancelTripRequestStatus.internalError;
                    break;

                case FailureReason.connectionError:
                    ret = CancelTripRequestStatus.connectionError;
                    break;

                case FailureReason.timeout:
                    ret = CancelTripRequestStatus.timeout;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Fetches the driver's ride list under "user_id". Like getRideLaterList, it stores nothing
        /// and reports a flagged failure as internalError.
        /// </summary>
        public void getRideList(
            string driverId,
            Action<GetRideListRequestStatus> failure,
            Action<TalderoRideListInfo> success)
        {
            var paramsDic = new Dictionary<string, string> {
                { "user_id", driverId }
            };

            UrlHandler.getRideList(
                paramsDic,
                reason =>
                {
                    failure?.Invoke(getRideListStatusFromFailure(reason));
                },
                ret =>
                {
                    if (!ret.success)
                    {
                        failure?.Invoke(GetRideListRequestStatus.internalError);
                        return;
                    }
                    success?.Invoke(ret.data);
                });
        }

        /// <summary>
        /// Shared by getRideLaterList, getDriverRideLaterList and getRideList.
        /// </summary>
        private GetRideListRequestStatus getRideListStatusFromFailure(FailureReason reason)
        {
            var ret = GetRideListRequestStatus.unknown;
            switch (reason)
            {
                case FailureReason.internalError:
                    ret = GetRideListRequestStatus.internalError;
                    break;

                case FailureReason.connectionError:
                    ret = GetRideListRequestStatus.connectionError;
                    break;

                case FailureReason.timeout:
                    ret = GetRideListRequestStatus.timeout;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// noLinesAvailable and invalidData are aliases with the same underlying value as
        /// linesAreBusy. They compare equal to it and cannot appear as separate case labels in a
        /// switch, so a status of linesAreBusy also equals both aliases.
        /// </summary>
        public enum GetRiderNumberStatus
        {
            linesAreBusy,
            internalError,
            connectionError,
            timeout,
            unknown,
            noLinesAvailable = linesAreBusy, invalidData = linesAreBusy
        }

        /// <summary>
        /// Asks for a way to connect the driver to the rider. Success hands the connection info on
        /// without storing it, and transport failures use onGetRiderNumberFailure.
        /// </summary>
        public void getRiderNumber(
            string driverId,
            string riderId,
            Action<GetRiderNumberStatus> failure,
            Action<TalderoConnectToRiderInfo> success)
        {
            var paramsDic = new Dictionary<string, string> {
                { "driver_id", driverId },
                { "user_id", riderId }
            };

            UrlHandler.GetConnectionToRider(
                paramsDic,
                reason =>
                {
                    failure?.Invoke(onGetRiderNumberFailure(reason));
                },
                ret =>
                {
                    if (!ret.success)
                    {
                        // linesAreBusy is reported only when the code is
                        // phone_number_maximum_error_point and the response text is exactly
                        // "phone_number". Any other unsuccessful reply becomes internalError.
                        if (ret.responseCode == ResponseCode.phone_number_maximum_error_point && ret.response.Equals("phone_number"))
                        {
                            failure?.Invoke(GetRiderNumberStatus.linesAreBusy);
                            return;
                        }
                        failure?.Invoke(GetRiderNumberStatus.internalError);
                        return;
                    }

                    success?.Invoke(ret.data);
                });
        }

        /// <summary>
        /// Maps transport failures for the rider-connection request, with unknown for unlisted
        /// reasons.
        /// </summary>
        private GetRiderNumberStatus onGetRiderNumberFailure(FailureReason reason)
        {
            var ret = GetRiderNumberStatus.unknown;
            switch (reason)
            {
                case FailureReason.internalError:
                    ret = GetRiderNumberStatus.internalError;
                    break;

                case FailureReason.connectionError:
                    ret = GetRiderNumberStatus.connectionError;
                    break;

                case FailureReason.timeout:
                    ret = GetRiderNumberStatus.timeout;
                    break;
            }

            return ret;
        }

        //==== TollFlow
        public enum AddTollStatus
        {
            /// <summary>
            /// The names from driverNotFound to unknown have distinct values, and the names on the
            /// last two lines are aliases. For example, missingTollId equals tollNotFound and
            /// notParsable equals internalError, so a received status matches both names.
            /// </summary>
            driverNotFound,
            tollNotFound,
            rideNotFound,
            invalidRideState,
            internalError,
            connectionError,
            timeout,
            unknown,
            missingDriverId = driverNotFound, missingTollId = tollNotFound, missingRideData = rideNotFound,
            cantConnectToServerDNS = connectionError, cantConnectToServerTimeOut = timeout, genericError = unknown, notParsable = internalError
        }

        /// <summary>
        /// Adds a known toll, by id, to the ride in progress. The driver comes from
        /// TalderoDataStore.userId and the ride from this manager's rideId, which acceptance,
        /// willAcceptRide or a dashboard snapshot must have set; after a cancellation, rideId is
        /// empty.
        /// </summary>
        public void addToll(
            string tollId,
            double driverLatitude,
            double driverLongitude,
            Action<AddTollStatus> failure,
            Action success)
        {
            var paramsDic = new Dictionary<string, string> {
                {"driver_id", TalderoDataStore.userId},
                {"ride_id", this.rideId},
                {"toll_id", tollId},
                {"driver_latitude", driverLatitude.ToString(CultureInfo.InvariantCulture)},
                {"driver_longitude", driverLongitude.ToString(CultureInfo.InvariantCulture)},
            };

            UrlHandler.addTollToTrip(
                paramsDic,
                reason =>
                {
                    failure?.Invoke(getAddTollStatusFromFailure(reason));
                },
                ret =>
                {
                    if (!ret.success)
                    {
                        failure?.Invoke(getAddTollStatusFromErrorCode(ret.responseCode, ret.response));
                        return;
                    }

                    success?.Invoke();
                });
        }

        /// <summary>
        /// Overload for a toll entered by hand. It uses the same endpoint and ids, but sends the
        /// amount as manual_toll_value in the invariant culture instead of a toll_id; for example,
        /// 2.75 is sent as "2.75".
        /// </summary>
        public void addToll(
            double manualTollValue,
            double driverLatitude,
            double driverLongitude,
            Action<AddTollStatus> failure,
            Action success)
        {
            var paramsDic = new Dictionary<string, string> {
                {"driver_id", TalderoDataStore.userId},
                {"ride_id", this.rideId},
                {"manual_toll_value", manualTollValue.ToString(CultureInfo.InvariantCulture)},
                {"driver_latitude", driverLatitude.ToString(CultureInfo.InvariantCulture)},
                {"driver_longitude", driverLongitude.ToString(CultureInfo.InvariantCulture)},
            };

            UrlHandler.addTollToTrip(
                paramsDic,
                reason =>
                {
                    failure?.Invoke(getAddTollStatusFromFailure(reason));
                },
                ret =>
                {
                    if (!ret.success)
                    {
                        failure?.Invoke(getAddTollStatusFromErrorCode(ret.responseCode, ret.response));
                        return;
                    }

                    success?.Invoke();
                });
        }

        /// <summary>
        /// Maps transport failures for both addToll overloads, with unknown for unlisted reasons.
        /// </summary>
        private AddTollStatus getAddTollStatusFromFailure(FailureReason reason)
        {
            var ret = AddTollStatus.unknown;
            switch (reason)
            {
                case FailureReason.internalError:
                    ret = AddTollStatus.internalError;
                    break;
                case FailureReason.connectionError:
                    ret = AddTollStatus.connectionError;
                    break;
                case FailureReason.timeout:
                    ret = AddTollStatus.timeout;
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Turns a server error into a toll status. For Missing_arguments, the response text names
        /// the missing field: "ride_id", "driver_id" and "toll_id" map to the matching not-found
        /// status, and any other field name stays unknown. Server_error_toll gives
        /// invalidRideState, ride_status_change and toll_location_not_found both give
        /// internalError, and every other code gives unknown.
        /// </summary>
        private AddTollStatus getAddTollStatusFromErrorCode(ResponseCode errorCode, string error)
        {
            var ret = AddTollStatus.unknown;
            switch (errorCode)
            {
                case ResponseCode.Missing_arguments:
                    if (string.Equals(error, "ride_id"))
                    {
                        ret = AddTollStatus.rideNotFound;
                    }
                    else if (string.Equals(error, "driver_id"))
                    {
                        ret = AddTollStatus.driverNotFound;
                    }
                    else if (string.Equals(error, "toll_id"))
                    {
                        ret = AddTollStatus.tollNotFound;
                    }
                    break;
                case ResponseCode.Server_error_toll:
                    ret = AddTollStatus.invalidRideState;
                    break;
                case ResponseCode.ride_status_change:
                    ret = AddTollStatus.internalError;
                    break;
                case ResponseCode.toll_location_not_found:
                    ret = AddTollStatus.internalError;
                    break;
            }

            return ret;
        }

        // ===========================================
        public void getReportsNews(
            string userId,
            double lat,
            double lng,
            Action<FailureReason> failure,
            Action<TalderoCommReturn<ReportsResponse>> success
        )
        {
            // Fetches reports near a point and passes the raw callbacks to UrlHandler. Coordinates
            // become text through string concatenation, which formats them with the current
            // culture.
            var paramsDic = new Dictionary<string, string>
            {
                {"user_id", userId},
                {"lat", lat+""},
                {"lng", lng+""}
            };

            UrlHandler.GetReportsNews(
                paramsDic,
                failure, success
            );
        }

        public void getTodayEvents(
            string userId,
            double lat,
            double lng,
            Action<FailureReason> failure,
            Action<TalderoCommReturn<EventsResponse>> success
        )
        {
            // Uses the same request shape as getReportsNews, for the day's events near the point.
            // Results and failures reach the caller unchanged.
            var paramsDic = new Dictionary<string, string>
            {
                {"user_id", userId},
                {"lat", lat+""},
                {"lng", lng+""}
            };

            UrlHandler.GetTodayEvents(
                paramsDic,
                failure, success
            );
        }

        public void addReport(
            string userId,
            int type,
            double lat,
            double lng,
            Action<FailureReason> failure,
            Action<TalderoCommReturn<ReportsResponse>> success
        )
        {
            // Submits a report of the given numeric type at the point. The type and coordinates
            // are sent as text by concatenation, and the callbacks pass through unchanged.
            var paramsDic = new Dictionary<string, string>
            {
                { "user_id", userId },
                { "lat", lat+"" },
                { "lng", lng+"" },
                { "type", type+"" }
            };

            UrlHandler.AddReports(
                paramsDic,
                failure, success
            );
        }
    }
}
