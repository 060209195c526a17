/*
 * Holds a driver's accepted-ride reply, built in one of two ways. The public constructor walks a
 * decoded dictionary: it takes status and ride_view from the top level and every rider and trip
 * field from response.user_profile. A private Json.NET constructor instead rebuilds the object
 * from JSON using the JsonProperty names. Pickup and drop-off addresses live in two nested
 * Reference objects, and the flat reference properties read and write through them, creating one
 * on first set. All setters are private, so callers can only read the values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Communication.APIReturn.OldVersion
{
    public class TalderoAcceptRideResponse : ITalderoResponse
    {
        /// <summary>
        /// This variable is immutable.
        /// this variable will be set by the constructor to true if json["status"] == "1"
        /// </summary>
        [JsonIgnore]
        public bool success { get; private set; }

        /// <summary>
        /// JsonIgnore, like success and message, so a Json.NET round trip leaves it at its default;
        /// only the dictionary constructor fills it.
        /// </summary>
        [JsonIgnore]
        public string rideView { get; private set; }
                
        /// <summary>
        /// Filled only by Json.NET deserialization; the dictionary constructor never sets it, so on
        /// that path it stays null.
        /// </summary>
        [JsonProperty("stops")]
        public Stop[] stops { get; private set; }
                
        [JsonIgnore]
        public string message { get; private set; }

        [JsonProperty("user_id")]
        public string user_id { get; private set; }

        [JsonProperty("user_name")]
        public string user_name { get; private set; }

        [JsonProperty("nick_name")]
        public string nick_name { get; private set; }

        [JsonProperty("user_email")]
        public string user_email { get; private set; }

        [JsonProperty("phone_number")]
        public string phone_number { get; private set; }

        [JsonProperty("user_image")]
        public string user_image { get; private set; }

        [JsonProperty("user_review")]
        public string user_review { get; private set; }

        [JsonProperty("ride_id")]
        public string ride_id { get; private set; }

        [JsonProperty("fare_type")]
        public string fare_type { get; private set; }

        /// <summary>
        /// Like stops, drop_loc_name and stop_index, this is set only when deserializing from JSON,
        /// never by the dictionary constructor.
        /// </summary>
        [JsonProperty("pickup_location_name")]
        public string pickup_location_name { get; private set; }

        [JsonProperty("pickup_location")]
        public string pickup_location { get; private set; }

        /// <summary>
        /// One route stop as Json.NET reads it; its coordinates are doubles, unlike the float
        /// pickup and drop-off values, and its timestamps stay raw strings.
        /// </summary>
        public class Stop
        {
            [JsonProperty("location_name")]
            public string location_name { get; set; }
            [JsonProperty("location")]
            public string location { get; set; }
            [JsonProperty("lat")]
            public double lat { get; set; }
            [JsonProperty("lon")]
            public double lon { get; set; }
            [JsonProperty("reference")]
            public Reference reference { get; set; }
            [JsonProperty("started_at")]
            public string started_at { get; set; }
            [JsonProperty("ended_at")]
            public string ended_at { get; set; }
        }

        /// <summary>
        /// A float holds about seven significant digits, so a coordinate such as -34.603722 can
        /// lose its last digit.
        /// </summary>
        [JsonProperty("pickup_lat")]
        public float pickup_lat { get; private set; }

        [JsonProperty("pickup_lon")]
        public float pickup_lon { get; private set; }

        [JsonIgnore]
        public string pickupReferenceType { 
            // Reads through pickupRefernce with no null check, so it depends on that object having
            // been created by the JSON constructor or by one of the four pickup setters.
            get { return pickupRefernce.referenceType; }
            set {
                // Creating the Reference lazily lets the dictionary constructor, which never
                // builds one, set the four fields in any order; later setters write into the same
                // object.
                if(pickupRefernce == null)
                {
                    pickupRefernce = new Reference();
                }

                pickupRefernce.referenceType = value;
            }
        }

        [JsonIgnore]
        public string pickupReferenceAddress {
            get { return pickupRefernce.address; }
            set
            {
                if (pickupRefernce == null)
                {
                    pickupRefernce = new Reference();
                }

                pickupRefernce.address = value;
            }
        }

        [JsonIgnore]
        public string pickupReference1 {
            get { return pickupRefernce.reference1; }
            set
            {
                if (pickupRefernce == null)
                {
                    pickupRefernce = new Reference();
                }

                pickupRefernce.reference1 = value;
            }
        }

        [JsonIgnore]
        public string pickupReference2 {
            get { return pickupRefernce.reference2; }
            set
            {
                if (pickupRefernce == null)
                {
                    pickupRefernce = new Reference();
                }

                pickupRefernce.reference2 = value;
            }
        }

        /// <summary>
        /// One shape for both pickup_reference and dropoff_reference; the JSON key type maps to
        /// referenceType.
        /// </summary>
        public class Reference
        {
            [JsonProperty("address")]
            public string address { get; set; }
            [JsonProperty("type")]
            public string referenceType { get; set; }
            [JsonProperty("reference1")]
            public string reference1 { get; set; }
            [JsonProperty("reference2")]
            public string reference2 { get; set; }

        }


        /// <summary>
        /// Private but tagged JsonProperty, so Json.NET still reads and writes it; outside code
        /// reaches it only through the pickupReference properties.
        /// </summary>
        [JsonProperty("pickup_reference")]
        private Reference pickupRefernce { get; set; }

        [JsonProperty("pickup_time")]
        public string pickup_time { get; private set; }

        [JsonProperty("drop_loc_name")]
        public string drop_loc_name { get; private set; }
        [JsonProperty("drop_loc")]
        public string drop_loc { get; private set; }

        [JsonProperty("drop_lat")]
        public float drop_lat { get; private set; }
        [JsonProperty("drop_lon")]
        public float drop_lon { get; private set; }

        /// <summary>
        /// Same pattern as the pickup properties, backed by dropoffRefernce: the getter needs that
        /// object to exist, and the setter creates it if missing.
        /// </summary>
        [JsonIgnore]
        public string dropOffReferenceType {
            get { return dropoffRefernce.referenceType; }
            set
            {
                if (dropoffRefernce == null)
                {
                    dropoffRefernce = new Reference();
                }

                dropoffRefernce.referenceType = value;
            }
        }

        [JsonIgnore]
        public string dropOffReferenceAddress {
            get { return dropoffRefernce.address; }
            set
            {
                if (dropoffRefernce == null)
                {
                    dropoffRefernce = new Reference();
                }

                dropoffRefernce.address = value;
            }
        }

        [JsonIgnore]
        public string dropOffReference1 {
            get { return dropoffRefernce.reference1; }
            set
            {
                if (dropoffRefernce == null)
                {
                    dropoffRefernce = new Reference();
                }

                dropoffRefernce.reference1 = value;
            }
        }

        [JsonIgnore]
        public string dropOffReference2 {
            get { return dropoffRefernce.reference2; }
            set
            {
                if (dropoffRefernce == null)
                {
                    dropoffRefernce = new Reference();
                }

                dropoffRefernce.reference2 = value;
            }
        }

        [JsonProperty("dropoff_reference")]
        private Reference dropoffRefernce { get; set; }

        [JsonProperty("doorman")]
        public bool doorman { get; private set; }

        [JsonProperty("stop_index")]
        public int stop_index { get; private set; }

        /// <summary>
        /// Json.NET calls this when deserializing; building both Reference objects up front gives
        /// the reference getters something to read when the JSON omits pickup_reference or
        /// dropoff_reference.
        /// </summary>
        [JsonConstructor]
        private TalderoAcceptRideResponse()
        {
            this.dropoffRefernce	= new Reference();
            this.pickupRefernce		= new Reference();
        }


        /// <summary>
        /// Expects the keys status, ride_view and response; a missing key makes the Dictionary
        /// indexer throw, and a non-string status becomes null through the as cast and throws on
        /// Equals. Only the exact string "1" counts as success.
        /// </summary>
        public TalderoAcceptRideResponse(Dictionary<string, object> json)
        {
            this.success = (json["status"] as string).Equals("1");
            this.rideView = json["ride_view"] as string;

            // The as cast gives null when response is not a JObject; it is read before the success
            // check but used only after it.
            JObject responseObject = json["response"] as JObject;

            // On failure only success and rideView are set, and message and every user field stay
            // null, zero or false.
            if (!this.success)
                return;

            this.message = responseObject["message"].ToString();

            // All rider and trip fields, ride_id and the coordinates included, come from the
            // nested user_profile object, not from response itself.
            JObject user = responseObject["user_profile"] as JObject;

            // A JObject returns null for an absent key, so each plain ToString call here throws
            // when its key is missing; only fare_type uses ?. and becomes null instead.
            this.user_id = user["user_id"].ToString();
            this.user_name = user["user_name"].ToString();
            this.nick_name = user["nick_name"].ToString();
            this.user_email = user["user_email"].ToString();
            this.phone_number = user["phone_number"].ToString();
            this.user_image = user["user_image"].ToString();
            this.user_review = user["user_review"].ToString();
            this.ride_id = user["ride_id"].ToString();
            this.fare_type = user["fare_type"]?.ToString();
            this.pickup_location = user["pickup_location"].ToString();
            
            // The server sends a dot as the decimal separator on every device.
            this.pickup_lat = float.Parse(user["pickup_lat"].ToString(), CultureInfo.InvariantCulture);
            this.pickup_lon = float.Parse(user["pickup_lon"].ToString(), CultureInfo.InvariantCulture);
            // These assignments go through the setters, which create pickupRefernce on first use
            // because this constructor never builds it; a missing pickup_reference object throws
            // on the second indexer.
            this.pickupReferenceType = user["pickup_reference"]["type"].ToString();
            this.pickupReferenceAddress = user["pickup_reference"]["address"].ToString();
            this.pickupReference1 = user["pickup_reference"]["reference1"].ToString();
            this.pickupReference2 = user["pickup_reference"]["reference2"].ToString();
            this.pickup_time = user["pickup_time"].ToString();
            this.drop_loc = user["drop_loc"].ToString();
            // Same invariant-culture parse as the pickup coordinates: "40.4168" becomes 40.4168f
            // whatever the device's culture.
            this.drop_lat = float.Parse(user["drop_lat"].ToString(), CultureInfo.InvariantCulture);
            this.drop_lon = float.Parse(user["drop_lon"].ToString(), CultureInfo.InvariantCulture);
            this.dropOffReferenceType = user["dropoff_reference"]["type"].ToString();
            this.dropOffReferenceAddress = user["dropoff_reference"]["address"].ToString();
            this.dropOffReference1 = user["dropoff_reference"]["reference1"].ToString();
            this.dropOffReference2 = user["dropoff_reference"]["reference2"].ToString();
            // bool.Parse accepts true or false in any letter case, which covers the "True" a JSON
            // boolean gives through ToString; a value such as "1" throws FormatException.
            this.doorman = bool.Parse(user["doorman"].ToString());
        }
    }
}
