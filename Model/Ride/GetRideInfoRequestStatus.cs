namespace Model.Ride
{
    /// <summary>
    /// internalError is value 0 and so the default.
    /// </summary>
    public enum GetRideInfoRequestStatus
    {
        internalError,
        connectionError,
        timeout,
        unknown,
        Success,
        NetworkError = connectionError, Unknown = unknown, CommunicationError = internalError
    }
}
