/*
 * Static holder for a platform-supplied IDeviceService; instance stays null until something
 * assigns it.
 */
namespace Taldero.Common
{
	public interface IDeviceService
	{
		string RuntimePlatform { get; }
	}

	public static class DeviceService
	{
		public static IDeviceService instance { get; set; }
	}
}
