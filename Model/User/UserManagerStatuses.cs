/*
 * Defines result codes for login, driver, vehicle, payment, dashboard, area and job on/off
 * operations. Many enums add second names assigned to existing members, so one numeric value can
 * be read under either set of names.
 */
using Communication.APIReturn;
using Model.User;
using Utilities;

namespace Model.User
{
    /// <summary>
    /// No member is set to zero explicitly, so default(LoginStatus) is appNotSupported, value 0;
    /// likewise the first member is the default of every enum here.
    /// </summary>
    public enum LoginStatus
    {
        /// <summary>
        /// unknown is pinned to -999, so it stays apart from the counted codes 0 to 7
        /// (appNotSupported through connectionError), and timeout has no alias.
        /// </summary>
        appNotSupported, notFound, logged, deleted, inactivated, timeout, internalError, connectionError, unknown = -999,
        /// <summary>
        /// Aliases share their target's value, e.g. Success and logged are both 2; when several
        /// names share a value, which name ToString returns is not defined, so compare values
        /// rather than names.
        /// </summary>
        Success = logged, NotSameApp = appNotSupported, InvalidUserNamePassword = notFound, UserDeleted = deleted, UserNotActive = inactivated, NetworkError = connectionError, Unknown = unknown, CommunicationError = internalError
    }

    /// <summary>
    /// Each status enum below counts from 0 in declaration order, so inserting or reordering
    /// members changes the numbers of those after them.
    /// </summary>
    public enum CheckDriverForPasswordRecoveryStatus
    {
        notFound, internalError, connectionError, timeout, unknown
    }

    public enum RegisterDriverStatus
    {
        /// <summary>
        /// internalError is 2 here, one higher than in the enums that start with a single notFound
        /// member.
        /// </summary>
        emailAlreadyInUse, phoneAlreadyInUse, internalError, connectionError, timeout, unknown
    }

    public enum GetDriverInfoStatus
    {
        notFound, internalError, connectionError, timeout, unknown
    }

    public enum GetVehicleInfoStatus
    {
        notFound, internalError, connectionError, timeout, unknown
    }

    public enum CheckInfoForNewDriverStatus
    {
        /// <summary>
        /// invalidNumber takes 2 and pushes internalError to 3, so these values do not line up with
        /// RegisterDriverStatus, where internalError is 2.
        /// </summary>
        emailAlreadyInUse, phoneAlreadyInUse, invalidNumber, internalError, connectionError, timeout, unknown,
        EmailAlreadInUse = emailAlreadyInUse, MobileAlreadInUse = phoneAlreadyInUse, DataWasInvalid = invalidNumber, CouldNotReachServers = connectionError, DeadServer = timeout, AbnormalReply = unknown, CouldNotUnderstandServers = internalError
    }

    public enum UpdateDriverPictureStatus
    {
        /// <summary>
        /// pictureTooBig at 1 shifts the transport codes up by one compared with
        /// GetDriverInfoStatus.
        /// </summary>
        notFound, pictureTooBig, internalError, connectionError, timeout, unknown
    }

    public enum UpdateDriverProfileStatus
    {
        invalidPassword, internalError, connectionError, timeout, unknown
    }

    public enum UpdateVehicleProfileStatus
    {
        internalError, connectionError, timeout, unknown,
        /// <summary>
        /// Invalid aliases internalError, which is 0 and so also the default value of this enum.
        /// </summary>
        Timeout = timeout, NetworkError = connectionError, Invalid = internalError, ProtocolError = unknown
    }

    public enum UpdateDriverPaymentInfoStatus
    {
        driverNotFound, internalError, connectionError, timeout, unknown,
        DriverNotFound = driverNotFound, CouldNotReachServers = connectionError, DeadServer = timeout, AbnormalReply = unknown, CouldNotUnderstandServers = internalError
    }

    public enum GetDriverPaymentInfoStatus
    {
        /// <summary>
        /// Success is counted after unknown, so it is 5, unlike LoginStatus where Success aliases
        /// logged.
        /// </summary>
        notFound, internalError, connectionError, timeout, unknown, Success
    }

    public enum UpdateDriverPasswordStatus
    {
        notFound, internalError, connectionError, timeout, unknown
    }

    public enum UpdateVehiclePictureStatus
    {
        notFound, pictureTooBig, internalError, connectionError, timeout, unknown
    }

    public enum UpdateDriverLocationStatus
    {
        rideNotFound, internalError, connectionError, timeout, unknown
    }

    public enum GetDashboardStatus
    {
        /// <summary>
        /// Success is counted, giving it the value 4.
        /// </summary>
        internalError, connectionError, timeout, unknown, Success,
        NetworkError = connectionError, Unknown = unknown, CommunicationError = internalError
    }

    public enum GetAreasAndCategoriesStatus
    {
        internalError, connectionError, timeout, unknown,
        CouldNotReachServers = connectionError, DeadServer = timeout, AbnormalReply = unknown, CouldNotUnderstandServers = internalError,
        /// <summary>
        /// Two alias sets map onto the same four values; CouldNotReachServers and NetworkError both
        /// equal connectionError, 1.
        /// </summary>
        NetworkError = connectionError, Timeout = timeout, ProtocolError = unknown, Invalid = internalError
    }

    public enum OnOffJobStatus
    {
        /// <summary>
        /// success is 5; appVersionNotSupported is 0 and therefore the default value.
        /// </summary>
        appVersionNotSupported, internalError, connectionError, timeout, unknown, success,
        /// <summary>
        /// Offline names timeout (3) and CommunicationError names unknown (4), not internalError as
        /// in LoginStatus and GetDashboardStatus.
        /// </summary>
        Offline = timeout, CannotConectToInternet = connectionError, CommunicationError = unknown, ServerError = internalError,
        failAppNotSupported = appVersionNotSupported, failNetworkError = connectionError, failTimeouted = timeout, failHTTPComm = unknown, failParsingResult = internalError,
        /// <summary>
        /// Deprecated, failAppNotSupported and appVersionNotSupported are all 0.
        /// </summary>
        Deprecated = appVersionNotSupported, ServerStopped = connectionError, Timeout = timeout, ProtocolError = unknown, Invalid = internalError
    }

    public enum GetDriverReviewStatus
    {
        notFound, internalError, connectionError, timeout, unknown
    }
}
