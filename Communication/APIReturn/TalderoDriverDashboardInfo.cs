/*
 * Maps the driver dashboard reply into typed objects. TalderoDriverDashboardInfo holds the driver,
 * vehicle and earnings fields and, through ride_information, a TalderoDriverDashboardRideInfo for
 * the current ride, whose nested Location, Geo, Reference, Requester and Fare objects are
 * flattened into read-only properties. Status strings from the server are mostly kept in private
 * fields and converted on each read, so an unexpected value surfaces when a property is read, not
 * when the JSON is parsed; ride_date and driver_availability are the exceptions, since their
 * setters convert and throw during deserialization.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Newtonsoft.Json;
using Utilities;
using Taldero.Common;

namespace Communication.APIReturn
{
    public class TalderoLastTripItem
    {
        [JsonProperty("earnings",Required=Required.Always)]
        public decimal earnings;

        /// <summary>
        /// Newtonsoft reads and writes this private property because of its JsonProperty attribute,
        /// so the text is converted into rideDate while the JSON is parsed.
        /// </summary>
        [JsonProperty("ride_date_YYYYMMDDHHmmSS",Required=Required.Always)]
        private string _rideDate 
        {
            get
            {
                // Writes back the same dot-separated layout with zero-padded fields, so
                // serializing and reading again gives the same time to the second.
                return this.rideDate.ToString("yyyy.MM.dd.HH.mm.ss");
            }

            set
            {
                // The value must be six dot-separated integers in year, month, day, hour, minute,
                // second order; a different part count throws here, a non-numeric part makes
                // int.Parse throw, and an out-of-range part makes the DateTime constructor throw.
                string[] parts = value.Split(new char[] {'.'});

                if (parts.Length != 6 )
                    throw new Exception(string.Format("Invalid data string ({0}) as received in WaveLastTripItem",value));

                this.rideDate = new DateTime(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]), int.Parse(parts[4]), int.Parse(parts[5]));
                
            }
        }
        
        [JsonIgnore]
        public DateTime rideDate;
       
    }
    public class TalderoDriverDashboardRideInfo
    {

        [JsonProperty("paired",Required=Required.Default)]
        private string _paired;

        [JsonIgnore]
        public bool isPaired
        {
            get
            {
                // A null or missing paired value reads as false; otherwise "yes" in any letter
                // case counts as paired.
                if (_paired != null && _paired.ToLower().ToLower().Equals("yes"))
                    return true;

                return false;
            }
        }

        [JsonProperty("currency",Required=Required.Always)]
        private string currency;

        [JsonProperty("cab_type")]      
        private string cabType;

        [JsonProperty("ride_id",Required=Required.Always)]
        public string rideId;

        /// <summary>
        /// Values 0 to 3 follow declaration order; unknown is pinned to -999 and is the only member
        /// marked IsDefault on its description attribute.
        /// </summary>
        public enum ReferenceType
        {
            [EnumExtension.Description(String = "none")] none,
            [EnumExtension.Description(String = "invalid")] invalid,
            [EnumExtension.Description(String = "between")] between,
            [EnumExtension.Description(String = "corner")] corner,
            [EnumExtension.Description(String = "unknown",IsDefault=true)] unknown = -999,
        }

        /// <summary>
        /// The last four names are aliases sharing the values of the first four (NewRide equals
        /// Confirmed, NoRide equals Finished), so they cannot be separate switch cases and ToString
        /// on such a value may yield either name.
        /// </summary>
        public enum RideStatus
        {
            Confirmed,
            Arrived,
            OnRide,
            Finished,
            Unknown,
            NewRide = Confirmed,
            DriverArrived = Arrived,
            TripStarted = OnRide,
            NoRide = Finished
        }

        [JsonProperty("ride_status",Required=Required.Always)]
        private string _rideStatus;

        [JsonIgnore]
        public RideStatus rideStatus
        {
            get
            {
                // Comparisons are exact and case-sensitive; the text "Onride" maps to OnRide,
                // while "OnRide" would fall through to Unknown.
                if (this._rideStatus == "Confirmed")
                    return RideStatus.Confirmed;

                if (this._rideStatus == "Arrived")
                    return RideStatus.Arrived;

                if (this._rideStatus == "Onride")
                    return RideStatus.OnRide;

                if (this._rideStatus == "Finished")
                    return RideStatus.Finished;

                // An unrecognised or null status is passed to Taldero.Diagnostic.Debug and breaks
                // into an attached debugger before Unknown is returned.
                Taldero.Diagnostic.Debug(this._rideStatus);

                Debugger.Break();

                return RideStatus.Unknown;
            }
        }

        [JsonProperty("disp_status")]
        private string dispStatus;

        [JsonProperty("do_cancel_action")]
        private string doCancelAction;

        [JsonProperty("pay_status")]
        private string _payStatus;

        [JsonIgnore]
        public bool isPendingPayment
        {
            get
            {
                // Missing, empty or whitespace pay_status means no pending payment; "pending" and
                // "paid" are matched in any letter case.
                if (string.IsNullOrWhiteSpace(this._payStatus))
                    return false;

                if (this._payStatus.ToLower().Equals("pending"))
                    return true;

                if (this._payStatus.ToLower().Equals("paid"))
                    return false;

                // Any other value is passed to Taldero.Diagnostic.Debug, breaks into an attached
                // debugger and then throws NotSupportedException, so callers reading this property
                // must be ready for that exception.
                Taldero.Diagnostic.Debug("Unexpected payStatus on TalderoDriverDashboardRideInfo " + this._payStatus);

                Debugger.Break();

                throw new NotSupportedException(string.Format("Unexpected payStatus on TalderoDriverDashboardRideInfo {0}",this._payStatus));
            }
        }

        [JsonProperty("disp_pay_status")]
        private string dispPayStatus;

        [JsonProperty("pickup",Required=Required.Always)]
        private Location pickup;

        [JsonProperty("drop", Required = Required.Always)]
        private Location drop;

        /// <summary>
        /// stops and stop_index are optional; absent keys leave stops null and stop_index 0, and
        /// the private setter is still filled by Newtonsoft because of the JsonProperty attribute.
        /// </summary>
        [JsonProperty("stops")]
        public List<Location> stops { get; set; }

        [JsonProperty("stop_index")]
        public int stop_index { get; private set; }

        /// <summary>
        /// Keeps "metered" when the reply has no fare_type key; an explicit null overwrites it.
        /// </summary>
        [JsonProperty("fare_type")]
        public string fare_type = "metered";

        /// <summary>
        /// AllowNull means the key must be present but may be null; each passenger getter below
        /// dereferences userInfo directly, so they are only usable when user_info held an object.
        /// </summary>
        [JsonProperty("user_info", Required = Required.AllowNull)]
        private Requester userInfo;
   
        [JsonIgnore]
        public string passengerId
        {
            get
            {
                return this.userInfo.userId;
            }
        }

        [JsonIgnore]
        public string passengerFirstName
        {
            get
            {
                return this.userInfo.userName;
            }
        }

        [JsonIgnore]
        public string passengerNickName
        {
            get
            {
                return this.userInfo.nickName;
            }
        }

        [JsonIgnore]
        public string userEmail
        {
            get
            {
                return this.userInfo.userEmail;
            }
        }

        [JsonIgnore]
        public string userPhoneNumber
        {
            get
            {
                return this.userInfo.phoneNumber;
            }
        }

        [JsonIgnore]
        public string userImageUrl
        {
            get
            {
                return this.userInfo.imageUrl;
            }
        }

        [JsonIgnore]
        public double userReview
        {
            get
            {
                return this.userInfo.userReview;
            }
        }

        /// <summary>
        /// pickup, drop and each Location's geo are required, so these location and coordinate
        /// getters can dereference them once deserialization has succeeded.
        /// </summary>
        [JsonIgnore]
        public string pickupLocation
        {
            get
            {
                return this.pickup.location;
            }
        }

        [JsonIgnore]
        public double pickupLatitude
        {
            get
            {
                return this.pickup.geo.latitude;
            }
        }

        [JsonIgnore]
        public double pickupLongitude
        {
            get
            {
                return this.pickup.geo.longitude;
            }
        }

        [JsonIgnore]
        public string dropOffLocation
        {
            get
            {
                return this.drop.location;
            }
        }

        [JsonIgnore]
        public double dropOffLatitude
        {
            get
            {
                return this.drop.geo.latitude;
            }
        }

        [JsonIgnore]
        public double dropOffLongitude
        {
            get
            {
                return this.drop.geo.longitude;
            }
        }

        [JsonIgnore]
        public double  fare
        {
            // fare is optional, so this getter only works when the reply carried a fare object;
            // otherwise _fare is null and the read throws NullReferenceException.
            get
            {
                return this._fare.grandBill;
            }
        }

        /// <summary>
        /// reference is optional on Location, so these reference getters only work when the reply
        /// supplied a reference object for that location; otherwise they throw
        /// NullReferenceException.
        /// </summary>
        [JsonIgnore]
        public ReferenceType pickupReferenceType
        {
            get
            {
                return this.pickup.reference.type;
            }
        }

        [JsonIgnore]
        public string pickupReferenceAddress
        {
            get
            {
                return this.pickup.reference.address;
            }
        }

        [JsonIgnore]
        public string pickupReference1
        {
            get
            {
                return this.pickup.reference.reference1;
            }
        }

        [JsonIgnore]
        public string pickupReference2
        {
            get
            {
                return this.pickup.reference.reference2;
            }
        }

        [JsonIgnore]
        public ReferenceType dropReferenceType
        {
            get
            {
                return this.drop.reference.type;
            }
        }

        [JsonIgnore]
        public string dropOffReferenceAddress
        {
            get
            {
                return this.drop.reference.address;
            }
        }

        [JsonIgnore]
        public string dropOffReference1
        {
            get
            {
                return this.drop.reference.reference1;
            }
        }

        [JsonIgnore]
        public string dropOffReference2
        {
            get
            {
                return this.drop.reference.reference2;
            }
        }

        /// <summary>
        /// pickup_date stays as the raw string; AllowNull requires the key but accepts null.
        /// </summary>
        [JsonProperty("pickup_date",Required=Required.AllowNull)]
        public string pickupDate;          

       
        [JsonProperty("notes",Required=Required.AllowNull)]
        public string notes;

        /// <summary>
        /// Requester is private and reached only through the passenger properties above; all its
        /// keys are required, so a user_info object missing any of them fails the whole parse.
        /// </summary>
        private class Requester
        {
            [JsonProperty("user_id",Required=Required.Always)]
            public string userId;

            [JsonProperty("user_name",Required=Required.Always)]
            public string userName;

            [JsonProperty("nick_name",Required=Required.Always)]
            public string nickName;

            [JsonProperty("user_email",Required=Required.Always)]
            public string userEmail;

            [JsonProperty("phone_number",Required=Required.Always)]
            public string phoneNumber;

            [JsonProperty("user_image",Required=Required.Always)]
            public string imageUrl;

            [JsonProperty("user_review",Required=Required.Always)]
            public double userReview;
        }

        public class Reference
        {
            [JsonProperty("type",Required=Required.Always)]
            private string _type;

            [JsonProperty("address", Required = Required.Always)]
            public string address;

            [JsonProperty("reference1", Required = Required.Always)]
            public string reference1;

            [JsonProperty("reference2", Required = Required.Always)]
            public string reference2;

            [JsonIgnore]
            public ReferenceType type
            {
                get
                {
                    // Converted from the stored text by the FromString extension on every read.
                    return this._type.FromString<ReferenceType>();
                }
            }
        }

        private class Fare
        {
            [JsonProperty("grand_bill",Required=Required.Always)]
            public double grandBill;
        }

        public class Geo
        {
            [JsonProperty("lat",Required=Required.Always)]
            public double latitude;

            /// <summary>
            /// Longitude comes from the key lon, not lng.
            /// </summary>
            [JsonProperty("lon",Required=Required.Always)]
            public double longitude;
        }

        public class Location
        {
            [JsonProperty("location_name",Required=Required.Always)]
            public string locationName;

            [JsonProperty("location",Required=Required.Always)]
            public string location;

            [JsonProperty("latlong",Required=Required.Always)]
            public Geo geo;

            [JsonProperty("reference")]
            public Reference reference;

            /// <summary>
            /// started_at and ended_at are required keys that may be null, kept as text.
            /// </summary>
            [JsonProperty("started_at", Required = Required.AllowNull)]
            public string startedat;

            [JsonProperty("ended_at", Required = Required.AllowNull)]
            public string endedat;
        }


        /// <summary>
        /// Read by the fare getter; optional, so it may stay null.
        /// </summary>
        [JsonProperty("fare")]
        private Fare _fare;


    }


    public class TalderoDriverDashboardInfo
    {
        
        /// <summary>
        /// The setter turns "Yes" into OnJob and "No" into OffJob and throws on anything else, so
        /// an unexpected value aborts deserialization; the getter writes "Yes" only for OnJob and
        /// "No" for every other availability.
        /// </summary>
        [JsonProperty("driver_availability",Required=Required.Always)]
        private string _availability
        { 
            get
            {
                if (this.availability == TalderoDriverAvailability.OnJob)     return "Yes";
                else                                                        return "No";
            }
            set
            {
                if (value == "Yes")                                         this.availability = TalderoDriverAvailability.OnJob;
                else if (value == "No")                                     this.availability = TalderoDriverAvailability.OffJob;
                else
                    throw new Exception(string.Format("Unknown value for driver_availability ({0}) on TalderoDriverDashboardInfo",value));
            }
        }

        [JsonIgnore]
        public TalderoDriverAvailability availability;

        [JsonProperty("driver_id", Required = Required.Always)]
        public string driverId;

        [JsonProperty("driver_name",Required=Required.Always)]
        public string driverName;

        [JsonProperty("driver_email",Required=Required.Always)]
        public string driverEmail;

        [JsonProperty("driver_image",Required=Required.Always)]
        public string driverImageUrl;

        /// <summary>
        /// Review and coordinates are float, so JSON numbers keep only about seven significant
        /// digits.
        /// </summary>
        [JsonProperty("driver_review",Required=Required.Always)]
        public float review;

        [JsonProperty("driver_lat",Required=Required.Always)]
        public float latitude;

        [JsonProperty("driver_lon",Required=Required.Always)]
        public float longitude;

        [JsonProperty("vehicle_model",Required=Required.Always)]
        public string vehicleModelDescription;

        [JsonProperty("vehicle_category",Required=Required.Always)]
        public string vehicleCategoryDescription;

        [JsonProperty("vehicle_icon",Required=Required.Always)]
        public string vehicleIconUrl;

        /// <summary>
        /// last_trip and ride_information must be present but may be null; callers must check
        /// before use.
        /// </summary>
        [JsonProperty("last_trip",Required=Required.AllowNull)]
        public TalderoLastTripItem lastTrip;

        /// <summary>
        /// Earnings and tips are left untyped as object, so callers must check the runtime type
        /// Newtonsoft produced before using them.
        /// </summary>
        [JsonProperty("today_earnings", Required = Required.AllowNull)]
        public object todayEarnings;

        [JsonProperty("today_tips", Required = Required.AllowNull)]
        public object todayTips;

        [JsonProperty("availability_string", Required = Required.Always)]
        public string availabilityString;        

        [JsonProperty("ride_status_string", Required = Required.Always)]
        public string rideStatusString;        

        [JsonProperty("ride_information",Required=Required.AllowNull)]
        public TalderoDriverDashboardRideInfo rideInformation;

    }
}
