/*
 * Lists trip-ended request outcomes. Each alias shares one of the four base values, and
 * internalError is the default.
 */
namespace Model.Ride
{
   public enum TripEndedRequestStatus
    {
        internalError,
        connectionError,
        timeout,
        unknown,
        connectionErrorDNS = connectionError, connectionErrorTimeout = timeout, generalError = unknown, notParsable = internalError
    }
}
