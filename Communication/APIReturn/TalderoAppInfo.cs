/*
 * Reads the XMPP host URL and host name; Newtonsoft throws during deserialization if either key is
 * missing.
 */
using Newtonsoft.Json;

namespace Communication.APIReturn
{
    public class TalderoAppInfo
    {
        [JsonProperty("xmpp_host_url",Required=Required.Always)]
        public string XmppHostUrl;

        [JsonProperty("xmpp_host_name",Required=Required.Always)]
        public string XmppHostName;
    }
}
