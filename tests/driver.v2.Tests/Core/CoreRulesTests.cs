/*
 * Unit tests that pin the driver app's core rules: VIN look-ups per city, address clean-up and
 * short names, polyline coding and on-route distance, routing-number and email checks, reply
 * parsing, a repeating timer and the user state machine. Each class stands alone with no shared
 * fixture. The state machine tests act as the machine's delegate, so each callback the machine
 * asks for is added to a list, and the joined list is what the tests compare.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Communication.APIReturn;
using Newtonsoft.Json;
using Model.User;
using Taldero.Common;
using Utilities;
using Xunit;

namespace Driver.Tests.Core
{
	public class VinTests
	{
		[Fact]
		public void NewYorkTableGivesTheVehicleAndIgnoresColour()
		{
			// The VIN here contains a space, and the colour passed in changes neither picture; the
			// green picture is the yellow name with a leading G.
			var m = TalderoMakeAndModel.fromVIN("1FMC U9HD1ABC23456", "New York", "black", "_");
			Assert.Equal("Ford Escape SUV Ford_Escape GFord_Escape", $"{m.Make} {m.Model} {(m.VehicleIsSUV && !m.VehicleIsSedan ? "SUV" : "?")} {m.TalderoModelYellowImage} {m.TalderoModelGreenImage}");
			// Called with the VIN alone, an unknown prefix gives null rather than the unknown
			// sedan that the other-city rows below fall back to.
			Assert.Null(TalderoMakeAndModel.fromVIN("ZZZZZZZZ1"));
		}

		// Other cities: six-character key, colour (spaces removed) appended to the yellow picture
		// after the separator; an unknown prefix gives the plain unknown sedan.
		[Theory]
		[InlineData("1FMCU4 ABC123456", "Boston", "dark blue", "-", "Ford Escape CFord_Escape2008-darkblue")]
		[InlineData("4T1BF1ABC", "Cambridge", "black", "_", "Toyota Camry CToyota_Camry_black")]
		[InlineData("4T1B11HK1", "new york", "white", "-", "Toyota Camry CToyota_Camry-white")]
		[InlineData("ZZZZZZZZZ", "Boston", "red", "-", "Toyota Camry CUnknown_Unknown")]
		public void MassachusettsTable(string vin, string city, string color, string separator, string expected)
		{
			for (int i = 0; i < 2; i++) // a second look-up must not stack another colour
			{
				var m = TalderoMakeAndModel.fromVIN(vin, city, color, separator);
				Assert.Equal(expected, $"{m.Make} {m.Model} {m.TalderoModelYellowImage}");
				// In every row here the green picture stays the unknown one, known vehicles
				// included.
				Assert.Equal("GUnknown_Unknown", m.TalderoModelGreenImage);
			}
		}

		[Fact]
		public void MassachusettsPrefixListedTwiceKeepsItsLastListing()
		{
			// VehicleIsMax being true shows that the later of the two listings for this prefix is
			// the one kept.
			Assert.True(TalderoMakeAndModel.fromVIN("5FNYF1ABC", "Boston").VehicleIsMax);
		}
	}

	public class AddressTests
	{
		/// <summary>
		/// With includeState the country part is dropped and the state kept; without it the state,
		/// ZIP and country all go; an address with none of these parts comes back unchanged.
		/// </summary>
		[Theory]
		[InlineData("400 1st Avenue, New York, NY, USA", true, "400 1st Avenue, New York, NY")]
		[InlineData("400 1st Avenue, New York, NY 10016, US", false, "400 1st Avenue, New York")]
		[InlineData("Terminal B, LaGuardia Airport", true, "Terminal B, LaGuardia Airport")]
		public void CleanUpAddress(string address, bool includeState, string expected)
		{
			Assert.Equal(expected, AddressService.CleanUpAddress(address, includeState));
		}

		[Fact]
		public void ShortNames()
		{
			var s = new AddressService();
			Assert.Equal("JFK", s.AddressToShortName("John F. Kennedy International Airport"));
			Assert.Equal("EWR", s.AddressToShortName("Newark Liberty International Airport"));
			// A lower-case LaGuardia name maps to an empty string, so callers must cope with
			// having no short name.
			Assert.Equal("", s.AddressToShortName("laguardia airport"));
			Assert.Equal("Broadway, NYC", s.UseNyc("Broadway, New York, NY"));
		}

		[Fact]
		public void ReferenceTypesChooseWhatTheDriverSees()
		{
			var s = new AddressService();
			// The reference replaces the address only for the type spelled exactly Corner;
			// lower-case corner or a null type fall back to the street address.
			Assert.Equal("5th Ave & 42nd St", s.RepresentAddressForDriver("1 Main St", "5th Ave & 42nd St", "Corner"));
			Assert.Equal("1 Main St", s.RepresentAddressForDriver("1 Main St", "x", "corner"));
			Assert.Equal("1 Main St", s.RepresentAddressForDriver("1 Main St", "x", null));
			// Unlike the call above, these types match in any case, and any other type, such as
			// Near, yields an empty string.
			Assert.Equal("b/w A and B", s.RepresentReferenceForDriver("A", "B", "between"));
			Assert.Equal("Corner of A and B", s.RepresentReferenceForDriver("A", "B", "CORNER"));
			Assert.Equal("", s.RepresentReferenceForDriver("A", "B", "Near"));
		}
	}

	public class GooglePointsTests
	{
		// The worked example of the polyline format (1e-5 degrees, zigzag, 5-bit chunks + 63).
		static readonly CoordinateEntity[] points = { new CoordinateEntity(38.5, -120.2), new CoordinateEntity(40.7, -120.95), new CoordinateEntity(43.252, -126.453) };
		const string line = "_p~iF~ps|U_ulLnnqC_mqNvxq`@";

		[Fact]
		public void EncodeAndDecode()
		{
			Assert.Equal(line, GooglePoints.Encode(points));
			// Decoded values are rounded to five places because the format keeps only steps of
			// 1e-5 degree.
			Assert.Equal(points.Select(p => (p.Latitude, p.Longitude)), GooglePoints.Decode(line).Select(p => (Math.Round(p.Latitude, 5), Math.Round(p.Longitude, 5))));
		}

		[Theory]
		[InlineData("_p~iF", 0)]             // latitude with no longitude
		[InlineData("_p~iF~ps|U_ul", 1)]     // second latitude cut inside its chunks
		[InlineData("_p~iF~ps|U_ulLnnq", 1)] // second longitude cut inside its chunks
		public void DecodeDropsATrailingIncompletePair(string encoded, int count)
		{
			// A cut-off string is not an error: decoding keeps only the complete latitude and
			// longitude pairs before the cut.
			Assert.Equal(count, GooglePoints.Decode(encoded).Count());
		}

		[Fact]
		public void DecodeRefusesEmptyInput()
		{
			// An empty string throws ArgumentNullException; ToList makes the decoding run inside
			// the lambda so that Assert.Throws sees it.
			Assert.Throws<ArgumentNullException>(() => GooglePoints.Decode("").ToList());
		}

		// A route north along 74 W in 0.01 degree steps (1112.26 m each at R = 6372.8 km).
		[Theory]
		[InlineData(40.70, -74.0, 0)]
		[InlineData(40.715, -74.0, 1668)]
		[InlineData(40.72, -74.0, 2224)]
		[InlineData(40.715, -73.9994, null)] // 50 m off the route
		public void OnRouteCheck(double lat, double lng, int? meters)
		{
			var route = new List<CoordinateEntity> { new CoordinateEntity(40.70, -74.0), new CoordinateEntity(40.71, -74.0), new CoordinateEntity(40.72, -74.0) };
			var p = new CoordinateEntity(lat, lng);
			// Worked numbers: 40.715 lies 1.5 steps along the route, and 1.5 x 1112.26 = 1668.39,
			// rounded to 1668 metres from the start; 40.72 is two steps, 2224.52, rounded to 2224.
			// Moving 0.0006 degrees east, about 50 m, takes the point off the route, so the check
			// is false and the distance null.
			Assert.Equal(meters != null, GooglePoints.isLocationOnEdge(route, p));
			Assert.Equal(meters, GooglePoints.distanceIsLocationOnEdge(route, p));
			// A route of a single point has no edge, so this point is not on it.
			Assert.False(GooglePoints.isLocationOnEdge(route.Take(1).ToList(), p));
		}
	}

	public class StringExtensionTests
	{
		// Weights 3,7,1 from the leftmost digit; the sum must end in 0.
		[Theory]
		[InlineData("011000015", true)]
		[InlineData("021000021", true)]
		[InlineData("021000022", false)]
		[InlineData("02100002A", false)]
		[InlineData("99999999999", false)]
		[InlineData(" ", false)]
		[InlineData(null, false)]
		public void AbaRoutingNumber(string number, bool valid)
		{
			// Trace for 021000021: 0x3 + 2x7 + 1x1 + 0x3 + 0x7 + 0x1 + 0x3 + 2x7 + 1x1 = 30, which
			// ends in 0; a last digit of 2 gives 31 and fails. Eleven digits, a letter, a blank or
			// null all fail.
			Assert.Equal(valid, number.IsValidABARoutingNumber());
		}

		[Theory]
		[InlineData("driver@mail.example.com", true, true)]
		[InlineData("driver@mail.example.com", false, true)]
		[InlineData("dri ver@mail.com", false, false)]
		[InlineData("driver@localhost", true, false)]
		[InlineData("driver@mail.c", false, false)]
		[InlineData("!@mail.com", true, false)]
		[InlineData("!@mail.com", false, true)]
		public void Email(string email, bool strict, bool valid)
		{
			// Strict mode also refuses a local part made only of punctuation and a domain with no
			// dot; both modes refuse spaces and a one-letter ending.
			Assert.Equal(valid, email.IsValidEmail(strict));
		}
	}

	public class ReplyTests
	{
		[Fact]
		public void LoginReplyWithoutTheOptionalFlagsReadsNo()
		{
			var info = JsonConvert.DeserializeObject<TalderoDriverLoginInfo>("{\"status\":\"logged\"}");
			Assert.False(info.isVerified);
			Assert.False(info.wasAliveOther);
		}

		[Fact]
		public void RideEstimateReadsTheServersDotOnACommaDevice()
		{
			var culture = CultureInfo.CurrentCulture;
			// German culture writes a comma decimal, yet the server's dot text must still read as
			// 12.5; the finally puts the thread's culture back for later tests.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				Assert.Equal(12.5, new TalderoRideListItem { _estimatedAmount = "12.50" }.estimatedAmount);
			}
			finally
			{
				CultureInfo.CurrentCulture = culture;
			}
		}
	}

	public class TalderoTimerTests
	{
		[Fact]
		public void ARestartBeforeTheWaitEndsKeepsOneLoop()
		{
			int ticks = 0;
			// The count rises while the test thread sleeps, so the callback runs on another
			// thread, hence Interlocked.
			var timer = new TalderoTimer(200, () => Interlocked.Increment(ref ticks));
			timer.Start();
			timer.Pause();
			timer.Start();
			Thread.Sleep(1100);
			timer.Pause();
			// At 200 ms over 1100 ms one loop gives about five ticks; two loops left running by
			// the quick Start, Pause, Start would give about ten, which the upper bound of 6
			// catches.
			Assert.InRange(ticks, 1, 6);
		}
	}

	// Driven through its public events as UserManager does; the callbacks it asks for show where it is.
	public class UserStateMachineTests : UserStateMachineDelegate
	{
		readonly UserStateMachine machine = new UserStateMachine();
		readonly List<string> calls = new List<string>();
		bool reportLoginAtOnce;

		/// <summary>
		/// xUnit builds a new instance for each test, so each test gets a fresh machine and an
		/// empty call list.
		/// </summary>
		public UserStateMachineTests() { machine.callBackDelegate = this; }

		void UserStateMachineDelegate.login()
		{
			calls.Add("login");
			// Simulates a login reply arriving during the callback itself; the machine accepts it
			// only if it changed state before calling login().
			if (reportLoginAtOnce)
				machine.successfullLogin();
		}

		void UserStateMachineDelegate.getAppInfo() { calls.Add("getAppInfo"); }

		string Run(string events)
		{
			// Each word must be the exact name of a public parameterless method on the machine;
			// the result is every callback so far, joined by spaces.
			foreach (string e in events.Split(' '))
				typeof(UserStateMachine).GetMethod(e).Invoke(machine, null);
			return string.Join(" ", calls);
		}

		[Fact]
		public void LoginFlowReachesIdentified()
		{
			Assert.Equal("login getAppInfo", Run("doLogin successfullLogin gotAppInfo doLogin didRegister"));
		}

		[Theory]
		[InlineData("didRegister", "getAppInfo")]
		[InlineData("successfullLogin gotAppInfo couldNotLogin didLogout doLogin", "login")]
		[InlineData("doLogin doLogin didRegister gotAppInfo", "login")]
		[InlineData("doLogin couldNotLogin doLogin", "login login")]
		[InlineData("didRegister doLogin successfullLogin didRegister", "getAppInfo")]
		[InlineData("didRegister couldNotGetAppInfo doLogin", "getAppInfo login")]
		[InlineData("didRegister couldNotLogin doLogin", "getAppInfo login")]
		[InlineData("didRegister gotAppInfo couldNotLogin couldNotGetAppInfo successfullLogin doLogin", "getAppInfo")]
		[InlineData("didRegister gotAppInfo didLogout doLogin", "getAppInfo login")]
		public void TransitionsAllowedAndRefused(string events, string callbacks)
		{
			// Traces: didRegister alone asks for app info without a login; a second doLogin while
			// one is pending is ignored; couldNotLogin or couldNotGetAppInfo let a new doLogin ask
			// again; didLogout after a full sign-in allows login again.
			Assert.Equal(callbacks, Run(events));
		}

		[Fact]
		public void StateMovesBeforeTheCallbackRuns()
		{
			reportLoginAtOnce = true;
			// Both callbacks come from one doLogin because the nested successfullLogin was
			// accepted.
			Assert.Equal("login getAppInfo", Run("doLogin"));
		}
	}
}
