/*
 * Generic envelope for API replies: status, response text and response code are required, and the
 * payload of type T is read from the optional data key.
 */
using Newtonsoft.Json;

namespace Communication.APIReturn
{

    public sealed class TalderoCommReturn<T>
    {
        [JsonProperty("status",Required=Required.Always)]
        private string _status;

        [JsonProperty("response",Required=Required.Always)]
        public string response; 

        [JsonProperty("response_code",Required=Required.Always)]
        private string _response_code;

        [JsonIgnore]
        public bool success
        {
            get
            {
                // Exact match on "1"; any other status text reads as failure.
                return this._status.Equals("1");
            }
        }

        [JsonIgnore]
        public ResponseCode responseCode
        {
            get
            {
                // Throws FormatException for a non-numeric code; a number with no matching
                // ResponseCode member is still cast without error.
                return (ResponseCode)int.Parse(this._response_code);
            }
        }

        [JsonProperty("data",Required=Required.Default)]
        public T data;

    }
}
