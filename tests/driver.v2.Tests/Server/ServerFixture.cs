using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Communication.OpenData;
using Microsoft.AspNetCore.Builder;
using Model;
using Model.User;
using Taldero.Common;
using Xunit;

namespace Driver.Tests.Server
{
	/// <summary>
	/// The server stand-in on a free loopback port, and the one Driver the tests sign in with (the
	/// core keeps its session in statics, as the app keeps one Driver).
	/// </summary>
	public sealed class ServerFixture : IDisposable
	{
		public readonly WebApplication Server;
		public readonly string Origin;
		public readonly driver.v2.Driver Driver;
		/// <summary>Whether the driver's PubSub client is subscribed (set from the core's PubSub events).</summary>
		public volatile bool PubSubReady;
		static readonly HttpClient http = new HttpClient();

		public ServerFixture()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Server = TalderoServer.Program.Start(port);
			Origin = "http://127.0.0.1:" + port;
			Environment.SetEnvironmentVariable("TALDERO_SERVER", Origin);
			DeviceService.instance = new TestDevice();
			Driver = new driver.v2.Driver();
			Utilities.TalderoNotificationCenter.OnPubSubReady += () => PubSubReady = true;
			Utilities.TalderoNotificationCenter.OnPubSubDisconnected += () => PubSubReady = false;
		}

		/// <summary>Posts the form to the server's path (the rider's side under /sim/, or the API as another driver); the status and the JSON reply.</summary>
		public (HttpStatusCode status, JsonElement body) Post(string path, params (string key, string value)[] form)
		{
			var reply = http.PostAsync(Origin + path, new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.key, f.value)))).Result;
			return (reply.StatusCode, JsonDocument.Parse(reply.Content.ReadAsStringAsync().Result).RootElement);
		}

		public void Dispose()
		{
			if (TalderoDataStore.isLogged)
				TalderoDataStore.logOut();
			Server.StopAsync().Wait();
		}

		sealed class TestDevice : IDeviceService
		{
			public string RuntimePlatform { get { return "Android"; } }
		}
	}

	[CollectionDefinition("Server")]
	public class ServerCollection : ICollectionFixture<ServerFixture> { }

	/// <summary>Waits on the core's callbacks, which come on pool threads, and signs in and out as the app does.</summary>
	public abstract class ServerTest
	{
		protected const string AppCode = "Android.Driver.V1";
		protected readonly ServerFixture fixture;
		protected UserManager users { get { return fixture.Driver.userManager; } }
		static int registered;

		protected ServerTest(ServerFixture fixture)
		{
			this.fixture = fixture;
			Environment.SetEnvironmentVariable("TALDERO_SERVER", fixture.Origin);
		}

		/// <summary>Starts a core call and returns what its callback gave ("ok" for success, else the failure status).</summary>
		protected static T Call<T>(Action<TaskCompletionSource<T>> start)
		{
			var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			start(done);
			Assert.True(done.Task.Wait(TimeSpan.FromSeconds(30)), "the core did not call back");
			return done.Task.Result;
		}

		protected static void WaitUntil(Func<bool> condition, string what)
		{
			var end = DateTime.UtcNow.AddSeconds(30);
			while (!condition())
			{
				Assert.True(DateTime.UtcNow < end, "timed out waiting for " + what);
				Thread.Sleep(20);
			}
		}

		/// <summary>The name of the sign-in state machine's current state.</summary>
		protected string LoginState()
		{
			var machine = typeof(UserManager).GetField("userStateMachine", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(users);
			return machine.GetType().GetField("currentState", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(machine).ToString();
		}

		/// <summary>Signs in and returns "ok" once the app info is in, or the LoginStatus the caller got.</summary>
		protected object TrySignIn(string email, string password, string versionId = "231")
		{
			SignOut();
			var result = Call<object>(t => users.doLogin(false, email, password, AppCode, "2.3.1", versionId,
				() => t.TrySetResult("ok"), status => t.TrySetResult(status)));
			if (!"ok".Equals(result))
				WaitUntil(() => LoginState() == "UnknownUserState", "the state machine to reset");
			return result;
		}

		protected void SignIn(string email, string password)
		{
			Assert.Equal<object>("ok", TrySignIn(email, password));
		}

		protected void SignOut()
		{
			if (!TalderoDataStore.isLogged)
				return;
			Call<bool>(t => users.doLogout(() => t.TrySetResult(true)));
			WaitUntil(() => !TalderoDataStore.isLogged && LoginState() == "UnknownUserState", "the sign-out");
		}

		/// <summary>Registers a new New York taxi driver as the sign-up screens do: "ok" and the new driver's id, or the failure status.</summary>
		protected object TryRegister(string email, string password, out string id)
		{
			Assert.Equal("ok", Call<object>(t => users.getAreasAndCategories(f => t.TrySetResult(f), () => t.TrySetResult("ok"))));
			NewDriverDataStore.city = "New York";
			int n = Interlocked.Increment(ref registered);
			var info = new TalderoDriverInfo { licenseNumber = "59" + n.ToString("D5"), category = DriverCategory.medallion };
			string newId = null;
			var result = Call<object>(t => users.RegisterTLCDriver(email, password, "Nina", "Park", null, "+1", "+1 (917) 555-" + (2000 + n), info,
				f => t.TrySetResult(f), r => { newId = r.userId; t.TrySetResult("ok"); }));
			id = newId;
			return result;
		}

		protected string Register(string email, string password)
		{
			Assert.Equal<object>("ok", TryRegister(email, password, out var id));
			return id;
		}

		protected static string NewEmail()
		{
			return "new" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@taldero.test";
		}
	}
}
