/*
 * Gives each driver its own user manager, ride manager and bearing filter, created along with the
 * object.
 */
using Taldero.Common;
using Communication.PubSub;
using Model.User;
using Model.Ride;

namespace driver.v2
{
	public sealed class Driver
	{
		/// <summary>
		/// Getter-only, so callers cannot replace these instances.
		/// </summary>
		public UserManager userManager { get; } = new UserManager ();
		public RideManager rideManager { get; } = new RideManager ();
		public BearingFilter bearingFilter { get; } = new BearingFilter ();

		private TalderoPubNub talderoPubNub = new TalderoPubNub ();
	}
}
