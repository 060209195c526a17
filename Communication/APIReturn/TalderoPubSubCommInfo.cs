/*
 * Reads the messaging_status of the pub/sub service; isAvailable is true only for the exact
 * lowercase text "available".
 */
using Newtonsoft.Json;

namespace Communication.APIReturn
{
    public class TalderoPubSubCommInfo
    {
        [JsonProperty("messaging_status",Required=Required.Always)]
        private string _status;

        [JsonIgnore]
        public bool isAvailable
        {
            get
            {
                return this._status.Equals("available");
            }
        }
    }
}
