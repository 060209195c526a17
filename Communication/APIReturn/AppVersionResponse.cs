/*
 * Carries the single update flag from an app version check response.
 */
using Newtonsoft.Json;

namespace Communication.APIReturn
{
    public class AppVersionResponse
    {
        [JsonProperty("update")]
        public bool Update;
    }
}
