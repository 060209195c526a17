/*
 * Holds the classes that JSON replies from the Taldero service are read into with Newtonsoft.Json,
 * one class per reply or nested item. Raw strings, epoch seconds and dotted date strings are kept
 * in private or underscore-prefixed members, and [JsonIgnore] properties turn them into enums,
 * booleans, DateTime values or numbers when they are read. Ride list items go through
 * Utilities.JsonPathConverter and name their fields by dotted paths. A jsonStringfy extension goes
 * the other way and turns any object into a JSON string.
 */
namespace Communication.APIReturn {
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using Utilities;
    using Taldero.Common;

    /// <summary>
    /// Reply to a driver availability update, in which the JSON text is mapped onto the
    /// availability enum while the reply is being read.
    /// </summary>
    public class TalderoUpdateDriverAvailabilityInfo
	{
        /// <summary>
        /// Not read from JSON directly; only the _availability setter below fills it.
        /// </summary>
        [JsonIgnore]
        public TalderoDriverAvailability availability;
        /// <summary>
        /// Required.Default lets driver_id be absent, whereas AllowNull on availability requires
        /// that key to be present.
        /// </summary>
        [JsonProperty("driver_id", Required = Required.Default)]
        public string driverId;
        /// <summary>
        /// Write-only, so Json.NET calls the setter while reading and never writes this value back
        /// out. Matching is exact and case-sensitive: "Yes" gives OnJob and "No" gives OffJob.
        /// Anything else, including "yes" or a null that AllowNull lets through, throws
        /// NotSupportedException and aborts the whole deserialization.
        /// </summary>
        [JsonProperty("availability", Required = Required.AllowNull)]
        public string _availability
        {
            set {
                if (value == "Yes") {
                    availability = TalderoDriverAvailability.OnJob;
                } else if (value == "No") {
                    availability = TalderoDriverAvailability.OffJob;
                } else {
                    throw new NotSupportedException(string.Format("Unexpected value ({0}) for availability", value));
                }
            }
        }
	}

	/// <summary>
	/// Nested fare_details object of an end-trip reply. Json.NET fills its private and internal
	/// fields because each one carries [JsonProperty], and only rideFare is read outside the class,
	/// through TalderoEndTripInfo.rideFare.
	/// </summary>
	internal class TalderoFareDetailsInfo
	{
		[JsonProperty("currency", Required = Required.AllowNull)]
		private string _currency;

		[JsonProperty("ride_fare", Required = Required.AllowNull)]
		internal double rideFare;

		[JsonProperty("need_payment", Required = Required.AllowNull)]
		private string _needPayment;
    }

	/// <summary>
	/// End-of-trip reply. AllowNull means each key must be present in the JSON but may be null, and
	/// the yes/no and enable flags arrive as text for the getters below to interpret.
	/// </summary>
	public class TalderoEndTripInfo
	{
		[JsonProperty("ride_id", Required = Required.AllowNull)]
		public string rideId;

		[JsonProperty("need_payment", Required = Required.AllowNull)]
		private string _needPayment;

		[JsonProperty("receive_cash", Required = Required.AllowNull)]
		private string _receive_cash;

		[JsonProperty("fare_details", Required = Required.AllowNull)]
		private TalderoFareDetailsInfo _fare_details;

		[JsonIgnore]
		public double rideFare
		{
			// Reads through the nested object, so a null fare_details makes this getter throw
			// NullReferenceException.
			get { return _fare_details.rideFare; }
		}

        [JsonIgnore]
        public bool needPayment
        {
            // Case-insensitive, so "Yes", "YES" and "yes" all give true and "No" gives false. Any
            // other text throws InvalidCastException, and a null value throws at ToLower before
            // any comparison is made.
            get {
                if (_needPayment.ToLower().Equals("yes")) {
                    return true;
                } else if (_needPayment.ToLower().Equals("no")) {
                    return false;
                } else {
                    throw new InvalidCastException(String.Format("unexpected need_payment value ({0})", _needPayment));
                }
            }
        }
        [JsonIgnore]
        public bool isCashEnabled {
            get {
                // True only for the text "enable" in any letter case; "disabled" or an empty
                // string give false, while null throws at ToLower.
                return _receive_cash.ToLower().Equals("enable");
            }
        }
    }

	/// <summary>
	/// Location entries list category ids, categories list vehicle type ids, and models point to
	/// brand and type ids. TalderoAreasAndCategoriesInfo delivers all of them in one reply.
	/// </summary>
	public class TalderoAreaItem
	{
		[JsonProperty("location_id", Required = Required.AllowNull)]
		public string locationId;
		[JsonProperty("name", Required = Required.AllowNull)]
		public string name;
		[JsonProperty("avail_category", Required = Required.AllowNull)]
		public string[] categories;
	}

	public class TalderoCategoryItem
	{
		[JsonProperty("category_id", Required = Required.AllowNull)]
		public string categoryId;
		[JsonProperty("name", Required = Required.AllowNull)]
		public string name;
		[JsonProperty("vehicle_type", Required = Required.AllowNull)]
		public string[] vehicleTypes;
	}

	public class TalderoVehicleTypeItem
	{
		[JsonProperty("vehicle_type_id", Required = Required.AllowNull)]
		public string vehicleTypeId;
		[JsonProperty("name", Required = Required.AllowNull)]
		public string name;
		[JsonProperty("seats", Required = Required.AllowNull)]
		public int seats;
	}

	public class TalderoVehicleBrandItem
	{
		[JsonProperty("brand_id", Required = Required.AllowNull)]
		public string brandId;
		[JsonProperty("name", Required = Required.AllowNull)]
		public string name;
	}

	public class TalderoVehicleModelItem
	{
		[JsonProperty("model_id", Required = Required.AllowNull)]
		public string modelId;
		[JsonProperty("name", Required = Required.AllowNull)]
		public string name;
		[JsonProperty("brand_id", Required = Required.AllowNull)]
		public string brandId;
		[JsonProperty("type_id", Required = Required.AllowNull)]
		public string typeId;
	}

	/// <summary>
	/// Any of the five arrays may be null under AllowNull, and nothing here resolves the ids
	/// between them, so callers match locationId, categoryId, vehicleTypeId and brandId themselves.
	/// </summary>
	public class TalderoAreasAndCategoriesInfo
	{
		[JsonProperty("locations", Required = Required.AllowNull)]
		public TalderoAreaItem[] locations;
		[JsonProperty("categories", Required = Required.AllowNull)]
		public TalderoCategoryItem[] categories;
		[JsonProperty("vehicle_types", Required = Required.AllowNull)]
		public TalderoVehicleTypeItem[] vehicleTypes;
		[JsonProperty("brands", Required = Required.AllowNull)]
		public TalderoVehicleBrandItem[] brands;
		[JsonProperty("models", Required = Required.AllowNull)]
		public TalderoVehicleModelItem[] models;
	}

	public class TalderoCheckInfoForNewDriverInfo
    {
		[JsonProperty("otp", Required = Required.AllowNull)]
		public string otp;
	}

	public class TalderoNewDriverInfo
	{
		[JsonProperty("user_id", Required = Required.AllowNull)]
		public string userId;
	}

	public class TalderoFileUploadInfo
	{
		[JsonProperty("image_url", Required = Required.AllowNull)]
		public string imageUrl;
	}

	public class TalderoRideZoneFareFixedSurchargeItemInfo
	{
		[JsonProperty("fixed_cost", Required = Required.AllowNull)]
		public double fixedCost;
		[JsonProperty("description", Required = Required.AllowNull)]
		public string description;
	}

	/// <summary>
	/// One time-window surcharge. The from and to values are taken as plain integers, with no unit
	/// or range check here.
	/// </summary>
	public class TalderoRideZoneFareTimeSurchargeItemInfo
	{
		[JsonProperty("weekdays_only", Required = Required.AllowNull)]
		private string _weekDaysOnly;

		[JsonProperty("except_holidays", Required = Required.AllowNull)]
		private string _exceptHolidays;

		[JsonProperty("description", Required = Required.AllowNull)]
		public string description;
		[JsonProperty("from", Required = Required.AllowNull)]
		public int from;
		[JsonProperty("to", Required = Required.AllowNull)]
		public int to;
		[JsonProperty("fixed_cost", Required = Required.AllowNull)]
		public double fixedCost;

		/// <summary>
		/// True only when the text is "yes" in any case; "no" or any other text gives false, and
		/// null throws at ToLower.
		/// </summary>
		[JsonIgnore]
		private bool weekDaysOnly { get { return _weekDaysOnly.ToLower().Equals("yes"); } }
		[JsonIgnore]
		private bool exceptHolidays { get { return _exceptHolidays.ToLower().Equals("yes"); } }
	}

	/// <summary>
	/// Fare structure of a ride zone. Amounts are plain doubles with no currency attached, and
	/// either surcharge array may be null.
	/// </summary>
	public class TalderoRideZoneFareItemInfo
	{
		[JsonProperty("base", Required = Required.AllowNull)]
		public double baseRate;
		[JsonProperty("flat_rate", Required = Required.AllowNull)]
		public double flatRate;
		[JsonProperty("cost_per_minute", Required = Required.AllowNull)]
		public double costPerMinute;
		[JsonProperty("cost_per_mile", Required = Required.AllowNull)]
		public double costPerMile;
		[JsonProperty("fixed_surcharges", Required = Required.AllowNull)]
		public TalderoRideZoneFareFixedSurchargeItemInfo[] fixedSurcharge;
		[JsonProperty("time_surcharges", Required = Required.AllowNull)]
		public TalderoRideZoneFareTimeSurchargeItemInfo[] timeSurcharge;
	}

	/// <summary>
	/// Read through Utilities.JsonPathConverter, and the property names below are written as dotted
	/// paths into the nested reply for that converter, such as
	/// ride.booking_information.pickup.location. Renaming any segment changes which nested value is
	/// meant.
	/// </summary>
	[JsonConverter(typeof(Utilities.JsonPathConverter))]
	public class TalderoRideListItem
	{
		/// <summary>
		/// The status getter below only ever yields Completed, Canceled or Unknown.
		/// </summary>
		public enum Status { Completed, Canceled, OnRide, Unknown }

		[JsonProperty("group", Required = Required.AllowNull)]
		private string _group;

		// ride data
		[JsonProperty("ride", Required = Required.AllowNull)]
		public object rideInfo;
		[JsonProperty("ride.ride_id", Required = Required.AllowNull)]
		public string rideId;
		[JsonProperty("ride.ride_status", Required = Required.AllowNull)]
		private string _ride_status;
		[JsonProperty("ride.booking_information.service_id", Required = Required.AllowNull)]
		private string _service_id;

		/// <summary>
		/// Seconds since the Unix epoch, stored as Int32; the DateTime getters further down add
		/// them to the epoch in UTC.
		/// </summary>
		[JsonProperty("ride.booking_information.booking_date.sec", Required = Required.AllowNull)]
		private Int32 _booking_date_secs;
		/// <summary>
		/// Required.Default: when the reply lacks this key the field stays 0, and pickupDate then
		/// returns the epoch itself shifted to local time.
		/// </summary>
		[JsonProperty("ride.booking_information.pickup_date.sec", Required = Required.Default)]
		private Int32 _pickup_date_secs;
		[JsonProperty("ride.booking_information.actual_pickup_date.sec", Required = Required.AllowNull)]
		private Int32 _actual_pickup_date_secs;
		[JsonProperty("ride.booking_information.est_pickup_date.sec", Required = Required.AllowNull)]
		private Int32 _est_pickup_date_secs;
		[JsonProperty("ride.booking_information.drop_date.sec", Required = Required.Default)]
		private Int32 _drop_date_secs;
		[JsonProperty("ride.booking_information.pickup.location", Required = Required.AllowNull)]
		public string _pickupAddress;
		[JsonProperty("ride.booking_information.pickup.latlong.lat", Required = Required.AllowNull)]
		public double pickupLat;
		[JsonProperty("ride.booking_information.pickup.latlong.lon", Required = Required.AllowNull)]
		public double pickupLon;
		[JsonProperty("ride.booking_information.drop.location", Required = Required.AllowNull)]
		public string dropAddress;
		[JsonProperty("ride.booking_information.drop.latlong.lat", Required = Required.AllowNull)]
		public double dropLat;
		[JsonProperty("ride.booking_information.drop.latlong.lon", Required = Required.AllowNull)]
		public double dropLon;

		[JsonProperty("ride.cancelled.primary.by", Required = Required.Default)]
		public string cancelledBy;
		[JsonProperty("ride.cancelled.primary.text", Required = Required.Default)]
		public string cancelledReason;
		[JsonProperty("ride.history.cancelled_time.sec", Required = Required.Default)]
		private int _cancelled_date_secs;
		[JsonProperty("ride.ratings.driver.avg_rating", Required = Required.Default)]
		public double driverRating;
		[JsonProperty("ride.ratings.driver.comments", Required = Required.Default)]
		public string driverRatingComments;
		[JsonProperty("ride.estimates.estimate_cost", Required = Required.Default)]
		public string _estimatedAmount;
		[JsonProperty("ride.driver.id", Required = Required.Default)]
		public string _driver_id;
		[JsonProperty("ride.total", Required = Required.Always)]
		public TalderoEndRideFareInfo endRideFare;

		/// <summary>
		/// A top-level fare key that sits beside ride, not inside it.
		/// </summary>
		[JsonProperty("fare", Required = Required.Default)]
		public TalderoRideZoneFareItemInfo fareStructure;

		[JsonIgnore]
		public Status status
		{
			// Compares lowercased text, so "Completed" or "finished" give Completed and
			// "Cancelled" gives Canceled. Any other value is logged, stops in the debugger when
			// one is attached, and returns Unknown. A null status throws at ToLower.
			get {
			    if (_ride_status.ToLower().Equals("completed")) {
                    return Status.Completed;
                } else if (_ride_status.ToLower().Equals("finished")) {
                    return Status.Completed;
                } else if (_ride_status.ToLower().Equals("cancelled")) {
                    return Status.Canceled;
                } else {
                    Taldero.Diagnostic.Debug(String.Format("Unexpected Status value '{0}'", _ride_status));
                    if (System.Diagnostics.Debugger.IsAttached)
                        System.Diagnostics.Debugger.Break();
                    return Status.Unknown;
                }
            }
		}

		[JsonIgnore]
        public DateTime bookingDate
        {
            get {
                // Adds the stored seconds to the epoch in UTC and converts the result to the
                // device's zone. For example, 90000 seconds is one day and one hour after the
                // epoch in UTC, which a UTC−5 device shows as 20:00 on the epoch's first day.
                System.DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                dateTime = dateTime.AddSeconds(_booking_date_secs);
                return dateTime.ToLocalTime();
            }
        }

        [JsonIgnore]
        public DateTime pickupDate
        {
            get {
                // Same conversion as bookingDate. A missing pickup_date leaves 0, which yields the
                // epoch moment in local time.
                System.DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                dateTime = dateTime.AddSeconds(_pickup_date_secs);
                return dateTime.ToLocalTime();
            }
        }

        [JsonIgnore]
        public DateTime estPickupDate
        {
            get {
                System.DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                dateTime = dateTime.AddSeconds(_est_pickup_date_secs);
                return dateTime.ToLocalTime();
            }
        }

		[JsonIgnore]
        public DateTime dropDate
        {
            get {
                // Same conversion as the other date getters, and also the epoch moment when
                // drop_date was absent.
                System.DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                dateTime = dateTime.AddSeconds(_drop_date_secs);
                return dateTime.ToLocalTime();
            }
        }

		[JsonIgnore]
        public DateTime cancellationDate
        {
            get {
                // A ride without cancelled_time leaves 0 here, so this returns the epoch moment;
                // status tells whether the date means anything.
                System.DateTime dateTime = new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
                dateTime = dateTime.AddSeconds(_cancelled_date_secs);
                return dateTime.ToLocalTime();
            }
        }

        [JsonIgnore]
        public double estimatedAmount
        {
            get {
                // Returns NaN when the estimate is absent, so callers must test with double.IsNaN
                // because NaN never equals itself. "12.50" parses to 12.5.
                if (_estimatedAmount == null) {
                    return double.NaN;
                } else {
                    // The server sends a dot as the decimal separator on every device.
                    return double.Parse(_estimatedAmount, CultureInfo.InvariantCulture);
                }
            }
        }

        [JsonIgnore]
        public string pickupAddress
        {
            get {
                // Never returns null: a missing address becomes an empty string, and otherwise the
                // raw text goes to AddressService.CleanUpAddress with false as its second
                // argument.
                if (_pickupAddress == null) {
                    return "";
                } else {
                    return AddressService.CleanUpAddress(_pickupAddress, false);
                }
            }
        }
    }

	public class TalderoRideListInfo
	{
		/// <summary>
		/// Taken from the server as sent, not computed from rides.Length.
		/// </summary>
		[JsonProperty("total_ride", Required = Required.AllowNull)]
		public int totalRides;
		[JsonProperty("rides", Required = Required.AllowNull)]
		public TalderoRideListItem[] rides;
	}

	public class TalderoDriverReviewItemInfo
	{
		[JsonProperty("option_id", Required = Required.AllowNull)]
		public int reviewTypeId;
		[JsonProperty("option_title", Required = Required.AllowNull)]
		public string reviewTitle;
		[JsonProperty("rating", Required = Required.AllowNull)]
		public float rating;
		[JsonProperty("count", Required = Required.AllowNull)]
		public float numberOfRatings;
	}

	public class TalderoDriverReviewInfo
	{
		/// <summary>
		/// Only no_of_rides uses AllowNull. Every other key here may be absent, which leaves 0 or
		/// null.
		/// </summary>
		[JsonProperty("no_of_rides", Required = Required.AllowNull)]
		public int numberOfRides;
		[JsonProperty("req_received")]
		public int rideRequests;
		[JsonProperty("cancelled_rides")]
		public int canceledRides;
		/// <summary>
		/// Nullable, so a JSON null is kept as null instead of failing the conversion into float.
		/// </summary>
		[JsonProperty("avg_review", Required = Required.Default)]
		public float? averageReview;
		[JsonProperty("total_review", Required = Required.Default)]
		public float numberOfReviews;
		[JsonProperty("reviews")]
		public TalderoDriverReviewItemInfo[] reviews;
	}

	public class TalderoValidationCodeInfo
	{
		[JsonProperty("otp", Required = Required.AllowNull)]
		public string otp;
	}

    /// <summary>
    /// Payment option built from a flat string dictionary by the constructor below. Required.Always
    /// on the card fields means Json.NET rejects a JSON reply that lacks them or gives them as
    /// null.
    /// </summary>
    public class TalderoPaymentOptionsInfo
    {
		[JsonProperty("type", Required = Required.AllowNull)]
		private string _type;

		[JsonProperty("card_digits", Required = Required.Always)]
        public string CardDigits;

		[JsonProperty("card_exp_date", Required = Required.Always)]
		private string _card_exp_date_MM_YYYY;

		[JsonProperty("tip_value", Required = Required.AllowNull)]
		private double _tip_value;

		[JsonProperty("tip_is_percent", Required = Required.AllowNull)]
		private bool _tip_is_percent;

        /// <summary>
        /// Parsed from _type by the FromString extension on every read, so it reflects whatever
        /// _type holds at that moment.
        /// </summary>
        [JsonIgnore]
		public TalderoPaymentOptionType paymentType { get { return _type.FromString<TalderoPaymentOptionType>(); } }

        public TalderoPaymentOptionsInfo(Dictionary<string, string> json)
        {
            // _type is assigned first because the paymentType check on the next line reads it.
            _type = json["type"];
            // Card keys are looked up only for the card type, so other types leave CardDigits and
            // the expiry null.
            if (paymentType == TalderoPaymentOptionType.card) {
                CardDigits = json["card_digits"];
                _card_exp_date_MM_YYYY = json["card_exp_date"];
            }
            // A missing type, tip_value or tip_is_percent key throws KeyNotFoundException from the
            // dictionary indexer. The invariant culture reads "2.5" as 2.5 on any device, and only
            // the exact text "Yes" sets the percent flag.
            _tip_value = double.Parse(json["tip_value"], CultureInfo.InvariantCulture);
            _tip_is_percent = json["tip_is_percent"].Equals("Yes");
        }
    }

	public static class JsonStringfyExtension
	{
		/// <summary>
		/// Serializes o with default JsonSerializer settings into memory and decodes the bytes as
		/// UTF-8, which matches the StreamWriter's default encoding.
		/// </summary>
		public static string jsonStringfy(this object o)
		{
			using (MemoryStream memory = new MemoryStream()) {
				using (StreamWriter writer = new StreamWriter(memory)) {
					using (JsonTextWriter jsonWriter = new JsonTextWriter(writer)) {
						JsonSerializer ser = new JsonSerializer();
						ser.Serialize(jsonWriter, o);
						// Flushing the JSON writer also flushes the StreamWriter beneath it, so
						// every byte is in memory before it is read.
						jsonWriter.Flush();

						// Read before Close, because closing the JSON writer also closes the
						// StreamWriter and the MemoryStream, after which memory.Length would
						// throw.
						string json = System.Text.Encoding.UTF8.GetString(memory.ToArray(), 0, (int)memory.Length);
						jsonWriter.Close();
						return json;
					}
				}
			}
		}
	}

    /// <summary>
    /// A cancellation reason. Json.NET sets the private setters because they carry [JsonProperty],
    /// and [JsonConstructor] lets it use the internal constructor.
    /// </summary>
    public class TalderoCancellationReasonItem {

        [JsonProperty("id")]
        public string id
        {
            get;
            private set;
        }

        [JsonProperty("reason")]
        public string description
        {
            get;
            private set;
        }

        [JsonConstructor]
        internal TalderoCancellationReasonItem()
        {
        }
    }

    /// <summary>
    /// Filled only by deserialization; the reasons array has a private setter and is null when the
    /// key is absent.
    /// </summary>
    public class TalderoCancellationReasonResponse
    {
        [JsonProperty("already_cancelled")]
        private string AlreadyCancelled
        {
            get;
            set;
        }

        [JsonProperty("reasons")]
        public TalderoCancellationReasonItem[] reasons
        {
            get;
            private set;
        }
    }

    public class TalderoCancelRideResponse
    {
        [JsonProperty("ride_id")]
        public string rideId
        {
            get;
            private set;
        }
    }

    public class TalderoConnectToRiderInfo
    {
        [JsonIgnore]
        public TalderoConnectionType ConnectionType
        {
            // Exact, case-sensitive match: "pstn" gives PSTN and "voip" gives VoIP. "PSTN", null
            // or any other text gives Unknown, since string.Equals returns false for null.
            get {
                if (string.Equals(CallIdType, "pstn")) {
                    return TalderoConnectionType.PSTN;
                } else if (string.Equals(CallIdType, "voip")) {
                    return TalderoConnectionType.VoIP;
                }
                return TalderoConnectionType.Unknown;
            }
        }

        [JsonProperty("call_id_type", Required = Required.AllowNull)]
        public string CallIdType
        {
            get;
            private set;
        }

        [JsonProperty("call_id", Required = Required.AllowNull)]
        public string CallId
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Payout identity details. Every setter is private, so the values come only from
    /// deserialization, and the parts of the birth date stay as separate strings.
    /// </summary>
    public class TalderoACHPayoutInfo
    {
        [JsonProperty("first_name")]
        public string FirstName
        {
            get;
            private set;
        }
        [JsonProperty("last_name")]
        public string LastName
        {
            get;
            private set;
        }
        [JsonProperty("home_street_address")]
        public string HomeStreetAddress
        {
            get;
            private set;
        }
        [JsonProperty("home_city_address")]
        public string HomeCityAddress
        {
            get;
            private set;
        }
        [JsonProperty("home_state_address")]
        public string HomeStateAddress
        {
            get;
            private set;
        }
        [JsonProperty("home_zip_address")]
        public string HomeZipAddress
        {
            get;
            private set;
        }
        [JsonProperty("day_of_birth")]
        public string DayOfBirth
        {
            get;
            private set;
        }
        [JsonProperty("month_of_birth")]
        public string MonthOfBirth
        {
            get;
            private set;
        }
        [JsonProperty("year_of_birth")]
        public string YearOfBirth
        {
            get;
            private set;
        }
        [JsonProperty("ssn_last_4")]
        public string SSN_Last4
        {
            get;
            private set;
        }
        [JsonProperty("bank_account_last_4")]
        public string BankAccount_Last4
        {
            get;
            private set;
        }
        [JsonProperty("bank_routing_last_4")]
        public string BankRouting_Last4
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Both members have public setters and no defaults, so either one is null when its key is
    /// absent.
    /// </summary>
    public class TalderoDriverPayoutHistory {
        [JsonProperty("current")]
        public DriverPayoutItem Current
        {
            get;
            set;
        }

        [JsonProperty("history")]
        public List<DriverPayoutItem> History
        {
            get;
            set;
        }
    }

    public class TalderoDriverEarnings {
        [JsonProperty("summary")]
        public DriverPayoutItem Summary
        {
            get;
            set;
        }

        [JsonProperty("rides")]
        public List<DriverEarningItem> EarningPerRide
        {
            get;
            set;
        }

        /// <summary>
        /// Creates both members up front so that a reply without summary or rides still yields
        /// non-null values. When the key is present, Json.NET's default handling fills the existing
        /// summary object and adds into the existing list.
        /// </summary>
        public TalderoDriverEarnings()
        {
            Summary = new DriverPayoutItem();
            EarningPerRide = new List<DriverEarningItem>();
        }

        public class DriverEarningItem {
            [JsonProperty("ride_id")]
            public string RideId
            {
                get;
                set;
            }
            /// <summary>
            /// Raw text of six dot-separated numbers in the order year, month, day, hour, minute,
            /// second, taken as UTC.
            /// </summary>
            [JsonProperty("ride_end_time")]
            public string _RideEndTime
            {
                get;
                set;
            }
            [JsonIgnore]
            public DateTime RideEndTime
            {
                get {
                    // Requires exactly six parts and throws otherwise. Each part goes through
                    // Int32.Parse, so padded and unpadded numbers both work, and the UTC result is
                    // returned in local time.
                    string[] comps = _RideEndTime.Split('.');
                    if(comps.Length != 6) {
                        throw new Exception("Invalid data string "+_RideEndTime+" on DriverEarningItem");
                    }
                    var res = new DateTime(Int32.Parse(comps[0]), Int32.Parse(comps[1]), Int32.Parse(comps[2]), Int32.Parse(comps[3]), Int32.Parse(comps[4]), Int32.Parse(comps[5]), DateTimeKind.Utc);
                    return res.ToLocalTime();
                }
                set {
                    // Writes the value in UTC in the same six-part layout the getter expects.
                    _RideEndTime = value.ToUniversalTime().ToString("yyyy.MM.dd.HH.mm.ss");
                }
            }
            [JsonProperty("earnings")]
            public DriverPayoutItem Earnings
            {
                get;
                set;
            }

            public DriverEarningItem()
            {
                // Creates Earnings up front so that an entry without earnings still has a non-null
                // object.
                Earnings = new DriverPayoutItem();
            }
        }
    }

    public class DriverPayoutItem {
        [JsonProperty("state")]
        private string _State
        {
            get;
            set;
        }
        [JsonIgnore]
        public Common.DriverPayoutStatusEnum State
        {
            get {
                // Converted through the FromString and GetString extensions on each access, so
                // only the text in _State is stored.
                return _State.FromString<Common.DriverPayoutStatusEnum>();
            }
            set {
                _State = value.GetString();
            }
        }
        [JsonProperty("stateAt")]
        private string _StateAt
        {
            get;
            set;
        }
        [JsonIgnore]
        public DateTime StateAt
        {
            get {
                // Parses the same six-part layout as RideEndTime and marks it UTC, but unlike
                // RideEndTime it returns the value without converting to local time.
                string[] comps = _StateAt.Split('.');
                if(comps.Length != 6) {
                    throw new Exception("Invalid data string "+_StateAt+" on DriverPayoutItem");
                }
                var res = new DateTime(Int32.Parse(comps[0]), Int32.Parse(comps[1]), Int32.Parse(comps[2]), Int32.Parse(comps[3]), Int32.Parse(comps[4]), Int32.Parse(comps[5]), DateTimeKind.Utc);
                return res;
            }
            set {
                // Writes the value's fields as they are, with no conversion to UTC first, in the
                // six-part layout the getter splits.
                _StateAt = value.ToString("yyyy.MM.dd.HH.mm.ss");
            }
        }
        /// <summary>
        /// Every amount is a plain double set straight from the reply, and nothing here relates the
        /// to_* shares to the other amounts.
        /// </summary>
        [JsonProperty("fare")]
        public double Fare
        {
            get;
            set;
        }
        [JsonProperty("transaction_fee")]
        public double TransactionFee
        {
            get;
            set;
        }

        [JsonProperty("service_fee")]
        public double ServiceFee
        {
            get;
            set;
        }

        [JsonProperty("cancellation_fee")]
        public double CancellationFee
        {
            get;
            set;
        }

        [JsonProperty("tolls")]
        public double Tolls
        {
            get;
            set;
        }

        [JsonProperty("access_fee")]
        public double AccessFee
        {
            get;
            set;
        }
        [JsonProperty("booking_fee")]
        public double BookingFee
        {
            get;
            set;
        }

        [JsonProperty("bonus")]
        public double DriverBonus
        {
            get;
            set;
        }

        [JsonProperty("tax")]
        public double Tax
        {
            get;
            set;
        }

        [JsonProperty("tip")]
        public double Tip
        {
            get;
            set;
        }

        [JsonProperty("congestion")]
        public double Congestion
        {
            get;
            set;
        }

        [JsonProperty("to_driver")]
        public double ToDriver
        {
            get;
            set;
        }

        [JsonProperty("to_taldero")]
        public double ToTaldero
        {
            get;
            set;
        }

        [JsonProperty("to_government")]
        public double ToGovernment
        {
            get;
            set;
        }

        [JsonProperty("to_car_owner")]
        public double ToCarOwner
        {
            get;
            set;
        }

    }

	public class AirportStatusResponse
	{
		/// <summary>
		/// Null when the reply has no airports key.
		/// </summary>
		[JsonProperty("airports")]
		public AirportStatus[] airports;
	}

	public class GetAppVersion
	{
		/// <summary>
		/// A plain bool, so a reply without this key reads as false.
		/// </summary>
		[JsonProperty("update")]
		public bool update;
	}

}
