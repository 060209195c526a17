// Stand-in for Android.Graphics and Android.Graphics.Drawables: colours, and bitmaps that know their size
// and where they came from (a picture's bytes, a drawable by name) without holding pixels. Compress writes the
// picture's own bytes when it is unchanged, else a blank image of the bitmap's size in the asked format.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Android.Host;

namespace Android.Graphics
{
	public struct Color : IEquatable<Color>
	{
		readonly int argb;
		public Color(int argb) { this.argb = argb; }

		public int A => (argb >> 24) & 0xff;
		public int R => (argb >> 16) & 0xff;
		public int G => (argb >> 8) & 0xff;
		public int B => argb & 0xff;
		public int ToArgb() { return argb; }

		public static Color Argb(int a, int r, int g, int b) { return new Color((a << 24) | (r << 16) | (g << 8) | b); }
		public static Color Rgb(int r, int g, int b) { return Argb(255, r, g, b); }
		public static Color Black => Rgb(0, 0, 0);
		public static Color White => Rgb(255, 255, 255);
		public static Color Green => Rgb(0, 255, 0);
		public static Color Yellow => Rgb(255, 255, 0);
		public static Color Red => Rgb(255, 0, 0);
		public static Color Transparent => new Color(0);

		/// <summary>
		/// Android's parseColor also accepts names such as cyan, magenta, grey and darkgray; this
		/// stub knows only these eight, and any other name throws.
		/// </summary>
		static readonly Dictionary<string, int> named = new Dictionary<string, int>
		{
			["black"] = Rgb(0, 0, 0).argb, ["white"] = Rgb(255, 255, 255).argb, ["red"] = Rgb(255, 0, 0).argb, ["green"] = Rgb(0, 255, 0).argb,
			["blue"] = Rgb(0, 0, 255).argb, ["yellow"] = Rgb(255, 255, 0).argb, ["gray"] = Rgb(0x88, 0x88, 0x88).argb, ["transparent"] = 0,
		};

		/// <summary>"#RRGGBB", "#AARRGGBB" or a colour name, as Android's parseColor reads them.</summary>
		public static Color ParseColor(string colorString)
		{
			if (colorString != null && colorString.StartsWith("#") && (colorString.Length == 7 || colorString.Length == 9)
				&& uint.TryParse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v))
				return new Color((int)(colorString.Length == 7 ? v | 0xff000000 : v));
			if (colorString != null && named.TryGetValue(colorString.ToLowerInvariant(), out int n))
				return new Color(n);
			throw new ArgumentException("Unknown color: " + colorString);
		}

		public static implicit operator int(Color c) { return c.argb; }
		public static bool operator ==(Color a, Color b) { return a.argb == b.argb; }
		public static bool operator !=(Color a, Color b) { return a.argb != b.argb; }
		public bool Equals(Color other) { return argb == other.argb; }
		public override bool Equals(object obj) { return obj is Color c && c.argb == argb; }
		public override int GetHashCode() { return argb; }
		public override string ToString() { return "#" + argb.ToString("x8"); }
	}

	public class PorterDuff : Java.Lang.Object
	{
		public class Mode : Java.Lang.Object
		{
			public static Mode SrcIn { get; } = new Mode();
		}
	}

	public enum PaintFlags { AntiAlias = 1 }

	public class Paint : Java.Lang.Object
	{
		public Paint(PaintFlags flags) { }
		public Color Color { get; set; } = Color.Black;
		public float TextSize { get; set; } = 12;

		/// <summary>Bounds of the text at this size: a glyph is about 0.55 em wide and 0.7 em tall above the baseline.</summary>
		public void GetTextBounds(char[] text, int index, int count, Rect bounds)
		{
			// Unlike Android, which measures the glyphs in the paint's typeface, this ignores the
			// text and index and uses only count and TextSize: size 20 with count 3 gives (0, -14,
			// 33, 0).
			bounds.Set(0, -(int)Math.Round(TextSize * 0.7), (int)Math.Round(TextSize * 0.55 * count), 0);
		}
	}

	public class Rect : Java.Lang.Object
	{
		public int Left, Top, Right, Bottom;
		public Rect() { }
		public void Set(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public int Width() { return Right - Left; }
		public int Height() { return Bottom - Top; }
	}

	public class Canvas : Java.Lang.Object
	{
		readonly Bitmap bitmap;
		public Canvas(Bitmap bitmap) { this.bitmap = bitmap; }
		/// <summary>
		/// Nothing is drawn, and x, y and paint are ignored. The text is only recorded on the
		/// bitmap, which also drops its source bytes.
		/// </summary>
		public void DrawText(string text, float x, float y, Paint paint) { bitmap.Draw(text); }
	}

	public class Bitmap : Java.Lang.Object
	{
		byte[] source;
		string sourceFormat;
		readonly List<string> texts = new List<string>();

		internal Bitmap(int width, int height, string name) { Width = width; Height = height; Name = name; }

		public int Width { get; }
		public int Height { get; }
		/// <summary>Where the picture came from, with any text drawn on it: "taxi_arrow", "pin \"5 min\"".</summary>
		internal string Name { get; private set; }
		internal void Draw(string text) { texts.Add(text); source = null; Name += " " + Device.Quote(text); }

		public enum Config { Argb8888 = 5 }
		public static Bitmap CreateBitmap(int width, int height, Config config) { return new Bitmap(width, height, "blank " + width + "x" + height); }

		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			if (src == null)
				throw new NullReferenceException("Attempt to invoke virtual method 'int android.graphics.Bitmap.getWidth()' on a null object reference");
			if (dstWidth <= 0 || dstHeight <= 0)
				throw new ArgumentException("width and height must be > 0");
			var b = new Bitmap(dstWidth, dstHeight, src.Name);
			if (dstWidth == src.Width && dstHeight == src.Height)
			{
				b.source = src.source;
				b.sourceFormat = src.sourceFormat;
			}
			return b;
		}

		internal static Bitmap FromBytes(byte[] data, int offset, int length, int sampleSize)
		{
			var bytes = new byte[length];
			Array.Copy(data, offset, bytes, 0, length);
			// Only PNG, GIF and JPEG headers are recognised, so formats Android decodes, such as
			// WebP or BMP, give null here.
			if (!ImageSize(bytes, out int w, out int h, out string format))
				return null;
			int s = 1;
			while (s * 2 <= sampleSize)
				s *= 2;
			var b = new Bitmap(Math.Max(1, w / s), Math.Max(1, h / s), format + " " + w / s + "x" + h / s);
			if (s == 1)
			{
				b.source = bytes;
				b.sourceFormat = format;
			}
			return b;
		}

		/// <summary>Reads the width and height from a PNG, JPEG or GIF header.</summary>
		internal static bool ImageSize(byte[] b, out int w, out int h, out string format)
		{
			w = h = 0;
			format = null;
			if (b.Length > 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
			{
				w = (b[16] << 24) | (b[17] << 16) | (b[18] << 8) | b[19];
				h = (b[20] << 24) | (b[21] << 16) | (b[22] << 8) | b[23];
				format = "png";
			}
			else if (b.Length > 10 && b[0] == 'G' && b[1] == 'I' && b[2] == 'F')
			{
				w = b[6] | (b[7] << 8);
				h = b[8] | (b[9] << 8);
				format = "gif";
			}
			else if (b.Length > 4 && b[0] == 0xff && b[1] == 0xd8)
			{
				for (int i = 2; i + 9 < b.Length;)
				{
					if (b[i] != 0xff) return false;
					int marker = b[i + 1], len = (b[i + 2] << 8) | b[i + 3];
					if (marker >= 0xc0 && marker <= 0xcf && marker != 0xc4 && marker != 0xc8 && marker != 0xcc)
					{
						h = (b[i + 5] << 8) | b[i + 6];
						w = (b[i + 7] << 8) | b[i + 8];
						format = "jpeg";
						break;
					}
					i += 2 + len;
				}
			}
			return format != null && w > 0 && h > 0;
		}

		public class CompressFormat : Java.Lang.Object
		{
			internal readonly string Name;
			CompressFormat(string name) { Name = name; }
			public static CompressFormat Jpeg { get; } = new CompressFormat("jpeg");
			public static CompressFormat Png { get; } = new CompressFormat("png");
		}

		public bool Compress(CompressFormat format, int quality, Stream stream)
		{
			if (quality < 0 || quality > 100)
				throw new ArgumentException("quality must be 0..100");
			// Android encodes the pixels. This stub instead copies the unchanged source bytes, or
			// else writes a blank white PNG or grey JPEG of the bitmap's size, so quality never
			// changes the output.
			if (source != null && sourceFormat == format.Name && (quality == 100 || format.Name == "png"))
			{
				stream.Write(source, 0, source.Length);
				return true;
			}
			var bytes = format.Name == "png" ? BlankPng(Width, Height) : BlankJpeg(Width, Height);
			stream.Write(bytes, 0, bytes.Length);
			return true;
		}

		/// <summary>
		/// Does nothing. On Android, recycling frees the pixels, and using the bitmap afterwards
		/// throws.
		/// </summary>
		public void Recycle() { }

		static byte[] BlankPng(int w, int h)
		{
			var raw = new MemoryStream();
			using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
				for (int y = 0; y < h; y++)
				{
					z.WriteByte(0);
					z.Write(Enumerable.Repeat((byte)0xff, w * 3).ToArray(), 0, w * 3);
				}
			var png = new MemoryStream();
			png.Write(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10 }, 0, 8);
			Chunk(png, "IHDR", Be(w).Concat(Be(h)).Concat(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
			Chunk(png, "IDAT", raw.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static byte[] Be(int v) { return new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }; }

		static void Chunk(Stream s, string type, byte[] data)
		{
			var typed = System.Text.Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
			uint crc = 0xffffffff;
			foreach (var b in typed)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xedb88320 : crc >> 1;
			}
			s.Write(Be(data.Length), 0, 4);
			s.Write(typed, 0, typed.Length);
			s.Write(Be((int)~crc), 0, 4);
		}

		/// <summary>A grey baseline JPEG: one component, every 8x8 block zero, with one-code Huffman tables.</summary>
		static byte[] BlankJpeg(int w, int h)
		{
			var s = new MemoryStream();
			void Seg(int marker, byte[] body) { s.WriteByte(0xff); s.WriteByte((byte)marker); s.WriteByte((byte)((body.Length + 2) >> 8)); s.WriteByte((byte)(body.Length + 2)); s.Write(body, 0, body.Length); }
			s.WriteByte(0xff); s.WriteByte(0xd8);
			Seg(0xdb, new byte[] { 0 }.Concat(Enumerable.Repeat((byte)1, 64)).ToArray());
			Seg(0xc0, new byte[] { 8, (byte)(h >> 8), (byte)h, (byte)(w >> 8), (byte)w, 1, 1, 0x11, 0 });
			var oneCode = new byte[] { 1 }.Concat(new byte[15]).Concat(new byte[] { 0 }).ToArray();
			Seg(0xc4, new byte[] { 0x00 }.Concat(oneCode).ToArray());
			Seg(0xc4, new byte[] { 0x10 }.Concat(oneCode).ToArray());
			Seg(0xda, new byte[] { 1, 1, 0x00, 0, 63, 0 });
			long bits = 2L * ((w + 7) / 8) * ((h + 7) / 8);
			for (long i = 0; i < bits / 8; i++)
				s.WriteByte(0);
			if (bits % 8 != 0)
				s.WriteByte((byte)(0xff >> (int)(bits % 8)));
			s.WriteByte(0xff); s.WriteByte(0xd9);
			return s.ToArray();
		}
	}

	public static class BitmapFactory
	{
		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds { get; set; }
			public int InSampleSize { get; set; }
			public int OutWidth { get; set; }
			public int OutHeight { get; set; }
		}

		/// <summary>Null when the bytes are no picture, as on Android.</summary>
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
		{
			return data == null ? null : Bitmap.FromBytes(data, offset, length, 1);
		}

		public static Bitmap DecodeFile(string pathName, Options opts)
		{
			if (!File.Exists(pathName))
				return null;
			var bytes = File.ReadAllBytes(pathName);
			if (opts != null && opts.InJustDecodeBounds)
			{
				if (Bitmap.ImageSize(bytes, out int w, out int h, out _))
				{
					opts.OutWidth = w;
					opts.OutHeight = h;
				}
				return null;
			}
			return Bitmap.FromBytes(bytes, 0, bytes.Length, opts?.InSampleSize ?? 1);
		}

		/// <summary>A drawable resource as a bitmap named after it; its size is the drawable's size in pixels
		/// (android:width/height in dp, at the screen's density), 1x1 when it gives none.</summary>
		public static Bitmap DecodeResource(Content.Res.Resources res, int id)
		{
			if (Res.Name(id) == null)
				return null;
			var xml = Res.Xml("drawable", id);
			int Size(string attr)
			{
				var v = xml.DescendantsAndSelf().Select(e => (string)e.Attribute(System.Xml.Linq.XName.Get(attr, "http://schemas.android.com/apk/res/android"))).FirstOrDefault(x => x != null);
				return v != null && float.TryParse(v.Replace("dp", "").Replace("px", ""), NumberStyles.Float, CultureInfo.InvariantCulture, out float f)
					? Math.Max(1, (int)Math.Round(v.EndsWith("dp") ? f * res.DisplayMetrics.Density : f)) : 1;
			}
			return new Bitmap(Size("width"), Size("height"), Res.Name(id));
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		internal Drawable(string name) { Name = name; }
		internal string Name { get; }
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Bitmap bitmap) : base(bitmap.Name) { Bitmap = bitmap; }
		public Bitmap Bitmap { get; }
	}
}
