// Stand-in for what the Android OS does around the app: the main thread's message queue (the UI thread
// is managed thread 1), the activity stack and its lifecycle calls, services, resource look-ups, and the
// record of what the app showed (toasts, notifications, intents for other apps, sounds). The host
// program drives it: Start, the finger commands and Show.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Android.Host
{
	public static class Device
	{
		public const int UiThreadId = 1;
		public static bool IsUiThread => Thread.CurrentThread.ManagedThreadId == UiThreadId;
		public static TextWriter Out = Console.Out;

		// ---- the main thread's message queue ----
		class Message { public long Due; public long Seq; public Action Run; }
		static readonly object gate = new object();
		static readonly List<Message> queue = new List<Message>();
		static long seq;
		static long Now => Environment.TickCount64;

		public static void Post(Action action, long delayMillis = 0)
		{
			lock (gate)
			{
				queue.Add(new Message { Due = Now + Math.Max(0, delayMillis), Seq = seq++, Run = action });
				Monitor.PulseAll(gate);
			}
		}

		static Message TakeDue()
		{
			lock (gate)
			{
				Message best = null;
				foreach (var m in queue)
					if (m.Due <= Now && (best == null || m.Due < best.Due || (m.Due == best.Due && m.Seq < best.Seq)))
						best = m;
				if (best != null)
					queue.Remove(best);
				return best;
			}
		}

		static void Run(Message m)
		{
			try { m.Run(); }
			catch (Exception e) { Crash(e); }
		}

		/// <summary>
		/// An uncaught exception is only written out as a "crash:" line and the queue keeps
		/// running; on Android it would end the app's process.
		/// </summary>
		public static void Crash(Exception e)
		{
			if (e is TargetInvocationException && e.InnerException != null)
				e = e.InnerException;
			Out.WriteLine("crash: " + e.GetType().Name + ": " + e.Message.Replace('\n', ' '));
			Console.Error.WriteLine(e);
		}

		/// <summary>Runs every message that is due now, including the ones those messages post.</summary>
		public static void RunPending()
		{
			Message m;
			while ((m = TakeDue()) != null)
				Run(m);
		}

		/// <summary>Runs the queue for the given time, so timers, delayed posts and server callbacks happen.</summary>
		public static void Pump(double seconds)
		{
			long end = Now + (long)(seconds * 1000);
			while (true)
			{
				RunPending();
				lock (gate)
				{
					long wait = end - Now;
					if (wait <= 0)
						return;
					foreach (var q in queue)
						wait = Math.Min(wait, Math.Max(0, q.Due - Now));
					if (wait > 0)
						Monitor.Wait(gate, (int)wait);
				}
			}
		}

		class UiContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) { Device.Post(() => d(state)); }
			public override void Send(SendOrPostCallback d, object state)
			{
				if (IsUiThread) { d(state); return; }
				using (var done = new ManualResetEventSlim())
				{
					Device.Post(() => { try { d(state); } finally { done.Set(); } });
					done.Wait();
				}
			}
		}

		// ---- start ----
		public static Application App { get; private set; }
		public static string PackageName = "com.taldero.driver";
		public static string DataDir { get; private set; }
		/// <summary>Whether the device has a phone line (the telephony service).</summary>
		public static bool Telephony = true;

		/// <summary>Starts the app as Android does: the Application object, then the launcher activity.</summary>
		public static void Start(Type applicationType, Type resourceClass, Type launcher, string dataDir)
		{
			if (!IsUiThread)
				throw new InvalidOperationException("the device must be started on the main thread");
			SynchronizationContext.SetSynchronizationContext(new UiContext());
			DataDir = dataDir;
			Directory.CreateDirectory(dataDir);
			// What the app writes to the console goes to the log, as on a phone; the host keeps stdout.
			Out = Console.Out;
			var logcat = TextWriter.Synchronized(new StreamWriter(Path.Combine(dataDir, "logcat.txt"), false) { AutoFlush = true });
			Console.SetOut(logcat);
			Console.SetError(logcat);
			Res.Init(resourceClass);
			var ctor = applicationType.GetConstructor(new[] { typeof(IntPtr), typeof(Android.Runtime.JniHandleOwnership) });
			App = (Application)(ctor != null
				? ctor.Invoke(new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer })
				: Activator.CreateInstance(applicationType, true));
			App.AttachBaseContext(new ContextImpl());
			try { App.OnCreate(); }
			catch (Exception e) { Crash(e); }
			var intent = new Intent(App, launcher);
			intent.AddFlags(ActivityFlags.NewTask);
			App.StartActivity(intent);
			RunPending();
		}

		// ---- the activity stack ----
		internal class Entry
		{
			public Activity Activity;          // null for another app's screen
			public Intent External;
			public Activity Caller;
			public int RequestCode = -1;
		}
		internal static readonly List<Entry> Stack = new List<Entry>();
		internal static Entry TopEntry => Stack.Count > 0 ? Stack[Stack.Count - 1] : null;
		public static Activity Current => TopEntry?.Activity;

		internal static void StartActivity(Context from, Intent intent, int requestCode)
		{
			var caller = ActivityOf(from);
			if (intent.ComponentType == null)
			{
				StartExternal(caller, intent, requestCode);
				return;
			}
			if (!typeof(Activity).IsAssignableFrom(intent.ComponentType))
				throw new ActivityNotFoundException("Unable to find explicit activity class " + intent.ComponentType.FullName);
			if (caller == null && (intent.Flags & ActivityFlags.NewTask) == 0)
				throw new Android.Util.AndroidRuntimeException("Calling startActivity() from outside of an Activity context requires the FLAG_ACTIVITY_NEW_TASK flag.");
			Post(() => Launch(caller, intent, requestCode));
		}

		static void Launch(Activity caller, Intent intent, int requestCode)
		{
			var prev = TopEntry;
			// Only ClearTask with NewTask and ClearTop change the stack; SingleTop and NoHistory
			// are ignored, so a SingleTop launch still creates a new instance and a NoHistory
			// activity stays on the stack.
			if ((intent.Flags & ActivityFlags.ClearTask) != 0 && (intent.Flags & ActivityFlags.NewTask) != 0)
				RemoveFrom(0);
			else if ((intent.Flags & ActivityFlags.ClearTop) != 0)
			{
				int i = Stack.FindLastIndex(e => e.Activity != null && e.Activity.GetType() == intent.ComponentType);
				if (i >= 0)
					RemoveFrom(i);
			}
			if (prev != null && Stack.Contains(prev) && prev.Activity != null)
				prev.Activity.PerformPause();
			var activity = (Activity)Activator.CreateInstance(intent.ComponentType, true);
			Stack.Add(new Entry { Activity = activity, Caller = caller, RequestCode = requestCode });
			activity.PerformLaunch(intent);
			if (prev != null && Stack.Contains(prev) && prev.Activity != null)
				prev.Activity.PerformStop();
		}

		/// <summary>Destroys the stack entries from index i up, top first.</summary>
		static void RemoveFrom(int i)
		{
			while (Stack.Count > i)
			{
				var e = TopEntry;
				Stack.RemoveAt(Stack.Count - 1);
				if (e.Activity != null)
				{
					e.Activity.PerformPause();
					e.Activity.PerformStop();
					e.Activity.PerformDestroy();
				}
			}
		}

		internal static void Finish(Activity activity)
		{
			Post(() =>
			{
				int i = Stack.FindIndex(e => e.Activity == activity);
				if (i < 0)
					return;
				var entry = Stack[i];
				bool wasTop = i == Stack.Count - 1;
				if (wasTop)
					activity.PerformPause();
				Stack.RemoveAt(i);
				if (wasTop)
					ResumeTop(entry, activity.ResultCodeValue, activity.ResultDataValue);
				activity.PerformStop();
				activity.PerformDestroy();
			});
		}

		/// <summary>Delivers the finished entry's result to its caller, then brings the new top back.</summary>
		static void ResumeTop(Entry finished, Result result, Intent data)
		{
			var top = TopEntry;
			if (finished.RequestCode >= 0 && finished.Caller != null && Stack.Any(e => e.Activity == finished.Caller))
				finished.Caller.PerformActivityResult(finished.RequestCode, result, data);
			if (top?.Activity != null)
				top.Activity.PerformRestartAndResume();
			if (top == null)
				Out.WriteLine("app: closed");
		}

		// ---- other apps ----
		static readonly string[] handledSchemes = { "http", "https", "tel", "mailto", "sms", "package", "geo" };

		/// <summary>Which other app would open the intent: the host device has a browser, a dialler, a share
		/// sheet, a document picker and settings; no store, no navigation apps.</summary>
		internal static ComponentName Resolve(Intent intent)
		{
			if (intent.ComponentType != null)
				return new ComponentName(PackageName, intent.ComponentType.FullName);
			if (intent.Package != null)
				return intent.Package == PackageName ? new ComponentName(PackageName, intent.Action) : null;
			var scheme = intent.Data?.Scheme;
			if (scheme != null)
				return handledSchemes.Contains(scheme) ? new ComponentName("android", scheme) : null;
			var action = intent.Action ?? "";
			if (action == Intent.ActionChooser || action == Intent.ActionSend || action == Intent.ActionGetContent || action.StartsWith("android.settings."))
				return new ComponentName("android", action);
			return null;
		}

		static void StartExternal(Activity caller, Intent intent, int requestCode)
		{
			if (Resolve(intent) == null)
				throw new ActivityNotFoundException("No Activity found to handle " + Describe(intent));
			Record("intent: " + Describe(intent));
			Post(() =>
			{
				var prev = TopEntry;
				prev?.Activity?.PerformPause();
				Stack.Add(new Entry { External = intent, Caller = caller, RequestCode = requestCode });
				prev?.Activity?.PerformStop();
			});
		}

		internal static string Describe(Intent intent)
		{
			var sb = new StringBuilder(intent.Action ?? "(no action)");
			if (intent.Action == Intent.ActionChooser && intent.Extras?.Get(Intent.ExtraIntent) is Intent inner)
				return "chooser \"" + intent.Extras.GetString(Intent.ExtraTitle) + "\" " + Describe(inner);
			if (intent.Data != null) sb.Append(' ').Append(intent.Data);
			if (intent.Type != null) sb.Append(" type=").Append(intent.Type);
			if (intent.Package != null) sb.Append(" package=").Append(intent.Package);
			if (intent.Extras != null)
				foreach (var k in intent.Extras.KeySet().OrderBy(k => k, StringComparer.Ordinal))
					sb.Append(' ').Append(k).Append('=').Append(Convert.ToString(intent.Extras.Get(k), CultureInfo.InvariantCulture));
			return sb.ToString();
		}

		// ---- services ----
		class Running { public Service Service; public Android.OS.IBinder Binder; public bool Bound; public bool Started; public readonly List<IServiceConnection> Connections = new List<IServiceConnection>(); }
		static readonly Dictionary<Type, Running> services = new Dictionary<Type, Running>();
		static int startId;

		static Running EnsureService(Type type)
		{
			if (!services.TryGetValue(type, out var r))
			{
				var s = (Service)Activator.CreateInstance(type, true);
				s.AttachBaseContext(new ContextImpl());
				r = services[type] = new Running { Service = s };
				s.OnCreate();
			}
			return r;
		}

		internal static ComponentName StartService(Intent intent)
		{
			var type = intent.ComponentType;
			Post(() =>
			{
				var r = EnsureService(type);
				r.Started = true;
				r.Service.OnStartCommand(intent, 0, ++startId);
			});
			return new ComponentName(PackageName, type.FullName);
		}

		internal static bool StopService(Intent intent)
		{
			var type = intent.ComponentType;
			if (!services.ContainsKey(type))
				return false;
			Post(() => StopNow(type));
			return true;
		}

		internal static void StopNow(Type type)
		{
			if (services.TryGetValue(type, out var r) && !r.Bound)
			{
				services.Remove(type);
				r.Service.OnDestroy();
			}
			else if (r != null)
				r.Started = false;
		}

		internal static bool BindService(Intent intent, IServiceConnection connection)
		{
			var type = intent.ComponentType;
			// The Bind flags never reach this method, so the service is created as if AutoCreate
			// were set even when it is not.
			if (type == null || !typeof(Service).IsAssignableFrom(type))
				return false;
			// The binding counts at once; the service is connected from the message queue.
			var r = EnsureService(type);
			r.Connections.Add(connection);
			Post(() =>
			{
				if (!r.Bound)
				{
					r.Binder = r.Service.OnBind(intent);
					r.Bound = true;
				}
				connection.OnServiceConnected(new ComponentName(PackageName, type.FullName), r.Binder);
			});
			return true;
		}

		/// <summary>Drops the binding; a service that no one binds any more and that was not started ends.</summary>
		internal static void UnbindService(IServiceConnection connection)
		{
			// An unknown connection is ignored without error, where Android throws
			// IllegalArgumentException, and the service's OnUnbind is never called when its last
			// client leaves.
			foreach (var entry in services.ToList())
				if (entry.Value.Connections.Remove(connection))
					Post(() =>
					{
						if (entry.Value.Connections.Count > 0 || services.GetValueOrDefault(entry.Key) != entry.Value)
							return;
						entry.Value.Bound = false;
						if (!entry.Value.Started)
							StopNow(entry.Key);
					});
		}


		// ---- what the app showed since the last show ----
		static readonly List<string> records = new List<string>();
		internal static void Record(string line) { lock (records) records.Add(line); }

		internal static Activity ActivityOf(Context c)
		{
			while (c != null)
			{
				if (c is Activity a)
					return a;
				c = (c as ContextWrapper)?.BaseContext;
			}
			return null;
		}

		// ---- dialogs ----
		internal static readonly List<Dialog> Dialogs = new List<Dialog>();
		internal static Dialog TopDialog
		{
			get
			{
				for (int i = Dialogs.Count - 1; i >= 0; i--)
					if (Dialogs[i].Owner == null || Dialogs[i].Owner == Current)
						return Dialogs[i];
				return null;
			}
		}

		// ---- location fixes ----
		internal static readonly List<KeyValuePair<Context, Android.Locations.ILocationListener>> LocationListeners = new List<KeyValuePair<Context, Android.Locations.ILocationListener>>();
		internal static Android.Locations.Location LastLocation;
		internal static readonly List<Android.Gms.Maps.GoogleMap> Maps = new List<Android.Gms.Maps.GoogleMap>();

		public static void FeedLocation(double latitude, double longitude)
		{
			var loc = new Android.Locations.Location(Android.Locations.LocationManager.GpsProvider)
			{
				Latitude = latitude,
				Longitude = longitude,
				Accuracy = 5,
				Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(),
			};
			if (LastLocation != null && LastLocation.DistanceTo(loc) > 0.5)
				loc.Bearing = LastLocation.BearingTo(loc);
			LastLocation = loc;
			foreach (var l in LocationListeners.ToList())
				l.Value.OnLocationChanged(loc);
			foreach (var m in Maps.Where(m => m.Owner != null && !m.Owner.IsDestroyed).ToList())
				m.OnMyLocation(loc);
		}

		// ---- the finger ----
		static IEnumerable<View> Roots()
		{
			var d = TopDialog;
			if (d != null)
			{
				yield return d.Root;
				yield break;
			}
			if (Current != null)
				yield return Current.ContentFrame;
		}

		static View Find(string name)
		{
			int id = Res.Id("id", name);
			foreach (var root in Roots())
			{
				var v = root.Walk(true).FirstOrDefault(x => (id != 0 && x.Id == id) || (id == 0 && x.GetType().Name == name));
				if (v != null)
					return v;
			}
			return null;
		}

		static bool Touchable(out View view, string name)
		{
			view = null;
			if (Current == null)
			{
				Out.WriteLine("error: no activity on screen");
				return false;
			}
			if (TopDialog == null && (Current.Window.Flags & WindowManagerFlags.NotTouchable) != 0)
			{
				Out.WriteLine("ignored: window not touchable");
				return false;
			}
			view = Find(name);
			if (view == null)
			{
				Out.WriteLine("error: no visible view " + name);
				return false;
			}
			if (!view.Enabled)
			{
				Out.WriteLine("ignored: " + name + " is disabled");
				return false;
			}
			return true;
		}

		public static void Tap(string name)
		{
			if (Touchable(out var v, name))
				v.PerformClick();
		}

		public static void LongTap(string name)
		{
			if (Touchable(out var v, name))
				v.PerformLongClick();
		}

		public static void Type(string name, string text)
		{
			if (!Touchable(out var v, name))
				return;
			var edit = v as TextView ?? v.Walk(true).OfType<EditText>().FirstOrDefault();
			if (edit == null)
			{
				Out.WriteLine("error: " + name + " takes no text");
				return;
			}
			edit.RequestFocus();
			edit.Text = text;
		}

		public static void Item(string name, int position)
		{
			if (!Touchable(out var v, name))
				return;
			if (v is AdapterView list && list.AdapterCount > position && position >= 0)
				list.PerformItemClick(position);
			else
				Out.WriteLine("error: " + name + " has no item " + position);
		}

		public static void Slide(string name)
		{
			if (!Touchable(out var v, name))
				return;
			var bar = v as SeekBar ?? v.Walk(true).OfType<SeekBar>().FirstOrDefault();
			if (bar == null)
				Out.WriteLine("error: " + name + " does not slide");
			else
				bar.SlideToEnd();
		}

		public static void Menu(string name)
		{
			int id = Res.Id("id", name);
			if (TopDialog != null || Current == null)
			{
				Tap(name);
				return;
			}
			foreach (var nav in Current.ContentFrame.Walk(false).OfType<Google.Android.Material.Navigation.NavigationView>())
				if (nav.Select(id))
					return;
			Out.WriteLine("error: no menu item " + name);
		}

		public static void Alert(string button)
		{
			var d = TopDialog;
			var v = d?.Root.Walk(true).OfType<TextView>().FirstOrDefault(t => t.HasClick && string.Equals(t.Text, button, StringComparison.OrdinalIgnoreCase));
			if (v == null)
				Out.WriteLine("error: no dialog button " + button);
			else
				v.PerformClick();
		}

		public static void Back()
		{
			var d = TopDialog;
			if (d != null)
			{
				if (d.Cancelable)
					d.Cancel();
				else
					Out.WriteLine("ignored: dialog is not cancelable");
				return;
			}
			var top = TopEntry;
			if (top == null)
				return;
			if (top.Activity != null)
			{
				top.Activity.OnBackPressed();
				return;
			}
			Stack.Remove(top);
			ResumeTop(top, Result.Canceled, null);
		}

		/// <summary>The picker on screen (GET_CONTENT, alone or in a chooser) answers with a small JPEG made here.</summary>
		public static void Pick()
		{
			var top = TopEntry;
			if ((top?.External?.Extras?.Get(Intent.ExtraIntent) as Intent ?? top?.External)?.Action != Intent.ActionGetContent)
			{
				Out.WriteLine("error: no picker on screen");
				return;
			}
			var path = Path.Combine(DataDir, "picked.jpg");
			using (var file = File.Create(path))
				Android.Graphics.Bitmap.CreateBitmap(64, 64, Android.Graphics.Bitmap.Config.Argb8888).Compress(Android.Graphics.Bitmap.CompressFormat.Jpeg, 90, file);
			Stack.Remove(top);
			ResumeTop(top, Result.Ok, new Intent { Data = Android.Net.Uri.Parse("file://" + path) });
		}

		/// <summary>The home button: the app goes to the background, its top screen paused and stopped.</summary>
		public static void Home()
		{
			TopEntry?.Activity?.PerformStop();
		}

		/// <summary>The app's launcher icon while the app runs: its top screen comes back as it was.</summary>
		public static void Open()
		{
			TopEntry?.Activity?.PerformRestartAndResume();
		}

		// ---- show ----
		public static void Show()
		{
			var top = TopEntry;
			if (top == null)
				Out.WriteLine("activity: none");
			else if (top.Activity == null)
				Out.WriteLine("activity: external " + Describe(top.External));
			else
			{
				Out.WriteLine("activity: " + top.Activity.GetType().Name);
				foreach (var child in top.Activity.ContentFrame.Children)
					child.Print(Out);
				foreach (var d in Dialogs.Where(x => x.Owner == null || x.Owner == top.Activity))
					d.Print(Out);
			}
			lock (records)
			{
				foreach (var r in records)
					Out.WriteLine(r);
				records.Clear();
			}
			foreach (var m in Maps.Where(m => m.Owner == top?.Activity))
				m.Print(Out);
		}

		internal static string Quote(string s)
		{
			return "\"" + (s ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"").Replace("\n", "\\n").Replace("\r", "") + "\"";
		}
	}

	/// <summary>Resource names and ids, read by reflection from the app's generated Resource class, and the
	/// app's Resources folder beside the program.</summary>
	internal static class Res
	{
		static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
		static readonly Dictionary<int, string> names = new Dictionary<int, string>();
		static readonly Dictionary<string, string> colors = new Dictionary<string, string>();
		static XDocument attrs;
		public static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

		public static void Init(Type resourceClass)
		{
			foreach (var kind in resourceClass.GetNestedTypes())
				foreach (var f in kind.GetFields(BindingFlags.Public | BindingFlags.Static))
					if (f.FieldType == typeof(int))
					{
						int v = (int)f.GetValue(null);
						ids[kind.Name.ToLowerInvariant() + "/" + f.Name] = v;
						if (kind.Name != "Styleable")
							names[v] = f.Name;
					}
			var colorFile = Path.Combine(Folder, "values", "colors.xml");
			if (System.IO.File.Exists(colorFile))
				foreach (var c in XDocument.Load(colorFile).Root.Elements("color"))
					colors[(string)c.Attribute("name")] = c.Value.Trim();
			var attrFile = Path.Combine(Folder, "values", "attrs.xml");
			attrs = System.IO.File.Exists(attrFile) ? XDocument.Load(attrFile) : new XDocument(new XElement("resources"));
		}

		/// <summary>Kind is "id", "layout", "drawable", ... (the Resource nested class, lower case).</summary>
		public static int Id(string kind, string name)
		{
			if (name == "content" && kind == "id")
				return Android.Resource.Id.Content;
			return ids.TryGetValue(kind.ToLowerInvariant() + "/" + name, out int v) ? v : 0;
		}

		public static string Name(int id) => id == Android.Resource.Id.Content ? "content" : names.TryGetValue(id, out var n) ? n : null;

		/// <summary>"@+id/x", "@id/x", "@layout/x" to an id; 0 when it names nothing.</summary>
		public static int Ref(string value)
		{
			if (string.IsNullOrEmpty(value) || value[0] != '@')
				return 0;
			var parts = value.TrimStart('@', '+').Split('/');
			if (parts.Length != 2)
				return 0;
			if (parts[0].StartsWith("android:"))
				return parts[1] == "content" ? Android.Resource.Id.Content : 0;
			return Id(parts[0], parts[1]);
		}

		public static string File(string folder, int id)
		{
			var name = Name(id) ?? throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
			var dir = Path.Combine(Folder, folder);
			var path = Directory.Exists(dir) ? Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name) : null;
			return path ?? throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x") + " (" + folder + "/" + name + ")");
		}

		public static XElement Xml(string folder, int id) => XDocument.Load(File(folder, id)).Root;

		/// <summary>"#rgb", "#rrggbb", "#aarrggbb" or "@color/name" to an ARGB int.</summary>
		public static int Color(string value)
		{
			if (value.StartsWith("@color/"))
				return Color(colors.TryGetValue(value.Substring(7), out var c) ? c : throw new Android.Content.Res.Resources.NotFoundException(value));
			return Android.Graphics.Color.ParseColor(value).ToArgb();
		}

		public static int ColorById(int id)
		{
			var name = Name(id);
			if (name == null || !colors.TryGetValue(name, out var c))
				throw new Android.Content.Res.Resources.NotFoundException("Resource ID #0x" + id.ToString("x"));
			return Color(c);
		}

		/// <summary>An enum or flag attribute's value by its names ("a|b"), from attrs.xml.</summary>
		public static int AttrValue(string attr, string value)
		{
			if (int.TryParse(value, out int n))
				return n;
			if (value.StartsWith("0x") && int.TryParse(value.Substring(2), NumberStyles.HexNumber, null, out n))
				return n;
			var def = attrs.Descendants("attr").FirstOrDefault(a => (string)a.Attribute("name") == attr && a.HasElements);
			int result = 0;
			foreach (var part in value.Split('|'))
			{
				var e = def?.Elements().FirstOrDefault(x => (string)x.Attribute("name") == part.Trim())
					?? throw new FormatException("attribute " + attr + " has no value " + part);
				var s = (string)e.Attribute("value");
				result |= s.StartsWith("0x") ? int.Parse(s.Substring(2), NumberStyles.HexNumber) : int.Parse(s);
			}
			return result;
		}
	}

	/// <summary>The base context behind the application, activities and services.</summary>
	internal class ContextImpl : Context
	{
	}
}
