// Stand-in for the Taldero API server (not the real server): one ASP.NET Core process on 127.0.0.1
// that answers the remote calls the driver app makes (the Taldero API under /api/v1/, the picture
// files, the PubSub channel transport) from data/ and from what the app posts.
// Start: dotnet run --project stubs/TalderoServer -- [port]   (default port 5080)
using System;
using System.IO;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace TalderoServer
{
	/// <summary>The response_code numbers of the core's ResponseCode enum that this server sends.</summary>
	public enum Code
	{
		Ok = 200,
		UnexpectedState = 201,
		AppVersionNotSupported = 202,
		NotFound = 300,
		CannotUpdate = 302,
		AlreadyExist = 303,
		CannotAccept = 402,
		RideIsCanceled = 403,
		PhoneNumberMaximumErrorPoint = 404,
		ServerErrorToll = 405,
		ExternalSystemNotInTrip = 500,
		MissingParameter = 800,
		InvalidParameter = 801,
	}

	/// <summary>The posted form of one API call, and the origin the client reached this server on.</summary>
	public sealed class Req
	{
		public readonly IFormCollection Form;
		public readonly string Origin;

		public Req (IFormCollection form, string origin)
		{
			Form = form;
			Origin = origin;
		}

		public string this [string key] { get { return Form.TryGetValue (key, out var v) ? v.ToString () : null; } }

		/// <summary>The first of the keys that is absent or blank, or null when all are given.</summary>
		public string Missing (params string[] keys)
		{
			return keys.FirstOrDefault (k => string.IsNullOrWhiteSpace (this [k]));
		}
	}

	/// <summary>The {status, response, response_code, data} envelope of every Taldero API reply.</summary>
	public sealed class Reply
	{
		readonly bool ok;
		readonly Code code;
		readonly string response;
		readonly JsonNode data;

		Reply (bool ok, Code code, string response, JsonNode data)
		{
			this.ok = ok;
			this.code = code;
			this.response = response;
			this.data = data;
		}

		public static Reply Ok (JsonNode data, string response = "success") { return new Reply (true, Code.Ok, response, data); }
		public static Reply Fail (Code code, string response) { return new Reply (false, code, response, null); }
		public static Reply Missing (string key) { return Fail (Code.MissingParameter, key); }

		public JsonObject ToJson ()
		{
			return new JsonObject { ["status"] = ok ? "1" : "0", ["response"] = response, ["response_code"] = ((int)code).ToString (), ["data"] = data };
		}
	}

	public static partial class Program
	{
		/// <summary>Replies keep '+' and non-ASCII text as they are, as a JSON server usually writes them.</summary>
		public static readonly JsonSerializerOptions JsonOut = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

		public static void Main (string[] args)
		{
			int port = args.Length > 0 ? int.Parse (args [0]) : 5080;
			var app = Start (port);
			Console.WriteLine ($"Taldero server stand-in on http://127.0.0.1:{port} (data: {DataDir ()})");
			app.WaitForShutdown ();
		}

		public static string DataDir ()
		{
			return Path.Combine (Path.GetDirectoryName (typeof (Program).Assembly.Location), "data");
		}

		/// <summary>Starts the server on 127.0.0.1:port and returns once it listens.</summary>
		public static WebApplication Start (int port, string dataDir = null)
		{
			var builder = WebApplication.CreateSlimBuilder ();
			builder.Logging.ClearProviders ();
			builder.WebHost.UseUrls ($"http://127.0.0.1:{port}");
			var store = new Store (dataDir ?? DataDir ());
			builder.Services.AddSingleton (store);
			var app = builder.Build ();
			var pubsub = new PubSub ();
			app.Use (async (ctx, next) => {
				try {
					await next ();
				} catch (Exception e) when (!(e is OperationCanceledException)) {
					Console.Error.WriteLine ($"{ctx.Request.Path}: {e}");
					throw;
				}
			});

			void Api (string path, Func<Req, Reply> handler)
			{
				app.MapPost ("/api/v1/" + path, async (HttpContext ctx) => {
					var form = ctx.Request.HasFormContentType ? await ctx.Request.ReadFormAsync () : FormCollection.Empty;
					var req = new Req (form, ctx.Request.Scheme + "://" + ctx.Request.Host);
					Reply reply;
					lock (store.Sync)
						reply = handler (req);
					return Results.Text (reply.ToJson ().ToJsonString (JsonOut), "application/json");
				});
			}

			MapAccount (Api, store);
			MapRides (app, Api, store, pubsub);
			app.MapOpenData (dataDir ?? DataDir ());

			app.MapGet ("/pictures/{name}", (string name) => {
				byte[] bytes;
				lock (store.Sync)
					bytes = store.Picture (name);
				return bytes == null ? Results.NotFound () : Results.Bytes (bytes, "image/jpeg");
			});

			app.MapPost ("/pubsub/publish", async (HttpContext ctx, string channel) => {
				if (string.IsNullOrEmpty (channel))
					return Results.BadRequest ();
				var message = await new StreamReader (ctx.Request.Body).ReadToEndAsync ();
				return Results.Json (new { timetoken = pubsub.Publish (channel, message) });
			});
			app.MapGet ("/pubsub/subscribe", async (HttpContext ctx, string channel, long since) => {
				if (string.IsNullOrEmpty (channel))
					return Results.BadRequest ();
				var (timetoken, messages) = await pubsub.Subscribe (channel, since, TimeSpan.FromSeconds (15), ctx.RequestAborted);
				return Results.Json (new { timetoken, messages });
			});

			app.Start ();
			return app;
		}
	}
}
