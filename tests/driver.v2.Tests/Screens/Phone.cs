using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace Driver.Tests.Screens
{
	/// <summary>
	/// The app started on the host program (stubs/Host) as its own process, against the server
	/// stand-in at origin, driven by the host's typed commands as a user would.
	/// </summary>
	public sealed class Phone : IDisposable
	{
		readonly Process process;
		readonly BlockingCollection<string> output = new BlockingCollection<string>();
		readonly string dataDir;
		readonly bool ownDataDir;

		/// <summary>dataDir: the app's private data to start with and keep (a restart of the app); none: a new phone.</summary>
		public Phone(string origin, string dataDir = null)
		{
			ownDataDir = dataDir == null;
			this.dataDir = dataDir ?? Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N"));
			var bin = new DirectoryInfo(AppContext.BaseDirectory);
			var root = bin;
			while (root != null && !File.Exists(Path.Combine(root.FullName, "driver.v2.sln")))
				root = root.Parent;
			// Built in the tree (stubs/Host/bin/CONFIG/TFM) or with --artifacts-path (bin/Host/CONFIG).
			var host = root != null ? Path.Combine(root.FullName, "stubs", "Host", "bin", bin.Parent.Name, bin.Name, "Host.dll")
				: Path.Combine(bin.Parent.Parent.FullName, "Host", bin.Name, "Host.dll");
			var start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
			start.ArgumentList.Add(host);
			start.ArgumentList.Add(this.dataDir);
			start.Environment["TALDERO_SERVER"] = origin;
			process = Process.Start(start);
			process.OutputDataReceived += (s, e) => { if (e.Data != null) output.Add(e.Data); };
			process.BeginOutputReadLine();
		}

		/// <summary>Runs one command and returns what the host printed for it.</summary>
		public string Do(string command)
		{
			process.StandardInput.WriteLine(command);
			process.StandardInput.WriteLine("wait 0");
			process.StandardInput.Flush();
			var text = new StringBuilder();
			string line;
			while (output.TryTake(out line, TimeSpan.FromSeconds(30)) && line != "> wait 0")
				if (!line.StartsWith("> "))
					text.AppendLine(line);
			Assert.True(line == "> wait 0", "the host stopped answering: " + text);
			return text.ToString();
		}

		/// <summary>From the launcher, signs in with the e-mail and password as a user types them.</summary>
		public void LogIn(string email, string password)
		{
			WaitFor("activity: InitialAuthenticationActivity");
			Do("tap btnLogIn");
			WaitFor("activity: LoginActivity");
			Do("type emailField " + email);
			Do("type passwordField " + password);
			Do("tap logInBtn");
		}

		/// <summary>Shows the screen until it holds text, and returns that screen.</summary>
		public string WaitFor(string text, int seconds = 20)
		{
			var end = DateTime.UtcNow.AddSeconds(seconds);
			string screen;
			while (!(screen = Do("show")).Contains(text))
			{
				Assert.True(DateTime.UtcNow < end, "timed out waiting for " + text + " on:\n" + screen);
				Do("wait 0.3");
			}
			return screen;
		}

		public void Dispose()
		{
			try
			{
				process.StandardInput.WriteLine("quit");
				if (!process.WaitForExit(5000))
					process.Kill(true);
			}
			catch (Exception)
			{
			}
			if (ownDataDir && Directory.Exists(dataDir))
				Directory.Delete(dataDir, true);
		}
	}
}
