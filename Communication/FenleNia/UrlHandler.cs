/*
 * Implements a simulated ride merchant that approves every check: each one calls its success
 * callback at once, on the caller's thread, and neither failure callback is ever invoked.
 */
using System;
using Taldero.Common;

namespace Communication.FenleNia
{
    public class UrlHandler : IRideMerchant
    {
        public bool IsSimulated
        {
            get { return true; }
        }

        public string MerchantName
        {
            get { return "taldero_sim"; }
        }

        public void CheckDriverAndMedallion(string driverId, string medallion, Action success, Action<RideMerchantFailureReason> failure)
        {
            success();
        }

        public void CheckMedallionAvailability(string medallion, Action<bool> success, Action<RideMerchantFailureReason> failure)
        {
            // Any medallion, including a null or empty one, is reported as available.
            success(true);
        }
    }
}
