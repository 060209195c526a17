/*
 * Tests for the app's HTTP helper against a loopback HttpListener: each test sets how the listener
 * answers, calls the helper, waits for its callback, and then checks the failure reason or the
 * request the listener saw. The constructor clears TALDERO_SERVER and Dispose restores it, so only
 * the test that sets it gets redirected requests.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Communication.APIReturn;
using Utilities;
using Xunit;

namespace Driver.Tests.Core
{
	// A loopback listener on a free port; each test sets how it answers and reads what arrived.
	public class TalderoNetworkTests : IDisposable
	{
		/// <summary>
		/// Read before the constructor clears it, so that Dispose can put it back.
		/// </summary>
		readonly string savedServer = Environment.GetEnvironmentVariable("TALDERO_SERVER");
		readonly HttpListener listener = new HttpListener();
		readonly string origin = "http://127.0.0.1:" + FreePort();
		Action<HttpListenerContext> answer;
		string seen;

		public TalderoNetworkTests()
		{
			Environment.SetEnvironmentVariable("TALDERO_SERVER", null);
			listener.Prefixes.Add(origin + "/");
			listener.Start();
			// Background accept loop: it records the method and raw URL in seen before running the
			// current answer, so a test reading seen after its callback sees its own request.
			Task.Run(async () => {
				try
				{
					while (true)
					{
						var c = await listener.GetContextAsync();
						seen = c.Request.HttpMethod + " " + c.Request.RawUrl;
						answer(c);
					}
				}
				catch (Exception) { } // the listener was closed
			});
		}

		public void Dispose()
		{
			// Abort makes the pending GetContextAsync throw, which ends the loop through its
			// catch.
			listener.Abort();
			Environment.SetEnvironmentVariable("TALDERO_SERVER", savedServer);
		}

		static int FreePort()
		{
			// Port 0 lets the system pick a free port, which is read and released for the listener
			// or for a refused-connection target.
			var l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		void Answer(int status, string body)
		{
			answer = c => {
				c.Response.StatusCode = status;
				c.Response.OutputStream.Write(Encoding.UTF8.GetBytes(body));
				c.Response.Close();
			};
		}

		static string Wait(TaskCompletionSource<string> done)
		{
			// A bounded wait, so a missing callback fails the test instead of hanging it.
			Assert.True(done.Task.Wait(TimeSpan.FromSeconds(15)), "no callback");
			return done.Task.Result;
		}

		string GetFile(string url)
		{
			var done = new TaskCompletionSource<string>();
			// The failure and byte callbacks share one source; TrySetResult keeps whichever fires
			// first.
			TalderoNetwork.doGetFileUrl(url, r => done.TrySetResult(r.ToString()), b => done.TrySetResult("bytes " + b.Length));
			return Wait(done);
		}

		string PostForm(string url)
		{
			var done = new TaskCompletionSource<string>();
			TalderoNetwork.doPostFromUrl<TalderoCommReturn<object>>(url, new Dictionary<string, string> { { "email", "a@b.com" } },
				r => done.TrySetResult(r.ToString()), ret => done.TrySetResult("status " + ret.success), 5);
			return Wait(done);
		}

		[Theory]
		[InlineData(404, "NotFound")]
		[InlineData(400, "BadRequest")]
		[InlineData(401, "Unauthorized")]
		[InlineData(503, "InternalError")]
		public void HttpErrorsGiveTheirFailureReason(int status, string reason)
		{
			Answer(status, "no");
			Assert.Equal(reason, GetFile(origin + "/pictures/p.jpg"));
			Assert.Equal("GET /pictures/p.jpg", seen); // unset TALDERO_SERVER: the URL as named
		}

		[Fact]
		public void RefusedConnectionIsConnectionError()
		{
			// A port that was just freed, with nothing listening on it, refuses the connection.
			Assert.Equal("ConnectionError", PostForm("http://127.0.0.1:" + FreePort() + "/api/v1/driver/user/login"));
		}

		[Fact]
		public async Task SlowReplyIsTimeout()
		{
			// The request is left open, so the 1 second limit passes first; the task gives null
			// and the failure callback gets Timeout.
			answer = c => { }; // never answers
			string reason = null;
			Assert.Null(await TalderoNetwork.doGetFromUrl<TalderoCommReturn<object>>(origin + "/slow", null, r => reason = r.ToString(), 1).WaitAsync(TimeSpan.FromSeconds(15)));
			Assert.Equal("Timeout", reason);
		}

		[Fact]
		public void ReplyThatIsNotJsonIsInternalError()
		{
			Answer(200, "<html>busy</html>");
			Assert.Equal("InternalError", PostForm(origin + "/api/v1/driver/user/login"));
		}

		[Fact]
		public async Task ServerSettingRedirectsKeepingPathAndQuery()
		{
			// Only the scheme, host and port are replaced; the extra parameter is appended with &
			// and its already-encoded value arrives as given.
			Environment.SetEnvironmentVariable("TALDERO_SERVER", origin + "/");
			Answer(200, "{\"status\":\"1\",\"response\":\"ok\",\"response_code\":\"0\"}");
			var ret = await TalderoNetwork.doGetFromUrl<TalderoCommReturn<object>>("https://pilot.example/api/v1/driver/info/boston?driver_license=X",
				new Dictionary<string, string> { { "name", "A%20B%26C" } }, null, 10).WaitAsync(TimeSpan.FromSeconds(15));
			Assert.True(ret.success);
			Assert.Equal("GET /api/v1/driver/info/boston?driver_license=X&name=A%20B%26C", seen);
			Assert.Equal("status True", PostForm("https://pilot.example/api/v1/driver/user/login"));
			Assert.Equal("POST /api/v1/driver/user/login", seen);
		}
	}
}
