namespace Model.Ride
{
    /// <summary>
    /// Failure outcomes only; no member reports success, and alreadyAccepted is the default value
    /// 0.
    /// </summary>
    public enum AcceptRideRequestStatus
    {
        alreadyAccepted,
        internalError,
        connectionError,
        timeout,
        unknown
    }
}
