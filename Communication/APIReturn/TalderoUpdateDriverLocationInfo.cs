/*
 * Reads the reply to a driver location update into a verified flag and a driver status, converting
 * the required Yes/No and Available/Unavailable texts during deserialization through public string
 * properties.
 */
using System;
using Newtonsoft.Json;

namespace Communication.APIReturn
{
   

    public class TalderoUpdateDriverLocationInfo 
    {

        [JsonProperty("verified",Required=Required.Always)]
       
        public string _verified
        {
            get
            {
                return this.verified ? "Yes" : "No";
            }
            set
            {
                // Only "Yes" and "No" are accepted, case-sensitive; anything else, including null,
                // throws NotSupportedException and aborts deserialization.
                if (value == "Yes") this.verified = true;

                else if
                   (value == "No") this.verified = false;

                else
                    throw new NotSupportedException(string.Format("Unexpected value ({0}) for verified", value));
            }
        }

        [JsonIgnore]
        public bool verified;

         [JsonProperty("driver_status",Required=Required.Always)]

         public string _driver_status
        {
            get
            {
                // The getter writes "Available" only for the Available status and "Unavailable"
                // for every other TalderoDriverStatus value.
                return this.driverStatus == TalderoDriverStatus.Available ? "Available" : "Unavailable";
            }
            set
            {
                if (value == "Available") this.driverStatus = TalderoDriverStatus.Available;

                else if
                   (value == "Unavailable") this.driverStatus = TalderoDriverStatus.Unavailable;

                else
                    throw new NotSupportedException(string.Format("Unexpected value ({0}) for driver_status", value));
            }
        }

         [JsonIgnore]
         public TalderoDriverStatus driverStatus;
    }
}
