// Stand-in for the Taldero API server (not the real server): the ride endpoints, each checking the
// ride's kept state, and the other side's actions as posts on this server's own /sim/ paths (a rider
// requests, cancels, pays; the trip is paired; an ad is sent), pushed to the driver's PubSub channel.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using static TalderoServer.Store;

namespace TalderoServer
{
	public static partial class Program
	{
		static void MapRides (WebApplication app, Action<string, Func<Req, Reply>> api, Store s, PubSub pubsub)
		{
			void Push (JsonObject driver, JsonObject message)
			{
				pubsub.Publish (s.Channel (driver), WebUtility.UrlEncode (message.ToJsonString (JsonOut)));
			}

			void Sim (string path, Func<Req, IResult> handler)
			{
				app.MapPost ("/sim/" + path, async (HttpContext ctx) => {
					var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync () : FormCollection.Empty;
					lock (s.Sync)
						return handler (new Req (form, ctx.Request.Scheme + "://" + ctx.Request.Host));
				});
			}

			#region The ride, step by step
			api ("driver/accept-ride", r => {
				var d = LoggedDriver (s, r, "driver_id", out var fail);
				if (fail != null)
					return fail;
				var ride = s.RideById (r ["ride_id"]);
				if (ride == null)
					return Reply.Fail (Code.NotFound, "ride_id");
				if (r.Missing ("ride_merchant") != null)
					return Reply.Missing ("ride_merchant");
				if (Str (ride, "status") == "cancelled")
					return Reply.Fail (Code.RideIsCanceled, "ride_id");
				// A ride booked for later is started by the driver it was assigned to.
				if (Str (ride, "status") == "later" ? Str (ride, "driver_id") != Str (d, "driver_id") : Str (ride, "driver_id") != null || Str (ride, "status") != "requested")
					return Reply.Fail (Code.CannotAccept, "ride_id");
				if (Str (d, "availability") != "Yes" || s.CurrentRide (d) != null)
					return Reply.Fail (Code.CannotUpdate, "availability");
				Assign (ride, d, r ["ride_merchant"]);
				ride ["status"] = "Confirmed";
				if (TryCoordinate (r ["driver_lat"], 90, out var lat) && TryCoordinate (r ["driver_lon"], 180, out var lon)) {
					d ["lat"] = lat;
					d ["lon"] = lon;
				}
				return Reply.Ok (AcceptInfo (s, ride));
			});

			api ("driver/arrived", r => Step (s, r, "driver_id", "Confirmed", ride => {
				ride ["status"] = "Arrived";
				ride ["arrived_at"] = FormatDate (DateTime.UtcNow);
				return Reply.Ok (new JsonObject { ["ride_id"] = Str (ride, "ride_id") });
			}));

			api ("driver/begin_ride", r => Step (s, r, "user_id", "Arrived", ride => {
				if (!s.App ["ride_merchants"].AsArray ().Any (m => m.ToString () == Str (ride, "merchant")))
					return Reply.Fail (Code.ExternalSystemNotInTrip, "ride_merchant");
				ride ["status"] = "Onride";
				ride ["started_at"] = FormatDate (DateTime.UtcNow);
				if (TryCoordinate (r ["pickup_lat"], 90, out var lat) && TryCoordinate (r ["pickup_lon"], 180, out var lon)) {
					ride ["start_lat"] = lat;
					ride ["start_lon"] = lon;
				}
				return Reply.Ok (null, "ride started");
			}));

			api ("driver/arrived-stop", r => {
				var ride = DriversRide (s, r, "driver_id", out var fail);
				if (fail != null)
					return fail;
				var stops = ride ["stops"].AsArray ();
				int index = (int)Num (ride, "stop_index");
				if (Str (ride, "status") != "Onride")
					return Reply.Fail (Code.UnexpectedState, "ride_status");
				if (r ["stopIndex"] != index.ToString (CultureInfo.InvariantCulture) || index >= stops.Count)
					return Reply.Fail (Code.InvalidParameter, "stopIndex");
				if (r ["type"] == "start")
					stops [index] ["started_at"] = FormatDate (DateTime.UtcNow);
				else {
					stops [index] ["ended_at"] = FormatDate (DateTime.UtcNow);
					ride ["stop_index"] = index + 1;
				}
				return Reply.Ok (null, "stop updated");
			});

			api ("driver/add_toll", r => {
				if (r.Missing ("driver_id") != null || s.DriverById (r ["driver_id"]) == null)
					return Reply.Fail (Code.MissingParameter, "driver_id");
				var d = s.DriverById (r ["driver_id"]);
				var ride = s.CurrentRide (d);
				if (ride == null || Str (ride, "ride_id") != r ["ride_id"])
					return Reply.Fail (Code.MissingParameter, "ride_id");
				if (Str (ride, "status") != "Onride")
					return Reply.Fail (Code.ServerErrorToll, "ride_status");
				JsonObject toll;
				if (r ["manual_toll_value"] != null) {
					if (!double.TryParse (r ["manual_toll_value"], NumberStyles.Float, CultureInfo.InvariantCulture, out var amount) || amount <= 0 || amount > 100)
						return Reply.Fail (Code.InvalidParameter, "manual_toll_value");
					toll = new JsonObject { ["toll_id"] = "manual", ["amount"] = Round (amount) };
				} else {
					var known = s.Find ("tolls", "toll_id", r ["toll_id"]);
					if (known == null)
						return Reply.Fail (Code.MissingParameter, "toll_id");
					toll = new JsonObject { ["toll_id"] = Str (known, "toll_id"), ["amount"] = Num (known, "amount") };
				}
				(ride ["tolls"] ??= new JsonArray ()).AsArray ().Add (toll);
				return Reply.Ok (null, "toll added");
			});

			api ("driver/end_ride", r => Step (s, r, "user_id", "Onride", ride => {
				if (!TryCoordinate (r ["drop_lat"], 90, out var lat) || !TryCoordinate (r ["drop_lon"], 180, out var lon))
					return Reply.Fail (Code.InvalidParameter, "drop_lat");
				EndRide (s, ride, lat, lon);
				var rider = s.RiderById (Str (ride, "rider_id"));
				return Reply.Ok (new JsonObject {
					["ride_id"] = Str (ride, "ride_id"), ["need_payment"] = "Yes", ["receive_cash"] = Str (rider, "cash") == "Yes" ? "enable" : "disable",
					["fare_details"] = new JsonObject { ["currency"] = Str (s.App, "currency"), ["ride_fare"] = Num (ride ["total"], "grand_fare"), ["need_payment"] = "Yes" },
				}, "ride ended");
			}));

			api ("driver/payment-received", r => Step (s, r, "driver_id", "Finished", ride => {
				// The app sends the amount as it shows it ("$ 12.5").
				if (!double.TryParse (r ["amount"]?.TrimStart ('$', ' '), NumberStyles.Float, CultureInfo.InvariantCulture, out var amount) || amount < Num (ride ["total"], "grand_fare"))
					return Reply.Fail (Code.InvalidParameter, "amount");
				Pay (s, ride, "cash", Round (amount - Num (ride ["total"], "grand_fare")));
				return Reply.Ok (null, "paid in cash");
			}));

			api ("driver/cancellation-reason", r => {
				var d = LoggedDriver (s, r, "driver_id", out var fail);
				if (fail != null)
					return fail;
				var ride = s.RideById (r ["ride_id"]);
				if (ride == null || (Str (ride, "driver_id") != Str (d, "driver_id") && Str (ride, "status") != "cancelled"))
					return Reply.Fail (Code.NotFound, "ride_id");
				return Reply.Ok (new JsonObject { ["already_cancelled"] = Str (ride, "status") == "cancelled" ? "Yes" : "No", ["reasons"] = s.App ["cancellation_reasons"].DeepClone () });
			});

			api ("driver/cancel-ride", r => {
				var ride = DriversRide (s, r, "driver_id", out var fail);
				if (fail != null)
					return fail;
				var reason = s.Find ("cancellation_reasons", "id", r ["reason"]);
				if (reason == null)
					return Reply.Fail (Code.InvalidParameter, "reason");
				if (Str (ride, "status") != "Confirmed" && Str (ride, "status") != "Arrived")
					return Reply.Fail (Code.CannotUpdate, "ride_status");
				Cancel (s, ride, "Driver", Str (reason, "reason"), 0);
				return Reply.Ok (new JsonObject { ["ride_id"] = Str (ride, "ride_id") }, "ride cancelled");
			});

			api ("driver/get_ride_information", r => {
				var d = LoggedDriver (s, r, "user_id", out var fail);
				if (fail != null)
					return fail;
				var ride = s.RideById (r ["ride_id"]);
				if (ride == null || Str (ride, "driver_id") != Str (d, "driver_id"))
					return Reply.Fail (Code.NotFound, "ride_id");
				return Reply.Ok (RideInformation (s, ride));
			});

			api ("sinch/driver/connect_to_rider", r => {
				var ride = DriversRide (s, r, "driver_id", out var fail, rideKey: null);
				if (fail != null)
					return fail;
				var rider = s.RiderById (Str (ride, "rider_id"));
				if (rider == null || Str (rider, "user_id") != r ["user_id"])
					return Reply.Fail (Code.NotFound, "user_id");
				ride ["calls"] = Num (ride, "calls") + 1;
				if (Num (ride, "calls") > Num (s.App, "max_calls_per_ride"))
					return Reply.Fail (Code.PhoneNumberMaximumErrorPoint, "phone_number");
				bool voip = Str (s.DriverById (r ["driver_id"]), "voip_only") == "Yes";
				return Reply.Ok (new JsonObject { ["call_id_type"] = voip ? "voip" : "pstn", ["call_id"] = voip ? "rider-" + Str (rider, "user_id") : Str (rider, "phone_number") });
			});
			#endregion

			#region Lists and later rides
			api ("driver/get_ride_list", r => {
				var d = LoggedDriver (s, r, "user_id", out var fail);
				if (fail != null)
					return fail;
				var items = d ["rides"].AsArray ().Select (x => x.AsObject ()).OrderByDescending (x => Str (x, "ended_at")).Select (x => RideListItem (s, d, x, "past")).ToList ();
				return Reply.Ok (new JsonObject { ["total_ride"] = items.Count, ["rides"] = new JsonArray (items.ToArray ()) });
			});

			api ("driver/get_ride_later_list", r => LaterList (s, r, ride => Str (ride, "driver_id") == null));
			api ("driver/get_driver_ride_later_list", r => LaterList (s, r, ride => Str (ride, "driver_id") == r ["driver_id"]));

			api ("driver/assign_later_ride", r => {
				var d = LoggedDriver (s, r, "driver_id", out var fail);
				if (fail != null)
					return fail;
				var ride = s.RideById (r ["ride_id"]);
				if (ride == null || Str (ride, "status") != "later")
					return Reply.Fail (Code.NotFound, "ride_id");
				if (Str (ride, "driver_id") != null)
					return Reply.Fail (Code.CannotAccept, "ride_id");
				ride ["driver_id"] = Str (d, "driver_id");
				ride ["merchant"] = "taldero_sim";
				return Reply.Ok (AcceptInfo (s, ride), "later ride assigned");
			});

			api ("driver/cancel_later_ride", r => {
				var d = LoggedDriver (s, r, "driver_id", out var fail);
				if (fail != null)
					return fail;
				var ride = s.RideById (r ["ride_id"]);
				if (ride == null || Str (ride, "status") != "later" || Str (ride, "driver_id") != Str (d, "driver_id"))
					return Reply.Fail (Code.NotFound, "ride_id");
				ride.Remove ("driver_id");
				return Reply.Ok (new JsonObject { ["ride_id"] = Str (ride, "ride_id") }, "later ride released");
			});
			#endregion

			#region Airports, reports and events
			api ("driver/get_airport_status", r => {
				var d = LoggedDriver (s, r, "user_id", out var fail);
				return fail ?? Reply.Ok (new JsonObject { ["airports"] = s.App ["airports"].DeepClone () });
			});

			api ("driver/update_airport_status", r => {
				var d = LoggedDriver (s, r, "user_id", out var fail);
				if (fail != null)
					return fail;
				var airport = s.Find ("airports", "id", r ["id"]);
				if (airport == null)
					return Reply.Fail (Code.NotFound, "id");
				if (!int.TryParse (r ["status"], out var percent) || percent < 0 || percent > 100)
					return Reply.Fail (Code.InvalidParameter, "status");
				if (r.Missing ("moving_speed") != null)
					return Reply.Missing ("moving_speed");
				airport ["status"] = percent;
				airport ["moving_speed"] = r ["moving_speed"];
				airport ["updated_at"] = DateTime.UtcNow.ToString ("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
				return Reply.Ok (new JsonObject { ["airports"] = s.App ["airports"].DeepClone () });
			});

			api ("driver/get_reports", r => {
				var d = LoggedDriver (s, r, "user_id", out var fail);
				if (fail != null)
					return fail;
				if (!TryCoordinate (r ["lat"], 90, out var lat) || !TryCoordinate (r ["lng"], 180, out var lng))
					return Reply.Fail (Code.InvalidParameter, "lat");
				var near = s.Reports.Where (x => Meters (lat, lng, Num (x, "lat"), Num (x, "lng")) <= 5000).Reverse ().Select (x => x.DeepClone ());
				return Reply.Ok (new JsonObject { ["reports"] = new JsonArray (near.ToArray ()), ["news"] = s.App ["news"].DeepClone () });
			});

			api ("driver/add_reports", r => {
				var d = LoggedDriver (s, r, "user_id", out var fail);
				if (fail != null)
					return fail;
				if (!TryCoordinate (r ["lat"], 90, out var lat) || !TryCoordinate (r ["lng"], 180, out var lng))
					return Reply.Fail (Code.InvalidParameter, "lat");
				if (!int.TryParse (r ["type"], out var type) || !s.App ["report_types"].AsArray ().Any (t => t.GetValue<int> () == type))
					return Reply.Fail (Code.InvalidParameter, "type");
				var street = s.App ["streets"].AsArray ().OrderBy (x => Meters (lat, lng, Num (x, "lat"), Num (x, "lng"))).First ();
				s.Reports.Add (new JsonObject {
					["id"] = "rep-" + (s.Reports.Count + 1), ["type"] = type, ["lat"] = lat, ["lng"] = lng, ["created_at"] = FormatDate (DateTime.UtcNow),
					["street_name"] = Meters (lat, lng, Num (street, "lat"), Num (street, "lng")) <= 1000 ? Str (street, "name") : "",
				});
				var near = s.Reports.Where (x => Meters (lat, lng, Num (x, "lat"), Num (x, "lng")) <= 5000).Reverse ().Select (x => x.DeepClone ());
				return Reply.Ok (new JsonObject { ["reports"] = new JsonArray (near.ToArray ()), ["news"] = s.App ["news"].DeepClone () }, "report added");
			});

			api ("driver/get_events", r => {
				var d = LoggedDriver (s, r, "user_id", out var fail);
				if (fail != null)
					return fail;
				if (!TryCoordinate (r ["lat"], 90, out var lat) || !TryCoordinate (r ["lng"], 180, out var lng))
					return Reply.Fail (Code.InvalidParameter, "lat");
				var today = DateTime.UtcNow.Date;
				var events = s.App ["events"].AsArray ()
					.Where (e => e ["weekdays"].AsArray ().Any (w => w.ToString () == today.DayOfWeek.ToString ()) && Meters (lat, lng, Num (e, "lat"), Num (e, "lng")) <= 20000)
					.Select (e => new JsonObject { ["id"] = Str (e, "id"), ["name"] = Str (e, "name"),
						["from"] = (today + TimeSpan.Parse (Str (e, "time"), CultureInfo.InvariantCulture)).ToString ("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture) })
					.OrderBy (e => Str (e, "from"));
				return Reply.Ok (new JsonObject { ["events"] = new JsonArray (events.ToArray ()) });
			});
			#endregion

			#region The other side (/sim/...)
			Sim ("ride_request", r => {
				var missing = r.Missing ("rider_id", "pickup_address", "pickup_lat", "pickup_lon", "drop_address", "drop_lat", "drop_lon");
				if (missing != null)
					return Results.BadRequest (new { error = "missing " + missing });
				var ride = NewRide (s, r, out var error);
				if (ride == null)
					return Results.BadRequest (new { error });
				if (r ["pickup_date"] != null) {
					ride ["status"] = "later";
					s.Rides.Add (ride);
					return Results.Json (new { ride_id = Str (ride, "ride_id"), status = "later" });
				}
				var driver = s.Drivers.Select (x => x.AsObject ())
					.Where (x => x ["logged_in"]?.GetValue<bool> () == true && Str (x, "availability") == "Yes" && Str (x, "messaging") == "available" && s.CurrentRide (x) == null)
					.Where (x => Str (ride, "wheelchair") != "Yes" || Str (x ["vehicle"], "accessible") == "Yes")
					.OrderBy (x => Meters (Num (x, "lat"), Num (x, "lon"), Num (ride ["pickup"], "lat"), Num (ride ["pickup"], "lon"))).FirstOrDefault ();
				if (driver == null)
					return Results.Conflict (new { error = "no driver online" });
				ride ["status"] = "requested";
				ride ["offered_to"] = Str (driver, "driver_id");
				s.Rides.Add (ride);
				Push (driver, RideRequestMessage (s, ride));
				return Results.Json (new { ride_id = Str (ride, "ride_id"), driver_id = Str (driver, "driver_id"), status = "requested" });
			});

			Sim ("rider_cancel", r => {
				var ride = s.RideById (r ["ride_id"]);
				if (ride == null)
					return Results.NotFound (new { error = "no ride " + r ["ride_id"] });
				if (!new [] { "requested", "later", "Confirmed", "Arrived", "Onride" }.Contains (Str (ride, "status")))
					return Results.Conflict (new { error = "ride is " + Str (ride, "status") });
				double fee = 0;
				if (r ["fee"] != null && (!double.TryParse (r ["fee"], NumberStyles.Float, CultureInfo.InvariantCulture, out fee) || fee < 0))
					return Results.BadRequest (new { error = "bad fee" });
				var driver = s.DriverById (Str (ride, "driver_id") ?? Str (ride, "offered_to"));
				Cancel (s, ride, "User", "Cancelled by the rider", Round (fee));
				if (driver != null)
					Push (driver, new JsonObject { ["action"] = "ride_cancelled", ["key1"] = Str (ride, "ride_id"), ["key2"] = Str (ride, "rider_id"),
						["key3"] = fee > 0 ? Round (fee).ToString (CultureInfo.InvariantCulture) : "" });
				return Results.Json (new { ride_id = Str (ride, "ride_id"), status = "cancelled", driver_id = Str (driver, "driver_id") });
			});

			Sim ("rider_pay", r => {
				var ride = s.RideById (r ["ride_id"]);
				if (ride == null)
					return Results.NotFound (new { error = "no ride " + r ["ride_id"] });
				if (Str (ride, "status") != "Finished" || Str (ride, "pay_status") != "pending")
					return Results.Conflict (new { error = "ride is " + Str (ride, "status") + "/" + Str (ride, "pay_status") });
				double tip = 0;
				if (r ["tip"] != null && (!double.TryParse (r ["tip"], NumberStyles.Float, CultureInfo.InvariantCulture, out tip) || tip < 0))
					return Results.BadRequest (new { error = "bad tip" });
				var rider = s.RiderById (Str (ride, "rider_id"));
				var driver = s.DriverById (Str (ride, "driver_id"));
				Pay (s, ride, "card", Round (tip));
				var method = new JsonObject { ["type"] = "0", ["card_digits"] = Str (rider, "card_digits"), ["card_exp_date"] = Str (rider, "card_exp_date"),
					["tip_value"] = Round (tip).ToString (CultureInfo.InvariantCulture), ["tip_is_percent"] = "No" };
				var total = new JsonObject ();
				foreach (var item in ride ["total"].AsObject ())
					total [item.Key] = Num (ride ["total"], item.Key).ToString (CultureInfo.InvariantCulture);
				Push (driver, new JsonObject { ["action"] = "payment_paid", ["ride_id"] = Str (ride, "ride_id"), ["payment_method"] = method.ToJsonString (JsonOut),
					["total"] = total.ToJsonString (JsonOut), ["doorman"] = ride ["doorman"]?.GetValue<bool> () == true ? "true" : "false" });
				return Results.Json (new { ride_id = Str (ride, "ride_id"), status = "paid", grand_fare = Num (ride ["total"], "grand_fare") });
			});

			Sim ("trip_paired", r => {
				var ride = s.RideById (r ["ride_id"]);
				if (ride == null)
					return Results.NotFound (new { error = "no ride " + r ["ride_id"] });
				if (!new [] { "Confirmed", "Arrived", "Onride" }.Contains (Str (ride, "status")))
					return Results.Conflict (new { error = "ride is " + Str (ride, "status") });
				ride ["paired"] = "Yes";
				Push (s.DriverById (Str (ride, "driver_id")), new JsonObject { ["action"] = "trip_is_paired", ["ride_id"] = Str (ride, "ride_id") });
				return Results.Json (new { ride_id = Str (ride, "ride_id"), paired = "Yes" });
			});

			Sim ("ads", r => {
				if (r.Missing ("title", "text") != null)
					return Results.BadRequest (new { error = "missing " + r.Missing ("title", "text") });
				var to = s.Drivers.Select (x => x.AsObject ()).Where (x => x ["logged_in"]?.GetValue<bool> () == true && (r ["driver_id"] == null || Str (x, "driver_id") == r ["driver_id"])).ToList ();
				foreach (var driver in to)
					Push (driver, new JsonObject { ["action"] = "ads", ["key1"] = r ["title"], ["key2"] = r ["text"], ["key3"] = r ["image"] ?? "" });
				return Results.Json (new { sent_to = to.Select (x => Str (x, "driver_id")).ToArray () });
			});
			#endregion
		}

		#region Ride helpers
		/// <summary>The ride the posted ride_id names, when it is the signed-in driver's current ride.</summary>
		static JsonObject DriversRide (Store s, Req r, string driverKey, out Reply fail, string rideKey = "ride_id")
		{
			var d = LoggedDriver (s, r, driverKey, out fail);
			if (fail != null)
				return null;
			var ride = s.RideById (rideKey == null ? Str (d, "ride_id") : r [rideKey]);
			if (ride != null && Str (ride, "status") == "cancelled" && Str (ride, "driver_id") == Str (d, "driver_id"))
				fail = Reply.Fail (Code.RideIsCanceled, "ride_id");
			else if (ride == null || Str (ride, "ride_id") != Str (d, "ride_id"))
				fail = Reply.Fail (Code.NotFound, rideKey ?? "ride");
			return fail == null ? ride : null;
		}

		/// <summary>One step of the driver's ride: it must be the driver's current ride, in the state the step starts from.</summary>
		static Reply Step (Store s, Req r, string driverKey, string from, Func<JsonObject, Reply> step)
		{
			var ride = DriversRide (s, r, driverKey, out var fail);
			if (fail != null)
				return fail;
			if (Str (ride, "status") != from)
				return Reply.Fail (Code.UnexpectedState, "ride_status");
			return step (ride);
		}

		static void Assign (JsonObject ride, JsonObject d, string merchant)
		{
			ride ["driver_id"] = Str (d, "driver_id");
			ride ["merchant"] = merchant;
			ride ["accepted_at"] = FormatDate (DateTime.UtcNow);
			d ["ride_id"] = Str (ride, "ride_id");
		}

		/// <summary>A new ride from the rider's post, with its estimate (great-circle distance at the set speed).</summary>
		static JsonObject NewRide (Store s, Req r, out string error)
		{
			error = null;
			var rider = s.RiderById (r ["rider_id"]);
			if (rider == null) {
				error = "no rider " + r ["rider_id"];
				return null;
			}
			if (!TryCoordinate (r ["pickup_lat"], 90, out var plat) || !TryCoordinate (r ["pickup_lon"], 180, out var plon)
				|| !TryCoordinate (r ["drop_lat"], 90, out var dlat) || !TryCoordinate (r ["drop_lon"], 180, out var dlon)) {
				error = "bad coordinates";
				return null;
			}
			var fareType = r ["fare_type"] ?? "metered";
			if (fareType != "metered" && fareType != "fixed") {
				error = "bad fare_type";
				return null;
			}
			if (r ["pickup_date"] != null && !(ParseDate (r ["pickup_date"]) > DateTime.UtcNow)) {
				error = "pickup_date must be a future yyyy.MM.dd.HH.mm.ss";
				return null;
			}
			var stops = new JsonArray ();
			foreach (var stop in (r ["stops"] ?? "").Split ('|', StringSplitOptions.RemoveEmptyEntries)) {
				var parts = stop.Split (';');
				if (parts.Length != 3 || !TryCoordinate (parts [1], 90, out var slat) || !TryCoordinate (parts [2], 180, out var slon)) {
					error = "stops are address;lat;lon separated by |";
					return null;
				}
				stops.Add (new JsonObject { ["location_name"] = parts [0], ["location"] = parts [0], ["lat"] = slat, ["lon"] = slon });
			}
			var ride = new JsonObject {
				["ride_id"] = s.NewRideId (), ["rider_id"] = Str (rider, "user_id"), ["fare_type"] = fareType, ["booked_at"] = FormatDate (DateTime.UtcNow),
				["pickup_date"] = r ["pickup_date"],
				["pickup"] = new JsonObject { ["location_name"] = r ["pickup_name"] ?? r ["pickup_address"], ["location"] = r ["pickup_address"], ["lat"] = plat, ["lon"] = plon },
				["drop"] = new JsonObject { ["location_name"] = r ["drop_name"] ?? r ["drop_address"], ["location"] = r ["drop_address"], ["lat"] = dlat, ["lon"] = dlon },
				["stops"] = stops, ["stop_index"] = 0, ["notes"] = r ["notes"] ?? "", ["doorman"] = r ["doorman"] == "Yes",
				["wheelchair"] = r ["wheelchair"] ?? "No", ["lap_dog"] = r ["lap_dog"] ?? "No", ["airport"] = r ["airport"] ?? "No",
				["bonus"] = double.TryParse (r ["bonus"], NumberStyles.Float, CultureInfo.InvariantCulture, out var bonus) ? bonus : 0,
			};
			// The app reads a ride's stops as ending with the drop-off.
			if (stops.Count > 0)
				stops.Add (ride ["drop"].DeepClone ());
			Estimate (s, ride);
			return ride;
		}

		/// <summary>The route through the stops as a straight line between points, its time at the set speed, and the metered fare for both.</summary>
		static void Estimate (Store s, JsonObject ride)
		{
			var points = new [] { ride ["pickup"] }.Concat (ride ["stops"].AsArray ()).Concat (new [] { ride ["drop"] }).ToList ();
			double meters = 0;
			for (int i = 1; i < points.Count; i++)
				meters += Meters (Num (points [i - 1], "lat"), Num (points [i - 1], "lon"), Num (points [i], "lat"), Num (points [i], "lon"));
			double seconds = meters / 1609.344 / Num (s.App ["rates"], "speed_mph") * 3600;
			ride ["estimate"] = new JsonObject { ["meters"] = Math.Round (meters), ["seconds"] = Math.Round (seconds), ["cost"] = MeteredFare (s, meters, seconds) };
		}

		static double MeteredFare (Store s, double meters, double seconds)
		{
			var rates = s.App ["rates"];
			return Round (Math.Max (Num (rates, "minimum"), Num (rates, "base") + Num (rates, "per_mile") * meters / 1609.344 + Num (rates, "per_minute") * seconds / 60));
		}

		/// <summary>Ends the trip: the fare from the distance driven (start point to drop point) and the time since the start, plus tolls and fees.</summary>
		static void EndRide (Store s, JsonObject ride, double dropLat, double dropLon)
		{
			var now = DateTime.UtcNow;
			double startLat = ride ["start_lat"] != null ? Num (ride, "start_lat") : Num (ride ["pickup"], "lat");
			double startLon = ride ["start_lon"] != null ? Num (ride, "start_lon") : Num (ride ["pickup"], "lon");
			double meters = Meters (startLat, startLon, dropLat, dropLon);
			double seconds = Math.Max (0, (now - ParseDate (Str (ride, "started_at")).Value).TotalSeconds);
			double fare = Str (ride, "fare_type") == "fixed" ? Num (ride ["estimate"], "cost") : MeteredFare (s, meters, seconds);
			var fees = s.App ["fees"];
			double tolls = Round (ride ["tolls"]?.AsArray ().Sum (t => Num (t, "amount")) ?? 0);
			double surcharges = Num (fees, "congestion") + Num (fees, "booking_fee"), access = Num (fees, "access_fee"), tax = Num (fees, "tax");
			double total = Round (fare + tolls + surcharges + access + tax);
			ride ["status"] = "Finished";
			ride ["pay_status"] = "pending";
			ride ["ended_at"] = FormatDate (now);
			ride ["total"] = new JsonObject {
				["distance"] = Math.Round (meters), ["free_ride_time"] = 0, ["ride_time"] = Math.Round (seconds / 60, 1), ["wait_time"] = 0,
				["fare"] = fare, ["extras"] = 0, ["surcharges"] = Round (surcharges), ["toll"] = tolls, ["accessFee"] = access, ["service_tax"] = tax,
				["total_fare"] = total, ["tip"] = 0, ["coupon_discount"] = 0, ["grand_fare"] = total, ["wallet_usage"] = 0, ["paid_amount"] = 0, ["to_driver"] = 0,
			};
		}

		/// <summary>The rider paid (by card or in cash to the driver): the ride is closed and counts in the driver's earnings.</summary>
		static void Pay (Store s, JsonObject ride, string method, double tip)
		{
			var d = s.DriverById (Str (ride, "driver_id"));
			var total = ride ["total"].AsObject ();
			total ["tip"] = tip;
			total ["grand_fare"] = Round (Num (total, "total_fare") + tip);
			total ["paid_amount"] = Num (total, "grand_fare");
			ride ["pay_status"] = "paid";
			ride ["paid_by"] = method;
			var summary = new JsonObject { ["ride_id"] = Str (ride, "ride_id"), ["status"] = "finished", ["ended_at"] = Str (ride, "ended_at"),
				["fare"] = Num (total, "fare"), ["tolls"] = Num (total, "toll"), ["tip"] = tip };
			total ["to_driver"] = s.RideEarnings (summary, "new", "") ["to_driver"].DeepClone ();
			d ["rides"].AsArray ().Add (summary);
			d.Remove ("ride_id");
		}

		static void Cancel (Store s, JsonObject ride, string by, string text, double fee)
		{
			ride ["status"] = "cancelled";
			ride ["cancelled"] = new JsonObject { ["by"] = by, ["text"] = text, ["at"] = FormatDate (DateTime.UtcNow), ["fee"] = fee };
			var d = s.DriverById (Str (ride, "driver_id"));
			if (d == null)
				return;
			d ["rides"].AsArray ().Add (new JsonObject { ["ride_id"] = Str (ride, "ride_id"), ["status"] = "cancelled", ["ended_at"] = FormatDate (DateTime.UtcNow),
				["fare"] = 0, ["tolls"] = 0, ["tip"] = 0, ["cancellation_fee"] = fee });
			if (Str (d, "ride_id") == Str (ride, "ride_id"))
				d.Remove ("ride_id");
		}

		static JsonObject Reference (JsonNode place)
		{
			return place ["reference"]?.DeepClone ().AsObject () ?? new JsonObject { ["type"] = "none", ["address"] = "", ["reference1"] = "", ["reference2"] = "" };
		}

		static JsonObject RideRequestMessage (Store s, JsonObject ride)
		{
			JsonNode p = ride ["pickup"], d = ride ["drop"], e = ride ["estimate"];
			var pr = Reference (p);
			var dr = Reference (d);
			string F (double v) => v.ToString (CultureInfo.InvariantCulture);
			return new JsonObject {
				["action"] = "ride_request", ["key1"] = Str (ride, "ride_id"), ["key2"] = Str (s.App, "request_seconds"),
				["key3"] = Str (p, "location"), ["key4"] = Str (d, "location"),
				["key5"] = F (Num (p, "lat")), ["key6"] = F (Num (p, "lon")), ["key7"] = F (Num (d, "lat")), ["key8"] = F (Num (d, "lon")),
				["key9"] = F (Num (e, "cost")), ["key10"] = F (Num (e, "meters")), ["key11"] = F (Num (e, "seconds")),
				["key12"] = Str (ride, "wheelchair") == "Yes" ? "yes" : "no", ["key13"] = Str (ride, "lap_dog") == "Yes" ? "yes" : "no", ["key14"] = Str (ride, "notes"),
				["key20"] = Str (pr, "type"), ["key21"] = Str (pr, "address"), ["key22"] = Str (pr, "reference1"), ["key23"] = Str (pr, "reference2"),
				["key24"] = Str (dr, "type"), ["key25"] = Str (dr, "address"), ["key26"] = Str (dr, "reference1"), ["key27"] = Str (dr, "reference2"),
				["key28"] = Str (ride, "fare_type"), ["key29"] = ride ["doorman"]?.GetValue<bool> () == true ? "doorman" : "",
				["key30"] = Str (ride, "airport") == "Yes" ? "airport" : "", ["key31"] = F (Num (ride, "bonus")),
			};
		}

		/// <summary>The accept (and later-ride assign) reply: the rider and the ride as the driver sees it.</summary>
		static JsonObject AcceptInfo (Store s, JsonObject ride)
		{
			var rider = s.RiderById (Str (ride, "rider_id"));
			JsonNode p = ride ["pickup"], d = ride ["drop"];
			return new JsonObject {
				["user_id"] = Str (rider, "user_id"), ["user_name"] = Str (rider, "user_name"), ["nick_name"] = Str (rider, "nick_name"),
				["user_email"] = Str (rider, "user_email"), ["phone_number"] = Str (rider, "phone_number"), ["user_image"] = Str (rider, "user_image"),
				["user_review"] = Num (rider, "user_review").ToString (CultureInfo.InvariantCulture),
				["ride_id"] = Str (ride, "ride_id"), ["fare_type"] = Str (ride, "fare_type"),
				["pickup_location_name"] = Str (p, "location_name"), ["pickup_location"] = Str (p, "location"), ["pickup_lat"] = Num (p, "lat"), ["pickup_lon"] = Num (p, "lon"),
				["pickup_reference"] = Reference (p), ["pickup_time"] = Str (ride, "pickup_date") ?? Str (ride, "booked_at"),
				["drop_loc_name"] = Str (d, "location_name"), ["drop_loc"] = Str (d, "location"), ["drop_lat"] = Num (d, "lat"), ["drop_lon"] = Num (d, "lon"),
				["dropoff_reference"] = Reference (d), ["doorman"] = ride ["doorman"]?.GetValue<bool> () == true,
				["stops"] = new JsonArray (ride ["stops"].AsArray ().Select (x => (JsonNode)new JsonObject { ["location_name"] = Str (x, "location_name"), ["location"] = Str (x, "location"),
					["lat"] = Num (x, "lat"), ["lon"] = Num (x, "lon"), ["reference"] = Reference (x), ["started_at"] = Str (x, "started_at"), ["ended_at"] = Str (x, "ended_at") }).ToArray ()),
				["stop_index"] = (int)Num (ride, "stop_index"),
			};
		}

		static JsonObject Place (JsonNode place)
		{
			return new JsonObject { ["location_name"] = Str (place, "location_name"), ["location"] = Str (place, "location"),
				["latlong"] = new JsonObject { ["lat"] = Num (place, "lat"), ["lon"] = Num (place, "lon") }, ["reference"] = Reference (place),
				["started_at"] = Str (place, "started_at"), ["ended_at"] = Str (place, "ended_at") };
		}

		/// <summary>A ride as the dashboard and get_ride_information give it.</summary>
		static JsonObject RideInformation (Store s, JsonObject ride)
		{
			var rider = s.RiderById (Str (ride, "rider_id"));
			var status = Str (ride, "status");
			var payStatus = Str (ride, "pay_status") ?? "";
			return new JsonObject {
				["paired"] = Str (ride, "paired") ?? "No", ["currency"] = Str (s.App, "currency"), ["cab_type"] = "Taxi", ["ride_id"] = Str (ride, "ride_id"),
				["ride_status"] = status == "cancelled" ? "Finished" : status, ["disp_status"] = status, ["do_cancel_action"] = status == "Confirmed" || status == "Arrived" ? "Yes" : "No",
				["pay_status"] = payStatus, ["disp_pay_status"] = payStatus,
				["pickup"] = Place (ride ["pickup"]), ["drop"] = Place (ride ["drop"]),
				["stops"] = new JsonArray (ride ["stops"].AsArray ().Select (x => (JsonNode)Place (x)).ToArray ()), ["stop_index"] = (int)Num (ride, "stop_index"),
				["fare_type"] = Str (ride, "fare_type"),
				["user_info"] = rider == null ? null : new JsonObject { ["user_id"] = Str (rider, "user_id"), ["user_name"] = Str (rider, "user_name"),
					["nick_name"] = Str (rider, "nick_name"), ["user_email"] = Str (rider, "user_email"), ["phone_number"] = Str (rider, "phone_number"),
					["user_image"] = Str (rider, "user_image"), ["user_review"] = Num (rider, "user_review") },
				["pickup_date"] = Str (ride, "pickup_date"), ["notes"] = Str (ride, "notes"),
				["fare"] = new JsonObject { ["grand_bill"] = ride ["total"] != null ? Num (ride ["total"], "grand_fare") : Num (ride ["estimate"], "cost") },
			};
		}

		static JsonObject Seconds (string date)
		{
			var d = ParseDate (date);
			return d == null ? null : new JsonObject { ["sec"] = (int)(d.Value - DateTime.UnixEpoch).TotalSeconds };
		}

		/// <summary>One entry of a ride list, from the driver's summary of the ride and, when this server booked it, the whole ride.</summary>
		static JsonObject RideListItem (Store s, JsonObject d, JsonObject summary, string group)
		{
			var ride = s.RideById (Str (summary, "ride_id"));
			var status = Str (summary, "status");
			var earnings = status == "finished" || status == "cancelled" ? s.RideEarnings (summary, "new", "") : null;
			var total = ride? ["total"]?.DeepClone ().AsObject ();
			if (total == null && earnings != null) {
				double totalFare = Round (new [] { "fare", "tolls", "tax", "congestion", "access_fee", "booking_fee" }.Sum (k => Num (earnings, k)));
				total = new JsonObject { ["fare"] = Num (earnings, "fare"), ["toll"] = Num (earnings, "tolls"), ["tip"] = Num (earnings, "tip"), ["total_fare"] = totalFare,
					["grand_fare"] = Round (totalFare + Num (earnings, "tip")), ["paid_amount"] = Round (totalFare + Num (earnings, "tip")), ["to_driver"] = Num (earnings, "to_driver") };
			}
			total ??= new JsonObject { ["fare"] = Num (ride? ["estimate"], "cost") };
			total ["ride_time"] ??= null;
			total ["wait_time"] ??= null;
			var booking = new JsonObject { ["service_id"] = Str (d, "category_id"), ["booking_date"] = Seconds (Str (ride, "booked_at") ?? Str (summary, "ended_at")),
				["pickup_date"] = Seconds (Str (ride, "pickup_date") ?? Str (ride, "started_at")), ["actual_pickup_date"] = Seconds (Str (ride, "started_at")),
				["est_pickup_date"] = Seconds (Str (ride, "pickup_date")), ["drop_date"] = Seconds (Str (summary, "ended_at")) };
			if (ride != null) {
				booking ["pickup"] = new JsonObject { ["location"] = Str (ride ["pickup"], "location"), ["latlong"] = new JsonObject { ["lat"] = Num (ride ["pickup"], "lat"), ["lon"] = Num (ride ["pickup"], "lon") } };
				booking ["drop"] = new JsonObject { ["location"] = Str (ride ["drop"], "location"), ["latlong"] = new JsonObject { ["lat"] = Num (ride ["drop"], "lat"), ["lon"] = Num (ride ["drop"], "lon") } };
			}
			var item = new JsonObject {
				["ride_id"] = Str (summary, "ride_id"), ["ride_status"] = status, ["booking_information"] = booking,
				["driver"] = new JsonObject { ["id"] = Str (d, "driver_id") }, ["total"] = total,
				["estimates"] = ride? ["estimate"] == null ? null : new JsonObject { ["estimate_cost"] = Num (ride ["estimate"], "cost").ToString (CultureInfo.InvariantCulture) },
			};
			if (summary ["rating"] != null)
				item ["ratings"] = new JsonObject { ["driver"] = new JsonObject { ["avg_rating"] = Num (summary, "rating"), ["comments"] = "" } };
			if (ride? ["cancelled"] != null) {
				item ["cancelled"] = new JsonObject { ["primary"] = new JsonObject { ["by"] = Str (ride ["cancelled"], "by"), ["text"] = Str (ride ["cancelled"], "text") } };
				item ["history"] = new JsonObject { ["cancelled_time"] = Seconds (Str (ride ["cancelled"], "at")) };
			}
			var rates = s.App ["rates"];
			var fees = s.App ["fees"];
			var zoneFare = new JsonObject { ["base"] = Num (rates, "base"), ["flat_rate"] = 0, ["cost_per_minute"] = Num (rates, "per_minute"), ["cost_per_mile"] = Num (rates, "per_mile"),
				["fixed_surcharges"] = new JsonArray (new [] { "congestion", "booking_fee", "access_fee", "tax" }.Select (k => (JsonNode)new JsonObject { ["fixed_cost"] = Num (fees, k), ["description"] = k }).ToArray ()),
				["time_surcharges"] = new JsonArray () };
			return new JsonObject { ["group"] = group, ["ride"] = item, ["fare"] = zoneFare };
		}

		static Reply LaterList (Store s, Req r, Func<JsonObject, bool> which)
		{
			var d = LoggedDriver (s, r, "driver_id", out var fail);
			if (fail != null)
				return fail;
			var items = s.Rides.Select (x => x.AsObject ()).Where (x => Str (x, "status") == "later" && which (x)).OrderBy (x => Str (x, "pickup_date"))
				.Select (x => (JsonNode)RideListItem (s, d, new JsonObject { ["ride_id"] = Str (x, "ride_id"), ["status"] = "later" }, "later")).ToArray ();
			return Reply.Ok (new JsonObject { ["total_ride"] = items.Length, ["rides"] = new JsonArray (items) });
		}
		#endregion
	}
}
