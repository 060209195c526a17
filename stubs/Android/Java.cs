// Stand-in for the Java.Lang, Java.Interop and Android.Runtime surface of Mono.Android that the app and
// Java/Interop/__TypeRegistrations.cs call: the Java object base, char sequences, the type-registration table, Log.
using System;
using System.Collections.Generic;

namespace Java.Lang
{
	public class Object : IDisposable
	{
		public IntPtr Handle { get; protected set; }
		public Object() { }
		public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { Handle = handle; }
		public void Dispose() { Dispose(true); }
		protected virtual void Dispose(bool disposing) { }
	}

	public interface ICharSequence : IEnumerable<char>
	{
		string ToString();
	}

	public class String : Object, ICharSequence
	{
		readonly string value;
		public String(string value) { this.value = value ?? ""; }
		public override string ToString() { return value; }
		public IEnumerator<char> GetEnumerator() { return value.GetEnumerator(); }
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return value.GetEnumerator(); }
	}

	public static class Integer
	{
		// Java's parseInt: optional sign and decimal digits only, else NumberFormatException.
		public static int ParseInt(string s)
		{
			if (string.IsNullOrEmpty(s) || !int.TryParse(s, System.Globalization.NumberStyles.AllowLeadingSign, System.Globalization.CultureInfo.InvariantCulture, out int v))
				throw new System.FormatException("For input string: \"" + s + "\"");
			return v;
		}
	}

	public static class Math { }

	public class IndexOutOfBoundsException : System.Exception
	{
		public IndexOutOfBoundsException(string message = null) : base(message) { }
	}

	public class IllegalStateException : System.InvalidOperationException
	{
		public IllegalStateException(string message) : base(message) { }
	}
}

namespace Java.Interop
{
	/// <summary>The Java-class-name to managed-type table the binding assemblies register into.</summary>
	public static class TypeManager
	{
		static readonly List<KeyValuePair<string, Converter<string, Type>>> packages = new List<KeyValuePair<string, Converter<string, Type>>>();

		public static void RegisterPackages(string[] packageNames, Converter<string, Type>[] lookups)
		{
			if (packageNames.Length != lookups.Length)
				throw new ArgumentException("packages and lookups differ in length");
			lock (packages)
				for (int i = 0; i < packageNames.Length; i++)
					packages.Add(new KeyValuePair<string, Converter<string, Type>>(packageNames[i], lookups[i]));
		}

		/// <summary>Finds "java/Class:Managed.Type" in the mappings; a nested type's '/' becomes '+'.</summary>
		public static string LookupTypeMapping(string[] mappings, string javaType)
		{
			foreach (var m in mappings)
			{
				int colon = m.IndexOf(':');
				if (colon > 0 && string.CompareOrdinal(m, 0, javaType, 0, colon) == 0 && javaType.Length == colon)
					return m.Substring(colon + 1).Replace('/', '+');
			}
			return null;
		}

		/// <summary>The managed type registered for a Java class name such as "com/x/Y", or null.</summary>
		public static Type GetJavaToManagedType(string javaClass)
		{
			lock (packages)
				foreach (var p in packages)
					if (javaClass.StartsWith(p.Key + "/", StringComparison.Ordinal))
					{
						var t = p.Value(javaClass);
						if (t != null)
							return t;
					}
			return null;
		}
	}
}

namespace Android.Runtime
{
	public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

	[AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue | AttributeTargets.Property)]
	public class GeneratedEnumAttribute : Attribute { }
}

namespace Android.Util
{
	public static class Log
	{
		// The console is the log on the host (logcat.txt in the app's data folder).
		static int Write(string level, string tag, string msg)
		{
			Console.WriteLine(level + "/" + tag + ": " + msg);
			return (tag?.Length ?? 0) + (msg?.Length ?? 0) + 3;
		}
		public static int Debug(string tag, string msg) { return Write("D", tag, msg); }
		public static int Info(string tag, string msg) { return Write("I", tag, msg); }
		public static int Warn(string tag, string msg) { return Write("W", tag, msg); }
		public static int Error(string tag, string msg) { return Write("E", tag, msg); }
	}

	public class DisplayMetrics
	{
		public float Density { get; set; }
		public int WidthPixels { get; set; }
		public int HeightPixels { get; set; }
	}

	public class AndroidRuntimeException : System.Exception
	{
		public AndroidRuntimeException(string message) : base(message) { }
	}
}
