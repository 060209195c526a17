using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Communication;
using Communication.APIReturn;
using Communication.PubSub;
using Model;
using Model.Ride;
using Taldero.Common;
using Utilities;
using Xunit;

namespace Driver.Tests.Server
{
	/// <summary>Issue 4: the core's ride jobs against the server stand-in, with the rider's side posted to /sim/ and pushed through PubSub.</summary>
	[Collection("Server")]
	public class RideTests : ServerTest
	{
		const string Me = "d1002";
		static readonly HttpClient http = new HttpClient();
		RideManager rides { get { return fixture.Driver.rideManager; } }

		public RideTests(ServerFixture fixture) : base(fixture) { }

		/// <summary>Signs in as d1002 (unless already; d1001 keeps its data for the account tests), waits for its PubSub channel, goes on job at Times Square.</summary>
		void Online()
		{
			if (!TalderoDataStore.isLogged || TalderoDataStore.userId != Me)
				SignIn("second@taldero.test", "Cab@2002");
			WaitUntil(() => fixture.PubSubReady, "the PubSub subscription");
			users.FindRideMerchant(new IRideMerchant[] { new Communication.FenleNia.UrlHandler() }, f => { });
			Assert.Equal<object>("ok", Call<object>(t => users.onJob(Me, f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			Assert.Equal<object>("ok", Call<object>(t => users.updateDriverLocation(Me, 40.758, -73.9855, 0, 5, f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
		}

		/// <summary>Posts the other side's action; the reply's status code and JSON.</summary>
		(HttpStatusCode status, JsonElement body) Sim(string action, params (string key, string value)[] form)
		{
			var reply = http.PostAsync(fixture.Origin + "/sim/" + action, new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.key, f.value)))).Result;
			return (reply.StatusCode, JsonDocument.Parse(reply.Content.ReadAsStringAsync().Result).RootElement);
		}

		/// <summary>A rider's request at Times Square, retried while no driver is reachable yet (the core announces its PubSub channel asynchronously).</summary>
		string RequestRide(string fareType = "metered", params (string, string)[] extra)
		{
			var form = new[] { ("rider_id", "u2001"), ("pickup_address", "1560 Broadway, New York"), ("pickup_lat", "40.7590"), ("pickup_lon", "-73.9845"),
				("drop_address", "10 Lincoln Center Plaza, New York"), ("drop_lat", "40.7725"), ("drop_lon", "-73.9835"), ("fare_type", fareType), ("notes", "Blue coat") }.Concat(extra).ToArray();
			var end = DateTime.UtcNow.AddSeconds(10);
			while (true)
			{
				var (status, body) = Sim("ride_request", form);
				if (status == HttpStatusCode.OK)
					return body.GetProperty("ride_id").GetString();
				Assert.True(status == HttpStatusCode.Conflict && DateTime.UtcNow < end, "ride request: " + status + " " + body);
				Thread.Sleep(100);
			}
		}

		/// <summary>Runs act and returns the first object the core publishes on the event while it runs.</summary>
		static T Expect<T>(Action<TalderoNotificationCenter.BroadcastObjectHandler> add, Action<TalderoNotificationCenter.BroadcastObjectHandler> remove, Action act) where T : class
		{
			var got = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			TalderoNotificationCenter.BroadcastObjectHandler handler = o => { if (o is T t) got.TrySetResult(t); };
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
			var request = Expect<TalderoRideRequest>(h => TalderoNotificationCenter.OnRideRequest += h, h => TalderoNotificationCenter.OnRideRequest -= h, () => id = RequestRide(fareType));
			rideId = id;
			Assert.Equal(id, request.rideId);
			return request;
		}

		object Accept(string rideId, string driverId = Me)
		{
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
			return Expect<TalderoEndTripInfo>(h => TalderoNotificationCenter.OnTripEnded += h, h => TalderoNotificationCenter.OnTripEnded -= h,
				() => Assert.Equal("ok", Call<object>(t => rides.tripEnded(Me, rideId, "-73.9835;40.7725;10:00:00:2026:12:13", 40.7725, -73.9835,
					f => t.TrySetResult(f), () => t.TrySetResult("ok")))));
		}

		[Fact]
		public void RiderRequest_ArrivesAsOnRideRequest()
		{
			Online();

			var request = RequestAndReceive(out var id);

			Assert.Equal("1560 Broadway, New York", request.pickupAddress);
			Assert.Equal(40.7725, request.dropOffLatitude, 4);
			Assert.Equal("Blue coat", request.note);
			Assert.True(request.metersEstimate > 1500 && request.metersEstimate < 1600, "great-circle meters: " + request.metersEstimate);
			Assert.Equal(8.0, request.costEstimate);
			Assert.Equal(TalderoFareType.Metered, request.fareType);
			Assert.Equal(HttpStatusCode.OK, Sim("rider_cancel", ("ride_id", id)).status);
		}

		[Fact]
		public void AcceptArriveStartTollsEnd_ThenPaidInCash()
		{
			Online();
			var request = RequestAndReceive(out var id, "fixed");

			Assert.Equal<object>("ok", Accept(id));
			Assert.Equal(RideStatus.NewRide, rides.rideStatus);
			Assert.Equal("u2001", rides.passengerId);
			Assert.Equal<object>("ok", Arrive(id));
			Assert.Equal(RideStatus.DriverArrived, rides.rideStatus);
			Assert.Equal<object>("ok", Start(id));
			Assert.Equal(RideStatus.TripStarted, rides.rideStatus);
			Assert.Equal<object>("ok", Call<object>(t => rides.addToll("LT", 40.6413, -73.7781, f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			Assert.Equal<object>(RideManager.AddTollStatus.tollNotFound, Call<object>(t => rides.addToll("t-rfk", 40.7625, -74.012, f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			Assert.Equal<object>("ok", Call<object>(t => rides.addToll(2.5, 40.77, -73.98, f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			var ended = End(id);
			double fees = 2.5 + 1.0 + 0.3 + 0.5;
			Assert.Equal(request.costEstimate + 10.5 + 2.5 + fees, ended.rideFare, 2);
			Assert.True(ended.needPayment && ended.isCashEnabled);
			Assert.Equal<object>(RidePaidInCashStatus.internalError, Call<object>(t => rides.ridePaidInCash(Me, id, "1.00", f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			Assert.Equal<object>("ok", Call<object>(t => rides.ridePaidInCash(Me, id, ended.rideFare.ToString(CultureInfo.InvariantCulture), f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			Assert.Equal(RideStatus.NoRide, rides.rideStatus);
			var list = Call<TalderoRideListInfo>(t => rides.getRideList(Me, f => t.TrySetResult(null), r => t.TrySetResult(r)));
			Assert.Contains(list.rides, r => r.rideId == id && r.status == TalderoRideListItem.Status.Completed && r.endRideFare.grandFare == ended.rideFare);
		}

		[Fact]
		public void SecondDriversAccept_IsRefused()
		{
			Online();
			RequestAndReceive(out var id);
			Assert.Equal<object>("ok", Accept(id));

			var login = Call<TalderoCommReturn<TalderoDriverLoginInfo>>(t => UrlHandler.DriverLogin(new Dictionary<string, string> { { "email", "driver@taldero.test" },
				{ "password", "Taxi#1001" }, { "app_code", AppCode }, { "app_version_id", "231" } }, f => t.TrySetResult(null), r => t.TrySetResult(r)));
			Assert.Equal("d1001", login.data.driverId);
			Assert.Equal<object>(AcceptRideRequestStatus.alreadyAccepted, Accept(id, "d1001"));
			Assert.Equal(HttpStatusCode.OK, Sim("rider_cancel", ("ride_id", id)).status);
		}

		[Fact]
		public void RiderCancel_ReachesOnRideCanceled_AndArrivingIsRefused()
		{
			Online();
			RequestAndReceive(out var id);
			Assert.Equal<object>("ok", Accept(id));

			var cancelled = Expect<TalderoRideCanceled>(h => TalderoNotificationCenter.OnRideCanceled += h, h => TalderoNotificationCenter.OnRideCanceled -= h,
				() => Assert.Equal(HttpStatusCode.OK, Sim("rider_cancel", ("ride_id", id), ("fee", "5")).status));

			Assert.Equal(id, cancelled.rideId);
			Assert.Equal("u2001", cancelled.passengerId);
			Assert.Equal(5.0, cancelled.cancellationFee);
			Assert.Equal<object>(DriverArrivedRequestStatus.rideIsCanceled, Arrive(id));
		}

		[Fact]
		public void PaymentPaid_EndsTheTripWithTheRidersTip()
		{
			Online();
			RequestAndReceive(out var id, "fixed");
			Assert.Equal<object>("ok", Accept(id));
			Assert.Equal<object>("ok", Arrive(id));
			Assert.Equal<object>("ok", Start(id));
			var ended = End(id);

			var paid = Expect<TalderoRideEnded>(h => TalderoNotificationCenter.OnTripEndedExternally += h, h => TalderoNotificationCenter.OnTripEndedExternally -= h,
				() => Assert.Equal(HttpStatusCode.OK, Sim("rider_pay", ("ride_id", id), ("tip", "3")).status));

			Assert.Equal(id, paid.rideId);
			Assert.Equal("4242", paid.paymentMethod.CardDigits);
			Assert.Equal(3.0, paid.fareInfo.tip);
			Assert.Equal(ended.rideFare + 3, paid.fareInfo.grandFare.Value, 2);
			Assert.Equal<object>(RidePaidInCashStatus.internalError, Call<object>(t => rides.ridePaidInCash(Me, id, "100", f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
		}

		[Fact]
		public void CancelWithAReason_FromTheServersList()
		{
			Online();
			RequestAndReceive(out var id);
			Assert.Equal<object>("ok", Accept(id));

			var reasons = Call<TalderoCancellationReasonItem[]>(t => rides.getCancellationReason(Me, id, f => t.TrySetResult(null), r => t.TrySetResult(r)));
			Assert.Equal("Rider asked to cancel", reasons.Single(r => r.id == "2").description);
			Assert.Equal<object>(CancelTripRequestStatus.internalError, Call<object>(t => rides.cancelTrip(Me, id, "99", f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			Assert.Equal<object>("ok", Call<object>(t => rides.cancelTrip(Me, id, "2", f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			Assert.True(rides.isLastCancelledRide(id));
			Assert.Equal(RideStatus.NoRide, rides.rideStatus);
		}

		[Fact]
		public void LaterRides_ListAssignAndCancel()
		{
			Online();
			var pickup = DateTime.UtcNow.AddDays(2).ToString("yyyy.MM.dd.HH.mm.ss", CultureInfo.InvariantCulture);
			var id = RequestRide("fixed", ("pickup_date", pickup));
			TalderoRideListInfo Open() => Call<TalderoRideListInfo>(t => rides.getRideLaterList(Me, f => t.TrySetResult(null), r => t.TrySetResult(r)));

			Assert.Contains(Open().rides, r => r.rideId == id);
			Assert.Equal<object>("ok", Call<object>(t => rides.assignLaterRide(Me, id, f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			Assert.DoesNotContain(Open().rides, r => r.rideId == id);
			Call<TalderoRideListInfo>(t => rides.getDriverRideLaterList(Me, f => t.TrySetResult(null), r => t.TrySetResult(r)));
			Assert.Contains(TalderoDataStore.myPickups, r => r.rideId == id && r.pickupDate.ToUniversalTime().ToString("yyyy.MM.dd.HH.mm.ss") == pickup);
			Assert.Equal<object>("ok", Call<object>(t => rides.cancelLaterRide(Me, id, f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			Assert.Contains(Open().rides, r => r.rideId == id);
			Assert.Equal<object>(CancelTripRequestStatus.internalError, Call<object>(t => rides.cancelLaterRide(Me, id, f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
		}

		[Fact]
		public void AirportStatus_ReadAndUpdated()
		{
			Online();

			var read = Call<TalderoCommReturn<AirportStatusResponse>>(t => rides.getAirportStatus(Me, f => t.TrySetResult(null), r => t.TrySetResult(r)));
			Assert.Equal(new[] { "jfk", "lga", "LGAP5", "LGAP7", "JFK", "JFKSHO" }, read.data.airports.Select(a => a.id));
			var updated = Call<TalderoCommReturn<AirportStatusResponse>>(t => rides.updateAirportStatus(Me, "lga", "fast", "15", f => t.TrySetResult(null), r => t.TrySetResult(r)));
			Assert.Equal(15, updated.data.airports.Single(a => a.id == "lga").status);
			Assert.Equal("fast", updated.data.airports.Single(a => a.id == "lga").moving_speed);
			var refused = Call<TalderoCommReturn<AirportStatusResponse>>(t => rides.updateAirportStatus(Me, "lga", "fast", "150", f => t.TrySetResult(null), r => t.TrySetResult(r)));
			Assert.Equal(ResponseCode.invalidParameter, refused.responseCode);
		}

		[Fact]
		public void Reports_AddedAndListedNearby_AndTodaysEvents()
		{
			Online();

			var added = Call<TalderoCommReturn<ReportsResponse>>(t => rides.addReport(Me, 3, 40.7571, -73.9899, f => t.TrySetResult(null), r => t.TrySetResult(r)));
			var report = added.data.reports.First();
			Assert.Equal(new object[] { 3, "W 42nd St" }, new object[] { report.type, report.street_name });
			var near = Call<TalderoCommReturn<ReportsResponse>>(t => rides.getReportsNews(Me, 40.758, -73.9855, f => t.TrySetResult(null), r => t.TrySetResult(r)));
			Assert.Contains(near.data.reports, r => r.id == report.id);
			Assert.NotEmpty(near.data.news);
			var far = Call<TalderoCommReturn<ReportsResponse>>(t => rides.getReportsNews(Me, 42.36, -71.06, f => t.TrySetResult(null), r => t.TrySetResult(r)));
			Assert.DoesNotContain(far.data.reports, r => r.id == report.id);
			var events = Call<TalderoCommReturn<EventsResponse>>(t => rides.getTodayEvents(Me, 40.758, -73.9855, f => t.TrySetResult(null), r => t.TrySetResult(r)));
			var show = events.data.events.Single(e => e.Id == "e-1");
			Assert.Equal(DateTime.UtcNow.Date.AddHours(19.5), show.From.ToUniversalTime());
		}

		[Fact]
		public void ConnectToRider_GivesTheRidersNumberUntilTheLinesAreBusy()
		{
			Online();
			RequestAndReceive(out var id);
			Assert.Equal<object>("ok", Accept(id));
			object Connect() => Call<object>(t => rides.getRiderNumber(Me, "u2001", f => t.TrySetResult(f), r => t.TrySetResult(r.ConnectionType + " " + r.CallId)));

			Assert.Equal<object>("PSTN +12125550201", Connect());
			Connect();
			Connect();
			Assert.Equal<object>(RideManager.GetRiderNumberStatus.linesAreBusy, Connect());
			Assert.Equal(HttpStatusCode.OK, Sim("rider_cancel", ("ride_id", id)).status);
		}

		[Fact]
		public void Dashboard_RestoresTheRideAfterSignIn()
		{
			Online();
			RequestAndReceive(out var id);
			Assert.Equal<object>("ok", Accept(id));
			Assert.Equal<object>("ok", Arrive(id));
			SignOut();
			SignIn("second@taldero.test", "Cab@2002");

			var restored = Expect<TalderoDriverDashboardRideInfo>(h => TalderoNotificationCenter.OnRideInfoFromDashboard += h, h => TalderoNotificationCenter.OnRideInfoFromDashboard -= h,
				() => Assert.Equal("ok", Call<object>(t => users.getDriverDashboard(Me, f => t.TrySetResult(f), () => t.TrySetResult("ok")))));

			Assert.Equal(id, restored.rideId);
			Assert.Equal(TalderoDriverDashboardRideInfo.RideStatus.Arrived, restored.rideStatus);
			WaitUntil(() => rides.rideStatus == RideStatus.DriverArrived && rides.rideId == id && rides.passengerId == "u2001", "the ride manager to take the ride");
			Assert.Equal(HttpStatusCode.OK, Sim("rider_cancel", ("ride_id", id)).status);
		}
	}
}
