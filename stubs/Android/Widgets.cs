// Stand-in for Android.Widget, Android.Text and the AndroidX/Material widgets the app calls: text views and
// fields, images, layouts, lists and spinners with adapters, seek bars, toasts, the drawer, the navigation
// view and the card view. Each widget prints itself for the host's `show`.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Text
{
	/// <summary>
	/// Widgets keep their state in plain fields: XML attributes are read through Apply, and text,
	/// progress, selections and adapter rows are held in memory. Several widgets describe
	/// themselves as a line of text for printing. Lists draw rows through their adapter when asked,
	/// and redraw the rows already drawn when the adapter reports a change.
	/// </summary>
	[Flags]
	public enum InputTypes { ClassText = 1, ClassNumber = 2, ClassPhone = 3, TextVariationEmailAddress = 0x20, TextVariationPassword = 0x80, NumberFlagDecimal = 0x2000 }
	public enum SpanTypes { ExclusiveExclusive = 33 }

	public interface IInputFilter { }

	/// <summary>Told after a field's text changed.</summary>
	public interface ITextWatcher
	{
		void AfterTextChanged(Widget.TextView view);
	}

	public class TextChangedEventArgs : EventArgs
	{
		public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
		public IEnumerable<char> Text { get; }
		public int Start { get; }
		public int BeforeCount { get; }
		public int AfterCount { get; }
	}

	public class SpannableString : Java.Lang.Object, Java.Lang.ICharSequence
	{
		readonly string text;
		readonly List<Tuple<Java.Lang.Object, int, int>> spans = new List<Tuple<Java.Lang.Object, int, int>>();
		public SpannableString(string text) { this.text = text ?? ""; }
		public void SetSpan(Java.Lang.Object what, int start, int end, SpanTypes flags)
		{
			if (start < 0 || end > text.Length || start > end)
				throw new Java.Lang.IndexOutOfBoundsException("setSpan (" + start + " ... " + end + ") ends beyond length " + text.Length);
			spans.Add(Tuple.Create(what, start, end));
		}
		public override string ToString() { return text; }
		public IEnumerator<char> GetEnumerator() { return text.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return text.GetEnumerator(); }
	}
}

namespace Android.Text.Style
{
	public class AbsoluteSizeSpan : Java.Lang.Object
	{
		public AbsoluteSizeSpan(int size) { Size = size; }
		public int Size { get; }
	}
}

namespace Android.Widget
{
	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context context) : base(context) { }
		public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context context) : base(context) { }
		public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context context) : base(context) { }
		public RelativeLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }
		protected RelativeLayout(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
	}

	public class ScrollView : FrameLayout
	{
		public ScrollView(Context context) : base(context) { }
		public ScrollView(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class TextView : View
	{
		string text = "";
		readonly List<ITextWatcher> watchers = new List<ITextWatcher>();
		IInputFilter[] filters = new IInputFilter[0];

		public TextView(Context context) : base(context) { }
		public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		internal override void Apply(XmlAttributes a)
		{
			base.Apply(a);
			text = a.Get("android:text") ?? "";
			Hint = a.Get("android:hint");
			var type = a.Get("android:inputType");
			if (type != null)
				InputType = type.Split('|').Aggregate((InputTypes)0, (t, n) => t | (n.Trim() switch
				{
					"number" => InputTypes.ClassNumber,
					"numberDecimal" => InputTypes.ClassNumber | InputTypes.NumberFlagDecimal,
					"phone" => InputTypes.ClassPhone,
					"textPassword" => InputTypes.ClassText | InputTypes.TextVariationPassword,
					"textEmailAddress" => InputTypes.ClassText | InputTypes.TextVariationEmailAddress,
					_ => InputTypes.ClassText,
				}));
		}

		public string Text
		{
			get => text;
			set
			{
				CheckThread();
				var old = text;
				text = value ?? "";
				// Setting the same text again notifies no one here, whereas Android's setText
				// notifies text watchers on every call.
				if (old == text)
					return;
				TextChanged?.Invoke(this, new TextChangedEventArgs(text, 0, old.Length, text.Length));
				// Watchers are told only after the change; this stub's watcher has no
				// before-change or on-change callbacks, unlike Android's TextWatcher.
				foreach (var w in watchers.ToList())
					w.AfterTextChanged(this);
			}
		}

		public Java.Lang.ICharSequence TextFormatted
		{
			// Spans given through a SpannableString are lost: the getter gives back only the plain
			// text, while Android returns the spanned text.
			get => new Java.Lang.String(text);
			set => Text = value?.ToString();
		}

		public string Hint { get; set; }
		public InputTypes InputType { get; set; }
		public float TextSize { get; set; } = 14;
		public Color TextColor { get; private set; } = Color.Black;
		public void SetTextColor(Color color) { TextColor = color; }
		public void AddTextChangedListener(ITextWatcher watcher) { watchers.Add(watcher); }
		/// <summary>
		/// The filters are only stored and never applied to typed text, unlike Android, which runs
		/// them on each edit.
		/// </summary>
		public void SetFilters(IInputFilter[] filters) { this.filters = filters ?? new IInputFilter[0]; }
		public event EventHandler<TextChangedEventArgs> TextChanged;

		internal override string Describe()
		{
			bool password = (InputType & InputTypes.TextVariationPassword) != 0;
			var shown = password ? new string('*', text.Length) : text;
			return Device.Quote(shown) + (text.Length == 0 && Hint != null ? " hint " + Device.Quote(Hint) : "");
		}
	}

	public class EditText : TextView
	{
		public EditText(Context context) : base(context) { Focusable = true; }
		public EditText(Context context, IAttributeSet attrs) : base(context, attrs) { Focusable = true; }
	}

	public class Button : TextView
	{
		public Button(Context context) : base(context) { }
		public Button(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class ImageView : View
	{
		public ImageView(Context context) : base(context) { }
		public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		internal override void Apply(XmlAttributes a)
		{
			base.Apply(a);
			var src = a.Get("android:src") ?? a.Get("app:srcCompat") ?? a.Get("srcCompat");
			if (src != null)
				Drawable = new Drawable(src.Substring(src.IndexOf('/') + 1));
		}

		public Drawable Drawable { get; private set; }
		public void SetImageBitmap(Bitmap bm) { Drawable = bm == null ? null : new BitmapDrawable(bm); }
		public void SetImageResource(int resId) { Drawable = resId == 0 ? null : Context.GetDrawable(resId); }
		/// <summary>
		/// Both calls are ignored here; Android tints and scales the drawn image.
		/// </summary>
		public void SetColorFilter(Color color, PorterDuff.Mode mode) { }
		public void SetScaleType(ScaleType scaleType) { }

		internal override Bitmap Snapshot() { return (Drawable as BitmapDrawable)?.Bitmap ?? base.Snapshot(); }
		internal override string Describe() { return Drawable == null ? null : "image " + Drawable.Name; }

		public class ScaleType : Java.Lang.Object
		{
			public static ScaleType CenterCrop { get; } = new ScaleType();
			public static ScaleType FitCenter { get; } = new ScaleType();
		}
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context context) : base(context) { }
		public ImageButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}

	public class ProgressBar : View
	{
		int progress;
		public ProgressBar(Context context) : base(context) { }
		public ProgressBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

		internal override void Apply(XmlAttributes a)
		{
			base.Apply(a);
			Max = int.TryParse(a.Get("android:max"), out int m) ? m : 100;
			progress = int.TryParse(a.Get("android:progress"), out int p) ? p : 0;
		}

		public int Max { get; set; } = 100;
		public bool Indeterminate { get; set; }

		public int Progress
		{
			get => progress;
			set => SetProgress(value, false);
		}

		internal void SetProgress(int value, bool fromUser)
		{
			value = Math.Clamp(value, 0, Max);
			if (value == progress)
				return;
			progress = value;
			OnProgressChanged(fromUser);
		}

		internal virtual void OnProgressChanged(bool fromUser) { }
		internal override string Describe() { return "progress " + progress + "/" + Max; }
	}

	public class SeekBar : ProgressBar
	{
		public SeekBar(Context context) : base(context) { }
		public SeekBar(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
		public event EventHandler<StartTrackingTouchEventArgs> StartTrackingTouch;
		public event EventHandler<StopTrackingTouchEventArgs> StopTrackingTouch;
		/// <summary>
		/// The thumb drawable is ignored in this stub.
		/// </summary>
		public void SetThumb(Drawable thumb) { }

		internal override void OnProgressChanged(bool fromUser) { ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, Progress, fromUser)); }

		/// <summary>A finger drags the thumb from where it is to the end in tenths, then lifts.</summary>
		internal void SlideToEnd()
		{
			StartTrackingTouch?.Invoke(this, new StartTrackingTouchEventArgs(this));
			int step = Math.Max(1, Max / 10);
			for (int p = Progress + step; ; p += step)
			{
				SetProgress(Math.Min(p, Max), true);
				if (p >= Max)
					break;
			}
			StopTrackingTouch?.Invoke(this, new StopTrackingTouchEventArgs(this));
		}

		public class ProgressChangedEventArgs : EventArgs
		{
			public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser) { SeekBar = seekBar; Progress = progress; FromUser = fromUser; }
			public SeekBar SeekBar { get; }
			public int Progress { get; }
			public bool FromUser { get; }
		}

		public class StartTrackingTouchEventArgs : EventArgs
		{
			public StartTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; }
			public SeekBar SeekBar { get; }
		}

		public class StopTrackingTouchEventArgs : EventArgs
		{
			public StopTrackingTouchEventArgs(SeekBar seekBar) { SeekBar = seekBar; }
			public SeekBar SeekBar { get; }
		}
	}

	public interface IAdapter
	{
		int Count { get; }
		Java.Lang.Object GetItem(int position);
		long GetItemId(int position);
		View GetView(int position, View convertView, ViewGroup parent);
	}

	public interface IListAdapter : IAdapter { }
	public interface ISpinnerAdapter : IAdapter { }

	public abstract class BaseAdapter : Java.Lang.Object, IListAdapter, ISpinnerAdapter
	{
		internal event Action Changed;
		public abstract int Count { get; }
		public abstract Java.Lang.Object GetItem(int position);
		public abstract long GetItemId(int position);
		public abstract View GetView(int position, View convertView, ViewGroup parent);
		public void NotifyDataSetChanged() { Changed?.Invoke(); }
	}

	public abstract class BaseAdapter<T> : BaseAdapter
	{
		public abstract T this[int position] { get; }
		public override Java.Lang.Object GetItem(int position) { var v = this[position]; return v as Java.Lang.Object ?? new Java.Lang.String(Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture)); }
	}

	/// <summary>Shows each item's text in the given row layout (the row itself, or its first text view).</summary>
	public class ArrayAdapter : BaseAdapter
	{
		readonly Context context;
		readonly int resource;
		internal readonly IList<object> Items;

		public ArrayAdapter(Context context, int resource, IList<object> items) { this.context = context; this.resource = resource; Items = items; }
		/// <summary>
		/// The drop-down layout is ignored; rows always use the layout given to the constructor.
		/// </summary>
		public void SetDropDownViewResource(int resource) { }
		public override int Count => Items.Count;
		public override Java.Lang.Object GetItem(int position) { return new Java.Lang.String(Items[position]?.ToString()); }
		public override long GetItemId(int position) { return position; }

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var row = convertView ?? LayoutInflater.From(context).Inflate(resource, parent, false);
			// Android's ArrayAdapter throws when a row built from a layout id alone is not a
			// TextView; this stub takes the first TextView found inside it instead.
			var text = row as TextView ?? row.Walk(false).OfType<TextView>().First();
			text.Text = Items[position]?.ToString();
			return row;
		}
	}

	public class ArrayAdapter<T> : ArrayAdapter
	{
		public ArrayAdapter(Context context, int textViewResourceId, T[] objects) : base(context, textViewResourceId, objects.Cast<object>().ToList()) { }
		public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : base(context, textViewResourceId, objects.Cast<object>().ToList()) { }
	}

	public abstract class AdapterView : ViewGroup
	{
		IAdapter adapter;
		readonly List<View> rows = new List<View>();

		protected AdapterView(Context context) : base(context) { }
		protected AdapterView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		internal IAdapter RawAdapter
		{
			get => adapter;
			set
			{
				if (adapter is BaseAdapter old)
					old.Changed -= Refresh;
				adapter = value;
				rows.Clear();
				if (adapter is BaseAdapter b)
					b.Changed += Refresh;
			}
		}

		void Refresh()
		{
			CheckThread();
			for (int i = 0; i < rows.Count && adapter != null && i < adapter.Count; i++)
				Row(i);
		}

		internal int AdapterCount => adapter?.Count ?? 0;

		/// <summary>Row i as the adapter draws it, handing back the row drawn before for reuse.</summary>
		internal View Row(int i)
		{
			while (rows.Count <= i)
				rows.Add(null);
			var row = adapter.GetView(i, rows[i], this);
			if (row != rows[i])
			{
				if (rows[i] != null)
					RemoveView(rows[i]);
				if (row.ParentGroup == null)
					AddView(row);
				rows[i] = row;
			}
			return row;
		}

		internal override IEnumerable<View> ShownChildren(bool visibleOnly) { return Enumerable.Range(0, AdapterCount).Select(Row).ToList(); }

		public int SelectedItemPosition { get; private set; } = -1;
		public long SelectedItemId => SelectedItemPosition < 0 || adapter == null ? long.MinValue : adapter.GetItemId(SelectedItemPosition);
		public event EventHandler<ItemClickEventArgs> ItemClick;

		internal void Select(int position)
		{
			SelectedItemPosition = position;
		}

		internal virtual void PerformItemClick(int position)
		{
			ItemClick?.Invoke(this, new ItemClickEventArgs(this, Row(position), position, adapter.GetItemId(position)));
		}

		internal override void PrintInside(TextWriter w)
		{
			for (int i = 0; i < AdapterCount; i++)
			{
				var texts = Row(i).Walk(true).OfType<TextView>().Select(t => t.Describe());
				w.WriteLine("row " + (Res.Name(Id) ?? "-") + " " + i + " " + string.Join(" ", texts));
			}
		}

		public class ItemClickEventArgs : EventArgs
		{
			public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
			public AdapterView Parent { get; }
			public View View { get; }
			public int Position { get; }
			public long Id { get; }
		}
	}

	public abstract class AbsListView : AdapterView
	{
		bool singleChoice;
		protected AbsListView(Context context) : base(context) { }
		protected AbsListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		internal override void Apply(XmlAttributes a)
		{
			base.Apply(a);
			// Only singleChoice is recognised; multipleChoice counts as no choice mode here,
			// whereas Android keeps several checked items.
			singleChoice = a.Get("android:choiceMode") == "singleChoice";
		}

		public int CheckedItemPosition { get; private set; } = -1;

		/// <summary>As on Android, a list without a choice mode keeps no checked item.</summary>
		public void SetItemChecked(int position, bool value)
		{
			if (!singleChoice)
				return;
			if (value)
				CheckedItemPosition = position;
			else if (CheckedItemPosition == position)
				CheckedItemPosition = -1;
		}

		internal override void PerformItemClick(int position)
		{
			SetItemChecked(position, true);
			base.PerformItemClick(position);
		}
	}

	public class ListView : AbsListView
	{
		public ListView(Context context) : base(context) { }
		public ListView(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public IListAdapter Adapter
		{
			get => (IListAdapter)RawAdapter;
			set => RawAdapter = value;
		}
	}

	/// <summary>A spinner shows its selected item; `item ID N` picks item N.</summary>
	public class Spinner : AdapterView
	{
		public Spinner(Context context) : base(context) { }
		public Spinner(Context context, IAttributeSet attrs) : base(context, attrs) { }

		public ISpinnerAdapter Adapter
		{
			get => (ISpinnerAdapter)RawAdapter;
			set
			{
				RawAdapter = value;
				if (value != null && value.Count > 0)
					Select(0);
			}
		}

		public string Prompt { get; set; }
		internal override void PerformItemClick(int position) { Select(position); }

		internal override void PrintInside(TextWriter w) { }
		internal override string Describe()
		{
			return SelectedItemPosition < 0 ? Device.Quote("") : Device.Quote(RawAdapter.GetItem(SelectedItemPosition)?.ToString());
		}
	}

	public enum ToastLength { Short = 0, Long = 1 }

	public class Toast : Java.Lang.Object
	{
		string text;
		/// <summary>
		/// The duration is ignored, and Show records the text instead of drawing it.
		/// </summary>
		public static Toast MakeText(Context context, string text, ToastLength duration) { return new Toast { text = text }; }
		public void Show() { Device.Record("toast: " + text); }
	}

	public class PopupMenu : Java.Lang.Object
	{
		public PopupMenu(Context context, View anchor) { }
		public IMenu Menu { get; } = new Views.Menu();
	}
}

namespace AndroidX.DrawerLayout.Widget
{
	/// <summary>Its children with a layout_gravity are drawers, shown only while open.</summary>
	public class DrawerLayout : Android.Views.ViewGroup
	{
		readonly HashSet<View> open = new HashSet<View>();
		public DrawerLayout(Context context) : base(context) { }
		public DrawerLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

		static bool IsDrawer(View v) { return v.LayoutGravity != null && (v.LayoutGravity.Contains("start") || v.LayoutGravity.Contains("left") || v.LayoutGravity.Contains("end") || v.LayoutGravity.Contains("right")); }

		public void OpenDrawer(View drawer)
		{
			if (!IsDrawer(drawer))
				throw new ArgumentException("View " + drawer + " is not a sliding drawer");
			open.Add(drawer);
		}

		public void CloseDrawers() { open.Clear(); }

		internal override IEnumerable<View> ShownChildren(bool visibleOnly)
		{
			return Children.Where(c => !visibleOnly || !IsDrawer(c) || open.Contains(c)).ToList();
		}
	}
}

namespace AndroidX.CardView.Widget
{
	public class CardView : Android.Widget.FrameLayout
	{
		public CardView(Context context) : base(context) { }
		public CardView(Context context, IAttributeSet attrs) : base(context, attrs) { }
		public void SetCardBackgroundColor(int color) { BackgroundColor = color; }
	}
}

namespace Google.Android.Material.FloatingActionButton
{
	public class FloatingActionButton : global::Android.Widget.ImageButton
	{
		public FloatingActionButton(Context context) : base(context) { }
		public FloatingActionButton(Context context, IAttributeSet attrs) : base(context, attrs) { }
	}
}

namespace Google.Android.Material.Navigation
{
	/// <summary>The drawer's header (app:headerLayout) and menu (app:menu); `menu ID` selects an item.</summary>
	public class NavigationView : global::Android.Widget.FrameLayout
	{
		readonly Menu menu = new Menu();
		readonly List<View> headers = new List<View>();

		public NavigationView(Context context) : base(context) { }

		public NavigationView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			var a = attrs as XmlAttributes;
			var header = Res.Ref(a?.Get("headerLayout"));
			if (header != 0)
			{
				var v = LayoutInflater.From(context).Inflate(header, this, false);
				headers.Add(v);
				AddView(v);
			}
			var menuRes = Res.Ref(a?.Get("menu"));
			if (menuRes != 0)
				new MenuInflater(context).Inflate(menuRes, menu);
		}

		public IMenu Menu => menu;
		public View GetHeaderView(int index) { return index >= 0 && index < headers.Count ? headers[index] : null; }
		public event EventHandler<NavigationItemSelectedEventArgs> NavigationItemSelected;

		internal bool Select(int id)
		{
			var item = menu.FindItem(id);
			if (item == null)
				return false;
			NavigationItemSelected?.Invoke(this, new NavigationItemSelectedEventArgs(true, item));
			return true;
		}

		internal override void PrintInside(System.IO.TextWriter w)
		{
			base.PrintInside(w);
			foreach (var i in menu.Items)
				w.WriteLine("menuitem " + (Res.Name(i.ItemId) ?? "-") + " " + Device.Quote(i.Title));
		}

		public class NavigationItemSelectedEventArgs : EventArgs
		{
			public NavigationItemSelectedEventArgs(bool handled, IMenuItem menuItem) { Handled = handled; MenuItem = menuItem; }
			public bool Handled { get; set; }
			public IMenuItem MenuItem { get; }
		}
	}
}
