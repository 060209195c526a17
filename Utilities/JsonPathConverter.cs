/*
 * Builds a new instance of the target type from a JSON object, treating each member's JsonProperty
 * name as a path into the document so that nested values can fill flat members. Fields are filled
 * first, then readable and writable properties, each converted with the calling serializer;
 * writing is refused.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;

namespace Utilities
{
	public class JsonPathConverter : JsonConverter
	{
		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			JObject jObject = JObject.Load(reader);
			// The target type needs a parameterless constructor.
			object result = Activator.CreateInstance(objectType);

			foreach (FieldInfo field in objectType.GetRuntimeFields())
			{
				JsonPropertyAttribute attribute = field.GetCustomAttributes(true).OfType<JsonPropertyAttribute>().FirstOrDefault();
				string path = attribute != null ? attribute.PropertyName : field.Name;

				// SelectToken reads the name as a JSON path, so "owner.name" finds the name inside
				// the owner object.
				JToken token = jObject.SelectToken(path);
				// A missing or null token leaves the member at its constructed value, unless the
				// attribute marks it Always or DisallowNull, which throws.
				if (token != null && token.Type != JTokenType.Null)
				{
					object value = token.ToObject(field.FieldType, serializer);
					field.SetValue(result, value);
				}
				else if (attribute != null && (attribute.Required == Required.Always || attribute.Required == Required.DisallowNull))
				{
					throw new JsonException(string.Format("{0} is null or not found", path));
				}
			}

			foreach (PropertyInfo p in objectType.GetRuntimeProperties().Where(p => p.CanRead && p.CanWrite))
			{
				JsonPropertyAttribute attribute = p.GetCustomAttributes(true).OfType<JsonPropertyAttribute>().FirstOrDefault();
				string path = attribute != null ? attribute.PropertyName : p.Name;

				JToken token = jObject.SelectToken(path);
				if (token != null && token.Type != JTokenType.Null)
				{
					object value = token.ToObject(p.PropertyType, serializer);
					p.SetValue(result, value, null);
				}
				else if (attribute != null && (attribute.Required == Required.Always || attribute.Required == Required.DisallowNull))
				{
					throw new JsonException(string.Format("{0} is null or not found", path));
				}
			}

			return result;
		}

		/// <summary>
		/// Returning false means the serializer never picks this converter on its own; it runs only
		/// where it is attached explicitly.
		/// </summary>
		public override bool CanConvert(Type objectType)
		{
			return false;
		}

		public override bool CanWrite
		{
			get { return false; }
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			throw new NotSupportedException("Writing is not supported by JsonPathConverter");
		}
	}
}
