// Stand-in for Android.Views, Android.Views.InputMethods and Android.Util.IAttributeSet: a plain view tree
// (ids, visibility, focus, clicks), the window, layout inflation from the app's Resources/layout XML and
// menus from Resources/menu XML, and the soft keyboard.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Graphics;
using Android.Host;
using Android.Widget;

namespace Android.Util
{
	public interface IAttributeSet { }
}

namespace Android.Views
{
	public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }
	public enum WindowFeatures { NoTitle = 1 }
	[Flags]
	public enum WindowManagerFlags { NotTouchable = 0x10, KeepScreenOn = 0x80, TranslucentStatus = 0x04000000 }
	public enum Keycode { Del = 67 }
	public enum KeyEventActions { Down = 0, Up = 1 }

	/// <summary>Held by screens that read swipes; the host has no touch gestures to feed it.</summary>
	public class GestureDetector : Java.Lang.Object { }

	public class KeyEvent : Java.Lang.Object
	{
		public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
		public KeyEventActions Action { get; }
		public Keycode KeyCode { get; }
	}

	public class InflateException : Android.Util.AndroidRuntimeException
	{
		public InflateException(string message, Exception inner = null) : base(message + (inner != null ? ": " + inner.Message : "")) { }
	}

	public class CalledFromWrongThreadException : Android.Util.AndroidRuntimeException
	{
		public CalledFromWrongThreadException() : base("Only the original thread that created a view hierarchy can touch its views.") { }
	}

	public class View : Java.Lang.Object
	{
		ViewStates visibility;
		ViewTreeObserver observer;
		IOnKeyListener keyListener;
		internal ViewGroup ParentGroup;
		internal bool IsWindowRoot;
		internal string LayoutGravity;
		internal Bitmap Cache;

		public View(Context context) { Context = context; }
		public View(Context context, Util.IAttributeSet attrs) : this(context) { Apply(attrs as XmlAttributes); }
		protected View(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) { }

		internal virtual void Apply(XmlAttributes a)
		{
			if (a == null)
				return;
			Id = Res.Ref(a.Get("android:id"));
			NextFocusDownId = Res.Ref(a.Get("android:nextFocusDown"));
			NextFocusUpId = Res.Ref(a.Get("android:nextFocusUp"));
			LayoutGravity = a.Get("android:layout_gravity");
			var v = a.Get("android:visibility");
			visibility = v == "gone" ? ViewStates.Gone : v == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
			Enabled = a.Get("android:enabled") != "false";
			// Focusable comes only from the attribute here, whereas on Android, widgets such as
			// buttons and text fields are focusable by default through their style.
			Focusable = a.Get("android:focusable") == "true";
		}

		public Context Context { get; }
		public int Id { get; set; }
		public bool Enabled { get; set; } = true;
		public bool Focusable { get; set; }
		public bool FocusableInTouchMode { get; set; }
		public float Alpha { get; set; } = 1;
		public float Elevation { get; set; }
		public int Height { get; internal set; }
		public int Width { get; internal set; }
		public int NextFocusDownId { get; set; }
		public int NextFocusUpId { get; set; }
		public Java.Lang.Object Tag { get; set; }
		public bool IsFocused => FocusOwner?.CurrentFocus == this;
		public View RootView => ParentGroup == null ? this : ParentGroup.RootView;
		public ViewTreeObserver ViewTreeObserver => RootView.observer ??= new ViewTreeObserver();
		public OS.IBinder WindowToken => RootView.IsWindowRoot ? Window.Token : null;

		public ViewStates Visibility
		{
			get => visibility;
			set { CheckThread(); visibility = value; }
		}

		/// <summary>Android lets only the UI thread change a view that is on a window.</summary>
		internal void CheckThread()
		{
			if (!Device.IsUiThread && RootView.IsWindowRoot)
				throw new CalledFromWrongThreadException();
		}

		public event EventHandler Click;
		public event EventHandler<LongClickEventArgs> LongClick;
		public event EventHandler<FocusChangeEventArgs> FocusChange;
		public event EventHandler<ScrollChangeEventArgs> ScrollChange;
		internal bool HasClick => Click != null;

		public bool PerformClick()
		{
			if (Click == null)
				return false;
			Click(this, EventArgs.Empty);
			return true;
		}

		internal bool PerformLongClick()
		{
			if (LongClick == null)
				return false;
			var e = new LongClickEventArgs(true);
			LongClick(this, e);
			if (!e.Handled)
				PerformClick();
			return true;
		}

		App.Activity FocusOwner => Device.ActivityOf(Context);

		public bool RequestFocus()
		{
			var owner = FocusOwner;
			// Focusable is not checked here, whereas Android's requestFocus returns false for a
			// view that is not focusable.
			if (owner == null || visibility != ViewStates.Visible)
				return false;
			var old = owner.CurrentFocus;
			if (old == this)
				return true;
			owner.CurrentFocus = this;
			old?.FocusChange?.Invoke(old, new FocusChangeEventArgs(false));
			FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
			return true;
		}

		public void ClearFocus()
		{
			var owner = FocusOwner;
			if (owner?.CurrentFocus != this)
				return;
			owner.CurrentFocus = null;
			FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
		}

		public virtual View FindViewById(int id) { return id != 0 && Id == id ? this : null; }
		public T FindViewById<T>(int id) where T : View { return (T)FindViewById(id); }

		public static View Inflate(Context context, int resource, ViewGroup root) { return LayoutInflater.From(context).Inflate(resource, root); }

		internal int BackgroundColor;
		internal string BackgroundName;
		public virtual void SetBackgroundColor(Color color) { BackgroundColor = color; BackgroundName = null; }
		public void SetBackgroundResource(int resid) { BackgroundName = resid == 0 ? null : Res.Name(resid); }
		/// <summary>
		/// Padding is dropped here, whereas an Android view stores it and lays out its content
		/// inside it.
		/// </summary>
		public void SetPadding(int left, int top, int right, int bottom) { }
		public void SetOnKeyListener(IOnKeyListener listener) { keyListener = listener; }
		internal bool DispatchKey(Keycode code) { return keyListener != null && keyListener.OnKey(this, code, new KeyEvent(KeyEventActions.Down, code)); }

		public int ScrollY { get; private set; }
		public void ScrollBy(int x, int y)
		{
			int old = ScrollY;
			// ScrollY is floored at 0 and x is ignored here, whereas a plain Android view keeps
			// any offset on either axis.
			ScrollY = Math.Max(0, ScrollY + y);
			if (old != ScrollY)
				ScrollChange?.Invoke(this, new ScrollChangeEventArgs(0, ScrollY, 0, old));
		}

		/// <summary>The drawing cache is the view's picture: an image view's bitmap, else a blank of its size.</summary>
		public void BuildDrawingCache() { Cache = Snapshot(); }
		public void DestroyDrawingCache() { Cache = null; }
		public Bitmap GetDrawingCache(bool autoScale) { return Cache ??= Snapshot(); }
		internal virtual Bitmap Snapshot() { return Bitmap.CreateBitmap(Math.Max(1, Width), Math.Max(1, Height), Bitmap.Config.Argb8888); }

		/// <summary>This view and its descendants, in layout order; visibleOnly skips views that are not shown.</summary>
		internal IEnumerable<View> Walk(bool visibleOnly)
		{
			if (visibleOnly && visibility != ViewStates.Visible)
				yield break;
			yield return this;
			if (this is ViewGroup g)
				foreach (var c in g.ShownChildren(visibleOnly))
					foreach (var v in c.Walk(visibleOnly))
						yield return v;
		}

		internal virtual string TypeName => GetType().Name;
		internal virtual string Describe() { return null; }

		internal void Print(TextWriter w)
		{
			if (visibility != ViewStates.Visible)
				return;
			var text = Describe();
			if (Id != 0 || text != null)
				w.WriteLine("view " + (Res.Name(Id) ?? "-") + " " + TypeName + (text != null ? " " + text : "") + (Enabled ? "" : " disabled")
					+ (BackgroundColor != 0 ? " background " + new Color(BackgroundColor) : ""));
			PrintInside(w);
		}

		internal virtual void PrintInside(TextWriter w)
		{
			if (this is ViewGroup g)
				foreach (var c in g.ShownChildren(true))
					c.Print(w);
		}

		public interface IOnKeyListener
		{
			bool OnKey(View v, Keycode keyCode, KeyEvent e);
		}

		public interface IOnLayoutChangeListener
		{
			void OnLayoutChange(View v, int left, int top, int right, int bottom, int oldLeft, int oldTop, int oldRight, int oldBottom);
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
			public bool HasFocus { get; }
		}

		public class LongClickEventArgs : EventArgs
		{
			public LongClickEventArgs(bool handled) { Handled = handled; }
			public bool Handled { get; set; }
		}

		public class ScrollChangeEventArgs : EventArgs
		{
			public ScrollChangeEventArgs(int scrollX, int scrollY, int oldScrollX, int oldScrollY) { ScrollY = scrollY; OldScrollY = oldScrollY; }
			public int ScrollY { get; }
			public int OldScrollY { get; }
		}
	}

	public class ViewGroup : View
	{
		readonly List<View> children = new List<View>();

		public ViewGroup(Context context) : base(context) { }
		public ViewGroup(Context context, Util.IAttributeSet attrs) : base(context, attrs) { }
		protected ViewGroup(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

		internal IReadOnlyList<View> Children => children;
		internal virtual IEnumerable<View> ShownChildren(bool visibleOnly) { return children.ToList(); }
		public int ChildCount => children.Count;
		public View GetChildAt(int index) { return index >= 0 && index < children.Count ? children[index] : null; }

		public virtual void AddView(View child)
		{
			if (child.ParentGroup != null)
				throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			children.Add(child);
			child.ParentGroup = this;
		}

		public void RemoveView(View child)
		{
			if (children.Remove(child))
				child.ParentGroup = null;
		}

		public void RemoveAllViews()
		{
			foreach (var c in children)
				c.ParentGroup = null;
			children.Clear();
		}

		public override View FindViewById(int id)
		{
			if (id == 0)
				return null;
			if (Id == id)
				return this;
			foreach (var c in children)
			{
				var v = c.FindViewById(id);
				if (v != null)
					return v;
			}
			return null;
		}
	}

	public class ViewTreeObserver : Java.Lang.Object
	{
		readonly List<IOnGlobalLayoutListener> listeners = new List<IOnGlobalLayoutListener>();
		public void AddOnGlobalLayoutListener(IOnGlobalLayoutListener listener) { listeners.Add(listener); }
		internal void DispatchGlobalLayout() { foreach (var l in listeners.ToList()) l.OnGlobalLayout(); }

		public interface IOnGlobalLayoutListener
		{
			void OnGlobalLayout();
		}
	}

	/// <summary>An activity's window: a 1080x1920 decor frame holding the content frame, less the keyboard.</summary>
	public class Window : Java.Lang.Object
	{
		internal static readonly OS.Binder Token = new OS.Binder();
		internal const int ScreenHeight = 1920, KeyboardHeight = 720;
		internal readonly FrameLayout Decor;
		internal readonly FrameLayout Content;

		internal Window(Context context)
		{
			Decor = new FrameLayout(context) { IsWindowRoot = true, Height = ScreenHeight, Width = 1080 };
			Content = new FrameLayout(context) { Id = Android.Resource.Id.Content, Width = 1080 };
			Decor.AddView(Content);
		}

		public WindowManagerFlags Flags { get; private set; }
		public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask) { Flags = (Flags & ~mask) | (flags & mask); }
		public void AddFlags(WindowManagerFlags flags) { Flags |= flags; }
		public void ClearFlags(WindowManagerFlags flags) { Flags &= ~flags; }

		/// <summary>A layout pass: the content frame gives up the keyboard's height while it shows.</summary>
		internal void DispatchLayout()
		{
			Content.Height = ScreenHeight - (InputMethods.InputMethodManager.KeyboardShown ? KeyboardHeight : 0);
			Decor.ViewTreeObserver.DispatchGlobalLayout();
		}
	}

	public interface IMenu
	{
		IMenuItem GetItem(int index);
		IMenuItem FindItem(int id);
		int Size();
	}

	public interface IMenuItem
	{
		int ItemId { get; }
		Java.Lang.ICharSequence TitleFormatted { get; }
		Graphics.Drawables.Drawable Icon { get; }
	}

	internal class Menu : IMenu
	{
		internal readonly List<Item> Items = new List<Item>();
		public IMenuItem GetItem(int index) { return Items[index]; }
		public IMenuItem FindItem(int id) { return Items.FirstOrDefault(i => i.ItemId == id); }
		public int Size() { return Items.Count; }

		internal class Item : IMenuItem
		{
			public int ItemId { get; set; }
			public string Title { get; set; }
			public Java.Lang.ICharSequence TitleFormatted => new Java.Lang.String(Title);
			public Graphics.Drawables.Drawable Icon { get; set; }
		}
	}

	public class MenuInflater : Java.Lang.Object
	{
		public MenuInflater(Context context) { }

		public void Inflate(int menuRes, IMenu menu)
		{
			var items = ((Menu)menu).Items;
			// Descendants flattens the items of submenus into this one menu, and the title is the
			// raw attribute text, so a string reference is not resolved as Android resolves it.
			foreach (var e in Res.Xml("menu", menuRes).Descendants("item"))
			{
				var a = new XmlAttributes(e);
				var icon = a.Get("android:icon");
				items.Add(new Menu.Item
				{
					ItemId = Res.Ref(a.Get("android:id")),
					Title = a.Get("android:title") ?? "",
					Icon = icon == null ? null : new Graphics.Drawables.Drawable(icon.Substring(icon.IndexOf('/') + 1)),
				});
			}
		}
	}

	/// <summary>Builds views from the app's layout XML: Android short names, or the full class name of a
	/// binding or app view (matched without case, with a leading "com." dropped).</summary>
	public class LayoutInflater : Java.Lang.Object
	{
		static Dictionary<string, Type> viewTypes;
		readonly Context context;

		LayoutInflater(Context context) { this.context = context; }
		public static LayoutInflater From(Context context) { return new LayoutInflater(context); }

		public View Inflate(int resource, ViewGroup root) { return Inflate(resource, root, root != null); }

		public View Inflate(int resource, ViewGroup root, bool attachToRoot)
		{
			var xml = Res.Xml("layout", resource);
			if (xml.Name.LocalName == "merge")
			{
				if (root == null || !attachToRoot)
					throw new InflateException("<merge /> can be used only with a valid ViewGroup root and attachToRoot=true");
				AddChildren(xml, root);
				return root;
			}
			var view = Build(xml);
			if (root != null && attachToRoot)
			{
				root.AddView(view);
				return root;
			}
			return view;
		}

		void AddChildren(XElement xml, ViewGroup parent)
		{
			foreach (var e in xml.Elements())
			{
				// A requestFocus tag is skipped here, whereas Android gives focus to its parent
				// view.
				var name = e.Name.LocalName;
				if (name == "include")
				{
					var a = new XmlAttributes(e);
					int before = parent.ChildCount;
					Inflate(Res.Ref(a.Get("layout")), parent, true);
					int id = Res.Ref(a.Get("android:id"));
					if (id != 0 && parent.ChildCount == before + 1)
						parent.GetChildAt(before).Id = id;
				}
				else if (name == "requestFocus")
					continue;
				else
					parent.AddView(Build(e));
			}
		}

		View Build(XElement e)
		{
			var name = e.Name.LocalName;
			var attrs = new XmlAttributes(e);
			if (name == "fragment")
				return BuildFragment(attrs);
			var type = ViewType(name) ?? throw new InflateException("Binary XML file: Error inflating class " + name);
			View view;
			try
			{
				// A view without a (Context, IAttributeSet) constructor is still built here
				// through its context-only constructor, whereas Android's inflater fails on such a
				// class.
				var withAttrs = type.GetConstructor(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Context), typeof(Util.IAttributeSet) }, null);
				if (withAttrs != null)
					view = (View)withAttrs.Invoke(new object[] { context, attrs });
				else
				{
					view = (View)Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { context }, null);
					view.Apply(attrs);
				}
			}
			catch (TargetInvocationException ex)
			{
				throw new InflateException("Binary XML file: Error inflating class " + name, ex.InnerException);
			}
			if (e.HasElements)
			{
				if (!(view is ViewGroup g))
					throw new InflateException(name + " is not a ViewGroup and cannot hold children");
				AddChildren(e, g);
			}
			return view;
		}

		View BuildFragment(XmlAttributes a)
		{
			var cls = a.Get("android:name") ?? a.Get("class");
			var activity = Device.ActivityOf(context) ?? throw new InflateException("a <fragment> needs an activity");
			// Only map fragments inflate here, whereas Android instantiates any fragment class
			// named.
			App.Fragment fragment = cls.EndsWith("MapFragment") ? new Android.Gms.Maps.MapFragment() : throw new InflateException("Unknown fragment " + cls);
			fragment.Id = Res.Ref(a.Get("android:id"));
			activity.FragmentManager.Fragments.Add(fragment);
			return new FragmentView(context, fragment);
		}

		class FragmentView : FrameLayout
		{
			readonly App.Fragment fragment;
			public FragmentView(Context c, App.Fragment f) : base(c) { fragment = f; Id = f.Id; }
			internal override string TypeName => fragment.GetType().Name;
		}

		static Type ViewType(string name)
		{
			if (viewTypes == null)
			{
				var map = new Dictionary<string, Type>();
				foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
				{
					Type[] types;
					try { types = asm.GetTypes(); }
					catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(t => t != null).ToArray(); }
					foreach (var t in types)
						if (typeof(View).IsAssignableFrom(t) && !t.IsAbstract && t.FullName != null)
						{
							map[t.FullName.ToLowerInvariant()] = t;
							if (t.Namespace == "Android.Widget" || t.Namespace == "Android.Views")
								map[t.Name.ToLowerInvariant()] = t;
						}
				}
				viewTypes = map;
			}
			// Names match without regard to case here, unlike Android's inflater, for which class
			// names are case-sensitive.
			var key = name.ToLowerInvariant();
			if (viewTypes.TryGetValue(key, out var type))
				return type;
			return key.StartsWith("com.") && viewTypes.TryGetValue(key.Substring(4), out type) ? type : null;
		}
	}
}

namespace Android.Views.InputMethods
{
	[Flags]
	public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }
	[Flags]
	public enum ShowFlags { Implicit = 1, Forced = 2 }

	/// <summary>The soft keyboard: shown or hidden; each change is a layout pass of the current screen.</summary>
	public class InputMethodManager : Java.Lang.Object
	{
		internal static bool KeyboardShown;

		static void Set(bool shown)
		{
			if (KeyboardShown == shown)
				return;
			KeyboardShown = shown;
			Device.Post(() => Device.Current?.Window.DispatchLayout());
		}

		/// <summary>The request reaches the keyboard through the queue, as an input-method call does.</summary>
		public bool ShowSoftInput(View view, ShowFlags flags)
		{
			Device.Post(() => Set(true));
			return true;
		}

		public void ToggleSoftInput(ShowFlags showFlags, HideSoftInputFlags hideFlags) { Set(!KeyboardShown); }

		public bool HideSoftInputFromWindow(OS.IBinder windowToken, HideSoftInputFlags flags)
		{
			if (windowToken == null || !KeyboardShown)
				return false;
			Set(false);
			return true;
		}
	}
}

namespace Android.Host
{
	/// <summary>A layout element's attributes: "android:x" for the android namespace, the bare name for app ones.</summary>
	internal class XmlAttributes : Android.Util.IAttributeSet
	{
		const string AndroidNs = "http://schemas.android.com/apk/res/android";
		readonly Dictionary<string, string> values = new Dictionary<string, string>();

		public XmlAttributes(XElement e)
		{
			foreach (var a in e.Attributes())
				if (!a.IsNamespaceDeclaration)
					values[(a.Name.NamespaceName == AndroidNs ? "android:" : "") + a.Name.LocalName] = a.Value;
		}

		public string Get(string name)
		{
			return values.TryGetValue(name, out var v) ? v : name.StartsWith("android:") ? null : values.TryGetValue("android:" + name, out v) ? v : null;
		}
	}
}
