/*
 * Extra enums in which alias members share a primary member's numeric value and repeat its
 * description text, so parsing an alias name yields the same value as the primary.
 */
using static Utilities.EnumExtension;

namespace Taldero.Common 
{
	/// <summary>
	/// Metered is 0 here but 1 in Common.FareType, so values cannot be cast between the two enums.
	/// Standard, regular and Meter are all 0.
	/// </summary>
	public enum TalderoFareType
	{
		[DescriptionAttribute(String = "metered")]
		Metered = 0,

		[DescriptionAttribute(String = "fixed")]
		Fixed = 1,

		[DescriptionAttribute(String = "metered")]
		Standard = Metered,

		[DescriptionAttribute(String = "metered")]
		regular = Metered,

		[DescriptionAttribute(String = "metered")]
		Meter = Metered,
	}
	public enum TalderoExtraDriverLicenseType
	{
		[DescriptionAttribute(String = "NYC Taxi Driver")]
		NYCTaxiDriver = 100,

		[DescriptionAttribute(String = "NYC For Hire Driver")]
		NYCForHireDriver = 200,

		[DescriptionAttribute(String = "NYC Taxi Driver")]
		taxi = NYCTaxiDriver,

		[DescriptionAttribute(String = "NYC For Hire Driver")]
		FHV = NYCForHireDriver,

		/// <summary>
		/// Invalid is 0, which makes it the default value, and it has no description.
		/// </summary>
		Invalid = 0,
	}

	public enum TalderoExtraVehicleLicenseType
	{
		[DescriptionAttribute(String = "NYC Yellow Taxi")]
		NYCYellowCab = 100,

		[DescriptionAttribute(String = "NYC Green Taxi")]
		NYCGreenCab = 200,

		[DescriptionAttribute(String = "NYC Yellow Taxi")]
		taxi = NYCYellowCab,

		[DescriptionAttribute(String = "NYC Yellow Taxi")]
		YellowMedallion = NYCYellowCab,

		[DescriptionAttribute(String = "NYC Green Taxi")]
		GreenMedallion = NYCGreenCab,

		Invalid = 0,
	}
}
