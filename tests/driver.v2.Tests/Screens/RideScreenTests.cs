/*
 * Drives the driver app's ride screens end to end through Phone, which runs the host program and
 * returns the screen text it prints, while the server fixture plays the rider with posts to /sim/.
 * The helpers build on one another in order: SignIn waits past the sign-in activities, Online adds
 * a location and the medallion confirmation, RequestRide posts until the server routes the ride to
 * this driver, and Accept and Start walk the phone on to the trip screens. Each test opens its own
 * Phone inside using, so the host process is told to quit afterwards. Most tests end by leaving
 * their ride cancelled, finished or paid on the shared server.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading;
using Driver.Tests.Server;
using Microsoft.Extensions.DependencyInjection;
using TalderoServer;
using Xunit;

namespace Driver.Tests.Screens
{
	/// <summary>
	/// Issue 8: the ride jobs through the host program. The phone signs in as rides@taldero.test (d1801, which only
	/// these tests use) and goes online at Wall Street; the rider asks for a ride at City Hall, so the request reaches
	/// this driver, and acts through the server's /sim/ paths. rides2@taldero.test (d1802) is the other driver.
	/// </summary>
	[Collection("Server")]
	public class RideScreenTests
	{
		/// <summary>
		/// The driver id the server must name in a ride request's answer; RequestRide asserts it.
		/// </summary>
		const string Me = "d1801";
		readonly ServerFixture fixture;

		public RideScreenTests(ServerFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>Signs in as d1801 and returns the first screen after the sign-in.</summary>
		static string SignIn(Phone phone)
		{
			// LogIn only types and taps and does not wait for the result, so the loop below does
			// the waiting.
			phone.LogIn("rides@taldero.test", "Ride#8001");
			var end = DateTime.UtcNow.AddSeconds(20);
			string screen;
			// Polls while either sign-in activity is still shown and returns the first other
			// screen, whether offline, online or a trip, so each caller asserts the screen it
			// expects. Each pass costs two host round trips.
			while ((screen = phone.Do("show")).Contains("activity: LoginActivity") || screen.Contains("activity: InitialAuthenticationActivity"))
			{
				Assert.True(DateTime.UtcNow < end, "still signing in:\n" + screen);
				phone.Do("wait 0.3");
			}
			return screen;
		}

		/// <summary>A phone signed in as d1801 and online at Wall Street.</summary>
		Phone Online()
		{
			var phone = new Phone(fixture.Origin);
			try
			{
				// A fresh sign-in must land offline; a ride still open for d1801 on the server
				// would show another screen and fail here.
				Assert.Contains("activity: OfflineActivity", SignIn(phone));
				// The GPS is set to Wall Street before going online, so the driver is placed near
				// the City Hall pickup.
				phone.Do("location 40.7075 -74.0113");
				phone.Do("tap goOnlineBtn");
				// Waiting for the vehicle text makes sure the confirmation is on screen before
				// btnConfirmMedallion is tapped.
				phone.WaitFor("\"5J21 (Yellow)\"");
				phone.Do("tap btnConfirmMedallion");
				phone.WaitFor("activity: OnlineActivity");
				return phone;
			}
			catch (Exception)
			{
				// On any failure the phone is disposed, which quits or kills the host and deletes
				// its fresh data folder, and the assertion is then rethrown.
				phone.Dispose();
				throw;
			}
		}

		/// <summary>A rider at City Hall asks for a ride to Weehawken (through the Lincoln Tunnel), retried until this driver can be reached; extra fields replace these.</summary>
		string RequestRide(params (string, string)[] extra)
		{
			// A default whose key appears in extra is dropped and every extra pair is appended.
			// For example, ("drop_address", "JFK Airport, Queens") replaces the Weehawken address,
			// while ("fare_type", "fixed") is simply added because no default has that key.
			var form = new[] { ("rider_id", "u2001"), ("pickup_address", "City Hall Park, New York"), ("pickup_lat", "40.7128"), ("pickup_lon", "-74.0060"),
				("drop_address", "Port Imperial, Weehawken"), ("drop_lat", "40.7640"), ("drop_lon", "-74.0215") }
				.Where(f => !extra.Any(e => e.Item1 == f.Item1)).Concat(extra).ToArray();
			var end = DateTime.UtcNow.AddSeconds(10);
			while (true)
			{
				var (status, body) = fixture.Post("/sim/ride_request", form);
				if (status == HttpStatusCode.OK)
				{
					Assert.Equal(Me, body.GetProperty("driver_id").GetString());
					return body.GetProperty("ride_id").GetString();
				}
				// Only 409 Conflict is retried, and only until the 10-second deadline. Any other
				// status, or a timeout, fails with the status and body. At 200 ms a try, that
				// allows about 50 posts.
				Assert.True(status == HttpStatusCode.Conflict && DateTime.UtcNow < end, "ride request: " + status + " " + body);
				Thread.Sleep(200);
			}
		}

		/// <summary>Requests a ride and accepts it: TripStartedActivity, heading to the pickup.</summary>
		string Accept(Phone phone, params (string, string)[] extra)
		{
			var id = RequestRide(extra);
			// The offer screen must appear before acceptButton is tapped. TripStartedActivity then
			// offers the ARRIVED slide.
			phone.WaitFor("activity: AcceptPassengerRequestActivity");
			phone.Do("tap acceptButton");
			Assert.Contains("\"ARRIVED\"", phone.WaitFor("activity: TripStartedActivity"));
			return id;
		}

		/// <summary>Accepts, arrives and starts the trip: OnTripActivity.</summary>
		string Start(Phone phone, params (string, string)[] extra)
		{
			var id = Accept(phone, extra);
			// The first slide marks the arrival and relabels the same button START TRIP. Waiting
			// for that label keeps the second slide from landing on the ARRIVED stage again.
			phone.Do("slide arrived_start_btn");
			phone.WaitFor("\"START TRIP\"");
			phone.Do("slide arrived_start_btn");
			phone.WaitFor("activity: OnTripActivity");
			return id;
		}

		/// <summary>Slides END TRIP and waits until the app has heard back from the server.</summary>
		static void EndTrip(Phone phone)
		{
			phone.Do("slide endTripBtn");
			// Waits at most 50 times 0.2 s while the Working dialog is up, without asserting, so
			// callers check the screen that follows.
			for (int i = 0; i < 50 && phone.Do("show").Contains("dialog: Working..."); i++)
				phone.Do("wait 0.2");
		}

		[Fact]
		public void RideRequestShowsTheOfferAndItsCancelGoesBackOnlineWithNoServerCall()
		{
			using (var phone = Online())
			{
				// These extras are checked below: bonus 5 shows as $5.00, and doorman Yes shows
				// the doorman view.
				var id = RequestRide(("bonus", "5"), ("doorman", "Yes"), ("fare_type", "fixed"));
				Assert.Contains("sound: wa_bell", phone.WaitFor("activity: AcceptPassengerRequestActivity"));
				// The ETA and distance line is filled after the offer first appears, so the checks
				// below wait for it rather than for the activity.
				var offer = phone.WaitFor("\"1 min ᛫ 0.5 mi\"");
				// The pickup address is shown shortened, with NYC in place of New York.
				Assert.Contains("view addressLbl TextView \"City Hall Park, NYC\"", offer);
				// Any dollar amount with no leading zero and exactly two cent digits passes.
				Assert.Matches("view tv_cost_estimate TextView \"\\$[1-9][0-9]*\\.[0-9]{2}\"", offer);
				Assert.Contains("view bonus_value TextView \"$5.00\"", offer);
				Assert.Contains("view accept_trip_doorman_view", offer);
				Assert.DoesNotContain("view layoutPlane", offer);
				// Waits until some progress text appears, then requires the bar to hold a value
				// from 1 to 9.
				Assert.Matches("progressBar ProgressBar progress [1-9]", phone.WaitFor("progress 1"));
				// Back from the background, the countdown goes on at its own pace.
				phone.Do("home");
				phone.Do("open");
				// After 9 more seconds off and back on screen, the offer must still be up.
				phone.Do("wait 9");
				Assert.Contains("activity: AcceptPassengerRequestActivity", phone.Do("show"));
				phone.Do("tap cancel_button");
				phone.WaitFor("activity: OnlineActivity");
				// The ride is still only requested on the server, so tapping cancel on the offer
				// made no call. The rider cancel below then closes the ride.
				Assert.Contains("ride is requested", fixture.Post("/sim/trip_paired", ("ride_id", id)).body.ToString());
				fixture.Post("/sim/rider_cancel", ("ride_id", id));
			}
		}

		[Fact]
		public void AnOfferTheRiderCancelledRunsOutOnTheOnlineScreen()
		{
			using (var phone = Online())
			{
				var id = RequestRide();
				phone.WaitFor("activity: AcceptPassengerRequestActivity");
				// The phone gets no input after the rider cancels; the offer has to run out on its
				// own, hence the 30-second wait.
				Assert.Equal(HttpStatusCode.OK, fixture.Post("/sim/rider_cancel", ("ride_id", id)).status);
				phone.WaitFor("activity: OnlineActivity", 30);
			}
		}

		/// <summary>
		/// Each row gives a drop-off and the toll row, name and amount the toll list must show for
		/// it.
		/// </summary>
		[Theory]
		[InlineData("Port Imperial, Weehawken", "40.7640", "-74.0215", 5, "Lincoln Tnl - Peak", "$12.50")]
		[InlineData("JFK Airport, Queens", "40.6413", "-73.7781", 0, "Queens Midtown Tnl", "$6.12")]
		public void AcceptArriveStartAddTollsAndEndAFixedFarePaidInCash(string drop, string lat, string lon, int row, string toll, string amount)
		{
			using (var phone = Online())
			{
				var id = Accept(phone, ("fare_type", "fixed"), ("drop_address", drop), ("drop_lat", lat), ("drop_lon", lon));
				phone.Do("slide arrived_start_btn");
				// After the arrival, the wait-time view appears and the button reads START TRIP.
				Assert.Contains("\"START TRIP\"", phone.WaitFor("view txtWaitTime"));
				phone.Do("slide arrived_start_btn");
				Assert.Contains("\"END TRIP\"", phone.WaitFor("activity: OnTripActivity"));

				phone.Do("tap tollBtn");
				// The listed toll must sit at the given row with its name and amount before that
				// row is picked.
				Assert.Contains($"row tollsListView {row} \"{toll}\" \"{amount}\"", phone.WaitFor("dialog: ChooseTollLocationDialog"));
				phone.Do($"item tollsListView {row}");
				phone.Do("tap btnOk");
				phone.WaitFor($"dialog: Toll added to trip | {toll} {amount}");
				phone.Do("alert OK");
				phone.Do("tap tollBtn");
				phone.Do("tap btnManual");
				// An entry with two dots is rejected with an alert, and no toll is added.
				phone.Do("type EditText 1.2.3");
				phone.Do("alert OK");
				phone.WaitFor("The value entered cannot be processed");
				phone.Do("alert OK");
				phone.Do("tap btnManual");
				// A comma decimal is accepted and confirmed as $7.50 before it is added as a
				// manual toll.
				phone.Do("type EditText 7,50");
				phone.Do("alert OK");
				phone.WaitFor("dialog: $7.50 | OK?");
				phone.Do("alert Yes");
				phone.WaitFor("dialog: Toll added to trip | Manual $7.50");
				phone.Do("alert OK");

				phone.Do("slide endTripBtn");
				// Ending this fixed-fare trip returns straight to the online screen; the rider's
				// payment post then reports the ride finished and paid.
				phone.WaitFor("activity: OnlineActivity");
				Assert.Contains("ride is Finished/paid", fixture.Post("/sim/rider_pay", ("ride_id", id)).body.ToString());
			}
		}

		[Fact]
		public void RecentreAndDirectionsThenTheDriverCancelsWithAReason()
		{
			using (var phone = Online())
			{
				var id = Accept(phone);
				phone.Do("tap locate_map_btn");
				// The camera is recentred on the driver's Wall Street position, printed to five
				// decimals.
				Assert.Contains("camera: 40.70750,-74.01130", phone.Do("show"));
				phone.Do("tap directions_btn");
				phone.WaitFor("dialog: Select Navigation Item");
				phone.Do("tap google_maps");
				// The chosen maps app gets a VIEW intent whose destination starts with the
				// pickup's latitude.
				Assert.Contains("intent: android.intent.action.VIEW https://www.google.com/maps/dir/?api=1&destination=40.712", phone.WaitFor("activity: external"));
				phone.Do("back");
				// A long tap opens the same navigation chooser.
				phone.Do("longtap directions_btn");
				phone.WaitFor("dialog: Select Navigation Item");
				phone.Do("back");

				// A start the server refuses after the wait leaves the trip cancellable.
				phone.Do("slide arrived_start_btn");
				var waiting = phone.WaitFor("view txtWaitTime");
				Assert.Contains("\"START TRIP\"", waiting);
				// While the trip waits to start, no cancel button is shown.
				Assert.DoesNotContain("view cancel_btn", waiting);
				var store = fixture.Server.Services.GetRequiredService<Store>();
				var merchants = store.App["ride_merchants"].AsArray();
				// A copy is taken before the list is cleared, so the merchants can be put back.
				var kept = merchants.ToArray();
				// The list is cleared under store.Sync, the lock also taken here to restore it, so
				// the server refuses the start.
				lock (store.Sync)
					merchants.Clear();
				try
				{
					phone.Do("slide arrived_start_btn");
					phone.WaitFor("dialog: Could not Start Trip");
				}
				finally
				{
					// The restore runs even if the wait fails, because the server's store is
					// shared with the collection's other tests.
					lock (store.Sync)
						foreach (var m in kept)
							merchants.Add(m);
				}
				phone.Do("alert OK");

				// After the refused start, the cancel button is available.
				phone.Do("tap cancel_btn");
				phone.WaitFor("dialog: Confirm Trip Cancellation");
				phone.Do("alert Cancel");
				// After the confirmation, the reason list must show row 1 before it is picked.
				phone.WaitFor("row cancelReasonList 1 \"Rider asked to cancel\"");
				phone.Do("item cancelReasonList 1");
				phone.WaitFor("activity: OnlineActivity");
				// The server records the driver's cancellation.
				Assert.Contains("ride is cancelled", fixture.Post("/sim/trip_paired", ("ride_id", id)).body.ToString());
			}
		}

		[Fact]
		public void ARideAnotherDriverTookShowsItsAlert()
		{
			using (var phone = Online())
			{
				var id = RequestRide();
				phone.WaitFor("activity: AcceptPassengerRequestActivity");
				// The second driver signs in, becomes available and accepts the ride through the
				// API while the offer is still on this phone.
				fixture.Post("/api/v1/driver/user/login", ("email", "rides2@taldero.test"), ("password", "Ride#8002"), ("app_code", "Android.Driver.V1"), ("app_version_id", "231"));
				fixture.Post("/api/v1/driver/update_availability", ("user_id", "d1802"), ("availability", "Yes"));
				Assert.Equal("1", fixture.Post("/api/v1/driver/accept-ride", ("driver_id", "d1802"), ("ride_id", id), ("ride_merchant", "taldero_sim")).body.GetProperty("status").GetString());
				// This phone's accept now comes too late and gets the taken alert.
				phone.Do("tap acceptButton");
				phone.WaitFor("Sorry! Another Taldero Driver took the Ride!");
				phone.Do("alert OK");
				phone.WaitFor("activity: OnlineActivity");
				fixture.Post("/sim/rider_cancel", ("ride_id", id));
			}
		}

		[Fact]
		public void AMultiStopTripGoesStopByStop()
		{
			using (var phone = Online())
			{
				// Each stop is address;lat;lon and stops are separated by |, so this ride has two
				// stops before the drop-off.
				var id = Accept(phone, ("fare_type", "fixed"), ("stops", "Battery Park, New York;40.7033;-74.0170|Pier 40, New York;40.7295;-74.0113"));
				phone.Do("slide arrived_start_btn");
				// From the pickup, the slide labels count the legs: START 1, END 1, START 2, END
				// 2, START 3, then END TRIP for the drop-off.
				phone.WaitFor("\"START 1\"");
				phone.Do("slide arrived_start_btn");
				// The first leg heads to the first stop, whose address is shown shortened to NYC.
				Assert.Contains("view addressField TextView \"Battery Park, NYC\"", phone.WaitFor("\"END 1\""));
				phone.Do("slide endTripBtn");
				Assert.Contains("view addressField TextView \"Pier 40, NYC\"", phone.WaitFor("\"START 2\""));
				phone.Do("slide endTripBtn");
				phone.WaitFor("\"END 2\"");
				phone.Do("slide endTripBtn");
				phone.WaitFor("\"START 3\"");
				phone.Do("slide endTripBtn");
				Assert.Contains("view addressField TextView \"Port Imperial, Weehawken\"", phone.WaitFor("\"END TRIP\""));
				// The location is moved to the drop-off before the final slide.
				phone.Do("location 40.7640 -74.0215");
				phone.Do("slide endTripBtn");
				phone.WaitFor("activity: OnlineActivity");
				Assert.Contains("ride is Finished/paid", fixture.Post("/sim/rider_pay", ("ride_id", id)).body.ToString());
			}
		}

		/// <summary>
		/// Each row sets whether the trip was started, the rider's action, and the dialog title and
		/// text that must follow.
		/// </summary>
		[Theory]
		[InlineData(false, "rider_cancel", "Ride Canceled by Passenger", "A credit of $5.00 will be added to your payout.")]
		[InlineData(true, "rider_cancel", "Ride Canceled by Passenger", "Your Taldero Trip has been canceled by Passenger.")]
		[InlineData(true, "rider_pay", "Trip Completed", "Payment of $")]
		[InlineData(true, "trip_paired", "TRIP IS PAIRED", "view endTripBtn SlideButton disabled")]
		public void TheRiderSideReachesTheTripScreens(bool onTrip, string action, string title, string text)
		{
			using (var phone = Online())
			{
				// Started trips reach OnTripActivity; the others stop at TripStartedActivity.
				var id = onTrip ? Start(phone) : Accept(phone);
				// Payment needs an ended trip, so END TRIP is slid first and a tip of 2 goes with
				// the payment.
				if (action == "rider_pay")
				{
					EndTrip(phone);
					Assert.Equal(HttpStatusCode.OK, fixture.Post("/sim/rider_pay", ("ride_id", id), ("tip", "2")).status);
				}
				else
					Assert.Equal(HttpStatusCode.OK, fixture.Post("/sim/" + action, ("ride_id", id), ("fee", "5")).status);
				Assert.Contains(text, phone.WaitFor(title));
				if (action == "trip_paired")
					fixture.Post("/sim/rider_cancel", ("ride_id", id));
				// Whatever dialog closes the ride is dismissed, and the phone must return to the
				// online screen.
				phone.WaitFor("dialog: ");
				phone.Do("alert OK");
				phone.WaitFor("activity: OnlineActivity");
			}
		}

		[Theory]
		[InlineData(false, "activity: TripStartedActivity", "\"START TRIP\"")]
		[InlineData(true, "activity: OfflineActivity", "GO ONLINE")]
		public void ARideFoundAtSignInResumesOrItsPaymentIsSettled(bool ended, string screen, string text)
		{
			string id;
			// The first phone is disposed partway through the ride, which only quits the host and
			// leaves the ride open on the server.
			using (var phone = Online())
			{
				id = Accept(phone);
				phone.Do("slide arrived_start_btn");
				phone.WaitFor("\"START TRIP\"");
				if (ended)
				{
					phone.Do("slide arrived_start_btn");
					phone.WaitFor("activity: OnTripActivity");
					EndTrip(phone);
				}
			}
			// A new Phone has a fresh data folder, so the ride is found only through the sign-in.
			// An ended trip leaves the driver offline, and an unended one resumes at the start of
			// the trip.
			using (var phone = new Phone(fixture.Origin))
			{
				SignIn(phone);
				Assert.Contains(text, phone.WaitFor(screen));
				if (ended)
					Assert.Contains("ride is Finished/paid", fixture.Post("/sim/rider_pay", ("ride_id", id)).body.ToString());
			}
			// The unended ride is cancelled after the second phone is gone.
			if (!ended)
				fixture.Post("/sim/rider_cancel", ("ride_id", id));
		}
	}
}
