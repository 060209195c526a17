/*
 * Looks up a Cambridge open-data record for a taxi driver or a yellow cab by license. Each method
 * builds a query URL with a $where filter and a $limit, adds a Basic Authorization header, and
 * hands the GET request to TalderoNetwork.doGetFromUrl. The two methods differ only in the
 * resource URL and the field they match.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Threading.Tasks;
using Utilities;

namespace Communication.OpenData.Cambridge
{
    public static class UrlHandler
    {
        /// <summary>
        /// Sent after "Basic " in the Authorization header of both lookups.
        /// </summary>
        private const string token = "YOUR_BASE64_CREDENTIALS";
        private static readonly string getTaxiDriverUrl = "https://data.cambridgema.gov/resource/g6c4-99hv.json?";
        private static readonly string getYellowCabUrl = "https://data.cambridgema.gov/resource/k575-azb7.json?";
        private const string baseUrl = "https://data.cambridgema.gov/resource/";

        public static async Task<object> GetTaxiDriverInfo(string license, Action<FailureReason> onFailure)
        {
            var requestHeaders = new Dictionary<string, string>()
            {
                {"Authorization", "Basic " + token}
            };

            // The license is upper-cased and trimmed, and each single quote is doubled so it stays
            // inside the quoted literal. For example, " ab'1" becomes AB''1. A null license throws
            // here.
            string where = string.Format("hackney_id_number='{0}'", license.ToUpper().Trim().Replace("'", "''"));
            // A $limit of 2 caps the reply at two rows.
            var getParams = new Dictionary<string, string>()
            {
                {"$where", where },
                { "$limit", "2" }
            };
            var requestUrl = getTaxiDriverUrl;
            foreach (var item in getParams)
            {
                // Each value is URL-encoded and followed by '&', so the finished URL ends with a
                // trailing '&'.
                requestUrl += string.Format("{0}={1}&", item.Key, WebUtility.UrlEncode(item.Value));
            }
            
            var request = (HttpWebRequest)WebRequest.Create(requestUrl);
            request.Method = "GET";
            foreach (var item in requestHeaders)
            {
                request.Headers[item.Key] = item.Value;
            }

            // The request, the raw parameters, onFailure and 10 go to the helper, and its result
            // is returned unchanged.
            return await TalderoNetwork.doGetFromUrl<object>(request, getParams, onFailure, 10).ConfigureAwait(false);
        }

        public static async Task<object> GetYellowCabInfo(string license, Action<FailureReason> onFailure)
        {
            var requestHeaders = new Dictionary<string, string>()
            {
                {"Authorization", "Basic " + token}
            };

            // This uses the same normalisation and quote doubling as the driver lookup, applied to
            // medallion_number.
            var where = string.Format("medallion_number='{0}'", license.ToUpper().Trim().Replace("'", "''"));
            var getParams = new Dictionary<string, string>()
            {
                {"$where", where },
                { "$limit", "2" }
            };
            var requestUrl = getYellowCabUrl;
            foreach (var item in getParams)
            {
                requestUrl += string.Format("{0}={1}&", item.Key, WebUtility.UrlEncode(item.Value));
            }

            var request = (HttpWebRequest)WebRequest.Create(requestUrl);
            request.Method = "GET";
            foreach (var item in requestHeaders)
            {
                request.Headers[item.Key] = item.Value;
            }

            return await TalderoNetwork.doGetFromUrl<object>(request, getParams, onFailure, 10).ConfigureAwait(false);
        }
    }
}
