/*
 * Holds the latest bearing: NewRawBearing stores the value in both properties and returns it
 * unchanged.
 */
namespace Taldero.Common
{
	public class BearingFilter
	{
		const float Alpha = 0.1f;

		public float Bearing { get; private set; }
		public float LastRawBearing { get; private set; }

		public float NewRawBearing(float rawBearing)
		{
			LastRawBearing = rawBearing;

			Bearing = rawBearing;

			return Bearing;
		}
	}
}
