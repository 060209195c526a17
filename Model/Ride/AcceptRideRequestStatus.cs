/*
 * Lists the possible outcomes of accepting a ride request. The aliases reuse the six underlying
 * values, so aliased names compare equal.
 */
namespace Model.Ride
{
    /// <summary>
    /// alreadyAccepted is the default value 0.
    /// </summary>
    public enum AcceptRideRequestStatus
    {
        alreadyAccepted,
        internalError,
        connectionError,
        timeout,
        unknown,
        success,
        /// <summary>
        /// Each alias equals an earlier member. For example, NoResponseFromSimulator is 1 like
        /// internalError, so a switch cannot list both as cases.
        /// </summary>
        CouldNotAccept = alreadyAccepted, CouldNotReachServer = connectionError, CouldNotSendRequest = timeout, CouldNotReachSimulator = unknown, NoResponseFromSimulator = internalError,
        failWrongRideId = alreadyAccepted, failNetworkError = connectionError, failTimeouted = timeout, failHTTPComm = unknown, failParsingResult = internalError
    }
}
