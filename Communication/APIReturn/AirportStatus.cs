/*
 * Holds one airport record read from JSON by Newtonsoft; position, radius and status are typed
 * numbers, while moving_speed and updated_at stay as the raw text sent.
 */
using Newtonsoft.Json;

namespace Communication.APIReturn
{
    public class AirportStatus
    {
        [JsonProperty("id")]
        public string id;

        [JsonProperty("name")]
        public string name;

        [JsonProperty("status")]
        public int status;

        [JsonProperty("moving_speed")]
        public string moving_speed;

        [JsonProperty("lat")]
        public double lat;

        [JsonProperty("lng")]
        public double lng;

        [JsonProperty("radius")]
        public int radius;

        [JsonProperty("updated_at")]
        public string updated_at;
    }
}
