namespace driver.v2.Droid
{
    /// <summary>
    /// Holds the one Driver of the process. A second Driver would subscribe to the notification
    /// center twice and open a second PubSub client, so every screen reaches this one.
    /// </summary>
    public static class Singleton
    {
        public static readonly driver.v2.Driver driver = new driver.v2.Driver();

        /// <summary>
        /// Set while OnlineActivity has left the StayAliveService running in the background.
        /// </summary>
        public static bool StayAliveServiceRunning { get; set; }
    }
}
