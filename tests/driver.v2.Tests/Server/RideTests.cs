using System;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Communication.APIReturn;
using Communication.PubSub;
using Microsoft.Extensions.DependencyInjection;
using Model;
using Model.Ride;
using Taldero.Common;
using Utilities;
using Xunit;

namespace Driver.Tests.Server
{
	/// <summary>
	/// Issue 4: the refusals on a ride that the app's screens never provoke, through the core against the server stand-in, with
	/// the rider's side posted to /sim/ and pushed through PubSub (the ride jobs themselves run through the screens).
	/// </summary>
	[Collection("Server")]
	public class RideTests : ServerTest
	{
		const string Me = "d1002";
		/// <summary>
		/// Rides go through the driver core owned by the fixture, whose session stays signed in
		/// between tests.
		/// </summary>
		RideManager rides { get { return fixture.Driver.rideManager; } }

		public RideTests(ServerFixture fixture) : base(fixture) { }

		/// <summary>Signs in as d1002 (unless already; d1001 keeps its data for the account tests), waits for its PubSub channel, goes on job at Times Square.</summary>
		void Online()
		{
			// The sign-in is skipped when d1002 is already signed in, so the session carries over.
			if (!TalderoDataStore.isLogged || TalderoDataStore.userId != Me)
				SignIn("second@taldero.test", "Cab@2002");
			WaitUntil(() => fixture.PubSubReady, "the PubSub subscription");
			// Registers the single ride merchant whose name Accept sends later; the failure
			// callback is ignored.
			users.FindRideMerchant(new IRideMerchant[] { new Communication.FenleNia.UrlHandler() }, f => { });
			Assert.Equal<object>("ok", Call<object>(t => users.onJob(Me, f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			// Going on job and reporting Times Square lets the server route the rider's requests
			// to this driver.
			Assert.Equal<object>("ok", Call<object>(t => users.updateDriverLocation(Me, 40.758, -73.9855, 0, 5, f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
		}

		/// <summary>A rider's request at Times Square, retried while no driver is reachable yet (the core announces its PubSub channel asynchronously).</summary>
		string RequestRide(string fareType = "metered", params (string, string)[] extra)
		{
			var form = new[] { ("rider_id", "u2001"), ("pickup_address", "1560 Broadway, New York"), ("pickup_lat", "40.7590"), ("pickup_lon", "-73.9845"),
				("drop_address", "10 Lincoln Center Plaza, New York"), ("drop_lat", "40.7725"), ("drop_lon", "-73.9835"), ("fare_type", fareType), ("notes", "Blue coat") }.Concat(extra).ToArray();
			var end = DateTime.UtcNow.AddSeconds(10);
			while (true)
			{
				var (status, body) = fixture.Post("/sim/ride_request", form);
				if (status == HttpStatusCode.OK)
					return body.GetProperty("ride_id").GetString();
				Assert.True(status == HttpStatusCode.Conflict && DateTime.UtcNow < end, "ride request: " + status + " " + body);
				Thread.Sleep(100);
			}
		}

		/// <summary>Runs act and returns the first object the core publishes on the event while it runs.</summary>
		static T Expect<T>(Action<TalderoNotificationCenter.BroadcastObjectHandler> add, Action<TalderoNotificationCenter.BroadcastObjectHandler> remove, Action act) where T : class
		{
			// Continuations run asynchronously, so the thread that publishes is not held by code
			// waiting on the task.
			var got = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			// Objects of other types are ignored, and TrySetResult keeps only the first match.
			TalderoNotificationCenter.BroadcastObjectHandler handler = o => { if (o is T t) got.TrySetResult(t); };
			// The handler is added before act so an event published quickly is not missed, and it
			// is removed in finally so later tests' events do not reach it.
			add(handler);
			try
			{
				act();
				Assert.True(got.Task.Wait(TimeSpan.FromSeconds(10)), "no " + typeof(T).Name + " came");
				return got.Task.Result;
			}
			finally
			{
				remove(handler);
			}
		}

		TalderoRideRequest RequestAndReceive(out string rideId, string fareType = "metered")
		{
			string id = null;
			// The id is captured in a local because an out parameter cannot be assigned inside a
			// lambda.
			var request = Expect<TalderoRideRequest>(h => TalderoNotificationCenter.OnRideRequest += h, h => TalderoNotificationCenter.OnRideRequest -= h, () => id = RequestRide(fareType));
			rideId = id;
			Assert.Equal(id, request.rideId);
			return request;
		}

		object Accept(string rideId, string driverId = Me)
		{
			// Sends the merchant name left in the data store by FindRideMerchant in Online.
			return Call<object>(t => rides.acceptRide(driverId, 40.758, -73.9855, rideId, TalderoDataStore.rideMerchantName, f => t.TrySetResult(f), () => t.TrySetResult("ok")));
		}

		object Arrive(string rideId)
		{
			return Call<object>(t => rides.driverArrived(Me, rideId, f => t.TrySetResult(f), () => t.TrySetResult("ok")));
		}

		object Start(string rideId)
		{
			return Call<object>(t => rides.tripStarted(Me, 40.7590, -73.9845, 40.7725, -73.9835, rideId, f => t.TrySetResult(f), () => t.TrySetResult("ok")));
		}

		TalderoEndTripInfo End(string rideId)
		{
			// Returns the trip-ended event, whose rideFare the cash payment below must match.
			return Expect<TalderoEndTripInfo>(h => TalderoNotificationCenter.OnTripEnded += h, h => TalderoNotificationCenter.OnTripEnded -= h,
				() => Assert.Equal("ok", Call<object>(t => rides.tripEnded(Me, rideId, "-73.9835;40.7725;10:00:00:2026:12:13", 40.7725, -73.9835,
					f => t.TrySetResult(f), () => t.TrySetResult("ok")))));
		}

		[Fact]
		public void RideCalls_TheScreensNeverSendAreRefused()
		{
			Online();
			RequestAndReceive(out var id, "fixed");
			Assert.Equal<object>("ok", Accept(id));
			// Cancelling with reason "99" is refused, and the ride goes on.
			Assert.Equal<object>(CancelTripRequestStatus.internalError, Call<object>(t => rides.cancelTrip(Me, id, "99", f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			Assert.Equal<object>("ok", Arrive(id));
			Assert.Equal<object>("ok", Start(id));
			// An unknown toll id is refused with tollNotFound.
			Assert.Equal<object>(RideManager.AddTollStatus.tollNotFound, Call<object>(t => rides.addToll("t-rfk", 40.7625, -74.012, f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			var ended = End(id);
			// A cash payment of 1.00 is refused, while the end-trip fare formatted with the
			// invariant culture is accepted and leaves no ride.
			Assert.Equal<object>(RidePaidInCashStatus.internalError, Call<object>(t => rides.ridePaidInCash(Me, id, "1.00", f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			Assert.Equal<object>("ok", Call<object>(t => rides.ridePaidInCash(Me, id, ended.rideFare.ToString(CultureInfo.InvariantCulture), f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			Assert.Equal(RideStatus.NoRide, rides.rideStatus);
		}

		[Fact]
		public void ALostNetwork_StopsThePushesUntilItComesBack()
		{
			Online();
			TalderoNotificationCenter.PublishOnNetworkDisconnected();
			WaitUntil(() => !fixture.PubSubReady, "the PubSub client to stop");
			// After 4.5 s without a network, the client must still not have subscribed again.
			Thread.Sleep(4500);
			Assert.False(fixture.PubSubReady, "the PubSub client subscribed again without a network");
			TalderoNotificationCenter.PublishOnNetworkConnected();
			WaitUntil(() => fixture.PubSubReady, "the PubSub subscription");
		}

		[Fact]
		public void ACommaDecimalDevice_SendsNumbersTheServerReads()
		{
			var store = fixture.Server.Services.GetRequiredService<TalderoServer.Store>();
			var culture = CultureInfo.CurrentCulture;
			// de-DE formats decimals with a comma; the culture in finally is restored so other
			// tests run under the original one.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Online();
				RequestAndReceive(out var id);
				Assert.Equal<object>("ok", Call<object>(t => rides.acceptRide(Me, 40.7581, -73.9856, id, TalderoDataStore.rideMerchantName, f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
				// Reading 40.7581 back from the server's stored driver shows that the coordinate
				// reached it in a form it parses.
				Assert.Equal(40.7581, TalderoServer.Store.Num(store.DriverById(Me), "lat"));
				Assert.Equal<object>("ok", Arrive(id));
				Assert.Equal<object>("ok", Start(id));
				Assert.Equal(40.7590, TalderoServer.Store.Num(store.RideById(id), "start_lat"));
				// A toll amount of 6.5 has a fraction, so the decimal separator matters here too.
				Assert.Equal<object>("ok", Call<object>(t => rides.addToll(6.5, 40.7625, -73.99, f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
				var ended = End(id);
				Assert.Equal<object>("ok", Call<object>(t => rides.ridePaidInCash(Me, id, ended.rideFare.ToString(CultureInfo.InvariantCulture), f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}
	}
}
