/*
 * Lists trip-started request outcomes. noTripOnRideMerchant is 0 and so the default, and each
 * alias on the last line matches one base value.
 */
namespace Model.Ride
{
    public enum TripStartedRequestStatus
    {
        noTripOnRideMerchant,
        internalError,
        connectionError,
        timeout,
        unknown,
        RideNotStarted = noTripOnRideMerchant, CommunicationError = connectionError, ServerFailure = internalError, ServerTimedOut = timeout, Unknown = unknown
    }
}
