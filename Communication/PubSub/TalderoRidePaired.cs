/*
 * Wraps a ride-paired JSON message and keeps only its ride_id value as text.
 */
using Newtonsoft.Json.Linq;

namespace Communication.PubSub
{
    public class TalderoRidePaired
    {
        public string rideId { get; private set; }

        public TalderoRidePaired(JObject json)
        {
            this.rideId = json["ride_id"].ToString();
        }
    }
}
