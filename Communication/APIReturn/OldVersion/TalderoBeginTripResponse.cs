using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Communication.APIReturn.OldVersion
{
    public class TalderoBeginTripResponse : ITalderoResponse
    {
         /// <summary>
	    /// This variable is immutable.
         /// this variable will be set by the constructor to true if json["status"] == "1"
	    /// </summary>
        public bool success { get; private set; }
	
        public string rideView { get; private set; }
	    public string response { get; private set; }

        public TalderoBeginTripResponse(Dictionary<string, object> json)
        {
	         // Only the string "1" counts as success; a numeric 1 makes the cast null and the call
	         // throws.
	         success = (json["status"] as string).Equals("1");
	
	         rideView = json["ride_view"] as string;
	         response = json["response"] as string;
        }
    }
}
