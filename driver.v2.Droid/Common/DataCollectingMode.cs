namespace driver.v2.Droid.Common
{
    /// <summary>
    /// Why payout details are asked for: a signed-in driver who lacks them, or a new driver
    /// registering.
    /// </summary>
    public enum DataCollectingMode
    {
        Login,
        Register
    }
}
