/*
 * Screen tests that drive the Android app through a Phone harness against the shared test server:
 * the full sign-up with phone code, picture and payout, each form's validation alerts, an
 * unverified driver's path, password recovery and the update screen. Codes the app never displays,
 * and the saved driver records the tests check, are read from the server's Store under Store.Sync.
 * The form helpers type a set of good values and let a test replace chosen fields by name and
 * value pairs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Driver.Tests.Server;
using Microsoft.Extensions.DependencyInjection;
using TalderoServer;
using Xunit;

namespace Driver.Tests.Screens
{
	/// <summary>Issue 9: sign-up, a driver not yet verified, forgotten password and the update screen, through the host.</summary>
	[Collection("Server")]
	public class AccountScreenTests : ServerTest
	{
		/// <summary>
		/// Counter shared across tests so that each sign-up uses a fresh phone number, 6465553001
		/// and upward.
		/// </summary>
		static int phones;

		public AccountScreenTests(ServerFixture fixture) : base(fixture) { }

		/// <summary>
		/// Resolved from the running server's services on each access, so tests see the same store
		/// that the endpoints write to.
		/// </summary>
		Store Store { get { return fixture.Server.Services.GetRequiredService<Store>(); } }

		static string NewPhone()
		{
			return "646555" + (3000 + Interlocked.Increment(ref phones));
		}

		static void OpenSignUp(Phone phone)
		{
			phone.WaitFor("activity: InitialAuthenticationActivity");
			phone.Do("tap btnSignUp");
			phone.WaitFor("activity: CreateAccountActivity");
		}

		/// <summary>Fills the sign-up form with good values, each key of bad replacing its field, and taps next.</summary>
		static void CreateAccount(Phone phone, string email, string number, params string[] bad)
		{
			var fields = new Dictionary<string, string> {
				["firstNameField"] = "Nina", ["lastNameField"] = "Park", ["phoneNumberField"] = number, ["emailField"] = email,
				["passwordField"] = "Secret#1", ["confirmPasswordField"] = "Secret#1", ["tlcField"] = "5234567",
			};
			// bad holds pairs of field name and value, so its length must be even; a name that is
			// not among the defaults adds a field.
			for (int i = 0; i < bad.Length; i += 2)
				fields[bad[i]] = bad[i + 1];
			foreach (var field in fields)
				phone.Do("type " + field.Key + " " + field.Value);
			phone.Do("tap floatingNext");
		}

		/// <summary>Fills the payout form with good values, each key of bad replacing its field, and submits.</summary>
		static void AddPaymentInfo(Phone phone, params string[] bad)
		{
			var fields = new Dictionary<string, string> {
				["apiStreetField"] = "1 Main St", ["cityField"] = "New York", ["stateField"] = "NY", ["zipField"] = "10001",
				["dayField"] = "5", ["yearField"] = "1990", ["apiAccountNumberField"] = "12345678", ["apiRoutingNumberField"] = "021000021",
			};
			// The SSN goes into nine boxes, ssn1 to ssn9, one digit each.
			for (int i = 1; i <= 9; i++)
				fields["ssn" + i] = i.ToString();
			for (int i = 0; i < bad.Length; i += 2)
				fields[bad[i]] = bad[i + 1];
			// Typing starts only once the payout screen is showing.
			phone.WaitFor("activity: AddPaymentInfoActivity");
			foreach (var field in fields)
				phone.Do("type " + field.Key + " " + field.Value);
			phone.Do("tap btnSubmitPayment");
		}

		/// <summary>Registers a new driver and gives it a profile picture, as the sign-up screens do.</summary>
		string RegisterWithPicture(string email)
		{
			var id = Register(email, "Secret#1");
			var jpeg = File.ReadAllBytes(Path.Combine(TalderoServer.Program.DataDir(), "pictures", "d1001.jpg"));
			// The picture goes as base64 text in a multipart part named picture.b64; the upload
			// counts only if the reply has status 1.
			using (var http = new HttpClient())
			using (var form = new MultipartFormDataContent { { new StringContent(id), "user_id" }, { new StringContent(Convert.ToBase64String(jpeg)), "picture.b64", "picture.b64" } })
				Assert.Contains("\"status\":\"1\"", http.PostAsync(fixture.Origin + "/api/v1/driver/user/upload_profile_image", form).Result.Content.ReadAsStringAsync().Result);
			return id;
		}

		[Fact]
		public void SignUpRegistersTheDriverWithPictureAndPayoutThenTheDriverSignsIn()
		{
			string email = NewEmail(), number = NewPhone();
			using (var phone = new Phone(fixture.Origin))
			{
				// After another driver's sign-in in the same app, a licence that no open data holds is still refused.
				phone.LogIn("driver@taldero.test", "Taxi#1001");
				phone.WaitFor("activity: OfflineActivity");
				phone.Do("tap menuImageView");
				phone.Do("tap signOutBtn");
				OpenSignUp(phone);
				CreateAccount(phone, email, number, "tlcField", "8888888");
				phone.WaitFor("activity: VerifyNumberActivity");
				string code;
				// The sent code is taken from the server's store, keyed by the typed number,
				// because the app never shows it.
				lock (Store.Sync)
					code = Store.PhoneOtps[number];
				phone.Do("type codeField " + code);
				phone.Do("tap btnVerify");
				// The licence is refused only after the code is verified, not while the form is
				// being filled.
				phone.WaitFor("dialog: License not found");
				phone.Do("alert OK");
				// Back returns to the sign-up form, where the picture is added before the retry
				// with a good licence.
				phone.Do("back");
				phone.WaitFor("activity: CreateAccountActivity");
				phone.Do("tap btnProfilePicture");
				phone.Do("pick");
				Assert.Contains("view btnProfilePicture CircleImageView image jpeg 64x64", phone.WaitFor("activity: CreateAccountActivity"));
				CreateAccount(phone, email, number);
				phone.WaitFor("activity: VerifyNumberActivity");
				phone.Do("type codeField 99999");
				phone.Do("tap btnVerify");
				// A wrong code keeps the driver on the verify screen, and the real code read again
				// still works.
				phone.WaitFor("dialog: Invalid Code");
				phone.Do("alert OK");
				lock (Store.Sync)
					code = Store.PhoneOtps[number];
				phone.Do("type codeField " + code);
				phone.Do("tap btnVerify");
				AddPaymentInfo(phone);
				phone.WaitFor("dialog: Success");
				phone.Do("alert OK");
				phone.WaitFor("activity: InitialAuthenticationActivity");
				lock (Store.Sync)
				{
					var driver = Store.DriverByEmail(email);
					Assert.Equal("Nina", Store.Str(driver, "first_name"));
					var picture = Store.Picture(Store.Str(driver, "driver_picture"));
					// The stored picture must end with the JPEG end-of-image bytes, which shows
					// the upload was kept whole.
					Assert.Equal(new byte[] { 0xff, 0xd9 }, picture.Skip(picture.Length - 2));
					Assert.Equal("021000021", Store.Str(driver["ach"], "bank_routing_number"));
				}
				phone.LogIn(email, "Secret#1");
				// A freshly registered driver signs in only as far as this alert.
				phone.WaitFor("dialog: Not Verified Yet");
			}
		}

		[Theory]
		[InlineData("Must provide first name", "firstNameField", " ")]
		[InlineData("Invalid Email address", "emailField", "nina@")]
		[InlineData("Password does not match", "confirmPasswordField", "Secret#2")]
		[InlineData("Must provide your license information", "tlcField", "")]
		[InlineData("Email is already in use", "emailField", "driver@taldero.test")]
		[InlineData("Phone number is already in use", "phoneNumberField", "2125550101")]
		[InlineData("Mobile number is invalid", "phoneNumberField", "1125550101")]
		public void SignUpRefusesABadFieldWithItsAlert(string alert, string field, string value)
		{
			using (var phone = new Phone(fixture.Origin))
			{
				OpenSignUp(phone);
				CreateAccount(phone, NewEmail(), NewPhone(), field, value);
				// Each alert leaves the phone on the sign-up screen; two rows use an email and a
				// phone number that already belong to a registered driver.
				Assert.Contains("activity: CreateAccountActivity", phone.WaitFor(alert));
			}
		}

		[Fact]
		public void UnverifiedDriverAddsPictureThenPayoutThenIsToldNotVerifiedYet()
		{
			var email = NewEmail();
			Register(email, "Secret#1");
			using (var phone = new Phone(fixture.Origin))
			{
				phone.LogIn(email, "Secret#1");
				// Without a picture, the driver is sent to the picture screen first; after it is
				// saved, the next sign-in opens the payout form, and the one after that shows the
				// not-verified alert.
				phone.WaitFor("activity: AddProfilePictureActivity");
				phone.Do("tap btnChoosePicture");
				phone.Do("pick");
				phone.Do("tap btnSavePicture");
				phone.LogIn(email, "Secret#1");
				AddPaymentInfo(phone);
				phone.WaitFor("dialog: Success");
				phone.Do("alert OK");
				phone.LogIn(email, "Secret#1");
				phone.WaitFor("dialog: Not Verified Yet");
				phone.Do("alert OK");
				phone.WaitFor("activity: InitialAuthenticationActivity");
			}
		}

		[Theory]
		[InlineData("State should be 2 characters length", "stateField", "N")]
		[InlineData("ZIP Code should be 5 characters length", "zipField", "1000")]
		[InlineData("Please enter a valid date of birth.", "dayField", "32")]
		[InlineData("This year of birth cannot be accepted.", "yearField", "2015")]
		[InlineData("SSN should be 9 characters length", "ssn5", "")]
		[InlineData("Routing Number should be 9 characters length.", "apiRoutingNumberField", "02100002")]
		[InlineData("Routing Number is invalid", "apiRoutingNumberField", "021000022")]
		public void PayoutInfoRefusesABadFieldWithItsAlert(string alert, string field, string value)
		{
			var email = NewEmail();
			// This driver already has a picture, so signing in goes straight to the payout form.
			RegisterWithPicture(email);
			using (var phone = new Phone(fixture.Origin))
			{
				phone.LogIn(email, "Secret#1");
				AddPaymentInfo(phone, field, value);
				// Routing number 021000022 has the right length but a weighted sum of 31, so it
				// fails the checksum; with one SSN box empty, the SSN has eight digits.
				Assert.Contains("activity: AddPaymentInfoActivity", phone.WaitFor(alert));
			}
		}

		[Fact]
		public void ForgottenPasswordIsChangedWithTheMailedCode()
		{
			var email = NewEmail();
			var id = Register(email, "Secret#1");
			using (var phone = new Phone(fixture.Origin))
			{
				phone.WaitFor("activity: InitialAuthenticationActivity");
				phone.Do("tap btnLogIn");
				phone.WaitFor("activity: LoginActivity");
				phone.Do("tap forgotPasswordBtn");
				phone.WaitFor("activity: RecoverMainActivity");
				phone.Do("type emailField nobody@taldero.test");
				phone.Do("tap btnSendCode");
				// An email with no account gives the recovery failure alert, and the screen stays
				// for another try.
				phone.WaitFor("Recovery returned notFound");
				phone.Do("alert OK");
				phone.Do("type emailField " + email);
				phone.Do("tap btnSendCode");
				phone.WaitFor("dialog: Code sent");
				phone.Do("alert OK");
				string code;
				lock (Store.Sync)
					code = Store.Str(Store.DriverById(id), "recovery_otp");
				phone.Do("type codeField " + code);
				phone.Do("type passwordField Changed#2");
				phone.Do("tap btnChangePassword");
				phone.WaitFor("dialog: Password changed");
				phone.Do("alert OK");
				phone.WaitFor("activity: LoginActivity");
				phone.Do("type emailField " + email);
				phone.Do("type passwordField Changed#2");
				phone.Do("tap logInBtn");
				// The new password signs in; the driver has no picture yet, so the picture screen
				// opens.
				phone.WaitFor("activity: AddProfilePictureActivity");
			}
		}

		[Fact]
		public void LauncherOpensTheUpdateScreenWhenTheServerHasANewerBuild()
		{
			var apps = Store.App["apps"].AsArray();
			lock (Store.Sync)
				foreach (var app in apps)
					app["latest_build"] = 241;
			try
			{
				using (var phone = new Phone(fixture.Origin))
				{
					phone.WaitFor("activity: UpdateActivity");
					phone.Do("tap btnUpdate");
					// Tapping update opens a view intent for the store page.
					phone.WaitFor("intent: android.intent.action.VIEW http://play.google.com/store/apps/details?id=com.taldero.driver");
				}
			}
			finally
			{
				lock (Store.Sync)
					foreach (var app in apps)
						app["latest_build"] = 240;
			}
		}
	}
}
