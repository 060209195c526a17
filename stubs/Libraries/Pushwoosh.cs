// Stand-in for Pushwoosh in-app messaging (Pushwoosh.InApp): the one instance and the user id in-app
// messages are addressed to.
namespace Pushwoosh.InApp
{
	public class PushwooshInApp
	{
		public static PushwooshInApp Instance { get; } = new PushwooshInApp();
		public string UserId { get; set; }
	}
}
