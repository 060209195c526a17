// Stand-in for the Freshchat consumer SDK (Com.Freshchat.Consumer.Sdk): the configured instance, the user
// and its properties, and the FAQ and conversation screens, shown as a plain screen of the SDK's own.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;

namespace Com.Freshchat.Consumer.Sdk
{
	/// <summary>
	/// Keeps one shared instance holding the config, the user and merged user properties. The FAQ
	/// and conversation calls refuse to open until Init has stored a config with an id and a key.
	/// Then they start a plain activity showing a title and the user's name, rather than the SDK's
	/// chat screens.
	/// </summary>
	public class FreshchatConfig
	{
		public FreshchatConfig(string appId, string appKey) { AppId = appId; AppKey = appKey; }
		public string AppId { get; }
		public string AppKey { get; }
	}

	public class FreshchatUser
	{
		public string FirstName { get; private set; }
		public string LastName { get; private set; }
		public string Email { get; private set; }
		public string PhoneCountryCode { get; private set; }
		public string Phone { get; private set; }
		public FreshchatUser SetFirstName(string v) { FirstName = v; return this; }
		public FreshchatUser SetLastName(string v) { LastName = v; return this; }
		public FreshchatUser SetEmail(string v) { Email = v; return this; }
		public FreshchatUser SetPhone(string countryCode, string phone) { PhoneCountryCode = countryCode; Phone = phone; return this; }
	}

	public class FaqOptions
	{
		public class FilterType
		{
			readonly string name;
			FilterType(string name) { this.name = name; }
			public static FilterType Category { get; } = new FilterType("category");
			public static FilterType Article { get; } = new FilterType("article");
			public override string ToString() { return name; }
		}

		internal List<string> Tags = new List<string>();
		internal string Title;
		internal FilterType Type;

		public FaqOptions FilterByTags(ICollection<string> tags, string title, FilterType type)
		{
			Tags = tags.ToList();
			Title = title;
			Type = type;
			return this;
		}
	}

	public class Freshchat
	{
		static Freshchat instance;
		FreshchatConfig config;
		readonly Dictionary<string, string> properties = new Dictionary<string, string>();

		public static Freshchat GetInstance(Context context) { return instance ??= new Freshchat(); }

		public FreshchatUser User { get; private set; } = new FreshchatUser();
		public IReadOnlyDictionary<string, string> UserProperties => properties;

		public void Init(FreshchatConfig config)
		{
			if (string.IsNullOrEmpty(config.AppId) || string.IsNullOrEmpty(config.AppKey))
				throw new ArgumentException("Freshchat needs an app id and an app key");
			this.config = config;
		}

		public Freshchat SetUser(FreshchatUser user) { User = user; return this; }

		public void SetUserProperties(IDictionary<string, string> props)
		{
			foreach (var p in props)
				properties[p.Key] = p.Value;
		}

		public static void ShowFAQs(Context context, FaqOptions options)
		{
			Open(context, (options.Title ?? "FAQs") + ": " + options.Type + " " + string.Join(",", options.Tags));
		}

		public static void ShowConversations(Context context) { Open(context, "Conversations"); }

		static void Open(Context context, string title)
		{
			if (instance?.config == null)
				throw new InvalidOperationException("Freshchat is not initialised");
			var intent = new Intent(context, typeof(FreshchatActivity)).PutExtra("title", title);
			intent.AddFlags(ActivityFlags.NewTask);
			context.StartActivity(intent);
		}
	}

	/// <summary>The SDK's own screen: its title, and the user it talks for.</summary>
	public class FreshchatActivity : Activity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			var layout = new LinearLayout(this);
			layout.AddView(new TextView(this) { Text = Intent.GetStringExtra("title") });
			var user = Freshchat.GetInstance(this).User;
			layout.AddView(new TextView(this) { Text = (user.FirstName + " " + user.LastName).Trim() });
			SetContentView(layout);
		}
	}
}
