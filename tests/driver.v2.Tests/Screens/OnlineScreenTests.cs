using System;
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.RegularExpressions;
using Driver.Tests.Server;
using Microsoft.Extensions.DependencyInjection;
using TalderoServer;
using Xunit;

namespace Driver.Tests.Screens
{
	/// <summary>
	/// Issue 11: the Online screen's airport queue, news and events, later rides and notices (jobs 20-22 and 25),
	/// as airport@taldero.test (d1901, which only these tests use), online in New York. Every test goes offline
	/// at the end and cancels the later rides it booked, so nothing of it reaches later tests.
	/// </summary>
	[Collection("Server")]
	public class OnlineScreenTests
	{
		const string Me = "d1901";
		const string Midtown = "40.7580 -73.9855";
		readonly ServerFixture fixture;
		/// <summary>Every screen shown in the test: markers, notifications and crashes print once, on the next show.</summary>
		readonly StringBuilder shown = new StringBuilder();

		public OnlineScreenTests(ServerFixture fixture)
		{
			this.fixture = fixture;
		}

		Store Store { get { return fixture.Server.Services.GetRequiredService<Store>(); } }

		/// <summary>A phone signed in as d1901 with its first fix at (none: no fix yet), online.</summary>
		Phone Online(string at)
		{
			var phone = new Phone(fixture.Origin);
			try
			{
				WaitFor(phone, "activity: InitialAuthenticationActivity");
				if (at != null)
					phone.Do("location " + at);
				phone.Do("tap btnLogIn");
				WaitFor(phone, "activity: LoginActivity");
				phone.Do("type emailField airport@taldero.test");
				phone.Do("type passwordField Port#9001");
				phone.Do("tap logInBtn");
				WaitFor(phone, "activity: OfflineActivity");
				phone.Do("tap goOnlineBtn");
				WaitFor(phone, "\"5J21 (Yellow)\"");
				phone.Do("tap btnConfirmMedallion");
				WaitFor(phone, "activity: OnlineActivity");
				// The server's pushes reach the phone once its PubSub client has subscribed (it tells the server so).
				var end = DateTime.UtcNow.AddSeconds(20);
				while (Messaging() != "available")
				{
					Assert.True(DateTime.UtcNow < end, "the phone's PubSub client did not subscribe");
					phone.Do("wait 0.3");
				}
				return phone;
			}
			catch (Exception)
			{
				phone.Dispose();
				throw;
			}
		}

		string Messaging()
		{
			lock (Store.Sync)
				return Store.Str(Store.DriverById(Me), "messaging");
		}

		/// <summary>Goes offline, and no app code threw in the whole test.</summary>
		void GoOffline(Phone phone)
		{
			phone.Do("tap buttonLogout");
			WaitFor(phone, "activity: OfflineActivity");
			Assert.DoesNotContain("crash:", shown.ToString());
		}

		/// <summary>Shows the screen until it holds text (ever: until any screen of the test held it) or, gone, no longer holds it.</summary>
		string WaitFor(Phone phone, string text, bool ever = false, bool gone = false)
		{
			var end = DateTime.UtcNow.AddSeconds(20);
			while (true)
			{
				var screen = phone.Do("show");
				shown.Append(screen);
				if ((ever ? shown.ToString() : screen).Contains(text) != gone)
					return ever ? shown.ToString() : screen;
				Assert.True(DateTime.UtcNow < end, "timed out waiting for " + text + (gone ? " to go" : "") + " on:\n" + screen);
				phone.Do("wait 0.3");
			}
		}

		JsonElement Post(string path, params (string key, string value)[] form)
		{
			var (status, body) = fixture.Post(path, form);
			Assert.Equal(HttpStatusCode.OK, status);
			return body;
		}

		/// <summary>The rider cancels the ride, if it is still open.</summary>
		void CancelRide(string id)
		{
			fixture.Post("/sim/rider_cancel", ("ride_id", id));
		}

		/// <summary>A rider books a ride from address (in Lower Manhattan) for the given time from now; its id.</summary>
		string BookLater(string address, TimeSpan from)
		{
			return Post("/sim/ride_request", ("rider_id", "u2002"), ("pickup_address", address + ", New York, NY"), ("pickup_lat", "40.7069"), ("pickup_lon", "-74.0113"),
				("drop_address", "Union Square, New York, NY"), ("drop_lat", "40.7359"), ("drop_lon", "-73.9911"),
				("pickup_date", DateTime.UtcNow.Add(from).ToString("yyyy.MM.dd.HH.mm.ss", CultureInfo.InvariantCulture))).GetProperty("ride_id").GetString();
		}

		/// <summary>The row of list that shows text, once the list shows it.</summary>
		int Row(Phone phone, string list, string text)
		{
			var end = DateTime.UtcNow.AddSeconds(20);
			Match row;
			while (!(row = Regex.Match(WaitFor(phone, text), "row " + list + " (\\d+) \"[^\"]*" + Regex.Escape(text))).Success)
			{
				Assert.True(DateTime.UtcNow < end, text + " is not in " + list);
				phone.Do("wait 0.3");
			}
			return int.Parse(row.Groups[1].Value);
		}

		/// <summary>The Pickup tab: the driver takes the later ride from address, and comes back to Online.</summary>
		void Take(Phone phone, string address)
		{
			phone.Do("tap lnPickup");
			WaitFor(phone, "activity: PrearangedTripsActivity");
			phone.Do("item availableList " + Row(phone, "availableList", address));
			WaitFor(phone, "dialog: Take this trip? |");
			phone.Do("alert Yes");
			Row(phone, "myPickupsList", address);
			phone.Do("back");
			WaitFor(phone, "activity: OnlineActivity");
		}

		AirportState Airport(string id)
		{
			lock (Store.Sync)
			{
				var a = Store.Find("airports", "id", id);
				return new AirportState((int)Store.Num(a, "status"), Store.Str(a, "moving_speed"));
			}
		}

		record AirportState(int Status, string Speed);

		[Fact]
		public void TheAirportQueueShowsTheLotsAndPinsAndTheUpdatePadSendsAPercentAndASpeed()
		{
			using (var phone = Online("40.6568 -73.7936"))
			{
				// Pins for the airports, none for the parking lots (they have rows).
				var pins = WaitFor(phone, "marker: icon_status_", ever: true);
				Assert.Matches("marker: icon_status_\\d+ 40.64130,-73.77810", pins);
				Assert.Matches("marker: icon_status_\\d+ 40.77690,-73.87400", pins);
				Assert.DoesNotContain("40.65681,-73.79361", pins);
				phone.Do("location 40.6569 -73.7937");
				phone.Do("tap lnAirport");
				// In the JFK Hold lot: its row is the one to update, and the airport-wide Busy/Slow stay hidden.
				var rows = WaitFor(phone, "\"JFK Hold\"").Replace("\r", "");
				Assert.Contains("view lga_p5 RelativeLayout\nview view_background View background #ffffffff\nview imageView_icon ImageView image icn_airport\nview textView_title TextView \"LGA P5\"", rows);
				Assert.Contains("view jfklayout RelativeLayout\nview view_background View background #fffffc00", rows);
				Assert.Contains("view textView_title TextView \"JFK SHO\"", rows);
				Assert.DoesNotContain("btnBusy", rows);
				phone.Do("tap buttonUpdate");
				WaitFor(phone, "view listViewPercents ListView");
				phone.Do("item listViewPercents 3");
				phone.Do("tap btnMed");
				phone.Do("tap btnUpdatePad");
				rows = WaitFor(phone, "view textView_status TextView \"30\"").Replace("\r", "");
				Assert.Contains("\"JFK Hold\"\nview textView_status TextView \"30\"", rows);
				Assert.Equal(new AirportState(30, "med"), Airport("JFK"));
				GoOffline(phone);
			}
		}

		[Fact]
		public void BusyAndSlowShowOnlyInsideAnAirportOutsideItsLotsAndUpdateItsPin()
		{
			using (var phone = Online("40.6413 -73.7781"))
			{
				WaitFor(phone, "marker: icon_status_", ever: true);
				phone.Do("location 40.6414 -73.7782");
				WaitFor(phone, "view btnBusy TextView \"BUSY\"");
				phone.Do("tap lnAirport");
				WaitFor(phone, "view tvAirportName TextView \"JFK\"");
				phone.Do("tap btnBusy");
				WaitFor(phone, "marker: icon_status_50 40.64130,-73.77810", ever: true);
				Assert.Equal(new AirportState(50, "med"), Airport("jfk"));
				phone.Do("tap btnSlow");
				WaitFor(phone, "marker: icon_status_100 40.64130,-73.77810", ever: true);
				Assert.Equal(new AirportState(100, "med"), Airport("jfk"));
				// Into the JFK Hold lot, then out of every airport.
				phone.Do("location 40.6569 -73.7937");
				WaitFor(phone, "btnBusy", gone: true);
				phone.Do("location 40.6414 -73.7782");
				WaitFor(phone, "btnBusy");
				phone.Do("location " + Midtown);
				Assert.DoesNotContain("tvAirportName", WaitFor(phone, "btnSlow", gone: true));
				GoOffline(phone);
			}
		}

		[Fact]
		public void NewsAndEventsTickAndTheHailButtonAddsAReportThatShows()
		{
			using (var phone = Online("40.7484 -73.9857"))
			{
				WaitFor(phone, "view newsText TextView \"Holiday traffic rules on 5th Ave until Jan 2\"");
				WaitFor(phone, "view newsText TextView \"JFK Terminal 1 pickups moved to lot C\"");
				phone.Do("tap lnEvent");
				WaitFor(phone, "view newsEventsText TextView \"Evening show at Madison Square Garden\"");
				phone.Do("tap hailBtnBig");
				WaitFor(phone, "marker: hail_icon_blue 40.74840,-73.98570", ever: true);
				lock (Store.Sync)
					Assert.Contains(Store.Reports, r => Store.Num(r, "type") == 0 && Store.Num(r, "lat") == 40.7484 && Store.Num(r, "lng") == -73.9857);
				GoOffline(phone);
			}
		}

		[Fact]
		public void GoingOnlineBeforeAnyFixOpensTheOnlineScreen()
		{
			using (var phone = Online(null))
			{
				// No news until a fix comes (the news timer asks again).
				WaitFor(phone, "view newsText TextView \"\"");
				GoOffline(phone);
			}
		}

		[Fact]
		public void ThePickupTabListsLaterRidesTakesOneAndCancelsIt()
		{
			var id = BookLater("1 Pickup Tab Pl", TimeSpan.FromHours(3));
			try
			{
				using (var phone = Online(Midtown))
				{
					// Open offers and none of the driver's own: green.
					WaitFor(phone, "view lnPickup LinearLayout background #ff00ff00");
					Take(phone, "1 Pickup Tab Pl");
					lock (Store.Sync)
						Assert.Equal(Me, Store.Str(Store.RideById(id), "driver_id"));
					// An own pickup: yellow; three hours away, so no upcoming-trip card yet.
					var online = WaitFor(phone, "view lnPickup LinearLayout background #ffffff00");
					Assert.DoesNotContain("upcomingTrip", online);
					phone.Do("tap lnPickup");
					phone.Do("item myPickupsList " + Row(phone, "myPickupsList", "1 Pickup Tab Pl"));
					WaitFor(phone, "dialog: Cancel this pickup? |");
					phone.Do("alert Yes");
					Row(phone, "availableList", "1 Pickup Tab Pl");
					WaitFor(phone, "row myPickupsList", gone: true);
					lock (Store.Sync)
						Assert.Null(Store.Str(Store.RideById(id), "driver_id"));
					phone.Do("back");
					WaitFor(phone, "view lnPickup LinearLayout background #ff00ff00");
					GoOffline(phone);
				}
			}
			finally
			{
				CancelRide(id);
			}
		}

		[Fact]
		public void StartOnTheUpcomingTripCardAcceptsTheLaterRide()
		{
			var id = BookLater("11 Wall St", TimeSpan.FromMinutes(4.5));
			try
			{
				using (var phone = Online(null))
				{
					Take(phone, "11 Wall St");
					var card = WaitFor(phone, "view startBtn TextView \"START\"");
					Assert.Contains("view pickupAddress TextView \"11 Wall St", card);
					Assert.Matches("view timerView TextView \"[34]min\"", card);
					// Before any fix the ride can't be taken, and the screen stays usable.
					phone.Do("tap startBtn");
					WaitFor(phone, "dialog: Working", gone: true);
					phone.Do("location " + Midtown);
					phone.Do("tap startBtn");
					WaitFor(phone, "activity: TripStartedActivity");
					lock (Store.Sync)
						Assert.Equal(new[] { "Confirmed", Me }, new[] { Store.Str(Store.RideById(id), "status"), Store.Str(Store.RideById(id), "driver_id") });
					Post("/sim/rider_cancel", ("ride_id", id));
					WaitFor(phone, "dialog: Ride Canceled by Passenger |");
					phone.Do("alert OK");
					WaitFor(phone, "activity: OnlineActivity");
					GoOffline(phone);
				}
			}
			finally
			{
				CancelRide(id);
			}
		}

		[Theory]
		[InlineData(30.8, "30min", "You have an upcoming trip in 30 minutes!", false)]
		[InlineData(5.8, "5min", "You have an upcoming trip in 5 minutes!", true)]
		public void AnOwnPickupSoonShowsTheCardAndAReminder(double minutes, string timer, string reminder, bool start)
		{
			var id = BookLater("2 Reminder Row", TimeSpan.FromMinutes(minutes));
			try
			{
				using (var phone = Online(Midtown))
				{
					Take(phone, "2 Reminder Row");
					WaitFor(phone, "notification: Taldero Drive | " + reminder, ever: true);
					var card = WaitFor(phone, "view timerView TextView \"" + timer + "\"");
					Assert.Equal(start, card.Contains("view startBtn"));
					GoOffline(phone);
				}
			}
			finally
			{
				CancelRide(id);
			}
		}

		[Fact]
		public void TheMessageOfTheDayShowsOnceOnlineOpens()
		{
			lock (Store.Sync)
				Store.App["motd"]["message"] = "Drive safely tonight";
			try
			{
				using (var phone = Online(Midtown))
				{
					WaitFor(phone, "dialog: Taldero | Drive safely tonight");
					phone.Do("alert OK");
					GoOffline(phone);
				}
			}
			finally
			{
				lock (Store.Sync)
					Store.App["motd"]["message"] = "";
			}
		}

		[Fact]
		public void AnAdFromTheServerShowsOnTheScreenAndWaitsForItInTheBackground()
		{
			using (var phone = Online(Midtown))
			{
				Post("/sim/ads", ("title", "Airport bonus"), ("text", "Double bonus at JFK tonight"), ("driver_id", Me));
				WaitFor(phone, "dialog: Airport bonus | Double bonus at JFK tonight [OK]");
				phone.Do("alert OK");
				phone.Do("home");
				Post("/sim/ads", ("title", "Later"), ("text", "Seen on coming back"), ("driver_id", Me));
				phone.Do("open");
				Assert.Contains("activity: OnlineActivity", WaitFor(phone, "dialog: Later | Seen on coming back [OK]"));
				phone.Do("alert OK");
				GoOffline(phone);
			}
		}
	}
}
