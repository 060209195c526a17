namespace Model.Ride
{
    /// <summary>
    /// internalError is value 0 and so the default.
    /// </summary>
    public enum RidePaidInCashStatus
    {
        internalError,
        connectionError,
        timeout,
        unknown,
        Success,
        NetworkError = connectionError, Unknown = unknown, CommunicationError = internalError,
        connectionErrorDNS = connectionError, connectionErrorTimeout = timeout, generalError = unknown, notParsable = internalError
    }
}
