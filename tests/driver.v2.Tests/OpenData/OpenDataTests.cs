/*
 * Integration tests against the shared test server. Licence look-ups run after a freshly
 * registered driver signs in, because the driver's city chooses which open-data set answers. Route
 * and geocode calls go through the HERE and Google clients and are answered by the test server.
 * Each look-up helper reads the data store straight after the call and collects failure reasons,
 * so a test can check that only its misses reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Communication.OpenData;
using com.here.flexpolyline;
using Model;
using Model.User;
using Taldero.Common;
using Utilities;
using Driver.Tests.Server;
using Xunit;

namespace Driver.Tests.OpenData
{
	// Look-ups run as after sign-in: the signed-in driver's area names the city.
	[Collection("Server")]
	public class LicenceLookupTests : ServerTest
	{
		/// <summary>
		/// Shared across instances so that each registration gets its own phone number, 555-3001
		/// and upward.
		/// </summary>
		static int registered;
		readonly List<string> failures = new List<string>();

		public LicenceLookupTests(ServerFixture fixture) : base(fixture)
		{
		}

		// A driver signs up in the city (as the sign-up screens do) and signs in.
		void SignedInAt(string city)
		{
			// Areas and categories load first, as in the sign-up screens; on failure, the reason
			// appears in the assertion message instead of ok.
			Assert.Equal("ok", Call<string>(t => users.getAreasAndCategories(f => t.TrySetResult(f.ToString()), () => t.TrySetResult("ok"))));
			NewDriverDataStore.city = city;
			string email = NewEmail(), phone = "+1 (617) 555-" + (3000 + Interlocked.Increment(ref registered));
			var licence = new TalderoDriverInfo { licenseNumber = "X1", category = DriverCategory.medallion };
			Assert.Equal("ok", Call<string>(t => users.RegisterTLCDriver(email, "Open#123", "Tess", "Ode", null, "+1", phone, licence,
				f => t.TrySetResult(f.ToString()), r => t.TrySetResult("ok"))));
			SignIn(email, "Open#123");
		}

		TalderoDriverInfo Driver(string license)
		{
			users.GetDriverInfo(license, r => failures.Add(r.ToString()));
			// The store is read as soon as the call returns, so this relies on the look-up having
			// updated it by then; any state other than Loaded gives null.
			return NewDriverDataStore.driverInfoState == LoadState.Loaded ? NewDriverDataStore.driverInfo : null;
		}

		TalderoVehicleInfo Vehicle(string license)
		{
			users.GetVehicleInfo(license, r => failures.Add(r.ToString()));
			return NewDriverDataStore.vehicleInfoState == LoadState.Loaded ? NewDriverDataStore.vehicleInfo : null;
		}

		[Fact]
		public void NewYorkDriversFromTheTaxiAndForHireDatasets()
		{
			SignedInAt("New York");
			var taxi = Driver("5123456");
			Assert.Equal(("5123456", "LOPEZ,ANA", DriverCategory.medallion, true, new DateTime(2028, 3, 31)),
				(taxi.licenseNumber, taxi.name, taxi.category, taxi.isWheelchairTrained, taxi.expirationDate));
			Assert.Equal(DriverCategory.FHV, Driver("5456789").category);
			Assert.Equal("O'HARA,LIAM", Driver("o'hara1").name); // upper-cased, quote doubled in $where
			// An expired licence still loads, with its past date.
			Assert.True(Driver("5345678").expirationDate < DateTime.Now);
			// An unknown licence gives null, leaves the state at NotFound and adds the only
			// notFound to failures; licences that are found add nothing.
			Assert.Null(Driver("5999999"));
			Assert.Equal(LoadState.NotFound, NewDriverDataStore.driverInfoState);
			Assert.Equal(new[] { "notFound" }, failures);
		}

		[Fact]
		public void NewYorkVehiclesYellowNewestRowFirstGreenOnlyWhileActive()
		{
			SignedInAt("New York");
			// Lower-case input still finds the yellow cab.
			var yellow = Vehicle("5j21");
			Assert.Equal(("T123456C", "LOPEZ,ANA", "2019", VehicleLicenseType.medallion, VehicleType.HYB),
				(yellow.licensePlate, yellow.driverName, yellow.modelYear, yellow.vehicleLicenseType, yellow.vehicleType));
			var named = Vehicle("7K44");
			Assert.Equal((VehicleLicenseType.medallionNamed, VehicleType.WAV), (named.vehicleLicenseType, named.vehicleType));
			// A green licence maps to the standard licence type and carries its own expiry.
			var green = Vehicle("5505050");
			Assert.Equal(("F505050", "5505050", VehicleLicenseType.standard, new DateTime(2027, 5, 31)),
				(green.licensePlate, green.license, green.vehicleLicenseType, green.expirationDate));
			Assert.Null(Vehicle("5606060")); // green cab no longer active
			Assert.Null(Vehicle("9Z99"));
			Assert.Equal(new[] { "notFound", "notFound" }, failures);
		}

		[Fact]
		public void BostonDriverAndVehicle()
		{
			SignedInAt("Boston");
			var driver = Driver("BH4004");
			Assert.Equal(("BH4004", "Kim,Dora", DriverCategory.medallion, new DateTime(2027, 7, 31)),
				(driver.licenseNumber, driver.name, driver.category, driver.expirationDate));
			var expired = Driver("BH4005");
			Assert.True(expired.isWheelchairTrained && expired.expirationDate < DateTime.Now);
			var cab = Vehicle("b44");
			Assert.Equal(("MA4004", "B44", "Kim Transport", "2018", "dark blue", "1FMCU4ABC12344004"),
				(cab.licensePlate, cab.license, cab.driverName, cab.modelYear, cab.color, cab.VIN));
			var plain = Vehicle("B45"); // no year or colour on record
			Assert.Equal(("2018", "white"), (plain.modelYear, plain.color));
			Assert.Null(Driver("BH0000"));
			Assert.Null(Vehicle("B00"));
			Assert.Equal(new[] { "notFound", "notFound" }, failures);
		}

		[Fact]
		public void CambridgeDriverAndVehicle()
		{
			SignedInAt("Cambridge");
			// Surrounding spaces and lower case are removed before the look-up, and the licence
			// comes back in upper case.
			var driver = Driver(" c7007 ");
			Assert.Equal(("C7007", "Moreau,Gil", true), (driver.licenseNumber, driver.name, driver.isWheelchairTrained));
			Assert.True(Driver("C7008").expirationDate < DateTime.Now);
			var cab = Vehicle("C17");
			Assert.Equal(("CAB17", "Moreau Cab", "black", "4T1BF1ABC17000017"), (cab.licensePlate, cab.driverName, cab.color, cab.VIN));
			Assert.Null(Driver("C0000"));
			Assert.Null(Vehicle("C00"));
			Assert.Equal(new[] { "notFound", "notFound" }, failures);
		}
	}

	// Routes are straight great-circle legs driven at the server's set speed; along a meridian a
	// leg is the earth radius times the latitude difference in radians.
	[Collection("Server")]
	public class RouteTests : ServerTest
	{
		public RouteTests(ServerFixture fixture) : base(fixture)
		{
		}

		/// <summary>
		/// 0.01 degree of latitude becomes EarthRadius x 0.01 x pi/180 metres, rounded to a whole
		/// metre.
		/// </summary>
		static int Metres(double dLat) => (int)Math.Round(TalderoServer.OpenData.EarthRadius * dLat * Math.PI / 180);
		/// <summary>
		/// Time is the rounded metres divided by the server's speed, rounded again.
		/// </summary>
		static int Seconds(double dLat) => (int)Math.Round(Metres(dLat) / TalderoServer.OpenData.Speed);
		static string Points(IEnumerable<HerePolylineDecoder.LatLngZ> points) => string.Join(" ", points.Select(p => $"{p.lat:0.#####},{p.lng:0.#####}"));

		[Fact]
		public async Task HereRouteOneSection()
		{
			var route = await HereAPI.GetRoute(40.70, -74.00, 90, 40.71, -74.00, "key", null);
			Assert.Equal((Metres(0.01), Seconds(0.01)), (route.totalDistanceMeters, route.totalTimeSeconds));
			Assert.Equal(new[] { route.polyline }, route.polylines);
			// The list of a one-section route holds just its own polyline, which decodes back to
			// the two end points.
			Assert.Equal("40.7,-74 40.71,-74", Points(HerePolylineDecoder.decode(route.polyline)));
		}

		[Fact]
		public async Task HereRouteWithStopsHasOneSectionPerLegAndTheWholeTripsTotals()
		{
			var stops = new List<Tuple<double, double>> { Tuple.Create(40.71, -74.00), Tuple.Create(40.72, -74.00) };
			var route = await HereAPI.GetRouteMultiplePoints(40.70, -74.00, 0, 40.74, -74.00, stops, "key", null);
			// Three legs of 0.01, 0.01 and 0.02 degrees; the expected totals add the legs rounded
			// one by one.
			Assert.Equal((2 * Metres(0.01) + Metres(0.02), 2 * Seconds(0.01) + Seconds(0.02)), (route.totalDistanceMeters, route.totalTimeSeconds));
			Assert.Equal(new[] { "40.7,-74 40.71,-74", "40.71,-74 40.72,-74", "40.72,-74 40.74,-74" },
				route.polylines.Select(p => Points(HerePolylineDecoder.decode(p))));
			// The single polyline field holds the first section.
			Assert.Equal(route.polylines[0], route.polyline);
		}

		[Fact]
		public async Task GoogleGeocodeFindsTheAddressOrFails()
		{
			int failed = 0;
			var found = await GoogleAPI.geocodeAddress("350 5th Ave, New York", 41, -73, 40, -75, "key", () => failed++);
			Assert.Equal(("350 5th Ave", "350 5th Ave, New York, NY 10118, USA", 40.748441, -73.985664),
				(found.streetAddress, found.locationAddress, found.latitude, found.longitude));
			Assert.Null(await GoogleAPI.geocodeAddress("1 Nowhere Rd", 41, -73, 40, -75, "key", () => failed++));
			// Only the address with no match calls the failure callback, once.
			Assert.Equal(1, failed);
		}

		[Fact]
		public async Task GoogleRouteSumsItsLegs()
		{
			var route = await GoogleAPI.GetRoute(40.75, -73.99, 40.76, -73.99, "key", null);
			// The route runs due north, so the northeast bound is the end and the southwest bound
			// is the start.
			Assert.Equal((Metres(0.01), Seconds(0.01), 40.76, 40.75), (route.totalDistanceMeters, route.totalTimeSeconds, route.boundNortheastLatitude, route.boundSouthwestLatitude));
			Assert.Equal("40.75,-73.99 40.76,-73.99", string.Join(" ", GooglePoints.Decode(route.polyline).Select(p => $"{p.Latitude:0.#####},{p.Longitude:0.#####}")));
			route = await GoogleAPI.GetRouteMultiplePoints(40.75, -73.99, 40.77, -73.99, new List<Tuple<double, double>> { Tuple.Create(40.76, -73.99) }, "key", null);
			// With one waypoint, the totals are two legs of 0.01 degree added together.
			Assert.Equal((2 * Metres(0.01), 2 * Seconds(0.01)), (route.totalDistanceMeters, route.totalTimeSeconds));
		}
	}
}
