/*
 * Signs in with driver accounts kept for these tests and drives the phone between the Offline and
 * Online screens. It checks both the screens and what the server's Store records. SignIn creates
 * the phone (optionally on a data directory that keeps the app's saved state), logs in, waits for
 * Offline and sets a location fix. After that, GoOnline confirms the default medallion and
 * GoOffline logs out. Store reads take Store.Sync, and WaitUntil, which comes from ServerTest,
 * polls the server side until a condition holds.
 */
using System;
using System.IO;
using Driver.Tests.Server;
using Microsoft.Extensions.DependencyInjection;
using TalderoServer;
using Xunit;

namespace Driver.Tests.Screens
{
	/// <summary>
	/// Issue 7: going online and offline (jobs 8-11), as the drivers of the data that only these tests use:
	/// shift@taldero.test (d1701, medallion 5J21) and three whose licence is missing, expired or not listed.
	/// Every test that goes online goes offline again, so no ride request is pushed to its driver later.
	/// </summary>
	[Collection("Server")]
	public class OnlineOfflineScreenTests : ServerTest
	{
		const string Shift = "shift@taldero.test";

		public OnlineOfflineScreenTests(ServerFixture fixture) : base(fixture) { }

		/// <summary>
		/// The Store is resolved from the server's services on each access. Every read of it here
		/// takes Store.Sync.
		/// </summary>
		Store Store { get { return fixture.Server.Services.GetRequiredService<Store>(); } }

		/// <summary>
		/// If two phones are given the same dataDir, the second starts with whatever the first
		/// saved, as the same-day sign-in test needs.
		/// </summary>
		Phone SignIn(string email = Shift, string password = "Shift#7001", string dataDir = null)
		{
			var phone = new Phone(fixture.Origin, dataDir);
			phone.LogIn(email, password);
			phone.WaitFor("activity: OfflineActivity");
			// The phone's fix (Online's news look-up reads the last one when it opens).
			phone.Do("location 40.6400 -74.0800");
			return phone;
		}

		static void GoOnline(Phone phone)
		{
			phone.Do("tap goOnlineBtn");
			// Waits for the label of medallion 5J21, so GoOnline only fits drivers whose medallion
			// on record is 5J21.
			phone.WaitFor("\"5J21 (Yellow)\"");
			phone.Do("tap btnConfirmMedallion");
			phone.WaitFor("activity: OnlineActivity");
		}

		static void GoOffline(Phone phone)
		{
			phone.Do("tap buttonLogout");
			phone.WaitFor("activity: OfflineActivity");
		}

		string Availability(string email)
		{
			lock (Store.Sync)
				return Store.Str(Store.DriverByEmail(email), "availability");
		}

		/// <summary>
		/// Each case gives the driver, the name in the drawer, the medallion, the car image, the
		/// plate and the wheelchair value that the confirmation screen should show.
		/// </summary>
		[Theory]
		[InlineData(Shift, "Shift#7001", "Gia Moretti", "5J21", "Toyota_Camry", "T123456C", "No")]
		[InlineData("boston@taldero.test", "Bost#6001", "Rosa Silva", "B46", "CToyota_Camry_black", "MA4006", "No")]
		[InlineData("cambridge@taldero.test", "Camb#6002", "Gil Moreau", "C17", "CToyota_Camry_black", "CAB17", "No")]
		public void GoingOnlineConfirmsTheMedallionAndGoingOfflineReturns(string email, string password, string name, string medallion, string image, string plate, string wheelchair)
		{
			using (var phone = SignIn(email, password))
			{
				phone.Do("tap menuImageView");
				var offline = phone.Do("show");
				Assert.Contains("view profilePictureImageView CircleImageView image jpeg", offline);
				Assert.Contains("view driverNameMenuTextView TextView \"" + name + "\"", offline);
				phone.Do("back");
				phone.Do("tap goOnlineBtn");
				var confirm = phone.WaitFor("\"" + medallion + " (Yellow)\"");
				Assert.Contains("view img_taxi_confirm CircleImageView image " + image, confirm);
				Assert.Contains("view txtInfoMedallionPlate TextView \"" + plate + "\"", confirm);
				// The expiry is expected one year from today, in the local short date format.
				Assert.Contains("view txtInfoMedallionExpiryDate TextView \"" + DateTime.Now.AddYears(1).ToShortDateString() + "\"", confirm);
				Assert.Contains("view txtInfoMedallionWheelchair TextView \"" + wheelchair + "\"", confirm);
				phone.Do("tap btnConfirmMedallion");
				phone.WaitFor("activity: OnlineActivity");
				Assert.Equal("Yes", Availability(email));
				lock (Store.Sync)
					Assert.NotNull(Store.Str(Store.DriverByEmail(email), "vehicle_picture"));
				GoOffline(phone);
				Assert.Equal("No", Availability(email));
			}
		}

		[Fact]
		public void LocationFixesRecentreTheMapAndReachTheServerWhileOnline()
		{
			using (var phone = SignIn())
			{
				phone.Do("location 40.6420 -74.0820");
				phone.WaitFor("camera: 40.64200,-74.08200");
				GoOnline(phone);
				phone.Do("location 40.6455 -74.0855");
				phone.WaitFor("camera: 40.64550,-74.08550");
				// Polls until the server's lat and lon equal the second fix, which was sent while
				// online.
				WaitUntil(() => { lock (Store.Sync) return Store.Num(Store.DriverByEmail(Shift), "lat") == 40.6455 && Store.Num(Store.DriverByEmail(Shift), "lon") == -74.0855; },
					"the server to keep the driver's position");
				GoOffline(phone);
			}
		}

		[Fact]
		public void LeavingOnlineKeepsTheDriverOnlineUntilComingBack()
		{
			using (var phone = SignIn())
			{
				GoOnline(phone);
				phone.Do("home");
				Assert.Contains("notification: Taldero Driver | You are online and will keep receiving trip requests.", phone.Do("show"));
				phone.Do("open");
				// Coming back stopped the service: Offline stays (while it runs, other screens go back to Online).
				GoOffline(phone);
				// After half a second, Offline must still be showing. This confirms that no
				// running service sent the app back to Online.
				phone.Do("wait 0.5");
				Assert.Contains("activity: OfflineActivity", phone.Do("show"));
			}
		}

		[Fact]
		public void SigningInAgainTheSameDayGoesOnlineByItself()
		{
			// The app restarted on the same phone: its saved preferences keep the date Confirm stored.
			var dataDir = Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N"));
			try
			{
				using (var phone = SignIn(dataDir: dataDir))
					GoOnline(phone);
				using (var phone = new Phone(fixture.Origin, dataDir))
				{
					phone.WaitFor("activity: InitialAuthenticationActivity");
					phone.Do("location 40.6400 -74.0800");
					// On the first screen, tapping log in without typing any credentials reaches
					// Online directly.
					phone.Do("tap btnLogIn");
					phone.WaitFor("activity: OnlineActivity");
					GoOffline(phone);
				}
			}
			finally
			{
				Directory.Delete(dataDir, true);
			}
		}

		[Theory]
		[InlineData("nolicence@taldero.test", "Shift#7002", "License not provided")]
		[InlineData("expired@taldero.test", "Shift#7003", "Driver License Expired")]
		[InlineData("unlisted@taldero.test", "Shift#7004", "Driver License Not Found")]
		public void GoOnlineIsRefusedWithoutAValidLicence(string email, string password, string alert)
		{
			using (var phone = SignIn(email, password))
			{
				phone.Do("tap goOnlineBtn");
				// The alert appears while the Offline screen stays underneath it.
				Assert.Contains("activity: OfflineActivity", phone.WaitFor("dialog: " + alert + " |"));
			}
		}

		/// <summary>
		/// The first case is a known medallion. The second is an unknown one, which shows "Not
		/// Found" with a blank plate and wheelchair value. The third contains a '#', so the
		/// medallion on record is shown instead.
		/// </summary>
		[Theory]
		[InlineData("7K44", "7K44 (Yellow)", "T654321C", "Yes")]
		[InlineData("9Z99", "9Z99 (Not Found)", " ", " ")]
		// The look-up fails (the server refuses the query cut at '#'): the medallion on record stands in.
		[InlineData("5J#1", "5J#1 (Yellow)", "5J21", "No")]
		public void TypingAMedallionLooksItUp(string medallion, string number, string plate, string wheelchair)
		{
			using (var phone = SignIn())
			{
				phone.Do("tap goOnlineBtn");
				phone.WaitFor("\"5J21 (Yellow)\"");
				phone.Do("type txtMedallionNumber " + medallion);
				var screen = phone.WaitFor("view txtInfoMedallionNumber TextView \"" + number + "\"");
				Assert.Contains("view txtInfoMedallionPlate TextView \"" + plate + "\"", screen);
				Assert.Contains("view txtInfoMedallionWheelchair TextView \"" + wheelchair + "\"", screen);
			}
		}

		[Fact]
		public void ConfirmWithoutAMedallionIsRefused()
		{
			using (var phone = SignIn())
			{
				phone.Do("tap goOnlineBtn");
				phone.WaitFor("\"5J21 (Yellow)\"");
				// Typing no text clears the medallion field before Confirm is tapped.
				phone.Do("type txtMedallionNumber");
				phone.Do("tap btnConfirmMedallion");
				Assert.Contains("activity: ConfirmMedallionActivity", phone.WaitFor("dialog: Error | Must provide medallion number"));
			}
		}
	}
}
