/*
 * Ride-merchant contract whose checks report through callbacks: a success action, or a failure
 * action carrying a RideMerchantFailureReason. In that reason enum NoError is explicitly zero, so
 * it is also the default value.
 */
using System;

namespace Taldero.Common
{
	public interface IRideMerchant
	{
		bool IsSimulated { get; }
		string MerchantName { get; }

		void CheckDriverAndMedallion(string driverId, string medallion, Action success, Action<RideMerchantFailureReason> failure);
		void CheckMedallionAvailability(string medallion, Action<bool> success, Action<RideMerchantFailureReason> failure);
	}

	public enum RideMerchantFailureReason
	{
		NoError = 0,
		DriverOrMedallionNotFound,
		InternalError,
		ConnectionError,
		BadRequest,
		Unauthorized,
		NotFound,
		Timeout,
		Unknown
	}
}
