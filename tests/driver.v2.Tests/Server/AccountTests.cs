/*
 * Calls the core's sign-in and account methods directly, through the helpers of the shared server
 * test base. Each call is given a failure callback that completes with its status and a success
 * callback that completes with "ok", so every assertion compares a status enum or "ok". The checks
 * cover refused sign-ins, a duplicate registration, password recovery with no code sent, and the
 * calls an unverified driver is refused.
 */
using Model;
using Model.User;
using Taldero.Common;
using Xunit;

namespace Driver.Tests.Server
{
	/// <summary>
	/// Issue 3: the refusals of the core's sign-in and account calls that the app's screens never provoke (the jobs
	/// themselves run through the screens, tests/driver.v2.Tests/Screens).
	/// </summary>
	[Collection("Server")]
	public class AccountTests : ServerTest
	{
		public AccountTests(ServerFixture fixture) : base(fixture) { }

		[Theory]
		[InlineData("deleted@taldero.test", "Gone#3003", "231", LoginStatus.deleted)]
		[InlineData("inactive@taldero.test", "Idle#4004", "231", LoginStatus.inactivated)]
		[InlineData("driver@taldero.test", "Taxi#1001", "199", LoginStatus.appNotSupported)]
		public void SignIn_Refused_ReachesCallerWithItsStatus(string email, string password, string versionId, LoginStatus status)
		{
			Assert.Equal<object>(status, TrySignIn(email, password, versionId));
			// A refused sign-in leaves the data store signed out.
			Assert.False(TalderoDataStore.isLogged);
		}

		[Fact]
		public void AccountCalls_TheScreensNeverSendAreRefused()
		{
			var email = NewEmail();
			Register(email, "First#111");
			// The same e-mail in upper case counts as already in use.
			Assert.Equal<object>(RegisterDriverStatus.emailAlreadyInUse, TryRegister(email.ToUpper(), "First#222", out _));
			Assert.Equal<object>("ok", Call<object>(t => users.checkDriverForPasswordRecovery(email, f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			// The recovery check succeeds but leaves no stored code, so the password update with
			// "0000" below fails.
			Assert.Null(NewDriverDataStore.otp);
			Assert.Equal<object>(UpdateDriverPasswordStatus.internalError, Call<object>(t => users.updateDriverPassword(email, "0000", "Second#222", f => t.TrySetResult(f), () => t.TrySetResult("ok"))));

			SignIn("unverified@taldero.test", "Wait#5005");
			Assert.Equal<object>(OnOffJobStatus.internalError, Call<object>(t => users.onJob("d1005", f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			// The dashboard still loads for the unverified driver, but the job flag stays off and
			// the location update is refused.
			Assert.Equal<object>("ok", Call<object>(t => users.getDriverDashboard("d1005", f => t.TrySetResult(f), () => t.TrySetResult("ok"), true)));
			Assert.False(TalderoDataStore.onJob);
			Assert.Equal<object>(UpdateDriverLocationStatus.internalError, Call<object>(t => users.updateDriverLocation("d1005", "r-none", 40.7, -74.0, 90, 5, 120, "", f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
		}
	}
}
