using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Communication;
using Communication.APIReturn;
using Model;
using Model.User;
using Taldero.Common;
using Xunit;

namespace Driver.Tests.Server
{
	/// <summary>Issue 3: the core's sign-in, session and account jobs against the server stand-in.</summary>
	[Collection("Server")]
	public class AccountTests : ServerTest
	{
		public AccountTests(ServerFixture fixture) : base(fixture) { }

		static byte[] DataPicture(string name)
		{
			return File.ReadAllBytes(Path.Combine(TalderoServer.Program.DataDir(), "pictures", name));
		}

		[Fact]
		public void SignIn_ReachesIdentified_WithDriverAppInfoAndPictures()
		{
			SignIn("driver@taldero.test", "Taxi#1001");

			Assert.Equal("Identified", LoginState());
			Assert.True(TalderoDataStore.isLogged);
			Assert.Equal("d1001", TalderoDataStore.userId);
			Assert.Equal("Ana", TalderoDataStore.firstName);
			Assert.Equal("Camry/T123456C", TalderoDataStore.vehicleDescription);
			Assert.Equal(TalderoExtraDriverLicenseType.taxi, TalderoDataStore.extraDriverLicenseType);
			Assert.Equal("pubsub.taldero.test", TalderoDataStore.xmppHostName);
			WaitUntil(() => TalderoDataStore.profilePictureState == LoadState.Loaded && TalderoDataStore.vehiclePictureState == LoadState.Loaded, "both pictures");
			Assert.Equal(DataPicture("d1001.jpg"), TalderoDataStore.profilePicture);
			Assert.Equal(DataPicture("v1001.jpg"), TalderoDataStore.vehiclePicture);
		}

		[Theory]
		[InlineData("driver@taldero.test", "Taxi#1002", "231", LoginStatus.notFound)]
		[InlineData("nobody@taldero.test", "Taxi#1001", "231", LoginStatus.notFound)]
		[InlineData("deleted@taldero.test", "Gone#3003", "231", LoginStatus.deleted)]
		[InlineData("inactive@taldero.test", "Idle#4004", "231", LoginStatus.inactivated)]
		[InlineData("driver@taldero.test", "Taxi#1001", "199", LoginStatus.appNotSupported)]
		public void SignIn_Refused_ReachesCallerWithItsStatus(string email, string password, string versionId, LoginStatus status)
		{
			Assert.Equal<object>(status, TrySignIn(email, password, versionId));
			Assert.False(TalderoDataStore.isLogged);
		}

		[Fact]
		public void SignOut_EndsTheSessionOnBothSides()
		{
			SignIn("second@taldero.test", "Cab@2002");

			SignOut();

			Assert.Equal("UnknownUserState", LoginState());
			Assert.Equal<object>(GetDashboardStatus.internalError, Call<object>(t => users.getDriverDashboard("d1002", f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
		}

		[Fact]
		public void OnJobThenOffJob_FollowTheServer()
		{
			SignIn("second@taldero.test", "Cab@2002");

			Assert.Equal<object>("ok", Call<object>(t => users.onJob("d1002", f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			Assert.True(TalderoDataStore.onJob);
			Assert.Equal<object>("ok", Call<object>(t => users.offJob("d1002", f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			Assert.False(TalderoDataStore.onJob);
		}

		[Fact]
		public void OnJob_UnverifiedDriver_IsRefusedAndStaysOffJob()
		{
			SignIn("unverified@taldero.test", "Wait#5005");

			Assert.Equal<object>(OnOffJobStatus.internalError, Call<object>(t => users.onJob("d1005", f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			Assert.Equal<object>("ok", Call<object>(t => users.getDriverDashboard("d1005", f => t.TrySetResult(f), () => t.TrySetResult("ok"), true)));
			Assert.False(TalderoDataStore.onJob);
		}

		[Fact]
		public void LocationUpdate_IsKept_AndOneForAnotherRideIsRefused()
		{
			SignIn("second@taldero.test", "Cab@2002");

			Assert.Equal<object>("ok", Call<object>(t => users.updateDriverLocation("d1002", 40.7128, -74.006, 90, 5, f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			var dashboard = Call<TalderoDriverDashboardInfo>(t => UrlHandler.getDriverDashboard(new Dictionary<string, string> { { "user_id", "d1002" } }, f => t.TrySetResult(null), r => t.TrySetResult(r.data)));
			Assert.Equal(40.7128, dashboard.latitude, 4);
			Assert.Equal(-74.006, dashboard.longitude, 4);
			Assert.Equal<object>(UpdateDriverLocationStatus.internalError, Call<object>(t => users.updateDriverLocation("d1002", "r-none", 40.7, -74.0, 90, 5, 120, "", f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
		}

		[Fact]
		public void PasswordRecovery_SetsTheNewPasswordWithTheCodeOnly()
		{
			var email = NewEmail();
			Register(email, "First#111");
			SignOut();

			Assert.Equal<object>("ok", Call<object>(t => users.checkDriverForPasswordRecovery(email, f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			var otp = NewDriverDataStore.otp;
			Assert.Equal(email, NewDriverDataStore.email);
			Assert.Equal<object>(UpdateDriverPasswordStatus.internalError, Call<object>(t => users.updateDriverPassword(email, "0000", "Second#222", f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			Assert.Equal<object>("ok", Call<object>(t => users.updateDriverPassword(email, otp, "Second#222", f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			Assert.Equal<object>(LoginStatus.notFound, TrySignIn(email, "First#111"));
			SignIn(email, "Second#222");
			Assert.Equal<object>(CheckDriverForPasswordRecoveryStatus.notFound, Call<object>(t => users.checkDriverForPasswordRecovery("nobody@taldero.test", f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
		}

		[Fact]
		public void CheckInfoForNewDriver_ReportsTakenAndInvalidData()
		{
			object Check(string email, string phone) => Call<object>(t => users.CheckInfoForNewDriver(email, phone, f => t.TrySetResult(f), r => t.TrySetResult(r.otp.Length == 4 ? "ok" : r.otp)));

			Assert.Equal<object>(CheckInfoForNewDriverStatus.emailAlreadyInUse, Check("Driver@taldero.test", "+19175559999"));
			Assert.Equal<object>(CheckInfoForNewDriverStatus.phoneAlreadyInUse, Check(NewEmail(), "+12125550101"));
			Assert.Equal<object>(CheckInfoForNewDriverStatus.invalidNumber, Check(NewEmail(), "+1555123"));
			Assert.Equal<object>("ok", Check(NewEmail(), "+19175559999"));
		}

		[Fact]
		public void Register_ThenSignInAsTheNewDriver()
		{
			var email = NewEmail();
			var id = Register(email, "Welcome#1");

			SignIn(email, "Welcome#1");
			Assert.Equal(id, TalderoDataStore.userId);
			Assert.Equal("Nina", TalderoDataStore.firstName);
			Assert.False(TalderoDataStore.isVerified);
			Assert.Equal<object>(RegisterDriverStatus.emailAlreadyInUse, TryRegister(email.ToUpper(), "Welcome#2", out _));
		}

		[Fact]
		public void ProfileUpdate_AndPasswordChange_CheckTheOldPassword()
		{
			var email = NewEmail();
			var id = Register(email, "Start#123");
			SignIn(email, "Start#123");

			Assert.Equal<object>(UpdateDriverProfileStatus.invalidPassword, Call<object>(t => users.chageDriverPassword("Not#it", "Next#456", f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			Assert.Equal<object>("ok", Call<object>(t => users.chageDriverPassword("Start#123", "Next#456", f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			Assert.Equal<object>(LoginStatus.notFound, TrySignIn(email, "Start#123"));
			SignIn(email, "Next#456");

			Assert.Equal<object>("ok", Call<object>(t => users.updateDriverProfile(new Dictionary<string, string> { { "user_id", id }, { "user_name", "Nora" }, { "last_name", "Park" } },
				f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			WaitUntil(() => TalderoDataStore.firstName == "Nora", "the new name");
			Assert.Equal<object>("ok", Call<object>(t => users.updateVehicleProfile(new Dictionary<string, string> { { "user_id", id }, { "vehicle_type", "vt-van" },
				{ "vehicle_brand", "FORD" }, { "vehicle_model", "Transit Connect" }, { "vehicle_license_plate", "T777777C" }, { "vehicle_accessible", "Yes" } },
				f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			WaitUntil(() => TalderoDataStore.vehicleDescription == "Transit Connect/T777777C", "the new vehicle");
			Assert.Equal("br-ford", TalderoDataStore.vehicleMakerId);
		}

		[Fact]
		public void PictureUploads_AreServedAtTheNewUrls()
		{
			var email = NewEmail();
			var id = Register(email, "Photo#123");
			SignIn(email, "Photo#123");
			var face = DataPicture("d1002.jpg");
			var car = DataPicture("v1002.jpg");

			Assert.Equal<object>("ok", Call<object>(t => users.updateDriverPicture(id, face, f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			WaitUntil(() => TalderoDataStore.profilePictureState == LoadState.Loaded && face.SequenceEqual(TalderoDataStore.profilePicture), "the driver picture");
			Assert.Equal<object>("ok", Call<object>(t => users.updateVehiclePicture(id, car, f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			WaitUntil(() => TalderoDataStore.vehiclePictureState == LoadState.Loaded && car.SequenceEqual(TalderoDataStore.vehiclePicture), "the vehicle picture");
			Assert.Equal<object>(UpdateDriverPictureStatus.internalError, Call<object>(t => users.updateDriverPicture(id, new byte[] { 1, 2, 3 }, f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
		}

		object Enroll(string id, string routing)
		{
			return Call<object>(t => users.enrollDriverAchPayment(id, "Nina", "Park", "1 Main St", "Albany", "NY", "12207", 4, 7, 1985, "123-45-6789", "000123454321", routing,
				f => t.TrySetResult(f), () => t.TrySetResult("ok")));
		}

		[Fact]
		public void AchEnrolment_PayoutInfoGivesLastFourDigitsOnly()
		{
			var email = NewEmail();
			var id = Register(email, "Bank#123");
			SignIn(email, "Bank#123");

			Assert.Equal<object>(GetDriverPaymentInfoStatus.notFound, Call<object>(t => users.getDriverPaymentInfo(f => t.TrySetResult(f), r => t.TrySetResult("ok"))));
			Assert.Equal<object>(UpdateDriverPaymentInfoStatus.internalError, Enroll(id, "12345"));
			Assert.Equal<object>("ok", Enroll(id, "021000021"));
			Assert.Equal<object>("ok", Call<object>(t => users.updateDriverPaymentAddressInfo(id, "9 Elm St", "Troy", "NY", "12180", f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			var info = Call<TalderoACHPayoutInfo>(t => users.getDriverPaymentInfo(f => t.TrySetResult(null), r => t.TrySetResult(r)));
			Assert.Equal(new[] { "6789", "4321", "0021" }, new[] { info.SSN_Last4, info.BankAccount_Last4, info.BankRouting_Last4 });
			Assert.Equal("Troy", info.HomeCityAddress);
		}

		[Fact]
		public void PayoutHistory_ThenRequest_MovesTheBalanceToHistory()
		{
			SignIn("driver@taldero.test", "Taxi#1001");
			Assert.Equal<object>("ok", Enroll("d1001", "021000021"));

			var before = Call<TalderoDriverPayoutHistory>(t => users.getDriverPayoutHistory(f => t.TrySetResult(null), r => t.TrySetResult(r)));
			Assert.Equal(60.13, before.Current.ToDriver, 2);
			Assert.Equal(new DateTime(2026, 11, 24, 9, 0, 0, DateTimeKind.Utc), Assert.Single(before.History).StateAt);
			Assert.Equal(50.84, before.History[0].ToDriver, 2);
			var after = Call<TalderoDriverPayoutHistory>(t => users.requestFullPayout(f => t.TrySetResult(null), r => t.TrySetResult(r)));
			Assert.Equal(0, after.Current.ToDriver);
			Assert.Equal(Common.DriverPayoutStatusEnum.Requested, after.History[0].State);
			Assert.Equal(60.13, after.History[0].ToDriver, 2);
			Assert.Equal<object>(UserManager.PayoutHistoryStatus.internalError, Call<object>(t => users.requestFullPayout(f => t.TrySetResult(f), r => t.TrySetResult("ok"))));
		}

		[Fact]
		public void Ratings_AreComputedFromTheDriversRides()
		{
			SignIn("driver@taldero.test", "Taxi#1001");

			var ratings = Call<TalderoDriverReviewInfo>(t => users.getDriverReviews("d1001", f => t.TrySetResult(null), r => t.TrySetResult(r)));
			Assert.Equal(4.25f, ratings.averageReview);
			Assert.Equal(new[] { 4, 1, 8 }, new[] { ratings.numberOfRides, ratings.canceledRides, ratings.rideRequests });
			Assert.Equal(new[] { 4.25f, 4f, 4.25f }, ratings.reviews.Select(r => r.rating));
			Assert.Equal<object>(GetDriverReviewStatus.notFound, Call<object>(t => users.getDriverReviews("d9999", f => t.TrySetResult(f), r => t.TrySetResult("ok"))));
		}

		[Fact]
		public void Earnings_CoverTheEndedRidesInTheRange()
		{
			SignIn("driver@taldero.test", "Taxi#1001");

			var earnings = Call<TalderoDriverEarnings>(t => users.getDriverEarnings(new DateTime(2026, 12, 1, 0, 0, 0, DateTimeKind.Utc), new DateTime(2026, 12, 8, 0, 0, 0, DateTimeKind.Utc),
				f => t.TrySetResult(null), r => t.TrySetResult(r)));
			Assert.Equal(new[] { "r-5003", "r-5004" }, earnings.EarningPerRide.Select(r => r.RideId));
			Assert.Equal(5.0, earnings.EarningPerRide[0].Earnings.CancellationFee);
			Assert.Equal(50.89, earnings.Summary.ToDriver, 2);
			Assert.Equal(6.12, earnings.Summary.Tolls, 2);
			Assert.Equal<object>(UserManager.GetEarningsStatus.internalError, Call<object>(t => users.getDriverEarnings(DateTime.UtcNow, DateTime.UtcNow.AddDays(-1), f => t.TrySetResult(f), r => t.TrySetResult("ok"))));
		}

		[Fact]
		public void AppVersionCheck_AsksForAnUpdateOnlyBelowTheLatest()
		{
			Assert.True(Call<bool>(t => users.getAppVersionUpdate("2.3.1", "231", update => t.TrySetResult(update))));
			var latest = Call<TalderoCommReturn<GetAppVersion>>(t => users.GetAppVersion(new Dictionary<string, string> { { "os", "ios" }, { "app", "driver" }, { "version", "2.4.0" }, { "build", "240" } },
				f => t.TrySetResult(null), r => t.TrySetResult(r)));
			Assert.False(latest.data.update);
		}

		[Fact]
		public void AreasAndCategories_FillTheDataStore()
		{
			Assert.Equal<object>("ok", Call<object>(t => users.getAreasAndCategories(f => t.TrySetResult(f), () => t.TrySetResult("ok"))));

			Assert.Equal(new[] { "New York", "Boston", "Cambridge" }, TalderoDataStore.servingAreas.Select(a => a.name));
			Assert.Equal(new[] { "vt-sedan", "vt-van" }, TalderoDataStore.vehicleCategories[0].vehicleTypes);
			Assert.Equal(new[] { "md-camry", "md-sienna" }, TalderoDataStore.vehicleModels.Where(m => m.brandId == "br-toyota").Select(m => m.modelId));
		}
	}
}
