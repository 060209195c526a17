/*
 * Signs in through the app's screens on a fresh phone per test: a known driver reaches the offline
 * screen, with the driver's name in the drawer header, and a refused sign-in stays on the login
 * screen with its alert.
 */
using Driver.Tests.Server;
using Xunit;

namespace Driver.Tests.Screens
{
	[Collection("Server")]
	public class SignInScreenTests
	{
		readonly ServerFixture fixture;

		public SignInScreenTests(ServerFixture fixture)
		{
			this.fixture = fixture;
		}

		/// <summary>
		/// Before typing, checks that the launcher shows the log-in button.
		/// </summary>
		static void LogIn(Phone phone, string email, string password)
		{
			Assert.Contains("view btnLogIn", phone.WaitFor("activity: InitialAuthenticationActivity"));
			phone.LogIn(email, password);
		}

		[Fact]
		public void SignInReachesTheOfflineScreenWithTheDriversName()
		{
			using (var phone = new Phone(fixture.Origin))
			{
				LogIn(phone, "driver@taldero.test", "Taxi#1001");
				phone.WaitFor("activity: OfflineActivity");
				// The name stands in the drawer's header.
				phone.Do("tap menuImageView");
				// The drawer is opened first because the name is in its header.
				Assert.Contains("view driverNameMenuTextView TextView \"Ana Lopez\"", phone.Do("show"));
			}
		}

		[Theory]
		[InlineData("driver@taldero.test", "wrong", "Invalid User or Password")]
		[InlineData("", "Taxi#1001", "Must provide email address")]
		public void RefusedSignInShowsItsAlert(string email, string password, string alert)
		{
			using (var phone = new Phone(fixture.Origin))
			{
				LogIn(phone, email, password);
				// A refused sign-in stays on LoginActivity while the alert is shown.
				Assert.Contains("activity: LoginActivity", phone.WaitFor(alert));
			}
		}
	}
}
