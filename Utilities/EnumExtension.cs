/*
 * Maps enum members to and from strings given by the nested DescriptionAttribute, using reflection
 * over the enum's fields. FromString searches all fields for a matching String and can fall back
 * to a member flagged IsDefault. GetString reads the attribute on one member and falls back to the
 * member name.
 */
using System;
using System.Reflection;

namespace Utilities
{
	public static class EnumExtension
	{
		public class DescriptionAttribute : Attribute { public string String; public bool IsDefault = false; }

		/// <summary>
		/// Returns the first member whose String equals str by exact, case-sensitive comparison,
		/// before any later fields are checked.
		/// </summary>
		public static T FromString<T>(this string str)
		where T : struct
		{
			Type t = typeof(T);
			if (!t.GetTypeInfo().IsEnum)
			{
				throw new InvalidCastException(t + " must be of Enum type");
			}
			var defaultValue = default(T);
			foreach (FieldInfo fi in t.GetRuntimeFields())
			{
				foreach (object attribute in fi.GetCustomAttributes(typeof(DescriptionAttribute), false))
				{
					if (((DescriptionAttribute)attribute).IsDefault)
					{
						if (!defaultValue.Equals(default(T))) throw new NotSupportedException(string.Format("Enum '{0}' has multiple default values", t));
						defaultValue = ((T)fi.GetValue(t));
					}
					if (((DescriptionAttribute)attribute).String.Equals(str))
					{
						return ((T)fi.GetValue(t));
					}
				}
			}
			// With no match, the flagged default member is returned if there is one; otherwise an
			// ArgumentException names the string that was not found.
			if (!defaultValue.Equals(default(T))) return defaultValue;
			throw new ArgumentException(string.Format("'{0}' Not found in enumeration '{1}'", str, t));
		}

		public static string GetString<T>(this T enumerationValue)
		  where T : struct
		{
			Type type = enumerationValue.GetType();
			if (!type.GetTypeInfo().IsEnum)
			{
				throw new ArgumentException("EnumerationValue must be of Enum type", "enumerationValue");
			}

			foreach (var attribute in type.GetRuntimeField(enumerationValue.ToString()).GetCustomAttributes(typeof(DescriptionAttribute),false))
			{
				if (attribute is DescriptionAttribute) return ((DescriptionAttribute)attribute).String;
			}
			return enumerationValue.ToString();
		}
	}
}
