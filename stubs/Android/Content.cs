// Stand-in for Android.Content, Android.Content.PM, Android.Content.Res, Android.OS, Android.Net,
// Android.Preferences, Android.Provider, Android.Telephony and Android.Media: contexts, intents and extras,
// shared preferences kept in a file, resources read from the app's Resources folder, system services.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Host;

namespace Android
{
	public static class Manifest
	{
		public static class Permission
		{
			public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
			public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
			public const string CallPhone = "android.permission.CALL_PHONE";
			public const string RecordAudio = "android.permission.RECORD_AUDIO";
			public const string SystemAlertWindow = "android.permission.SYSTEM_ALERT_WINDOW";
		}
	}

	public static class Resource
	{
		public static class Id
		{
			public const int Content = 0x01020002;
		}
	}
}

namespace Android.Content
{
	[Flags]
	public enum ActivityFlags { NewTask = 0x10000000, ClearTop = 0x04000000, ClearTask = 0x00008000, SingleTop = 0x20000000, NoHistory = 0x40000000 }
	[Flags]
	public enum Bind { AutoCreate = 1 }
	public enum FileCreationMode { Private = 0 }

	public class ActivityNotFoundException : Android.Util.AndroidRuntimeException
	{
		public ActivityNotFoundException(string message) : base(message) { }
	}

	public interface IDialogInterface
	{
		void Dismiss();
		void Cancel();
	}

	public interface IDialogInterfaceOnClickListener
	{
		void OnClick(IDialogInterface dialog, int which);
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) { Which = which; }
		public int Which { get; }
	}

	public interface IServiceConnection
	{
		void OnServiceConnected(ComponentName name, Android.OS.IBinder service);
		void OnServiceDisconnected(ComponentName name);
	}

	public class ComponentName : Java.Lang.Object
	{
		public ComponentName(string package, string className) { PackageName = package; ClassName = className; }
		public string PackageName { get; }
		public string ClassName { get; }
		public string ShortClassName => ClassName.StartsWith(PackageName + ".") ? ClassName.Substring(PackageName.Length) : ClassName;
	}

	public abstract class Context : Java.Lang.Object
	{
		public const string AudioService = "audio";
		public const string InputMethodService = "input_method";
		public const string LocationService = "location";
		public const string NotificationService = "notification";
		public const string TelephonyService = "phone";

		static readonly Dictionary<string, object> systemServices = new Dictionary<string, object>();

		public virtual Context ApplicationContext => Device.App;
		public virtual string PackageName => Device.PackageName;
		public virtual PM.PackageManager PackageManager => new PM.PackageManager();
		public virtual Res.Resources Resources => Res.Resources.Instance;
		public virtual ContentResolver ContentResolver => new ContentResolver();

		public virtual void StartActivity(Intent intent) { Device.StartActivity(this, intent, -1); }
		public virtual ComponentName StartService(Intent intent) { return Device.StartService(intent); }
		public virtual bool StopService(Intent intent) { return Device.StopService(intent); }
		public virtual bool BindService(Intent service, IServiceConnection conn, Bind flags) { return Device.BindService(service, conn); }
		public virtual void UnbindService(IServiceConnection conn) { Device.UnbindService(conn); }

		/// <summary>The host grants every permission the app asks for.</summary>
		public virtual PM.Permission CheckSelfPermission(string permission) { return PM.Permission.Granted; }

		public virtual ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) { return SharedPreferences.Open(name); }

		public virtual object GetSystemService(string name)
		{
			if (name == TelephonyService && !Device.Telephony)
				return null;
			lock (systemServices)
			{
				if (!systemServices.TryGetValue(name, out var s))
				{
					s = name switch
					{
						AudioService => new Media.AudioManager(),
						InputMethodService => new Views.InputMethods.InputMethodManager(),
						LocationService => new Locations.LocationManager(),
						NotificationService => new App.NotificationManager(),
						TelephonyService => new Telephony.TelephonyManager(),
						_ => null,
					};
					systemServices[name] = s;
				}
				return s;
			}
		}

		public Graphics.Drawables.Drawable GetDrawable(int id) { return Res.Resources.Instance.GetDrawable(id); }

		public Res.TypedArray ObtainStyledAttributes(Util.IAttributeSet set, int[] attrs) { return new Res.TypedArray(set, attrs); }
		/// <summary>
		/// The style arguments are ignored, so only values written in the view's own XML attributes
		/// are read; Android also fills attributes from the default style attribute and default
		/// style resource.
		/// </summary>
		public Res.TypedArray ObtainStyledAttributes(Util.IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes) { return new Res.TypedArray(set, attrs); }
	}

	public class ContextWrapper : Context
	{
		public ContextWrapper(Context @base) { BaseContext = @base; }
		protected ContextWrapper() { }
		public ContextWrapper(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
		public Context BaseContext { get; private set; }
		protected internal virtual void AttachBaseContext(Context @base) { BaseContext = @base; }
	}

	public class ContentResolver : Java.Lang.Object { }

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";
		public const string ActionCall = "android.intent.action.CALL";
		public const string ActionSend = "android.intent.action.SEND";
		public const string ActionChooser = "android.intent.action.CHOOSER";
		public const string ActionGetContent = "android.intent.action.GET_CONTENT";
		public const string ExtraIntent = "android.intent.extra.INTENT";
		public const string ExtraTitle = "android.intent.extra.TITLE";
		public const string ExtraText = "android.intent.extra.TEXT";

		public Intent() { }
		public Intent(Context packageContext, Type type) { ComponentType = type; }
		public Intent(string action) { Action = action; }
		public Intent(string action, Net.Uri uri) { Action = action; Data = uri; }

		internal Type ComponentType { get; private set; }
		public string Action { get; set; }
		public Net.Uri Data { get; set; }
		public string Type { get; set; }
		public string Package { get; private set; }
		public ActivityFlags Flags { get; set; }
		public OS.Bundle Extras { get; private set; }

		public Intent SetAction(string action) { Action = action; return this; }
		public Intent SetType(string type) { Type = type; return this; }
		public Intent SetPackage(string package) { Package = package; return this; }
		public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
		public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }

		Intent Put(string name, object value) { (Extras ??= new OS.Bundle()).Put(name, value); return this; }
		public Intent PutExtra(string name, string value) { return Put(name, value); }
		public Intent PutExtra(string name, bool value) { return Put(name, value); }
		public Intent PutExtra(string name, int value) { return Put(name, value); }
		public Intent PutExtra(string name, double value) { return Put(name, value); }

		public bool HasExtra(string name) { return Extras != null && Extras.ContainsKey(name); }
		public string GetStringExtra(string name) { return Extras?.GetString(name); }
		T Get<T>(string name, T defaultValue) { return Extras?.Get(name) is T v ? v : defaultValue; }
		public bool GetBooleanExtra(string name, bool defaultValue) { return Get(name, defaultValue); }
		public int GetIntExtra(string name, int defaultValue) { return Get(name, defaultValue); }
		public double GetDoubleExtra(string name, double defaultValue) { return Get(name, defaultValue); }

		/// <summary>The app that would open this intent on the device, or null when none would.</summary>
		public ComponentName ResolveActivity(PM.PackageManager pm) { return Device.Resolve(this); }

		public static Intent CreateChooser(Intent target, string title)
		{
			return new Intent(ActionChooser).Put(ExtraIntent, target).Put(ExtraTitle, title);
		}
	}

	public interface ISharedPreferences
	{
		ISharedPreferencesEditor Edit();
		string GetString(string key, string defValue);
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor Clear();
		ISharedPreferencesEditor PutString(string key, string value);
		ISharedPreferencesEditor Remove(string key);
		bool Commit();
		void Apply();
	}

	/// <summary>Preferences kept as Android keeps them: shared_prefs/NAME.xml in the app's data folder.</summary>
	internal class SharedPreferences : ISharedPreferences
	{
		static readonly Dictionary<string, SharedPreferences> open = new Dictionary<string, SharedPreferences>();
		readonly string path;
		readonly Dictionary<string, string> values = new Dictionary<string, string>();

		public static SharedPreferences Open(string name)
		{
			lock (open)
			{
				if (!open.TryGetValue(name, out var p))
					open[name] = p = new SharedPreferences(Path.Combine(Device.DataDir, "shared_prefs", name + ".xml"));
				return p;
			}
		}

		SharedPreferences(string path)
		{
			this.path = path;
			if (File.Exists(path))
				foreach (var e in XDocument.Load(path).Root.Elements())
					values[(string)e.Attribute("name")] = e.Value;
		}

		public ISharedPreferencesEditor Edit() { return new Editor(this); }
		public string GetString(string key, string defValue) { lock (values) return values.TryGetValue(key, out var v) ? v : defValue; }

		void Write(bool clear, Dictionary<string, string> changes)
		{
			lock (values)
			{
				if (clear)
					values.Clear();
				foreach (var c in changes)
					if (c.Value == null)
						values.Remove(c.Key);
					else
						values[c.Key] = c.Value;
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				new XDocument(new XElement("map", values.OrderBy(v => v.Key, StringComparer.Ordinal)
					.Select(v => new XElement("string", new XAttribute("name", v.Key), v.Value)))).Save(path);
			}
		}

		class Editor : ISharedPreferencesEditor
		{
			readonly SharedPreferences prefs;
			readonly Dictionary<string, string> changes = new Dictionary<string, string>();
			bool clear;
			public Editor(SharedPreferences prefs) { this.prefs = prefs; }
			public ISharedPreferencesEditor Clear() { clear = true; return this; }
			public ISharedPreferencesEditor PutString(string key, string value) { changes[key] = value; return this; }
			public ISharedPreferencesEditor Remove(string key) { changes[key] = null; return this; }
			/// <summary>
			/// The whole file is rewritten at once and true is returned; a failed write throws
			/// here, where Android's commit returns false.
			/// </summary>
			public bool Commit() { prefs.Write(clear, changes); clear = false; changes.Clear(); return true; }
			/// <summary>
			/// Android's apply updates memory at once and writes the file in the background; here
			/// it writes synchronously through Commit.
			/// </summary>
			public void Apply() { Commit(); }
		}
	}
}

namespace Android.Content.PM
{
	public enum Permission { Denied = -1, Granted = 0 }
	public enum ScreenOrientation { Unspecified = -1, Portrait = 1, SensorPortrait = 7 }
	public class PackageManager : Java.Lang.Object { }
}

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		internal static readonly Resources Instance = new Resources();

		public class NotFoundException : Android.Util.AndroidRuntimeException
		{
			public NotFoundException(string message) : base(message) { }
		}

		/// <summary>A 1080x1920 phone at xxhdpi.</summary>
		public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics { Density = 3f, WidthPixels = 1080, HeightPixels = 1920 };

		/// <summary>
		/// defPackage is ignored, and a name in the form "type/name" or "package:type/name" is not
		/// split as Android does; an unknown name gives 0, as on Android.
		/// </summary>
		public int GetIdentifier(string name, string defType, string defPackage) { return Host.Res.Id(defType, name); }

		public Graphics.Drawables.Drawable GetDrawable(int id)
		{
			Host.Res.File("drawable", id);
			return new Graphics.Drawables.Drawable(Host.Res.Name(id));
		}

		public Graphics.Color GetColor(int id) { return new Graphics.Color(Host.Res.ColorById(id)); }
	}

	/// <summary>The values of the given attributes in a view's XML attributes, by position.</summary>
	public class TypedArray : Java.Lang.Object
	{
		readonly string[] values;

		internal TypedArray(Util.IAttributeSet set, int[] attrs)
		{
			var xml = set as Host.XmlAttributes;
			Names = attrs.Select(a => Host.Res.Name(a)).ToArray();
			values = Names.Select(n => n == null ? null : xml?.Get(n)).ToArray();
		}

		internal string[] Names { get; }
		string Value(int index) { return index >= 0 && index < values.Length ? values[index] : null; }

		public string GetString(int index) { return Value(index); }
		public string GetText(int index) { return Value(index); }
		public bool GetBoolean(int index, bool defValue) { var v = Value(index); return v == null ? defValue : bool.Parse(v); }
		public int GetInt(int index, int defValue) { var v = Value(index); return v == null ? defValue : Host.Res.AttrValue(Names[index], v); }
		public float GetFloat(int index, float defValue)
		{
			var v = Value(index);
			return v == null ? defValue : float.Parse(v.TrimEnd('s', 'p', 'd', 'x', 'i'), CultureInfo.InvariantCulture);
		}
		public Graphics.Color GetColor(int index, int defValue) { var v = Value(index); return new Graphics.Color(v == null ? defValue : Host.Res.Color(v)); }
		/// <summary>
		/// Does nothing, so the array stays readable afterwards; Android returns it to a pool and a
		/// recycled TypedArray must not be used again.
		/// </summary>
		public void Recycle() { }
	}
}

namespace Android.OS
{
	public enum BuildVersionCodes { M = 23, O = 26 }

	public static class Build
	{
		public static class VERSION
		{
			/// <summary>The host behaves as Android 10 (API 29).</summary>
			public static BuildVersionCodes SdkInt => (BuildVersionCodes)29;
		}
	}

	public class Bundle : Java.Lang.Object
	{
		readonly Dictionary<string, object> map = new Dictionary<string, object>();
		internal void Put(string key, object value) { map[key] = value; }
		internal object Get(string key) { return map.TryGetValue(key, out var v) ? v : null; }
		internal bool ContainsKey(string key) { return map.ContainsKey(key); }
		public ICollection<string> KeySet() { return map.Keys; }
		public string GetString(string key) { return Get(key) as string; }
		public void PutString(string key, string value) { Put(key, value); }
	}

	public interface IBinder { }

	public class Binder : Java.Lang.Object, IBinder { }

	public static class Process
	{
		public static int MyPid() { return Environment.ProcessId; }

		/// <summary>Killing the app's own process ends the host, as it ends the app on a phone.</summary>
		public static void KillProcess(int pid)
		{
			// A pid other than the host's own is ignored; Android would try to kill that process
			// if the caller is allowed to.
			if (pid == Environment.ProcessId)
			{
				Device.Out.WriteLine("app: killed");
				Device.Out.Flush();
				Environment.Exit(0);
			}
		}
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		readonly string text;
		Uri(string text) { this.text = text; }
		public static Uri Parse(string uriString) { return new Uri(uriString ?? throw new ArgumentNullException(nameof(uriString))); }
		public string Scheme { get { int i = text.IndexOf(':'); return i > 0 ? text.Substring(0, i) : null; } }
		public override string ToString() { return text; }
	}
}

namespace Android.Preferences
{
	public static class PreferenceManager
	{
		public static Content.ISharedPreferences GetDefaultSharedPreferences(Content.Context context)
		{
			return context.GetSharedPreferences(context.PackageName + "_preferences", Content.FileCreationMode.Private);
		}
	}
}

namespace Android.Provider
{
	public static class Settings
	{
		public const string ActionManageOverlayPermission = "android.settings.action.MANAGE_OVERLAY_PERMISSION";
		/// <summary>The host lets the app draw over other apps.</summary>
		public static bool CanDrawOverlays(Content.Context context) { return true; }
	}

	public static class MediaStore
	{
		public static class Images
		{
			public static class Media
			{
				/// <summary>Reads the picture a content or file Uri names.</summary>
				public static Graphics.Bitmap GetBitmap(Content.ContentResolver cr, Net.Uri url)
				{
					var path = url.ToString();
					if (path.StartsWith("file://"))
						path = new System.Uri(path).LocalPath;
					if (!File.Exists(path))
						throw new FileNotFoundException("No content provider: " + url);
					var bytes = File.ReadAllBytes(path);
					return Graphics.BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length);
				}
			}
		}
	}
}

namespace Android.Telephony
{
	/// <summary>The host device has a phone (unless the host says `telephony off`): calls go out through the dialler intent.</summary>
	public class TelephonyManager : Java.Lang.Object { }

	/// <summary>Formats a North American number as it is typed: 2125551234 -> 212-555-1234.</summary>
	public class PhoneNumberFormattingTextWatcher : Java.Lang.Object, Text.ITextWatcher
	{
		bool selfChange;

		public void AfterTextChanged(Widget.TextView view)
		{
			if (selfChange)
				return;
			var digits = new string((view.Text ?? "").Where(char.IsDigit).ToArray());
			string formatted = null;
			// Only a complete 10-digit number, or 11 digits starting with 1, is reformatted; the
			// Android watcher also formats partial input as each digit is typed.
			if (digits.Length == 10)
				formatted = digits.Substring(0, 3) + "-" + digits.Substring(3, 3) + "-" + digits.Substring(6);
			else if (digits.Length == 11 && digits[0] == '1')
				formatted = "1-" + digits.Substring(1, 3) + "-" + digits.Substring(4, 3) + "-" + digits.Substring(7);
			if (formatted != null && formatted != view.Text)
			{
				selfChange = true;
				try { view.Text = formatted; }
				finally { selfChange = false; }
			}
		}
	}
}

namespace Android.Media
{
	public enum Stream { Music = 3 }
	[Flags]
	public enum VolumeNotificationFlags { None = 0, ShowUi = 1, PlaySound = 4 }

	public class AudioManager : Java.Lang.Object
	{
		readonly Dictionary<Stream, int> volumes = new Dictionary<Stream, int>();
		/// <summary>
		/// Every stream reports a maximum of 15 and starts at 8, and SetStreamVolume ignores its
		/// flags, so no volume panel or sound follows a change.
		/// </summary>
		public int GetStreamMaxVolume(Stream stream) { return 15; }
		public int GetStreamVolume(Stream stream) { lock (volumes) return volumes.TryGetValue(stream, out int v) ? v : 8; }
		public void SetStreamVolume(Stream stream, int index, VolumeNotificationFlags flags)
		{
			lock (volumes) volumes[stream] = Math.Clamp(index, 0, GetStreamMaxVolume(stream));
		}
	}

	/// <summary>Plays a raw resource: the host records the sound by its name.</summary>
	public class MediaPlayer : Java.Lang.Object
	{
		string name;
		bool playing;
		public event EventHandler Completion;

		public static MediaPlayer Create(Content.Context context, int resid)
		{
			Host.Res.File("raw", resid);
			return new MediaPlayer { name = Host.Res.Name(resid) };
		}

		public void Start()
		{
			if (playing)
				return;
			playing = true;
			Device.Record("sound: " + name);
			// Completion fires a fixed second after Start, whatever the sound's length; Stop or
			// Release before then keeps it from firing.
			Device.Post(() => { if (playing) { playing = false; Completion?.Invoke(this, EventArgs.Empty); } }, 1000);
		}

		public void Stop() { playing = false; }

		public void Release() { playing = false; }
	}
}
