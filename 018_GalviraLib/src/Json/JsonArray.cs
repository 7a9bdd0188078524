using System;
using System.Collections;
using System.Collections.Generic;
using Galvira.Util;

namespace Galvira.Json
{
	/// <summary>
	/// A JSON array.
	/// </summary>
	public class JsonArray : JsonValue, IEnumerable<JsonValue>
	{
		public JsonArray()
			: base(JsonType.Array)
		{
		}

		/// <summary>
		/// An array of the strings.
		/// </summary>
		public JsonArray(string[] vValues)
			: this()
		{
			foreach (string s in vValues)
				Add(s);
		}

		/// <summary>
		/// The array that sJson holds.
		/// </summary>
		public static new JsonArray Parse(string sJson)
		{
			return (JsonArray)JsonValue.Parse(sJson);
		}

		public int Count
		{
			get { return Items.Count; }
		}

		public void Add(JsonValue aValue)
		{
			Items.Add(aValue ?? Null);
		}

		/// <summary>
		/// The items as T, e.g. ToArray&lt;JsonObject&gt;(); an item of another kind throws.
		/// </summary>
		public T[] ToArray<T>() where T : JsonValue
		{
			T[] vValues = new T[Items.Count];
			for (int i = 0; i < vValues.Length; i++)
				vValues[i] = (T)this[i];
			return vValues;
		}

		/// <summary>
		/// The text of each item.
		/// </summary>
		public string[] ToStringArray()
		{
			string[] vValues = new string[Items.Count];
			for (int i = 0; i < vValues.Length; i++)
				vValues[i] = this[i];
			return vValues;
		}

		public IEnumerator<JsonValue> GetEnumerator()
		{
			for (int i = 0; i < Items.Count; i++)
				yield return this[i];
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
