namespace Model.Ride
{
    /// <summary>
    /// rideIsCanceled is value 0, the default of an unset status.
    /// </summary>
    public enum DriverArrivedRequestStatus
    {
        rideIsCanceled,
        internalError,
        connectionError,
        timeout,
        unknown
    }
}
