// Stand-in for the Taldero API server (not the real server): sign-in, session and account endpoints.
// Each answer is computed from data/drivers.json, data/app.json, the posted fields and the session
// state kept on the driver record (logged_in, sec_key, device_token, availability, messaging).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json.Nodes;
using static TalderoServer.Store;

namespace TalderoServer
{
	public static partial class Program
	{
		static void MapAccount (Action<string, Func<Req, Reply>> api, Store s)
		{
			#region Sign-in and session
			api ("driver/user/login", r => {
				var missing = r.Missing ("email", "password", "app_code", "app_version_id");
				if (missing != null)
					return Reply.Missing (missing);
				if (!AppVersionSupported (s, r ["app_code"], r ["app_version_id"]))
					return Reply.Fail (Code.AppVersionNotSupported, "app_version");
				var d = s.DriverByEmail (r ["email"]);
				if (d == null)
					return Reply.Fail (Code.NotFound, "email");
				if (Str (d, "password") != r ["password"])
					return Reply.Ok (new JsonObject { ["status"] = "not found" }, "invalid password");
				if (Str (d, "account") != "active")
					return Reply.Ok (new JsonObject { ["status"] = Str (d, "account") }, Str (d, "account"));
				var device = r ["deviceToken"] ?? "";
				bool aliveOther = d ["logged_in"]?.GetValue<bool> () == true && Str (d, "device_token") != device;
				d ["logged_in"] = true;
				d.Remove ("signing_up");
				d ["sec_key"] = Guid.NewGuid ().ToString ("N");
				d ["device_token"] = device;
				d ["app_code"] = r ["app_code"];
				d ["app_version_id"] = r ["app_version_id"];
				d ["voip_only"] = r ["voip_only"] ?? "No";
				d ["availability"] ??= "No";
				d ["messaging"] = "unavailable";
				var info = LoginInfo (s, d, r.Origin);
				info ["is_alive_other"] = aliveOther ? "Yes" : "No";
				return Reply.Ok (info);
			});

			api ("driver/user/login_resync", r => {
				var d = LoggedDriver (s, r, "driver_id", out var fail);
				return fail ?? Reply.Ok (LoginInfo (s, d, r.Origin));
			});

			api ("driver/user/logout", r => {
				var d = LoggedDriver (s, r, "user_id", out var fail);
				if (fail != null)
					return fail;
				d ["logged_in"] = false;
				d ["availability"] = "No";
				d ["messaging"] = "unavailable";
				d.Remove ("sec_key");
				return Reply.Ok (null, "logged out");
			});

			api ("common/get_app_info", r => {
				var d = LoggedDriver (s, r, "user_id", out var fail);
				if (fail != null)
					return fail;
				if (r ["user_type"] != "driver")
					return Reply.Fail (Code.InvalidParameter, "user_type");
				return Reply.Ok (new JsonObject { ["xmpp_host_url"] = r.Origin + "/pubsub", ["xmpp_host_name"] = Str (s.App, "xmpp_host_name") });
			});

			api ("common/get_areas_and_categories", r => Reply.Ok (new JsonObject {
				["locations"] = s.App ["locations"].DeepClone (),
				["categories"] = s.App ["categories"].DeepClone (),
				["vehicle_types"] = s.App ["vehicle_types"].DeepClone (),
				["brands"] = s.App ["brands"].DeepClone (),
				["models"] = s.App ["models"].DeepClone (),
			}));

			api ("common/get_app_version", r => {
				var missing = r.Missing ("os", "app", "version");
				if (missing != null)
					return Reply.Missing (missing);
				var app = s.App ["apps"].AsArray ().FirstOrDefault (a => Str (a, "os") == r ["os"] && Str (a, "app") == r ["app"]);
				if (app == null)
					return Reply.Fail (Code.NotFound, "app");
				if (!Version.TryParse (r ["version"], out var asked))
					return Reply.Fail (Code.InvalidParameter, "version");
				var latest = Version.Parse (Str (app, "latest_version"));
				bool update = asked < latest || (asked == latest && int.TryParse (r ["build"], out var build) && build < Num (app, "latest_build"));
				return Reply.Ok (new JsonObject { ["update"] = update });
			});

			api ("common/update_receive_mode", r => {
				var d = LoggedDriver (s, r, "user_id", out var fail);
				if (fail != null)
					return fail;
				if (r ["mode"] != "available" && r ["mode"] != "unavailable")
					return Reply.Fail (Code.InvalidParameter, "mode");
				d ["messaging"] = r ["mode"];
				return Reply.Ok (new JsonObject { ["messaging_status"] = r ["mode"] });
			});

			api ("driver/dashboard", r => {
				var d = LoggedDriver (s, r, "user_id", out var fail);
				return fail ?? Reply.Ok (Dashboard (s, d, r.Origin));
			});

			api ("driver/update_availability", r => {
				var d = LoggedDriver (s, r, "user_id", out var fail);
				if (fail != null)
					return fail;
				var availability = r ["availability"];
				if (availability != "Yes" && availability != "No")
					return Reply.Fail (Code.InvalidParameter, "availability");
				if (!AppVersionSupported (s, Str (d, "app_code"), Str (d, "app_version_id")))
					return Reply.Fail (Code.AppVersionNotSupported, "app_version");
				if (availability == "Yes" && Str (d, "verified") != "Yes")
					return Reply.Fail (Code.CannotUpdate, "verified");
				if (availability == "No" && s.CurrentRide (d) != null)
					return Reply.Fail (Code.CannotUpdate, "ride");
				d ["availability"] = availability;
				return Reply.Ok (new JsonObject { ["driver_id"] = Str (d, "driver_id"), ["availability"] = availability });
			});

			api ("driver/update_driver_location", r => {
				var d = LoggedDriver (s, r, "user_id", out var fail);
				if (fail != null)
					return fail;
				if (!TryCoordinate (r ["latitude"], 90, out var lat))
					return Reply.Fail (Code.InvalidParameter, "latitude");
				if (!TryCoordinate (r ["longitude"], 180, out var lon))
					return Reply.Fail (Code.InvalidParameter, "longitude");
				var ride = s.CurrentRide (d);
				if (r ["ride_id"] != null && Str (ride, "ride_id") != r ["ride_id"])
					return Reply.Fail (Code.NotFound, "ride_id");
				d ["lat"] = lat;
				d ["lon"] = lon;
				return Reply.Ok (new JsonObject {
					["verified"] = Str (d, "verified"),
					["driver_status"] = Str (d, "availability") == "Yes" && ride == null ? "Available" : "Unavailable",
				});
			});
			#endregion

			#region Password recovery and sign-up
			api ("common/email_for_recovery", r => {
				var missing = r.Missing ("email", "user_type");
				if (missing != null)
					return Reply.Missing (missing);
				var d = s.DriverByEmail (r ["email"]);
				if (d == null || r ["user_type"] != "driver")
					return Reply.Fail (Code.NotFound, "email");
				d ["recovery_otp"] = s.NewOtp ();
				Console.WriteLine ($"e-mail to {Str (d, "email")}: your Taldero recovery code is {Str (d, "recovery_otp")}");
				return Reply.Ok (new JsonObject { ["otp"] = null });
			});

			api ("common/update_password", r => {
				var missing = r.Missing ("email", "user_type", "otp", "password");
				if (missing != null)
					return Reply.Missing (missing);
				var d = s.DriverByEmail (r ["email"]);
				if (d == null || r ["user_type"] != "driver")
					return Reply.Fail (Code.NotFound, "email");
				if (Str (d, "recovery_otp") == null || Str (d, "recovery_otp") != r ["otp"])
					return Reply.Fail (Code.InvalidParameter, "otp");
				if (r ["password"].Length < 6)
					return Reply.Fail (Code.InvalidParameter, "password");
				d ["password"] = r ["password"];
				d.Remove ("recovery_otp");
				return Reply.Ok (null, "password updated");
			});

			api ("common/valid_new_driver", r => {
				var missing = r.Missing ("email", "phone_number");
				if (missing != null)
					return Reply.Missing (missing);
				return CheckNewPhone (s, r ["email"], r ["phone_number"]);
			});

			api ("common/valid_new_user", r => {
				var missing = r.Missing ("user_type", "country_code", "phone_number");
				if (missing != null)
					return Reply.Missing (missing);
				return CheckNewPhone (s, null, r ["phone_number"]);
			});

			api ("driver/user/register", r => {
				var missing = r.Missing ("email", "password", "user_name", "last_name", "country_code", "phone_number", "driver_location", "category",
					"vehicle_type", "vehicle_make", "vehicle_model", "driver_license", "driver_license_type");
				if (missing != null)
					return Reply.Missing (missing);
				if (s.DriverByEmail (r ["email"]) != null)
					return Reply.Fail (Code.AlreadyExist, "email");
				if (s.DriverByPhone (r ["phone_number"]) != null)
					return Reply.Fail (Code.AlreadyExist, "phone_number");
				if (!IsPhoneNumber (r ["phone_number"]))
					return Reply.Fail (Code.InvalidParameter, "phone_number");
				if (r ["password"].Length < 6)
					return Reply.Fail (Code.InvalidParameter, "password");
				foreach (var (key, list, idKey) in new [] { ("driver_location", "locations", "location_id"), ("category", "categories", "category_id"),
					("vehicle_type", "vehicle_types", "vehicle_type_id"), ("vehicle_make", "brands", "brand_id"), ("vehicle_model", "models", "model_id") })
					if (s.Find (list, idKey, r [key]) == null)
						return Reply.Fail (Code.InvalidParameter, key);
				var id = s.NewDriverId ();
				s.Drivers.Add (new JsonObject {
					["driver_id"] = id, ["email"] = r ["email"].Trim (), ["password"] = r ["password"], ["account"] = "active", ["verified"] = "No",
					["first_name"] = r ["user_name"], ["last_name"] = r ["last_name"], ["country_code"] = r ["country_code"], ["phone_number"] = r ["phone_number"],
					["location_id"] = r ["driver_location"], ["category_id"] = r ["category"], ["referral_code"] = r ["referral_code"],
					["driver_license"] = r ["driver_license"], ["driver_license_type"] = r ["driver_license_type"], ["driver_accessible"] = r ["driver_accessible"] ?? "No",
					["vehicle"] = new JsonObject {
						["type_id"] = r ["vehicle_type"], ["maker_id"] = r ["vehicle_make"], ["model_id"] = r ["vehicle_model"], ["year"] = r ["vehicle_year"],
						["plate"] = r ["vehicle_license_plate"] ?? "", ["license"] = r ["vehicle_license"] ?? "", ["license_type"] = r ["vehicle_license_type"] ?? "",
						["accessible"] = r ["vehicle_accessible"] ?? "No",
					},
					["lat"] = 0.0, ["lon"] = 0.0, ["ignored_requests"] = 0, ["rides"] = new JsonArray (), ["signing_up"] = true,
				});
				return Reply.Ok (new JsonObject { ["user_id"] = id }, "registered");
			});
			#endregion

			#region Profile and pictures
			api ("driver/user/update_profile", r => {
				var d = LoggedDriver (s, r, "user_id", out var fail);
				if (fail != null)
					return fail;
				if (r ["new_password"] != null) {
					if (r ["old_password"] != Str (d, "password"))
						return Reply.Fail (Code.InvalidParameter, "old_password");
					if (r ["new_password"].Length < 6)
						return Reply.Fail (Code.InvalidParameter, "new_password");
				}
				foreach (var (key, field) in new [] { ("user_name", "first_name"), ("last_name", "last_name"), ("driver_license", "driver_license"),
					("driver_license_type", "driver_license_type"), ("driver_accessible", "driver_accessible"), ("new_password", "password") })
					if (!string.IsNullOrWhiteSpace (r [key]))
						d [field] = r [key];
				return Reply.Ok (LoginInfo (s, d, r.Origin), "profile updated");
			});

			api ("driver/vehicle/update_profile", r => {
				var d = LoggedDriver (s, r, "user_id", out var fail);
				if (fail != null)
					return fail;
				if (r ["vehicle_type"] != null && s.Find ("vehicle_types", "vehicle_type_id", r ["vehicle_type"]) == null)
					return Reply.Fail (Code.InvalidParameter, "vehicle_type");
				var v = d ["vehicle"].AsObject ();
				var brand = Named (s, "brands", "brand_id", r ["vehicle_brand"]);
				var model = Named (s, "models", "model_id", r ["vehicle_model"]);
				foreach (var (key, field, value) in new [] { ("vehicle_type", "type_id", r ["vehicle_type"]), ("vehicle_brand", "maker_id", Str (brand, "brand_id") ?? r ["vehicle_brand"]),
					("vehicle_model", "model_id", Str (model, "model_id") ?? r ["vehicle_model"]), ("vehicle_year", "year", r ["vehicle_year"]),
					("vehicle_license_plate", "plate", r ["vehicle_license_plate"]), ("vehicle_license", "license", r ["vehicle_license"]),
					("vehicle_license_type", "license_type", r ["vehicle_license_type"]), ("vehicle_accessible", "accessible", r ["vehicle_accessible"]),
					("vehicle_car_type", "car_type", r ["vehicle_car_type"]) })
					if (!string.IsNullOrWhiteSpace (r [key]))
						v [field] = value;
				return Reply.Ok (LoginInfo (s, d, r.Origin), "vehicle updated");
			});

			api ("driver/user/upload_profile_image", r => UploadPicture (s, r, "driver_picture"));
			api ("driver/vehicle/upload_image", r => UploadPicture (s, r, "vehicle_picture"));
			#endregion

			#region Payouts, ratings and earnings
			api ("driver/user/enroll_ach_payout", r => {
				var d = LoggedDriver (s, r, "user_id", out var fail, true);
				if (fail != null)
					return fail;
				var missing = r.Missing ("first_name", "last_name", "home_street_address", "home_city_address", "home_state_address", "home_zip_address",
					"day_of_birth", "month_of_birth", "year_of_birth", "ssn", "bank_account_number", "bank_routing_number");
				if (missing != null)
					return Reply.Missing (missing);
				foreach (var (key, min, max) in new [] { ("ssn", 9, 9), ("bank_routing_number", 9, 9), ("bank_account_number", 4, 17), ("home_zip_address", 5, 5) })
					if (!r [key].All (char.IsDigit) || r [key].Length < min || r [key].Length > max)
						return Reply.Fail (Code.InvalidParameter, key);
				if (!int.TryParse (r ["year_of_birth"], out var y) || !int.TryParse (r ["month_of_birth"], out var m) || !int.TryParse (r ["day_of_birth"], out var day)
					|| y < 1900 || m < 1 || m > 12 || day < 1 || day > DateTime.DaysInMonth (y, m) || new DateTime (y, m, day).AddYears (18) > DateTime.UtcNow)
					return Reply.Fail (Code.InvalidParameter, "date_of_birth");
				var ach = new JsonObject ();
				foreach (var key in r.Form.Keys.Where (k => k != "user_id"))
					ach [key] = r [key];
				d ["ach"] = ach;
				return Reply.Ok (null, "enrolled");
			});

			api ("driver/user/update_ach_payout_address", r => {
				var d = LoggedDriver (s, r, "user_id", out var fail);
				if (fail != null)
					return fail;
				if (d ["ach"] == null)
					return Reply.Fail (Code.NotFound, "ach");
				var missing = r.Missing ("home_street_address", "home_city_address", "home_state_address", "home_zip_address");
				if (missing != null)
					return Reply.Missing (missing);
				foreach (var key in new [] { "home_street_address", "home_city_address", "home_state_address", "home_zip_address" })
					d ["ach"] [key] = r [key];
				return Reply.Ok (null, "address updated");
			});

			api ("driver/user/get_ach_payout_info", r => {
				var d = LoggedDriver (s, r, "user_id", out var fail);
				if (fail != null)
					return fail;
				var ach = d ["ach"];
				if (ach == null)
					return Reply.Fail (Code.NotFound, "ach");
				var info = new JsonObject ();
				foreach (var key in new [] { "first_name", "last_name", "home_street_address", "home_city_address", "home_state_address", "home_zip_address",
					"day_of_birth", "month_of_birth", "year_of_birth" })
					info [key] = Str (ach, key);
				info ["ssn_last_4"] = Last4 (Str (ach, "ssn"));
				info ["bank_account_last_4"] = Last4 (Str (ach, "bank_account_number"));
				info ["bank_routing_last_4"] = Last4 (Str (ach, "bank_routing_number"));
				return Reply.Ok (info);
			});

			api ("driver/user/payout/list", r => {
				var d = LoggedDriver (s, r, "driver_id", out var fail);
				return fail ?? Reply.Ok (Payouts (s, d));
			});

			api ("driver/user/payout/request", r => {
				var d = LoggedDriver (s, r, "driver_id", out var fail);
				if (fail != null)
					return fail;
				if (d ["ach"] == null)
					return Reply.Fail (Code.NotFound, "ach");
				var open = EndedRides (d).Where (x => x ["paid_out_at"] == null && x ["payout_requested_at"] == null).ToList ();
				if (Num (Sum (open.Select (x => s.RideEarnings (x, "new", "")), "new", ""), "to_driver") <= 0)
					return Reply.Fail (Code.InvalidParameter, "balance");
				var now = FormatDate (DateTime.UtcNow);
				foreach (var ride in open)
					ride ["payout_requested_at"] = now;
				return Reply.Ok (Payouts (s, d), "payout requested");
			});

			api ("common/get_driver_ratings", r => {
				var d = LoggedDriver (s, r, "user_id", out var fail);
				if (fail != null)
					return fail;
				var rides = d ["rides"].AsArray ().Select (x => x.AsObject ()).ToList ();
				var rated = rides.Where (x => x ["rating"] != null).ToList ();
				var reviews = new JsonArray ();
				foreach (var option in s.App ["review_options"].AsArray ()) {
					var key = Str (option, "option_id");
					var scores = rated.Where (x => x ["review"]? [key] != null).Select (x => Num (x ["review"], key)).ToList ();
					reviews.Add (new JsonObject { ["option_id"] = option ["option_id"].DeepClone (), ["option_title"] = Str (option, "option_title"),
						["rating"] = scores.Count == 0 ? 0 : Round (scores.Average ()), ["count"] = scores.Count });
				}
				return Reply.Ok (new JsonObject {
					["no_of_rides"] = rides.Count (x => Str (x, "status") == "finished"),
					["req_received"] = rides.Count + (int)Num (d, "ignored_requests"),
					["cancelled_rides"] = rides.Count (x => Str (x, "status") == "cancelled"),
					["avg_review"] = rated.Count == 0 ? null : Round (rated.Average (x => Num (x, "rating"))),
					["total_review"] = rated.Count,
					["reviews"] = reviews,
				});
			});

			api ("driver/earnings", r => {
				var d = LoggedDriver (s, r, "driver_id", out var fail);
				if (fail != null)
					return fail;
				var missing = r.Missing ("from_YYYY_MM_DD_HH_MM_SSZ", "to_YYYY_MM_DD_HH_MM_SSZ");
				if (missing != null)
					return Reply.Missing (missing);
				var from = ParseDate (r ["from_YYYY_MM_DD_HH_MM_SSZ"]);
				var to = ParseDate (r ["to_YYYY_MM_DD_HH_MM_SSZ"]);
				if (from == null || to == null || from > to)
					return Reply.Fail (Code.InvalidParameter, from == null ? "from_YYYY_MM_DD_HH_MM_SSZ" : "to_YYYY_MM_DD_HH_MM_SSZ");
				var rides = new JsonArray ();
				var items = new List<JsonObject> ();
				foreach (var ride in EndedRides (d).Where (x => ParseDate (Str (x, "ended_at")) is DateTime end && end >= from && end <= to).OrderBy (x => Str (x, "ended_at"))) {
					var earnings = s.RideEarnings (ride, PayoutState (ride), Str (ride, "paid_out_at") ?? Str (ride, "payout_requested_at") ?? Str (ride, "ended_at"));
					items.Add (earnings);
					rides.Add (new JsonObject { ["ride_id"] = Str (ride, "ride_id"), ["ride_end_time"] = Str (ride, "ended_at"), ["earnings"] = earnings });
				}
				return Reply.Ok (new JsonObject { ["summary"] = Sum (items, "new", FormatDate (to.Value)), ["rides"] = rides });
			});
			#endregion
		}

		#region Helpers
		/// <summary>The signed-in driver named by the key, or the failure to send: unknown (300) or signed out (201).
		/// With signUp, a new driver who has not signed in yet counts too (the sign-up screens send its picture and payout).</summary>
		static JsonObject LoggedDriver (Store s, Req r, string key, out Reply fail, bool signUp = false)
		{
			fail = null;
			if (r.Missing (key) != null) {
				fail = Reply.Missing (key);
				return null;
			}
			var d = s.DriverById (r [key]);
			if (d == null)
				fail = Reply.Fail (Code.NotFound, key);
			else if (d ["logged_in"]?.GetValue<bool> () != true && !(signUp && d ["signing_up"] != null))
				fail = Reply.Fail (Code.UnexpectedState, "not logged in");
			return d;
		}

		static bool AppVersionSupported (Store s, string appCode, string versionId)
		{
			var app = s.App ["apps"].AsArray ().FirstOrDefault (a => Str (a, "app_code") == appCode);
			return app != null && int.TryParse (versionId, out var id) && id >= Num (app, "min_version_id");
		}

		public static JsonObject LoginInfo (Store s, JsonObject d, string origin)
		{
			var v = d ["vehicle"];
			var model = s.Find ("models", "model_id", Str (v, "model_id"));
			// With no picture, driver_image names one that answers 404: the app then asks the driver for a picture.
			return new JsonObject {
				["status"] = "logged", ["is_alive_other"] = "No", ["verified"] = Str (d, "verified"),
				["driver_image"] = PictureUrl (d, "driver_picture", origin) ?? origin + "/pictures/" + Str (d, "driver_id") + "-none.jpg", ["driver_location"] = Str (d, "location_id"),
				["driver_id"] = Str (d, "driver_id"), ["first_name"] = Str (d, "first_name"), ["last_name"] = Str (d, "last_name"),
				["driver_extra"] = Str (d, "driver_license") == null ? null : new JsonObject { ["license"] = Str (d, "driver_license"), ["license_type"] = Str (d, "driver_license_type"), ["accessible"] = Str (d, "driver_accessible") },
				["email"] = Str (d, "email"), ["country_code"] = Str (d, "country_code"), ["phone_number"] = Str (d, "phone_number"), ["sec_key"] = Str (d, "sec_key"),
				["vehicle_image"] = PictureUrl (d, "vehicle_picture", origin), ["vehicle_number"] = Str (v, "plate"),
				["vehicle_model"] = Str (model, "name") ?? Str (v, "model_id"), ["vehicle_type_id"] = Str (v, "type_id"),
				["vehicle_maker_id"] = Str (v, "maker_id"), ["vehicle_model_id"] = Str (v, "model_id"),
				["vehicle_extra"] = new JsonObject { ["license"] = Str (v, "license"), ["license_type"] = Str (v, "license_type"), ["accessible"] = Str (v, "accessible") },
				["motd"] = s.App ["motd"].DeepClone (),
			};
		}

		static string PictureUrl (JsonObject d, string field, string origin)
		{
			return Str (d, field) == null ? null : origin + "/pictures/" + Str (d, field);
		}

		static JsonObject Dashboard (Store s, JsonObject d, string origin)
		{
			var v = d ["vehicle"];
			var today = DateTime.UtcNow.Date;
			var ended = EndedRides (d).Select (x => (ride: x, end: ParseDate (Str (x, "ended_at")) ?? DateTime.MinValue)).OrderBy (x => x.end).ToList ();
			var todays = ended.Where (x => x.end >= today).Select (x => s.RideEarnings (x.ride, "new", "")).ToList ();
			var last = ended.LastOrDefault ();
			var ride = s.CurrentRide (d);
			var rated = d ["rides"].AsArray ().Where (x => x ["rating"] != null).ToList ();
			bool onTrip = Str (ride, "status") == "Onride";
			return new JsonObject {
				["driver_availability"] = Str (d, "availability") == "Yes" || ride != null ? "Yes" : "No",
				["driver_id"] = Str (d, "driver_id"), ["driver_name"] = (Str (d, "first_name") + " " + Str (d, "last_name")).Trim (),
				["driver_email"] = Str (d, "email"), ["driver_image"] = PictureUrl (d, "driver_picture", origin) ?? "",
				["driver_review"] = rated.Count == 0 ? 0 : Round (rated.Average (x => Num (x, "rating"))),
				["driver_lat"] = Num (d, "lat"), ["driver_lon"] = Num (d, "lon"),
				["vehicle_model"] = Str (s.Find ("models", "model_id", Str (v, "model_id")), "name") ?? Str (v, "model_id"),
				["vehicle_category"] = Str (s.Find ("categories", "category_id", Str (d, "category_id")), "name") ?? "",
				["vehicle_icon"] = PictureUrl (d, "vehicle_picture", origin) ?? "",
				["last_trip"] = last.ride == null ? null : new JsonObject { ["earnings"] = s.RideEarnings (last.ride, "new", "") ["to_driver"].DeepClone (), ["ride_date_YYYYMMDDHHmmSS"] = Str (last.ride, "ended_at") },
				["today_earnings"] = Round (todays.Sum (x => Num (x, "to_driver"))),
				["today_tips"] = Round (todays.Sum (x => Num (x, "tip"))),
				["availability_string"] = ride == null ? "Yes" : "No",
				["ride_status_string"] = onTrip ? "Yes" : "No",
				["ride_information"] = ride == null ? null : RideInformation (s, ride),
			};
		}

		static Reply CheckNewPhone (Store s, string email, string phone)
		{
			phone = new string (phone.Where (char.IsDigit).ToArray ());
			if (email != null && s.DriverByEmail (email) != null)
				return Reply.Fail (Code.AlreadyExist, "email");
			if (s.DriverByPhone (phone) != null)
				return Reply.Fail (Code.AlreadyExist, "phone_number");
			if (!IsPhoneNumber (phone))
				return Reply.Fail (Code.InvalidParameter, "phone_number");
			s.PhoneOtps [phone] = s.NewOtp ();
			Console.WriteLine ($"sms to {phone}: your Taldero code is {s.PhoneOtps [phone]}");
			return Reply.Ok (new JsonObject { ["otp"] = s.PhoneOtps [phone] });
		}

		/// <summary>A ten-digit North American number whose area code and exchange do not start with 0 or 1.</summary>
		static bool IsPhoneNumber (string phone)
		{
			return phone.Length == 10 && phone.All (char.IsDigit) && phone [0] >= '2' && phone [3] >= '2';
		}

		static bool TryCoordinate (string text, double limit, out double value)
		{
			return double.TryParse (text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) && Math.Abs (value) <= limit;
		}

		static JsonObject Named (Store s, string list, string idKey, string idOrName)
		{
			return idOrName == null ? null : s.App [list].AsArray ().Select (x => x.AsObject ())
				.FirstOrDefault (x => Str (x, idKey) == idOrName || string.Equals (Str (x, "name"), idOrName, StringComparison.OrdinalIgnoreCase));
		}

		static Reply UploadPicture (Store s, Req r, string field)
		{
			var d = LoggedDriver (s, r, "user_id", out var fail, true);
			if (fail != null)
				return fail;
			var file = r.Form.Files ["picture.b64"];
			if (file == null)
				return Reply.Missing ("picture.b64");
			byte[] jpeg;
			try {
				using (var reader = new System.IO.StreamReader (file.OpenReadStream ()))
					jpeg = Convert.FromBase64String (reader.ReadToEnd ());
			} catch (FormatException) {
				return Reply.Fail (Code.InvalidParameter, "picture.b64");
			}
			// A JPEG, or a PNG (the medallion screen sends the car's drawable as one).
			if (jpeg.Length < 4 || !(jpeg [0] == 0xFF && jpeg [1] == 0xD8 || jpeg [0] == 0x89 && jpeg [1] == 'P'))
				return Reply.Fail (Code.InvalidParameter, "picture.b64");
			d [field] = s.KeepPicture (Str (d, "driver_id") + "-" + field.Split ('_') [0], jpeg);
			return Reply.Ok (LoginInfo (s, d, r.Origin), "picture updated");
		}

		static string Last4 (string digits)
		{
			return digits == null ? null : digits.Substring (Math.Max (0, digits.Length - 4));
		}

		static string PayoutState (JsonObject ride)
		{
			return ride ["paid_out_at"] != null ? "done" : ride ["payout_requested_at"] != null ? "requested" : "new";
		}

		/// <summary>The open balance as "current", and one history item a payout (rides grouped by their payout time).</summary>
		static JsonObject Payouts (Store s, JsonObject d)
		{
			var rides = EndedRides (d).ToList ();
			var open = rides.Where (x => PayoutState (x) == "new").Select (x => s.RideEarnings (x, "new", ""));
			var history = new JsonArray ();
			foreach (var group in rides.Where (x => PayoutState (x) != "new").GroupBy (x => (PayoutState (x), Str (x, "paid_out_at") ?? Str (x, "payout_requested_at"))).OrderByDescending (g => g.Key.Item2))
				history.Add (Sum (group.Select (x => s.RideEarnings (x, group.Key.Item1, group.Key.Item2)), group.Key.Item1, group.Key.Item2));
			return new JsonObject { ["current"] = Sum (open, "new", FormatDate (DateTime.UtcNow)), ["history"] = history };
		}
		#endregion
	}
}
