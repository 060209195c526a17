/*
 * Maps the driver login reply. TalderoDriverLoginInfo holds the required login status plus driver,
 * contact and vehicle fields, most of them optional so absent keys leave null; nested extra info
 * objects carry licence and accessibility data for driver and vehicle, and a message-of-the-day
 * object says whether login is allowed. Yes/No and status texts are kept in private fields and
 * converted each time the public properties are read.
 */
using Newtonsoft.Json;
using Taldero.Common;
using Utilities;

namespace Communication.APIReturn
{

    public class TalderoDriverLoginDriverExtraInfo
    {
        [JsonProperty("license",Required=Required.Always)]
        public string license;


        [JsonProperty("license_type",Required=Required.Always)]
        private string _license_type;

        [JsonProperty("accessible",Required=Required.Always)]
        private string _accessible;

        
        /// <summary>
        /// Exact, case-sensitive match on "Yes", so "yes" reads as false; accessible is required,
        /// so _accessible is non-null after a successful parse.
        /// </summary>
        public bool isWheelchairAccessible
        {
            get
            {
                return this._accessible.Equals("Yes");
            }
        }

        /// <summary>
        /// Converted on each read with the FromString extension into the driver licence enum.
        /// </summary>
        public TalderoExtraDriverLicenseType licenseType
        {
            get
            {
                return this._license_type.FromString<TalderoExtraDriverLicenseType>();
            }
        }
    }

    /// <summary>
    /// Same JSON shape as the driver extra info, but license_type converts to the vehicle licence
    /// enum.
    /// </summary>
    public class TalderoDriverLoginVehicleExtraInfo
    {
        [JsonProperty("license",Required=Required.Always)]
        public string license;

        [JsonProperty("license_type",Required=Required.Always)]
        private string _license_type;

        [JsonProperty("accessible",Required=Required.Always)]
        private string _accessible;


        public bool isWheelchairAccessible
        {
            get
            {
                return this._accessible.Equals("Yes");
            }
        }

        public TalderoExtraVehicleLicenseType licenseType
        {
            get
            {
                return this._license_type.FromString<TalderoExtraVehicleLicenseType>();
            }
        }
    }

    public class TalderoDriverLoginMOTD
    {

        [JsonProperty("can_login",Required=Required.Always)]
        private string _status;

        [JsonIgnore]
        public bool canLogin
        {
            get
            {
                // can_login is required; only the exact text "Yes" allows login.
                return this._status.Equals("Yes");
            }
        }

        /// <summary>
        /// Optional; stays null when absent.
        /// </summary>
        [JsonProperty("message",Required=Required.Default)]
        public string message;
    }


    public class TalderoDriverLoginInfo
    {

        [JsonProperty("status",Required=Required.Always)]
        private string _status;

        [JsonIgnore]
        public TalderoCommLoginStatus status
        {
            get
            {
                // status is required and is converted to TalderoCommLoginStatus on every read.
                return this._status.FromString<TalderoCommLoginStatus>();
            }
        }

        /// <summary>
        /// Optional field. When it is absent, wasAliveOther is false.
        /// </summary>
        [JsonProperty("is_alive_other",Required=Required.Default)]
        private string _is_alive_other;

        [JsonIgnore]
        public bool wasAliveOther
        {
            get
            {
                // Calling Equals on the literal avoids a null dereference when the key was absent;
                // the match is case-sensitive.
                return "Yes".Equals(this._is_alive_other);
            }
        }

        /// <summary>
        /// Optional field. When it is absent, isVerified is false.
        /// </summary>
        [JsonProperty("verified",Required=Required.Default)]
        private string _verified;

        [JsonIgnore]
        public bool isVerified
        {
            get
            {
                return "Yes".Equals(this._verified);
            }
        }

        [JsonProperty("driver_image", Required = Required.Default)]
        public string driverImage;

        [JsonProperty("driver_location", Required = Required.Default)]
        public string driverLocationId;

        [JsonProperty("driver_id",Required=Required.Default)]
        public string driverId;

        [JsonProperty("first_name",Required=Required.Default)]
        public string driverName;

        /// <summary>
        /// Defaults to an empty string rather than null when last_name is absent; an explicit null
        /// still overwrites it.
        /// </summary>
        [JsonProperty("last_name", Required = Required.Default)]
        public string driverLastName = "";

        /// <summary>
        /// driver_extra, vehicle_extra and motd are optional, so code reading them must handle
        /// null.
        /// </summary>
        [JsonProperty("driver_extra",Required=Required.Default)]
        public TalderoDriverLoginDriverExtraInfo driverExtra;

        [JsonProperty("email", Required = Required.Default)]
        public string email;

        [JsonProperty("country_code", Required = Required.Default)]
        public string countryCode;

        [JsonProperty("phone_number", Required = Required.Default)]
        public string phoneNumber;

        [JsonProperty("sec_key", Required = Required.Default)]
        public string secKey;

        [JsonProperty("vehicle_image", Required = Required.Default)]
        public string vehicleImage;

        [JsonProperty("vehicle_number", Required = Required.Default)]
        public string vehicleNumber;
        
        [JsonProperty("vehicle_model", Required = Required.Default)]
        public string vehicleModel;
        
        [JsonProperty("vehicle_type_id", Required = Required.Default)]
        public string vehicleTypeId;

        [JsonProperty("vehicle_maker_id", Required = Required.Default)]
        public string vehicleMakerId;

        [JsonProperty("vehicle_model_id", Required = Required.Default)]
        public string vehicleModelId;

        [JsonProperty("vehicle_extra",Required=Required.Default)]
        public TalderoDriverLoginVehicleExtraInfo vehicleExtra;

        [JsonProperty("motd")]
        public TalderoDriverLoginMOTD MOTD;
    }
}
