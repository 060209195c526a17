using System;
using System.Net;
using System.Threading;
using Driver.Tests.Server;
using Microsoft.Extensions.DependencyInjection;
using TalderoServer;
using Xunit;

namespace Driver.Tests.Screens
{
	/// <summary>
	/// Issue 12: calling the passenger and incoming calls on a ride (job 23). The phone signs in as calls@taldero.test
	/// (d1201, which only these tests use) and goes online at Yankee Stadium, far from the other tests' pickups; the
	/// rider u2001 asks for a ride there, so the request reaches this driver. With `telephony off` the device has no
	/// phone line, so it signs in as VoIP-only and the server answers the call button with the rider's VoIP id.
	/// Every test ends by cancelling its ride and putting the driver offline on the server.
	/// </summary>
	[Collection("Server")]
	public class CallScreenTests
	{
		const string Me = "d1201";
		readonly ServerFixture fixture;

		public CallScreenTests(ServerFixture fixture)
		{
			this.fixture = fixture;
		}

		bool Listening()
		{
			var store = fixture.Server.Services.GetRequiredService<Store>();
			lock (store.Sync)
				return Store.Str(store.DriverById(Me), "availability") == "Yes" && Store.Str(store.DriverById(Me), "messaging") == "available";
		}

		/// <summary>Signs in as d1201, goes online, takes a ride at Yankee Stadium (TripStartedActivity), and runs the job on it;
		/// onTrip: arrives and starts the trip first (OnTripActivity).</summary>
		void OnARide(bool voip, bool onTrip, Action<Phone> job)
		{
			string ride = null;
			try
			{
				using (var phone = new Phone(fixture.Origin))
				{
					phone.WaitFor("activity: InitialAuthenticationActivity");
					if (voip)
						phone.Do("telephony off");
					phone.LogIn("calls@taldero.test", "Call#1201");
					phone.WaitFor("activity: OfflineActivity");
					phone.Do("location 40.8296 -73.9262");
					phone.Do("tap goOnlineBtn");
					phone.WaitFor("\"5J21 (Yellow)\"");
					phone.Do("tap btnConfirmMedallion");
					phone.WaitFor("activity: OnlineActivity");

					var form = new[] { ("rider_id", "u2001"), ("pickup_address", "Yankee Stadium, Bronx"), ("pickup_lat", "40.8270"), ("pickup_lon", "-73.9230"),
						("drop_address", "Fordham University, Bronx"), ("drop_lat", "40.8610"), ("drop_lon", "-73.8860") };
					// Posted once the app listens on its channel: a driver left online by another test gets it before.
					var end = DateTime.UtcNow.AddSeconds(10);
					while (!Listening())
					{
						Assert.True(DateTime.UtcNow < end, "d1201 does not listen for ride requests");
						Thread.Sleep(200);
					}
					var (status, body) = fixture.Post("/sim/ride_request", form);
					Assert.True(status == HttpStatusCode.OK, "ride request: " + status + " " + body);
					ride = body.GetProperty("ride_id").GetString();
					Assert.Equal(Me, body.GetProperty("driver_id").GetString());
					phone.WaitFor("activity: AcceptPassengerRequestActivity");
					phone.Do("tap acceptButton");
					phone.WaitFor("activity: TripStartedActivity");
					if (onTrip)
					{
						phone.Do("slide arrived_start_btn");
						phone.WaitFor("\"START TRIP\"");
						phone.Do("slide arrived_start_btn");
						phone.WaitFor("activity: OnTripActivity");
					}
					job(phone);
				}
			}
			finally
			{
				if (ride != null)
					fixture.Post("/sim/rider_cancel", ("ride_id", ride));
				fixture.Post("/api/v1/driver/update_availability", ("user_id", Me), ("availability", "No"));
			}
		}

		/// <summary>Taps CALL and waits for the confirmation with the number or VoIP id the server gave.</summary>
		static void Call(Phone phone, string callId)
		{
			phone.Do("tap call_btn");
			phone.WaitFor("CALL PASSENGER?\n\n" + callId + " [YES] [Cancel]");
		}

		[Fact]
		public void CallingFromAPhoneDialsTheRidersNumber()
		{
			OnARide(false, false, phone =>
			{
				Call(phone, "+12125550201");
				phone.Do("alert YES");
				Assert.Contains("intent: android.intent.action.CALL tel:+12125550201", phone.WaitFor("activity: external android.intent.action.CALL"));
				phone.Do("back");
				Assert.DoesNotContain("dialog:", phone.WaitFor("activity: TripStartedActivity"));
			});
		}

		[Fact]
		public void AVoIPCallIsAnsweredAndTheNextScreenGoesBackToItUntilHungUp()
		{
			OnARide(true, false, phone =>
			{
				Call(phone, "rider-u2001");
				phone.Do("alert YES");
				Assert.Contains("view callerName TextView \"Gracie\"", phone.WaitFor("activity: CallScreenActivity"));
				phone.WaitFor("view callState TextView \"Ringing\"");
				phone.WaitFor("view callState TextView \"Established\"");
				phone.Do("back");
				phone.WaitFor("activity: TripStartedActivity");
				// One call at a time: the second is refused while the first goes on.
				Call(phone, "rider-u2001");
				phone.Do("alert YES");
				phone.WaitFor("dialog: Error | Could not make the call. Please try again later.");
				phone.Do("alert OK");
				phone.Do("slide arrived_start_btn");
				phone.WaitFor("\"START TRIP\"");
				phone.Do("slide arrived_start_btn");
				Assert.Contains("view callState TextView \"Established\"", phone.WaitFor("activity: CallScreenActivity"));
				phone.Do("tap btnHangup");
				phone.WaitFor("activity: OnTripActivity");
			});
		}

		[Fact]
		public void TheCallsOfARideRunOutAsAllLinesBusy()
		{
			OnARide(false, false, phone =>
			{
				// Each ask for the rider's number counts, a cancelled one too (data/app.json: max_calls_per_ride 3).
				for (int i = 0; i < 3; i++)
				{
					Call(phone, "+12125550201");
					phone.Do("alert Cancel");
				}
				phone.Do("tap call_btn");
				phone.WaitFor("dialog: Warning | All lines are busy. Please try again later.");
				phone.Do("alert OK");
				Assert.DoesNotContain("dialog:", phone.Do("show"));
			});
		}

		[Theory]
		[InlineData(false, true, "activity: TripStartedActivity")]
		[InlineData(true, false, "activity: OnTripActivity")]
		public void AnIncomingCallIsAnsweredOrDeclined(bool onTrip, bool answer, string rideScreen)
		{
			OnARide(true, onTrip, phone =>
			{
				phone.Do("call Omar");
				Assert.Contains("view callerName TextView \"Omar\"", phone.WaitFor("activity: IncomingCallScreenActivity"));
				if (answer)
				{
					phone.Do("tap btnAnswer");
					Assert.Contains("view callState TextView \"Established\"", phone.WaitFor("activity: CallScreenActivity"));
					phone.Do("tap btnHangup");
				}
				else
					phone.Do("tap btnDecline");
				phone.WaitFor(rideScreen);
				// The call has ended: the next one rings again (one in progress would turn it away).
				phone.Do("call Omar");
				phone.WaitFor("activity: IncomingCallScreenActivity");
			});
		}
	}
}
