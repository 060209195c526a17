// Stand-in for Calligraphy.Xamarin (custom fonts for every view): the default font configuration and the
// context wrapper an activity attaches. The host draws no glyphs, so the font is only remembered.
using Android.Content;

namespace Calligraphy.Xamarin
{
	public class CalligraphyConfig
	{
		public static CalligraphyConfig Default { get; private set; }
		public string FontPath { get; private set; }
		public int AttrId { get; private set; }

		public static void InitDefault(CalligraphyConfig config) { Default = config; }

		public class Builder
		{
			readonly CalligraphyConfig config = new CalligraphyConfig();
			public Builder SetDefaultFontPath(string path) { config.FontPath = path; return this; }
			public Builder SetFontAttrId(int attrId) { config.AttrId = attrId; return this; }
			public CalligraphyConfig Build() { return config; }
		}
	}

	public static class CalligraphyContextWrapper
	{
		public static ContextWrapper Wrap(Context @base) { return new ContextWrapper(@base); }
	}
}
