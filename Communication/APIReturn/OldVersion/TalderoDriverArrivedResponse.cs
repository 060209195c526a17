using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Communication.APIReturn.OldVersion
{
    public class TalderoDriverArrivedResponse : ITalderoResponse
    {
	    /// <summary>
       /// This variable is immutable.
	    /// this variable will be set by the constructor to true if json["status"] == "1"
	    /// </summary>
	    public bool success { get; private set; }
	
	    private string rideView { get; set; }
	    private string response { get; set; }
	
	    [JsonConstructor]
	    private TalderoDriverArrivedResponse()
	    { }

        public TalderoDriverArrivedResponse(Dictionary<string, object> json)
        {
	         // Throws when "status" is missing, and also when it is not a string, because the "as"
	         // cast then yields null.
	         success = (json["status"] as string).Equals("1");
	
	         // These two go to private properties, so code outside this class cannot read them.
	         rideView = json["ride_view"] as string;
	         response = json["response"] as string;
        }
    }
}
