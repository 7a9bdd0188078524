using System;
using System.Collections;
using System.Collections.Generic;
using Galvira.Util;

namespace Galvira.Json
{
	/// <summary>
	/// A JSON object: members by name, in the order they were added.
	/// </summary>
	public class JsonObject : JsonValue, IEnumerable<KeyValuePair<string, JsonValue>>
	{
		public JsonObject()
			: base(JsonType.Object)
		{
		}

		/// <summary>
		/// The object that sJson holds.
		/// </summary>
		public static new JsonObject Parse(string sJson)
		{
			return (JsonObject)JsonValue.Parse(sJson);
		}

		/// <summary>
		/// For collection initializers: { { "name", value }, ... }.
		/// </summary>
		public void Add(string sName, JsonValue aValue)
		{
			this[sName] = aValue;
		}

		/// <summary>
		/// True if the object has the member, even if it is null.
		/// </summary>
		public bool HasOwnProperty(string sName)
		{
			return ValueAsObject.ContainsKey(sName);
		}

		/// <summary>
		/// The text of the member (or path), or null if it is missing or empty.
		/// </summary>
		public string GetIfNotEmpty(string sName)
		{
			string sValue = this[sName];
			return String.IsNullOrEmpty(sValue) ? null : sValue;
		}

		/// <summary>
		/// Sets the member unless aValue is null or an empty string; false and 0 are set.
		/// </summary>
		public void SetIfNotEmpty(string sName, JsonValue aValue)
		{
			if (aValue != null && !(aValue.JsonType == JsonType.String && aValue.ValueAsString == ""))
				this[sName] = aValue;
		}

		/// <summary>
		/// The member as a number converted to T (a number type or an enum), or tDefault if it is
		/// missing or no number.
		/// </summary>
		public T GetIfNotNaN<T>(string sName, T tDefault)
		{
			JsonValue aValue = this[sName];
			double d = aValue != null ? aValue.ValueAsNumber : Double.NaN;
			if (Double.IsNaN(d))
				return tDefault;
			Type aType = typeof(T);
			if (aType.IsEnum)
				return (T)Enum.ToObject(aType, (long)d);
			return (T)Convert.ChangeType(d, aType);
		}

		public IEnumerator<KeyValuePair<string, JsonValue>> GetEnumerator()
		{
			return ValueAsObject.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
