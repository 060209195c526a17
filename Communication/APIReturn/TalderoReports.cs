/*
 * Plain Json.NET data shapes for report and event feeds. ReportsResponse carries TalderoReports
 * entries plus news strings, EventsResponse carries TalderoEvents, and each field is filled from
 * the key in its JsonProperty attribute.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Communication.APIReturn
{
    public class TalderoReports{
        [JsonProperty("id")]
        public string id;
        [JsonProperty("street_name")]
        public string street_name;
        [JsonProperty("type")]
        public int type;
        [JsonProperty("lat")]
        public double lat;
        [JsonProperty("lng")]
        public double lng;
        [JsonProperty("created_at")]
        public string created_at;
    };

    public class EventsResponse
    {
        [JsonProperty("events")]
        public List<TalderoEvents> events;
    };

    public class ReportsResponse
    {
        [JsonProperty("reports")]
        public List<TalderoReports> reports;

        [JsonProperty("news")]
        public List<String> news;
    };


    public class TalderoEvents
    {
        [JsonProperty("id")]
        public string Id;
        [JsonProperty("name")]
        public string Name;
        /// <summary>
        /// Json.NET turns the from string into a DateTime while deserializing; a value it cannot
        /// read as a date makes deserialization throw.
        /// </summary>
        [JsonProperty("from")]
        public DateTime From;
    };
}
