namespace Communication.OpenData.NYC
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Utilities;

    /// <summary>
    /// This class handles url calls to the NYC Portal.
    /// </summary>
    public static class UrlHandler
    {
        /// <summary>
        /// The token used to access the API
        /// </summary>
        private const string token = "YOUR_APP_TOKEN";

        /// <summary>
        /// Http url for searching taxi driver 
        /// </summary>
        private static readonly string getTaxiDriverUrl = "https://data.cityofnewyork.us/resource/jb3k-j3gp.json?";

        /// <summary>
        /// Http url for searching fhv driver 
        /// </summary>
        private static readonly string getFHVDriverUrl = "https://data.cityofnewyork.us/resource/p8xb-39i5.json?";

        /// <summary>
        /// Http url for searching yellow cab
        /// </summary>
        private static readonly string getYellowCabUrl = "https://data.cityofnewyork.us/resource/rhe8-mgbb.json?";

        /// <summary>
        /// Http url for searching green cab
        /// </summary>
        private static readonly string getGreenCabUrl = "https://data.cityofnewyork.us/resource/8wbx-tsch.json?";

        /// <summary>
        /// The base url format
        /// </summary>
        private const string baseUrl = "https://data.cityofnewyork.us/resource/";

        /// <summary>
        /// Method to Get Taxi Driver info
        /// </summary>
        /// <param name="license">the license to search for</param>
        /// <param name="onFailure">the action to take when failure is encountered</param>
        /// <returns>a json string</returns>
        public static async Task<object> GetTaxiDriverInfo(string license, Action<FailureReason> onFailure)
        {
            // $where example: https://data.cityofnewyork.us/resource/jb3k-j3gp.json?$where=license_number='5E37'

            var expression = String.Format("license_number='{0}'", license.ToUpper().Replace("'", "''"));
            // $limit is 2 so that a licence with a second row is still visible to the caller. No
            // $order is sent here, so which two rows come back and in what order is left to the
            // portal. The licence is upper-cased but not trimmed, unlike the cab lookups.
            var properties = new Dictionary<string, string>()
            {
                { "$where", expression },
                { "$limit", "2" },
                { "$$app_token", UrlHandler.token }
            };

            // Failures go to onFailure rather than being thrown. ConfigureAwait(false) resumes
            // without the caller's context.
            return await TalderoNetwork.doGetFromUrl<Object>(
                UrlHandler.getTaxiDriverUrl,
                properties,
                onFailure,
                10).ConfigureAwait(false);
        }

        /// <summary>
        /// Method to Get FHV Driver info
        /// </summary>
        /// <param name="license">the license to search for</param>
        /// <param name="onFailure">the action to take when failure is encountered</param>
        /// <returns>an object containing the results</returns>
        public static async Task<object> GetFHVDriverInfo(string license, Action<FailureReason> onFailure)
        {
            // Single quotes are doubled so that a licence such as O'NEIL stays one literal:
            // license_number='O''NEIL'.
            var expression = String.Format("license_number='{0}'", license.ToUpper().Replace("'", "''"));
            var properties = new Dictionary<string, string>()
            {
                { "$where", expression },
                { "$limit", "2" },
                { "$$app_token", UrlHandler.token }
            };

            return await TalderoNetwork.doGetFromUrl<Object>(
                UrlHandler.getFHVDriverUrl,
                properties,
                onFailure,
                10).ConfigureAwait(false);
        }

        /// <summary>
        /// Method to Get Yellow Cab info
        /// </summary>
        /// <param name="license">the license to search for</param>
        /// <param name="onFailure">the action to take when failure is encountered</param>
        /// <returns></returns>
        public static async Task<object> GetYellowCabInfo(string license, Action<FailureReason> onFailure)
        {
            // must order by last_updated_date desc
            // license may have 2 entries with one being inactive

            var properties = new Dictionary<string, string>() { };

            // Cab records are queried by building the query string by hand rather than through the
            // properties map. That is why the dictionary is left empty. Each double quote in the
            // licence is doubled so it stays inside the quoted value. Trim drops stray spaces, so
            // " 5e37 " is sent as 5E37. Sorting by last_updated_date DESC puts the newest row
            // first when a licence has an inactive duplicate.
            return await TalderoNetwork.doGetFromUrl<Object>(
                UrlHandler.getYellowCabUrl + "$where=license_number=\"" + license.ToUpper().Trim().Replace("\"", "\"\"") + "\"&$order=`last_updated_date`+DESC&$limit=2&$$app_token=" + UrlHandler.token,
                properties,
                onFailure,
                10).ConfigureAwait(false);
        }

        /// <summary>
        /// Method to Get Green Cab Info
        /// </summary>
        /// <param name="license">the license to search for</param>
        /// <param name="onFailure">the action to take when failure is encountered</param>
        /// <returns></returns>
        public static async Task<object> GetGreenCabInfo(string license, Action<FailureReason> onFailure)
        {
            // Left empty because every parameter is already embedded in the URL below.
            var properties = new Dictionary<string, string>() { };

            // Green cabs follow the same pattern as yellow cabs, but the columns differ: the
            // filter is on permit_license_number and the sort is on last_date_updated. Renaming
            // either column breaks only this query.
            return await TalderoNetwork.doGetFromUrl<Object>(
                UrlHandler.getGreenCabUrl + "$where=permit_license_number=\"" + license.ToUpper().Trim().Replace("\"", "\"\"") + "\"&$order=`last_date_updated`+DESC&$limit=2&$$app_token=" + UrlHandler.token,
                properties,
                onFailure,
                10).ConfigureAwait(false);
        }
    }
}
