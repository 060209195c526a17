// Stand-in for the outside services the core looks licences, addresses and routes up in (not the
// real services): the NYC and Cambridge open-data datasets (resource/<id>.json with $where, $order,
// $limit), the Boston driver and vehicle look-ups, Google geocode and directions, HERE v8 routes.
// Records and addresses come from data/opendata/; routes are straight great-circle legs driven at
// a set speed, with Google's encoded polyline and HERE's flexible polyline.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

namespace TalderoServer
{
	public static class OpenData
	{
		/// <summary>The speed route times are worked out at, in metres a second (36 km/h).</summary>
		public const double Speed = 10;
		/// <summary>Mean earth radius in metres.</summary>
		public const double EarthRadius = 6371008.8;

		static readonly string[] Datasets = { "jb3k-j3gp", "p8xb-39i5", "rhe8-mgbb", "8wbx-tsch", "g6c4-99hv", "k575-azb7" };
		// The $where forms the core sends: field='value' or field="value" (a quote doubled inside), joined by AND.
		static readonly Regex WhereForm = new Regex (@"^\s*(?:(\w+)\s*=\s*('(?:[^']|'')*'|""(?:[^""]|"""")*"")(?:\s+AND\s+|\s*$))+$", RegexOptions.IgnoreCase);
		const string FlexAlphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-_";

		public static void MapOpenData (this WebApplication app, string dataDir)
		{
			JsonArray Load (string name) => JsonNode.Parse (File.ReadAllText (Path.Combine (dataDir, "opendata", name + ".json"))).AsArray ();

			app.MapGet ("/resource/{id}.json", (HttpContext ctx, string id) => {
				if (!Datasets.Contains (id))
					return Results.NotFound ();
				var query = ctx.Request.Query;
				string where = query ["$where"].FirstOrDefault () ?? "";
				var m = WhereForm.Match (where);
				if (!m.Success && where.Trim () != "")
					return Results.BadRequest (new { message = "Unsupported $where" });
				IEnumerable<JsonObject> rows = Load (id).Select (r => r.AsObject ());
				for (int i = 0; i < m.Groups [1].Captures.Count; i++) {
					string field = m.Groups [1].Captures [i].Value, literal = m.Groups [2].Captures [i].Value;
					string quote = literal.Substring (0, 1), value = literal [1..^1].Replace (quote + quote, quote);
					rows = rows.Where (r => Text (r, field) == value).ToList ();
				}
				IOrderedEnumerable<JsonObject> ordered = null;
				foreach (var term in (query ["$order"].FirstOrDefault () ?? "").Split (',', StringSplitOptions.RemoveEmptyEntries)) {
					var parts = term.Replace ("`", "").Split (' ', StringSplitOptions.RemoveEmptyEntries);
					bool desc = parts.Length > 1 && parts [1].Equals ("DESC", StringComparison.OrdinalIgnoreCase);
					Func<JsonObject, string> key = r => Text (r, parts [0]);
					ordered = ordered == null ? (desc ? rows.OrderByDescending (key, StringComparer.Ordinal) : rows.OrderBy (key, StringComparer.Ordinal))
						: (desc ? ordered.ThenByDescending (key, StringComparer.Ordinal) : ordered.ThenBy (key, StringComparer.Ordinal));
				}
				int limit = int.TryParse (query ["$limit"].FirstOrDefault (), out var l) && l >= 0 ? l : 1000;
				return Json (new JsonArray ((ordered ?? rows).Take (limit).Select (r => r.DeepClone ()).ToArray ()));
			});

			IResult Boston (HttpContext ctx, string file, string field)
			{
				string license = (ctx.Request.Query ["driver_license"].FirstOrDefault () ?? "").Trim ().ToUpperInvariant ();
				return Json (new JsonArray (Load (file).Where (r => Text (r.AsObject (), field) == license).Select (r => r.DeepClone ()).ToArray ()));
			}
			app.MapGet ("/api/v1/driver/info/boston", (HttpContext ctx) => Boston (ctx, "boston-drivers", "hackney_id_number"));
			app.MapGet ("/api/v1/driver/vehicle/boston", (HttpContext ctx) => Boston (ctx, "boston-vehicles", "medallion_number"));

			app.MapGet ("/maps/api/geocode/json", (HttpContext ctx) => {
				string address = Words (ctx.Request.Query ["address"].FirstOrDefault () ?? "");
				if (address == "")
					return Json (new JsonObject { ["results"] = new JsonArray (), ["status"] = "INVALID_REQUEST" });
				var results = Load ("geocode").Where (r => Words ((string)r ["formatted_address"]).Contains (address)).Select (r => r.DeepClone ()).ToArray ();
				return Json (new JsonObject { ["results"] = new JsonArray (results), ["status"] = results.Length > 0 ? "OK" : "ZERO_RESULTS" });
			});

			app.MapGet ("/maps/api/directions/json", (HttpContext ctx) => {
				var query = ctx.Request.Query;
				var asked = new List<string> { query ["origin"].FirstOrDefault () };
				asked.AddRange ((query ["waypoints"].FirstOrDefault () ?? "").Split ('|', StringSplitOptions.RemoveEmptyEntries));
				asked.Add (query ["destination"].FirstOrDefault ());
				var points = Points (asked);
				if (points == null)
					return Json (new JsonObject { ["routes"] = new JsonArray (), ["status"] = "INVALID_REQUEST" });
				var legs = new JsonArray ();
				for (int i = 1; i < points.Count; i++) {
					double metres = Distance (points [i - 1], points [i]);
					legs.Add (new JsonObject {
						["distance"] = new JsonObject { ["value"] = (int)Math.Round (metres) },
						["duration"] = new JsonObject { ["value"] = (int)Math.Round (metres / Speed) },
					});
				}
				var route = new JsonObject {
					["bounds"] = new JsonObject {
						["northeast"] = LatLng (new[] { points.Max (p => p [0]), points.Max (p => p [1]) }),
						["southwest"] = LatLng (new[] { points.Min (p => p [0]), points.Min (p => p [1]) }),
					},
					["legs"] = legs,
					["overview_polyline"] = new JsonObject { ["points"] = Polyline (points, false) },
				};
				return Json (new JsonObject { ["routes"] = new JsonArray (route), ["status"] = "OK" });
			});

			app.MapGet ("/v8/routes", (HttpContext ctx) => {
				var query = ctx.Request.Query;
				var asked = new List<string> { query ["origin"].FirstOrDefault () };
				asked.AddRange (query ["via"]);
				asked.Add (query ["destination"].FirstOrDefault ());
				// A waypoint may carry options after ';' (the core sends the heading as ";course=H").
				var points = Points (asked.Select (a => a?.Split (';') [0]));
				if (points == null)
					return Results.Json (new { title = "Malformed request", status = 400 }, statusCode: 400);
				var sections = new JsonArray ();
				for (int i = 1; i < points.Count; i++) {
					double metres = Distance (points [i - 1], points [i]);
					sections.Add (new JsonObject {
						["summary"] = new JsonObject { ["length"] = (int)Math.Round (metres), ["duration"] = (int)Math.Round (metres / Speed) },
						["polyline"] = Polyline (new List<double[]> { points [i - 1], points [i] }, true),
					});
				}
				return Json (new JsonObject { ["routes"] = new JsonArray (new JsonObject { ["sections"] = sections }) });
			});
		}

		static IResult Json (JsonNode node)
		{
			return Results.Text (node.ToJsonString (), "application/json");
		}

		static string Text (JsonObject row, string field)
		{
			return row.TryGetPropertyValue (field, out var v) && v != null ? v.ToString () : null;
		}

		/// <summary>Lower case words only, one space apart, so "350 5th Ave., NEW YORK" matches "350 5th Ave, New York".</summary>
		static string Words (string text)
		{
			return string.Join (" ", Regex.Split (text.ToLowerInvariant (), @"[^a-z0-9]+").Where (w => w != ""));
		}

		/// <summary>"lat,lng" texts as points, or null when one is missing or not a coordinate.</summary>
		static List<double[]> Points (IEnumerable<string> texts)
		{
			var points = new List<double[]> ();
			foreach (var text in texts) {
				var parts = (text ?? "").Split (',');
				if (parts.Length != 2 || !double.TryParse (parts [0], NumberStyles.Float, CultureInfo.InvariantCulture, out double lat)
					|| !double.TryParse (parts [1], NumberStyles.Float, CultureInfo.InvariantCulture, out double lng) || Math.Abs (lat) > 90 || Math.Abs (lng) > 180)
					return null;
				points.Add (new[] { lat, lng });
			}
			return points;
		}

		static JsonObject LatLng (double[] p)
		{
			return new JsonObject { ["lat"] = p [0], ["lng"] = p [1] };
		}

		/// <summary>Great-circle (haversine) distance in metres.</summary>
		public static double Distance (double[] a, double[] b)
		{
			double rad = Math.PI / 180, dLat = (b [0] - a [0]) * rad, dLng = (b [1] - a [1]) * rad;
			double h = Math.Pow (Math.Sin (dLat / 2), 2) + Math.Cos (a [0] * rad) * Math.Cos (b [0] * rad) * Math.Pow (Math.Sin (dLng / 2), 2);
			return 2 * EarthRadius * Math.Asin (Math.Min (1, Math.Sqrt (h)));
		}

		/// <summary>
		/// Google's encoded polyline, or (flexible) HERE's: both write each coordinate at 1e-5 degrees as the
		/// zig-zag delta from the previous point, in 5-bit chunks, low first, 0x20 meaning another follows;
		/// Google adds 63 to each chunk, HERE maps it through the URL-safe base64 alphabet after a header
		/// (format version 1, then precision 5 with no third dimension).
		/// </summary>
		static string Polyline (List<double[]> points, bool flexible)
		{
			var sb = new StringBuilder ();
			void Unsigned (long v)
			{
				do {
					long rest = v >> 5;
					int chunk = (int)(v & 0x1F) | (rest != 0 ? 0x20 : 0);
					sb.Append (flexible ? FlexAlphabet [chunk] : (char)(chunk + 63));
					v = rest;
				} while (v != 0);
			}
			if (flexible) {
				Unsigned (1);
				Unsigned (5);
			}
			long lastLat = 0, lastLng = 0;
			foreach (var p in points) {
				long lat = (long)Math.Round (p [0] * 1e5, MidpointRounding.AwayFromZero), lng = (long)Math.Round (p [1] * 1e5, MidpointRounding.AwayFromZero);
				Unsigned (lat - lastLat < 0 ? ~((lat - lastLat) << 1) : (lat - lastLat) << 1);
				Unsigned (lng - lastLng < 0 ? ~((lng - lastLng) << 1) : (lng - lastLng) << 1);
				lastLat = lat;
				lastLng = lng;
			}
			return sb.ToString ();
		}
	}
}
