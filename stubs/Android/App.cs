// Stand-in for Android.App and the AndroidX AppCompat/Core classes the app calls: activities with their
// lifecycle (driven by Host.Device), the application, services, dialogs, fragments and notifications.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Host;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

	[AttributeUsage(AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public bool MainLauncher { get; set; }
		public string Theme { get; set; }
		public bool NoHistory { get; set; }
		public Content.PM.ScreenOrientation ScreenOrientation { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ApplicationAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
	}

	[AttributeUsage(AttributeTargets.Class)]
	public class ServiceAttribute : Attribute
	{
		public string Name { get; set; }
		public bool Exported { get; set; }
		public bool Enabled { get; set; }
	}

	public class Application : ContextWrapper
	{
		public Application() { }
		public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }
		/// <summary>The application object, as every part of the app sees it.</summary>
		public static Context Context => Device.App;
		public virtual void OnCreate() { }
	}

	public enum StartCommandResult { NotSticky = 2, Sticky = 1, RedeliverIntent = 3 }
	[Flags]
	public enum StartCommandFlags { None = 0, Redelivery = 1, Retry = 2 }

	public abstract class Service : ContextWrapper
	{
		public virtual void OnCreate() { }
		public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) { return StartCommandResult.Sticky; }
		public abstract IBinder OnBind(Intent intent);
		public virtual void OnDestroy() { }
		public void StopSelf() { Device.Post(() => Device.StopNow(GetType())); }
	}

	public class Activity : ContextWrapper
	{
		enum State { New, Created, Resumed, Paused, Stopped, Destroyed }
		State state;
		internal Result ResultCodeValue = Result.Canceled;
		internal Intent ResultDataValue;

		public Activity()
		{
			Window = new Window(this);
		}

		public Intent Intent { get; set; }
		public Application Application => Device.App;
		public Window Window { get; }
		public FragmentManager FragmentManager { get; } = new FragmentManager();
		public LayoutInflater LayoutInflater => LayoutInflater.From(this);
		public MenuInflater MenuInflater => new MenuInflater(this);
		public View CurrentFocus { get; internal set; }
		public bool IsDestroyed => state == State.Destroyed;
		internal FrameLayout ContentFrame => Window.Content;

		protected virtual void OnCreate(Bundle savedInstanceState) { }
		protected virtual void OnStart() { }
		protected virtual void OnRestart() { }
		protected virtual void OnResume() { }
		protected virtual void OnPause() { }
		protected virtual void OnStop() { }
		protected virtual void OnDestroy() { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Content.PM.Permission[] grantResults) { }
		public virtual void OnBackPressed() { Finish(); }

		// ---- the lifecycle, as the activity manager calls it ----
		internal void PerformLaunch(Intent intent)
		{
			Intent = intent;
			AttachBaseContext(new ContextImpl());
			state = State.Created;
			// savedInstanceState is always null here, unlike Android, which passes the saved
			// bundle when it recreates an activity.
			OnCreate(null);
			OnStart();
			state = State.Resumed;
			OnResume();
			Window.DispatchLayout();
		}

		internal void PerformPause()
		{
			if (state != State.Resumed)
				return;
			state = State.Paused;
			OnPause();
		}

		internal void PerformStop()
		{
			PerformPause();
			if (state != State.Paused)
				return;
			state = State.Stopped;
			OnStop();
		}

		internal void PerformDestroy()
		{
			PerformStop();
			if (state == State.Destroyed)
				return;
			state = State.Destroyed;
			foreach (var d in Device.Dialogs.Where(d => d.Owner == this).ToList())
				Device.Dialogs.Remove(d);
			OnDestroy();
		}

		internal void PerformActivityResult(int requestCode, Result resultCode, Intent data)
		{
			OnActivityResult(requestCode, resultCode, data);
		}

		internal void PerformRestartAndResume()
		{
			if (state == State.Stopped)
			{
				OnRestart();
				OnStart();
			}
			if (state == State.Stopped || state == State.Paused)
			{
				state = State.Resumed;
				OnResume();
				Window.DispatchLayout();
			}
		}

		// ---- what the app calls ----
		public virtual void SetContentView(int layoutResID)
		{
			ContentFrame.RemoveAllViews();
			LayoutInflater.Inflate(layoutResID, ContentFrame, true);
		}

		public virtual void SetContentView(View view)
		{
			ContentFrame.RemoveAllViews();
			ContentFrame.AddView(view);
		}

		public View FindViewById(int id) { return Window.Decor.FindViewById(id); }
		public T FindViewById<T>(int id) where T : View { return (T)FindViewById(id); }

		public override void StartActivity(Intent intent) { Device.StartActivity(this, intent, -1); }
		public virtual void StartActivityForResult(Intent intent, int requestCode) { Device.StartActivity(this, intent, requestCode); }

		public virtual void Finish() { Device.Finish(this); }

		public void SetResult(Result resultCode) { ResultCodeValue = resultCode; }
		public void SetResult(Result resultCode, Intent data) { ResultCodeValue = resultCode; ResultDataValue = data; }

		/// <summary>Runs now on the UI thread, else posts to it.</summary>
		public void RunOnUiThread(Action action)
		{
			if (Device.IsUiThread)
				action();
			else
				Device.Post(action);
		}

		/// <summary>The host grants what is asked; the answer comes back through the queue, as on a phone.</summary>
		public void RequestPermissions(string[] permissions, int requestCode)
		{
			// No prompt is shown: each result is just the current CheckSelfPermission answer,
			// while Android asks the user for any permission not yet granted.
			var results = permissions.Select(p => CheckSelfPermission(p)).ToArray();
			Device.Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
		}

		/// <summary>
		/// Always false here; Android gives true after the user has denied the permission without
		/// choosing not to be asked again.
		/// </summary>
		public bool ShouldShowRequestPermissionRationale(string permission) { return false; }
	}

	public class Fragment : Java.Lang.Object
	{
		public int Id { get; internal set; }
	}

	public class FragmentManager : Java.Lang.Object
	{
		internal readonly List<Fragment> Fragments = new List<Fragment>();
		public Fragment FindFragmentById(int id) { return Fragments.LastOrDefault(f => f.Id == id); }
	}

	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		bool created;
		string title;
		internal readonly Activity Owner;
		internal readonly FrameLayout Root;
		internal bool Cancelable = true;

		public Dialog(Context context)
		{
			Context = context;
			Owner = Device.ActivityOf(context);
			Root = new FrameLayout(context);
		}

		public Context Context { get; }
		public bool IsShowing => Device.Dialogs.Contains(this);

		protected virtual void OnCreate(Bundle savedInstanceState) { }

		/// <summary>
		/// Always true and does nothing here; Android applies the feature, returns whether it is
		/// supported and requires the call before content is set.
		/// </summary>
		public bool RequestWindowFeature(int featureId) { return true; }
		public void SetTitle(string title) { this.title = title; }
		internal string Title => title;
		public void SetCancelable(bool flag) { Cancelable = flag; }
		/// <summary>
		/// The flag is ignored here; on Android it decides whether a touch outside the dialog
		/// cancels it.
		/// </summary>
		public void SetCanceledOnTouchOutside(bool cancel) { }

		public void SetContentView(int layoutResID)
		{
			Root.RemoveAllViews();
			LayoutInflater.From(Context).Inflate(layoutResID, Root, true);
		}

		public void SetContentView(View view)
		{
			Root.RemoveAllViews();
			Root.AddView(view);
		}

		public View FindViewById(int id) { return Root.FindViewById(id); }
		public T FindViewById<T>(int id) where T : View { return (T)FindViewById(id); }

		public void Show()
		{
			if (Owner != null && Owner.IsDestroyed)
				throw new WindowManagerBadTokenException("Unable to add window -- token is not valid; is your activity running?");
			if (!created)
			{
				created = true;
				OnCreate(null);
			}
			if (!IsShowing)
				Device.Dialogs.Add(this);
		}

		public void Dismiss() { Device.Dialogs.Remove(this); }
		/// <summary>
		/// Only dismisses here; Android's Cancel also reports the cancel to a cancel listener
		/// before dismissing.
		/// </summary>
		public void Cancel() { Dismiss(); }

		internal virtual void Print(TextWriter w)
		{
			w.WriteLine("dialog: " + (title ?? GetType().Name));
			foreach (var v in Root.Children)
				v.Print(w);
		}
	}

	public class WindowManagerBadTokenException : Android.Util.AndroidRuntimeException
	{
		public WindowManagerBadTokenException(string message) : base(message) { }
	}

	public class AlertDialog : Dialog
	{
		internal string Message;
		internal View Custom;
		readonly LinearLayout buttons;

		protected internal AlertDialog(Context context) : base(context)
		{
			buttons = new LinearLayout(context);
			Root.AddView(buttons);
		}

		public void SetMessage(string message) { Message = message; }

		internal void AddButton(string text, int which, EventHandler<DialogClickEventArgs> handler)
		{
			var b = new Button(Context) { Text = text };
			b.Click += (s, e) =>
			{
				handler?.Invoke(this, new DialogClickEventArgs(which));
				Dismiss();
			};
			buttons.AddView(b);
		}

		internal override void Print(TextWriter w)
		{
			var line = "dialog: " + Title + " | " + Message;
			foreach (var b in buttons.Children.OfType<Button>())
				line += " [" + b.Text + "]";
			w.WriteLine(line);
			Custom?.Print(w);
		}

		public class Builder
		{
			internal readonly Context Context;
			string title, message;
			View view;
			bool cancelable = true;
			readonly List<Tuple<string, int, EventHandler<DialogClickEventArgs>>> buttons = new List<Tuple<string, int, EventHandler<DialogClickEventArgs>>>();

			public Builder(Context context) { Context = context; }
			public Builder SetTitle(string title) { this.title = title; return this; }
			public Builder SetMessage(string message) { this.message = message; return this; }
			public Builder SetView(View view) { this.view = view; return this; }
			public Builder SetCancelable(bool cancelable) { this.cancelable = cancelable; return this; }
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { return Button(text, -1, handler); }
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { return Button(text, -2, handler); }

			Builder Button(string text, int which, EventHandler<DialogClickEventArgs> handler)
			{
				buttons.RemoveAll(b => b.Item2 == which);
				buttons.Add(Tuple.Create(text, which, handler));
				return this;
			}

			public AlertDialog Create() { return Fill(new AlertDialog(Context)); }
			public AlertDialog Show() { var d = Create(); d.Show(); return d; }

			internal T Fill<T>(T d) where T : AlertDialog
			{
				d.SetTitle(title);
				d.Message = message;
				d.SetCancelable(cancelable);
				if (view != null)
				{
					d.Custom = view;
					d.Root.AddView(view);
				}
				foreach (var b in buttons.OrderBy(b => b.Item2 == -1 ? 0 : b.Item2 == -2 ? 1 : 2))
					d.AddButton(b.Item1, b.Item2, b.Item3);
				return d;
			}
		}
	}

	public class ProgressDialog : AlertDialog
	{
		public ProgressDialog(Context context) : base(context) { }
		public bool Indeterminate { get; set; }
	}

	public class Notification : Java.Lang.Object
	{
		internal string Title, Text, ChannelId;
		internal int SmallIcon;
		internal bool AutoCancel;
	}

	public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4 }

	public class NotificationChannel : Java.Lang.Object
	{
		public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
		public string Id { get; }
		public string Name { get; }
		public NotificationImportance Importance { get; }
		public string Description { get; set; }
	}

	public class NotificationManager : Java.Lang.Object
	{
		static readonly Dictionary<string, NotificationChannel> channels = new Dictionary<string, NotificationChannel>();

		public void CreateNotificationChannel(NotificationChannel channel) { lock (channels) channels[channel.Id] = channel; }
		public void Notify(int id, Notification notification) { Post(id, notification); }

		/// <summary>From API 26 a notification on a channel that was never created is dropped, as Android drops it.</summary>
		internal static void Post(int id, Notification n)
		{
			// No platform version is checked here; Android before API 26 ignores the channel and
			// shows the notification anyway.
			lock (channels)
				if (n.ChannelId != null && !channels.ContainsKey(n.ChannelId))
				{
					Device.Record("notification dropped: no channel " + n.ChannelId);
					return;
				}
			Device.Record("notification: " + n.Title + " | " + n.Text);
		}
	}
}

namespace AndroidX.AppCompat.App
{
	public class AppCompatActivity : Android.App.Activity { }

	public class AlertDialog : Android.App.AlertDialog
	{
		AlertDialog(Context context) : base(context) { }

		public new class Builder
		{
			readonly Android.App.AlertDialog.Builder b;
			public Builder(Context context) { b = new Android.App.AlertDialog.Builder(context); }
			public Builder SetTitle(string title) { b.SetTitle(title); return this; }
			public Builder SetMessage(string message) { b.SetMessage(message); return this; }
			public Builder SetView(View view) { b.SetView(view); return this; }
			public Builder SetCancelable(bool cancelable) { b.SetCancelable(cancelable); return this; }
			public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { b.SetPositiveButton(text, handler); return this; }
			public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { b.SetNegativeButton(text, handler); return this; }
			public AlertDialog Create() { return b.Fill(new AlertDialog(b.Context)); }
		}
	}
}

namespace AndroidX.Core.App
{
	public class NotificationCompat
	{
		public class Builder
		{
			readonly Android.App.Notification n = new Android.App.Notification();
			public Builder(Context context, string channelId) { n.ChannelId = channelId; }
			public Builder SetContentTitle(string title) { n.Title = title; return this; }
			public Builder SetContentText(string text) { n.Text = text; return this; }
			public Builder SetSmallIcon(int icon) { n.SmallIcon = icon; return this; }
			public Builder SetAutoCancel(bool autoCancel) { n.AutoCancel = autoCancel; return this; }
			/// <summary>
			/// Nothing is checked here; Android refuses a notification without a small icon,
			/// throwing when it is posted.
			/// </summary>
			public Android.App.Notification Build() { return n; }
		}
	}

	public class NotificationManagerCompat
	{
		public static NotificationManagerCompat From(Context context) { return new NotificationManagerCompat(); }
		public void Notify(int id, Android.App.Notification notification) { Android.App.NotificationManager.Post(id, notification); }
	}
}

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		public static int GetColor(Context context, int id) { return Res.ColorById(id); }
	}
}
