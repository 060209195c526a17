/*
 * Turns a ride-ended JSON object into an id, a doorman flag, a payment method and fare info. The
 * nested payment_method and total values are turned back into JSON text and deserialized as flat
 * string dictionaries for their wrapper types.
 */
using System;
using System.Collections.Generic;
using Communication.APIReturn;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Utilities;

namespace Communication.PubSub
{
    public class TalderoRideEnded
    {
        public string rideId { get; private set; }
        public bool doorman { get; private set; }
        public TalderoPaymentOptionsInfo paymentMethod { get; private set; }
        public TalderoEndRideFareInfo fareInfo { get; private set; }

        public TalderoRideEnded(JObject json)
        {
            this.rideId = json["ride_id"].ToString();
            this.paymentMethod = new TalderoPaymentOptionsInfo(JsonConvert.DeserializeObject<Dictionary<string, string>>(json["payment_method"].ToString()));
            this.fareInfo = new TalderoEndRideFareInfo(JsonConvert.DeserializeObject<Dictionary<string, string>>(json["total"].ToString()));
            // Boolean.Parse accepts only "true" or "false" in any letter case, so "yes" or "1"
            // throws FormatException.
            this.doorman = System.Boolean.Parse(json["doorman"].ToString());
        }
    }
}
