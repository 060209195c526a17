/*
 * Builds a notification from a JSON object by copying three string values; the image value is kept
 * private and never exposed.
 */
using Newtonsoft.Json.Linq;

namespace Communication.PubSub
{
    public class TalderoNotification
    {
        public string notificationTitle { get; private set; }
        public string notificationText { get; private set; }

        string notificationImage { get; set; }

        public TalderoNotification(JObject json)
        {
            // A missing key makes the indexer return null, so ToString throws.
            this.notificationTitle = json["key1"].ToString();
            this.notificationText = json["key2"].ToString();
            this.notificationImage = json["key3"].ToString();
        }
    }
}
