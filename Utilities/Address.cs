/*
 * Turns a place into display strings and coordinates, either from one address string and a point
 * or from a geocoding JSON result, reading its formatted_address, address_components and
 * geometry.location.
 */
using Newtonsoft.Json.Linq;

namespace Utilities
{
    public class Address
    {

        /// <summary>
        /// All three text fields get the same string.
        /// </summary>
        public Address(string address, double latitude, double longitude)
        {
            this.locationAddress = address;
            this.locationName = address;
            this.streetAddress = address;
            this.latitude = latitude;
            this.longitude = longitude;
        }

        /// <summary>
        /// Throws if formatted_address, address_components, a component's types, a matched
        /// component's short_name or geometry.location is missing.
        /// </summary>
        public Address(JObject json)
        {
            this.json = json;
            this.locationAddress = json["formatted_address"].ToString();
            string streetNumber = null;
            string route = null;
            // A later component of the same type overwrites an earlier one.
            foreach (JObject component in json["address_components"] as JArray) {
                foreach (JToken type in component["types"] as JArray) {
                    string typeStr = (string) type;
                    if (typeStr == "street_number") {
                        streetNumber = component["short_name"].ToString();
                    } else if (typeStr == "route") {
                        route = component["short_name"].ToString();
                    }
                }
            }
            // Both parts must be found, e.g. 12 and Main St give "12 Main St"; otherwise
            // streetAddress and so locationName stay null.
            if (streetNumber != null && route != null) {
                this.streetAddress = streetNumber + " " + route;
            }
            this.locationName = this.streetAddress;

            latitude = double.Parse(json["geometry"]["location"]["lat"].ToString());
            longitude = double.Parse(json["geometry"]["location"]["lng"].ToString());
        }

        public string locationName;
        public string locationAddress;
        public string streetAddress;
        public double latitude;
        public double longitude;

        private JObject json;
    }
}
