/*
 * Drives a phone signed in with a driver account kept for these tests through the screens of the
 * Offline and Online drawers, checking each screen's text dump. Every test starts with SignIn,
 * which leaves the phone on the Offline screen, and then opens screens with Open or with taps on
 * the drawer. The server fixture is shared through the "Server" collection. The last test goes
 * online, so its finally block logs the driver out on the server.
 */
using System;
using Driver.Tests.Server;
using Xunit;

namespace Driver.Tests.Screens
{
	/// <summary>
	/// The menu screens of the Offline and Online drawers (job 24), as the driver of the data that
	/// only these tests use (menu@taldero.test, d1010: one finished ride, payouts enrolled) sees them.
	/// </summary>
	[Collection("Server")]
	public class MenuScreenTests
	{
		readonly ServerFixture fixture;

		public MenuScreenTests(ServerFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// The phone is returned already on the Offline screen. The caller owns it and disposes it
		/// with using.
		/// </summary>
		static Phone SignIn(string origin)
		{
			var phone = new Phone(origin);
			phone.LogIn("menu@taldero.test", "Menu#1010");
			phone.WaitFor("activity: OfflineActivity");
			return phone;
		}

		/// <summary>Opens the Offline drawer's item and waits for the text its screen shows once loaded.</summary>
		static string Open(Phone phone, string item, string text)
		{
			// The drawer has to be open before "menu" can pick an item. The screen text that holds
			// the awaited text is returned, so callers can assert on that same snapshot.
			phone.Do("tap menuImageView");
			phone.Do("menu " + item);
			return phone.WaitFor(text);
		}

		[Fact]
		public void TripHistoryListsTheRidesAndShowsOne()
		{
			using (var phone = SignIn(fixture.Origin))
			{
				// The row prints the booking time in local time with the current culture's general
				// "g" pattern, so the expected text is built the same way.
				var booked = new DateTime(2026, 11, 28, 13, 30, 0, DateTimeKind.Utc).ToLocalTime();
				Assert.Contains($"row itemsList 0 \"{booked:g} Grand Central Terminal, New York -> Yankee Stadium, Bronx, NY (Completed)\"",
					Open(phone, "trip_history", "\"1 trips\""));
				phone.Do("item itemsList 0");
				phone.WaitFor("dialog: Trip r-5101 | Omar: Grand Central Terminal, New York, NY -> Yankee Stadium, Bronx, NY (Finished), $24.00");
			}
		}

		[Fact]
		public void EarningsCoverTheDayAndTheWeekSinceMonday()
		{
			// Steps back to this week's Monday. For Sunday (0), (0+6)%7 gives 6 days back. For
			// Wednesday (3), (3+6)%7 gives 2 days back.
			var monday = DateTime.Today.AddDays(-(((int)DateTime.Today.DayOfWeek + 6) % 7));
			using (var phone = SignIn(fixture.Origin))
			{
				// Both expected texts use the current culture's short date "d" pattern, the same
				// way the screens print it.
				Assert.Contains("activity: DailyEarningsActivity", Open(phone, "daily", $"\"Since {DateTime.Today:d}: $0.00\""));
				phone.Do("back");
				phone.WaitFor("activity: OfflineActivity");
				Assert.Contains("activity: WeeklyEarningsActivity", Open(phone, "weekly", $"\"Since {monday:d}: $0.00\""));
			}
		}

		[Fact]
		public void BalanceShowsThePayoutsAndRequestsTheWholeBalance()
		{
			using (var phone = SignIn(fixture.Origin))
			{
				Open(phone, "balance", "\"Balance: $21.39 (New)\"");
				// Requesting a payout takes the whole balance, $21.39. The request becomes the
				// first row, and the header drops to $0.00.
				phone.Do("tap btnRequestPayout");
				// The row is awaited first, then the balance is checked on that same snapshot.
				Assert.Contains("\"Balance: $0.00 (New)\"", phone.WaitFor($"row itemsList 0 \"{DateTime.UtcNow:d} $21.39 Requested\""));
			}
		}

		[Fact]
		public void RatingsShowTheAverageAndEachTopic()
		{
			using (var phone = SignIn(fixture.Origin))
			{
				// Rows are numbered from 0, so row 2 is the third topic, which is Courtesy.
				var screen = Open(phone, "ratings", "\"Rating: 5.0 (1 reviews), 1 rides, 0 cancelled\"");
				Assert.Contains("row itemsList 2 \"Courtesy: 4.0 (1)\"", screen);
			}
		}

		[Fact]
		public void HelpOpensFaqsAndChats_InviteSharesAndAboutShowsTheVersion()
		{
			using (var phone = SignIn(fixture.Origin))
			{
				Open(phone, "help", "view btnChat");
				phone.Do("tap btnFaqs");
				Assert.Contains("\"FAQs: category driver\"", phone.WaitFor("activity: FreshchatActivity"));
				phone.Do("back");
				phone.WaitFor("activity: HelpActivity");
				phone.Do("tap btnChat");
				Assert.Contains("\"Conversations\"", phone.WaitFor("activity: FreshchatActivity"));
				phone.Do("back");
				phone.Do("back");
				phone.WaitFor("activity: OfflineActivity");

				Open(phone, "invite", "view btnInvite");
				phone.Do("tap btnInvite");
				Assert.Contains("invites you to ride with Taldero.", phone.WaitFor("intent: chooser \"Invite a passenger\" android.intent.action.SEND type=text/plain android.intent.extra.TEXT="));
				phone.Do("back");
				phone.Do("back");
				phone.WaitFor("activity: OfflineActivity");

				Open(phone, "about_usFooter", "view versionText TextView \"Version 2.4.0 (240)\"");
			}
		}

		[Fact]
		public void EditProfileSavesTheNameThePasswordAndThePicture()
		{
			using (var phone = SignIn(fixture.Origin))
			{
				phone.Do("tap menuImageView");
				phone.Do("tap navHeader");
				// Carriage returns are stripped so the "\n" in the expected text matches. The
				// newline right after CircleImageView shows that no image is loaded yet.
				Assert.Contains("view profilePictureImageView CircleImageView\n", phone.WaitFor("activity: EditProfileActivity").Replace("\r", ""));
				phone.Do("type firstNameField Maya");
				phone.Do("tap btnSaveProfile");
				phone.WaitFor("dialog: Profile saved");
				phone.Do("alert OK");
				// The new password is taken when it is then changed back.
				foreach (var (old, now) in new[] { ("Menu#1010", "Menu#2020"), ("Menu#2020", "Menu#1010") })
				{
					// Each pass types the current password and then a new one. The second pass can
					// only succeed if the first change was saved, and it leaves the account on its
					// original password for the other tests.
					phone.Do("type oldPasswordField " + old);
					phone.Do("type passwordField " + now);
					phone.Do("tap btnChangePassword");
					phone.WaitFor("dialog: Password changed");
					phone.Do("alert OK");
				}
				phone.Do("tap profilePictureImageView");
				phone.WaitFor("intent: chooser \"Select Picture\" android.intent.action.GET_CONTENT type=image/*");
				// "pick" answers the chooser with an image. The view then shows it as a 64x64
				// JPEG.
				phone.Do("pick");
				phone.WaitFor("view profilePictureImageView CircleImageView image jpeg 64x64");
				phone.Do("wait 1");
				phone.Do("back");
				phone.WaitFor("activity: OfflineActivity");
				phone.Do("tap menuImageView");
				// The drawer header joins the saved first name with the account's existing last
				// name.
				phone.WaitFor("view driverNameMenuTextView TextView \"Maya Chen\"");
				// Opened again, the screen shows the picture the server now serves.
				phone.Do("tap navHeader");
				phone.WaitFor("activity: EditProfileActivity");
				phone.WaitFor("view profilePictureImageView CircleImageView image jpeg 64x64");
			}
		}

		[Theory]
		[InlineData("wrong#1010", "Menu#3030", "invalidPassword")]
		[InlineData("Menu#1010", "abc", "internalError")]
		public void RefusedPasswordChangeShowsItsAlert(string old, string now, string reason)
		{
			using (var phone = SignIn(fixture.Origin))
			{
				phone.Do("tap menuImageView");
				phone.Do("tap navHeader");
				phone.WaitFor("activity: EditProfileActivity");
				phone.Do("type oldPasswordField " + old);
				phone.Do("type passwordField " + now);
				phone.Do("tap btnChangePassword");
				phone.WaitFor($"dialog: Couldn't change password | Changing the password returned {reason}.");
			}
		}

		[Fact]
		public void OnlineDrawerOpensEachScreenAndTheProfile()
		{
			using (var phone = SignIn(fixture.Origin))
			{
				try
				{
					// Going online waits for the licence look-up that follows the sign-in; the Online screen needs a fix.
					phone.Do("location 40.64 -74.08");
					// Taps "go online" every half second for up to 20 seconds, until the medallion
					// confirmation opens. If the deadline passes, the loop just stops, and the
					// WaitFor after it fails.
					var end = DateTime.UtcNow.AddSeconds(20);
					while (!phone.Do("show").Contains("activity: ConfirmMedallionActivity") && DateTime.UtcNow < end)
					{
						phone.Do("tap goOnlineBtn");
						phone.Do("wait 0.5");
					}
					phone.WaitFor("view txtInfoMedallionPlate TextView \"T123456C\"");
					phone.Do("tap btnConfirmMedallion");
					phone.WaitFor("activity: OnlineActivity");
					// Each pair is an Online drawer item and the text its screen shows once
					// loaded. A prefix such as "Balance: $" accepts whatever amount the other
					// tests left behind.
					foreach (var (item, text) in new[] { ("nav_trip_history", "\"1 trips\""), ("nav_balance", "\"Balance: $"), ("nav_daily_earnings", "\"Since "),
						("nav_weekly_earnings", "\"Since "), ("nav_ratings", "\"Rating: "), ("nav_help", "view btnChat"), ("nav_invite", "view btnInvite"), ("nav_about", "view versionText") })
					{
						phone.Do("tap lnMenu");
						phone.Do("menu " + item);
						phone.WaitFor(text);
						phone.Do("back");
						phone.WaitFor("activity: OnlineActivity");
					}
					phone.Do("tap lnMenu");
					phone.Do("tap navHeader");
					phone.WaitFor("activity: EditProfileActivity");
					// Waiting one second and then checking again shows that the profile screen
					// stays open and is not closed by itself.
					phone.Do("wait 1");
					Assert.Contains("activity: EditProfileActivity", phone.Do("show"));
					phone.Do("back");
					phone.WaitFor("activity: OnlineActivity");
				}
				finally
				{
					// Signed out, so the server pushes no rider's request to this driver in other tests.
					fixture.Post("/api/v1/driver/user/logout", ("user_id", "d1010"));
				}
			}
		}
	}
}
