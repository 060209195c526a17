// Stand-in for the phone the app runs on: does what Android does at start (the Application object, the
// binding assemblies' type registrations, the launcher activity), then reads commands one a line from
// stdin (terminal, file or pipe) and acts on the screen as a finger would, running the app's UI queue
// between them. Usage: dotnet Host.dll [DATA_DIR]   (the app's private data; default: data/ beside it)
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Host;

namespace Host
{
	static class Program
	{
		const string Help = "commands: show | tap ID | longtap ID | type ID TEXT | item ID N | slide ID | menu ID | alert BUTTON | back | pick | home | open | location LAT LNG | wait SECONDS | telephony on|off | call FROM | quit";

		static int Main(string[] args)
		{
			var loaded = LoadAll();
			var app = loaded.Single(a => a.GetName().Name == "driver.v2.Droid");
			foreach (var asm in loaded)
				asm.GetType("Java.Interop.__TypeRegistrations")?.GetMethod("RegisterPackages", BindingFlags.Public | BindingFlags.Static)?.Invoke(null, null);

			var types = app.GetTypes();
			var application = types.Single(t => t.GetCustomAttribute<Android.App.ApplicationAttribute>() != null);
			var launcher = types.Single(t => t.GetCustomAttribute<Android.App.ActivityAttribute>()?.MainLauncher == true);
			var resource = types.Single(t => t.Name == "Resource" && t.DeclaringType == null);
			var dataDir = args.Length > 0 ? Path.GetFullPath(args[0]) : Path.Combine(AppContext.BaseDirectory, "data");

			Device.Start(application, resource, launcher, dataDir);

			var lines = new BlockingCollection<string>();
			var reader = new Thread(() =>
			{
				string l;
				while ((l = Console.In.ReadLine()) != null)
					lines.Add(l);
				lines.CompleteAdding();
			}) { IsBackground = true };
			reader.Start();

			bool echo = Console.IsInputRedirected;
			while (true)
			{
				string line;
				// Unlike Android's main looper, which sleeps until a message comes, the app's
				// queue runs here only in 0.05-second slices while no command line is waiting, and
				// once after each command; end of input quits the same way the quit command does.
				while (!lines.TryTake(out line))
				{
					if (lines.IsCompleted)
						return Quit();
					Device.Pump(0.05);
				}
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith("#"))
					continue;
				if (echo)
					Device.Out.WriteLine("> " + line);
				if (!Run(line))
					return Quit();
				Device.RunPending();
				Device.Out.Flush();
			}
		}

		static int Quit()
		{
			Device.RunPending();
			Device.Out.Flush();
			Environment.Exit(0);
			return 0;
		}

		/// <summary>Every assembly installed with the app (the .dll files beside the host), loaded now, as Android
		/// loads the assemblies of the package.</summary>
		static List<Assembly> LoadAll()
		{
			var self = typeof(Program).Assembly.GetName().Name;
			return Directory.GetFiles(AppContext.BaseDirectory, "*.dll")
				.Select(f => AssemblyName.GetAssemblyName(f))
				.Where(n => n.Name != self)
				.Select(n => Assembly.Load(n))
				.ToList();
		}

		static bool Run(string line)
		{
			var parts = line.Split(' ', 2);
			string cmd = parts[0].ToLowerInvariant(), rest = parts.Length > 1 ? parts[1].Trim() : "";
			string[] a = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
			try
			{
				switch (cmd)
				{
					case "show": Device.RunPending(); Device.Show(); break;
					case "tap": Device.Tap(rest); break;
					case "longtap": Device.LongTap(rest); break;
					case "type":
						var t = rest.Split(' ', 2);
						Device.Type(t[0], t.Length > 1 ? t[1] : "");
						break;
					case "item": Device.Item(a[0], int.Parse(a[1], CultureInfo.InvariantCulture)); break;
					case "slide": Device.Slide(rest); break;
					case "menu": Device.Menu(rest); break;
					case "alert": Device.Alert(rest); break;
					case "back": Device.Back(); break;
					case "pick": Device.Pick(); break;
					case "home": Device.Home(); break;
					case "open": Device.Open(); break;
					case "location": Device.FeedLocation(double.Parse(a[0], CultureInfo.InvariantCulture), double.Parse(a[1], CultureInfo.InvariantCulture)); break;
					case "wait": Device.Pump(double.Parse(a[0], CultureInfo.InvariantCulture)); break;
					case "telephony": Device.Telephony = a[0] != "off"; break;
					case "call":
						if (!Com.Sinch.Android.Rtc.SinchClient.Ring(a[0]))
							Device.Out.WriteLine("error: no voice client is started");
						break;
					case "quit": return false;
					case "help": Device.Out.WriteLine(Help); break;
					default: Device.Out.WriteLine("error: unknown command " + cmd + " (" + Help + ")"); break;
				}
			}
			catch (IndexOutOfRangeException)
			{
				Device.Out.WriteLine("error: " + cmd + " needs more arguments (" + Help + ")");
			}
			catch (FormatException)
			{
				Device.Out.WriteLine("error: bad number in: " + line);
			}
			catch (Exception e)
			{
				// Any other exception from a command goes to Device.Crash; on Android, an uncaught
				// exception on the main thread ends the app's process.
				Device.Crash(e);
			}
			return true;
		}
	}
}
