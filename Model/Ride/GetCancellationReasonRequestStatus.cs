/*
 * Lists cancellation-reason fetch outcomes in the same layout as the cancel-trip enum.
 * BAD_DATA_RECIEVED is the only unaliased value, at 4.
 */
namespace Model.Ride
{
    public enum GetCancellationReasonRequestStatus
    {
        internalError,
        connectionError,
        timeout,
        unknown,
        BAD_DATA_RECIEVED,
        SERVER_ERROR = internalError, COULD_NOT_REACH_SERVER = connectionError, UNAUTHORIZED = unknown
    }
}
