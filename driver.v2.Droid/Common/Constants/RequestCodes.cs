namespace driver.v2.Droid.Common.Constants
{
    public static class RequestCodes
    {
        /// <summary>
        /// The profile-picture and payout screens opened at login for an unverified driver. Not
        /// 10101, which the overlay permission screen uses.
        /// </summary>
        public const int CollectMissedUserInfo = 2001;
    }
}
