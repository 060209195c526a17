/*
 * Defines status, availability, connection, response-code and payment-option values, several of
 * which add alias names for an existing number so differently spelled names map to one value.
 */
using System;
using static Utilities.EnumExtension;

namespace Communication.APIReturn
{
    public enum TalderoCommLoginStatus
    {
        [Description(String = "not found")]notFound = 0,
        [Description(String = "logged")]logged = 1,
        [Description(String = "deleted")]deleted = 2,
        [Description(String = "inactivated")]inactivated = 3,
        /// <summary>
        /// Given -999 so it stays apart from the numbered states 0 to 3; it is the only member
        /// flagged IsDefault.
        /// </summary>
        [Description(String = "unknown", IsDefault = true)]unknown = -999,
        /// <summary>
        /// Logged and success alias logged, so all three equal 1 and cannot be told apart once
        /// stored.
        /// </summary>
        [Description(String = "logged")]Logged = logged,
        [Description(String = "logged")]success = logged,
    }

    public enum TalderoDriverAvailability
    {
        OnJob   = 0,
        OffJob  = 1,
        Yes     = OnJob,
        No      = OffJob,
        onJob   = OnJob,
        offJob  = OffJob,
    }

    public enum TalderoDriverStatus
    {
        Available   = 0,
        Unavailable = 1,
    }

    public enum TalderoConnectionType
    {
        PSTN,
        VoIP,
        Unknown,
        Phone = PSTN, CallableNumber = PSTN, VoiceCall = VoIP
    };

	public enum ResponseCode
	{
		UnexpectedState = 201,
		ApplicationVersionNotSupported = 202,
		Notfound = 300,
		CannotDelete = 301,
		CannotUpdate = 302,
		AlreadyExist = 303,
		NoService = 400,
		NotAllowedToHail = 401,
		CannotAccept = 402,
		ExternalSystemNotInTrip = 500,
		ExternalSystemAlreadyPaired = 501,
		MissingParameter = 800,
		ParameterValueOutOfRangeOrInvalid = 801,
		NotSupported = 998,
		InternalError = 999,
		notFound = Notfound,
		invalidParameter = ParameterValueOutOfRangeOrInvalid,
		internalError = InternalError,
		appNotSupported = ApplicationVersionNotSupported,
		appVersionNotSupported = ApplicationVersionNotSupported,
		alreadyInUse = AlreadyExist,
		Missing_arguments = MissingParameter,
		Driver_already_paired = CannotAccept,
		Ride_merchant_not_found = ExternalSystemNotInTrip,
		/// <summary>
		/// From here the codes are new numbers, 403 to 407, not aliases of earlier members.
		/// </summary>
		Ride_is_canceled = 403,
		phone_number_maximum_error_point = 404,
		Server_error_toll = 405,
		ride_status_change = 406,
		toll_location_not_found = 407
	}

    public enum TalderoPaymentOptionType
    {
        [Description(String = "0")] creditCard = 0,
        /// <summary>
        /// card aliases creditCard: both are 0 and carry the same description.
        /// </summary>
        [Description(String = "0")] card = creditCard,
    };
}
