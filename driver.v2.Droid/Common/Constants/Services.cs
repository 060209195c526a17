namespace driver.v2.Droid.Common.Constants
{
    /// <summary>
    /// Intent actions of the StayAliveService.
    /// </summary>
    public static class Services
    {
        public const string StartStayAliveIntentAction = "driver.v2.Droid.action.START_STAY_ALIVE";
        public const string StopStayAliveIntentAction = "driver.v2.Droid.action.STOP_STAY_ALIVE";
    }
}
