/*
 * Lists ride-list fetch outcomes: four failure values and no success member.
 */
namespace Model.Ride
{
    public enum GetRideListRequestStatus
    {
        internalError,
        connectionError,
        timeout,
        unknown
    }
}
