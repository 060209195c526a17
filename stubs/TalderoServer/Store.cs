// Stand-in for the Taldero API server (not the real server): the state it answers from.
// Drivers and app settings are loaded from data/*.json; everything the app sends changes the
// in-memory copy only, so each start begins from the data files again.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;

namespace TalderoServer
{
	public sealed class Store
	{
		public const string DateFormat = "yyyy.MM.dd.HH.mm.ss";

		public readonly object Sync = new object ();
		public readonly string DataDir;
		public readonly JsonObject App;
		public readonly JsonArray Drivers;
		public readonly JsonArray Riders;
		/// <summary>Every ride booked on this server (later and past rides from data/rides.json, then the requested ones).</summary>
		public readonly JsonArray Rides;
		/// <summary>Road reports the drivers added.</summary>
		public readonly JsonArray Reports = new JsonArray ();
		public readonly Dictionary<string, byte[]> Pictures = new Dictionary<string, byte[]> ();
		/// <summary>One-time codes sent for new phone numbers, by phone number.</summary>
		public readonly Dictionary<string, string> PhoneOtps = new Dictionary<string, string> ();
		readonly Random random = new Random ();
		int pictureCounter;
		int rideCounter = 6000;

		public Store (string dataDir)
		{
			DataDir = dataDir;
			App = JsonNode.Parse (File.ReadAllText (Path.Combine (dataDir, "app.json"))).AsObject ();
			Drivers = JsonNode.Parse (File.ReadAllText (Path.Combine (dataDir, "drivers.json"))).AsArray ();
			Riders = JsonNode.Parse (File.ReadAllText (Path.Combine (dataDir, "riders.json"))).AsArray ();
			Rides = JsonNode.Parse (File.ReadAllText (Path.Combine (dataDir, "rides.json"))).AsArray ();
		}

		#region Look-ups
		public JsonObject DriverById (string id)
		{
			return id == null ? null : Drivers.Select (d => d.AsObject ()).FirstOrDefault (d => Str (d, "driver_id") == id);
		}

		public JsonObject DriverByEmail (string email)
		{
			return email == null ? null : Drivers.Select (d => d.AsObject ()).FirstOrDefault (d => string.Equals (Str (d, "email"), email.Trim (), StringComparison.OrdinalIgnoreCase));
		}

		public JsonObject DriverByPhone (string phone)
		{
			return Drivers.Select (d => d.AsObject ()).FirstOrDefault (d => Str (d, "phone_number") == phone);
		}

		public JsonObject Find (string list, string idKey, string id)
		{
			return id == null ? null : App [list].AsArray ().Select (x => x.AsObject ()).FirstOrDefault (x => Str (x, idKey) == id);
		}

		public JsonObject RideById (string id)
		{
			return id == null ? null : Rides.Select (r => r.AsObject ()).FirstOrDefault (r => Str (r, "ride_id") == id);
		}

		public JsonObject RiderById (string id)
		{
			return id == null ? null : Riders.Select (r => r.AsObject ()).FirstOrDefault (r => Str (r, "user_id") == id);
		}

		/// <summary>The ride the driver is on (accepted, and not yet cancelled or paid), or null.</summary>
		public JsonObject CurrentRide (JsonObject driver)
		{
			return RideById (Str (driver, "ride_id"));
		}

		public string NewRideId ()
		{
			return "r-" + (++rideCounter);
		}

		/// <summary>The PubSub channel a driver listens on: "{driverId}@{xmpp_host_name}".</summary>
		public string Channel (JsonObject driver)
		{
			return Str (driver, "driver_id") + "@" + Str (App, "xmpp_host_name");
		}

		/// <summary>Great-circle distance in meters.</summary>
		public static double Meters (double lat1, double lon1, double lat2, double lon2)
		{
			double rad = Math.PI / 180, dLat = (lat2 - lat1) * rad, dLon = (lon2 - lon1) * rad;
			double a = Math.Sin (dLat / 2) * Math.Sin (dLat / 2) + Math.Cos (lat1 * rad) * Math.Cos (lat2 * rad) * Math.Sin (dLon / 2) * Math.Sin (dLon / 2);
			return 2 * 6371000 * Math.Asin (Math.Sqrt (a));
		}

		public string NewOtp ()
		{
			return random.Next (1000, 10000).ToString (CultureInfo.InvariantCulture);
		}

		public string NewDriverId ()
		{
			return "d" + (Drivers.Select (d => int.Parse (Str (d, "driver_id").Substring (1))).Max () + 1);
		}

		/// <summary>Keeps an uploaded picture under a new name, so the URL changes with the picture.</summary>
		public string KeepPicture (string prefix, byte[] jpeg)
		{
			var name = prefix + "-" + (++pictureCounter) + ".jpg";
			Pictures [name] = jpeg;
			return name;
		}

		public byte[] Picture (string name)
		{
			if (Pictures.TryGetValue (name, out var bytes))
				return bytes;
			var path = Path.Combine (DataDir, "pictures", Path.GetFileName (name));
			return File.Exists (path) ? File.ReadAllBytes (path) : null;
		}
		#endregion

		#region Money
		/// <summary>
		/// The split of one ended or cancelled ride, as a DriverPayoutItem: the rider pays fare, tolls,
		/// tip and the flat fees; Taldero keeps its percentages; the driver gets the rest.
		/// </summary>
		public JsonObject RideEarnings (JsonObject ride, string state, string stateAt)
		{
			var fees = App ["fees"].AsObject ();
			bool finished = Str (ride, "status") == "finished";
			double fare = Num (ride, "fare"), tolls = Num (ride, "tolls"), tip = Num (ride, "tip"), cancel = Num (ride, "cancellation_fee");
			double service = Round (fare * Num (fees, "service_fee_percent") / 100);
			double transaction = Round ((fare + tolls + tip + cancel) * Num (fees, "transaction_fee_percent") / 100);
			double tax = finished ? Num (fees, "tax") : 0, congestion = finished ? Num (fees, "congestion") : 0;
			double access = finished ? Num (fees, "access_fee") : 0, booking = finished ? Num (fees, "booking_fee") : 0;
			return new JsonObject {
				["state"] = state, ["stateAt"] = stateAt,
				["fare"] = fare, ["transaction_fee"] = transaction, ["service_fee"] = service, ["cancellation_fee"] = cancel,
				["tolls"] = tolls, ["access_fee"] = access, ["booking_fee"] = booking, ["bonus"] = 0.0, ["tax"] = tax, ["tip"] = tip,
				["congestion"] = congestion,
				["to_driver"] = Round (fare + tolls + tip + cancel - service - transaction),
				["to_taldero"] = Round (service + transaction + access + booking),
				["to_government"] = Round (tax + congestion), ["to_car_owner"] = 0.0,
			};
		}

		public static JsonObject Sum (IEnumerable<JsonObject> items, string state, string stateAt)
		{
			var sum = new JsonObject { ["state"] = state, ["stateAt"] = stateAt };
			foreach (var key in new [] { "fare", "transaction_fee", "service_fee", "cancellation_fee", "tolls", "access_fee", "booking_fee", "bonus", "tax", "tip", "congestion", "to_driver", "to_taldero", "to_government", "to_car_owner" })
				sum [key] = Round (items.Sum (i => Num (i, key)));
			return sum;
		}

		/// <summary>Rides that count for money: the finished and the cancelled ones.</summary>
		public static IEnumerable<JsonObject> EndedRides (JsonObject driver)
		{
			return driver ["rides"].AsArray ().Select (r => r.AsObject ()).Where (r => Str (r, "status") == "finished" || Str (r, "status") == "cancelled");
		}
		#endregion

		#region Json helpers
		public static string Str (JsonNode node, string key)
		{
			return node? [key] is JsonValue v ? v.ToString () : null;
		}

		public static double Num (JsonNode node, string key)
		{
			var v = node? [key];
			if (v == null)
				return 0;
			return double.Parse (v.GetValueKind () == System.Text.Json.JsonValueKind.Number ? v.ToJsonString () : v.ToString (), CultureInfo.InvariantCulture);
		}

		public static double Round (double v)
		{
			return Math.Round (v, 2, MidpointRounding.AwayFromZero);
		}

		public static DateTime? ParseDate (string s)
		{
			if (DateTime.TryParseExact (s, DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out var d))
				return d;
			return null;
		}

		public static string FormatDate (DateTime d)
		{
			return d.ToUniversalTime ().ToString (DateFormat, CultureInfo.InvariantCulture);
		}
		#endregion
	}
}
