/*
 * Lists driver-arrived request outcomes. rideIsCanceled is 0 and so the default, and each alias on
 * the last line repeats a base value.
 */
namespace Model.Ride
{
    public enum DriverArrivedRequestStatus
    {
        rideIsCanceled,
        internalError,
        connectionError,
        timeout,
        unknown,
        RideCanceled = rideIsCanceled, CommunicationError = connectionError, ServerFailure = internalError, ServerTimedOut = timeout, Unknown = unknown
    }
}
