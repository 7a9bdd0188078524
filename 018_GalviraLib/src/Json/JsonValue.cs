using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Galvira.Util;

namespace Galvira.Json
{
	/// <summary>
	/// A JSON value: null, string, number, boolean, object or array. Parsed objects and arrays are
	/// JsonObject and JsonArray instances.
	/// </summary>
	/// <remarks>
	/// A number keeps its text, so that amounts and long ids lose no digits. A name with dots that
	/// is not itself a member, e.g. "_links.self.href", is looked up member by member.
	/// </remarks>
	public class JsonValue
	{
		/// <summary>
		/// The JSON null, for setting a member to null.
		/// </summary>
		public static readonly JsonValue Null = new JsonValue(JsonType.Null);

		private JsonType m_nType;
		private string m_sValue;
		private OrderedDictionary<string, JsonValue> m_vMembers;
		private List<JsonValue> m_vItems;

		/// <summary>
		/// An empty object or array, or the null value.
		/// </summary>
		public JsonValue(JsonType nType)
			: this(nType, null)
		{
		}

		/// <summary>
		/// A value of the given type; sValue is the text of a string, number ("12.5") or
		/// boolean ("true").
		/// </summary>
		public JsonValue(JsonType nType, string sValue)
		{
			m_nType = nType;
			m_sValue = sValue;
			if (nType == JsonType.Object)
				m_vMembers = new OrderedDictionary<string, JsonValue>();
			else if (nType == JsonType.Array)
				m_vItems = new List<JsonValue>();
		}

		public JsonType JsonType
		{
			get { return m_nType; }
		}

		/// <summary>
		/// Text of a string, number or boolean; null for others.
		/// </summary>
		public string ValueAsString
		{
			get { return m_sValue; }
		}

		/// <summary>
		/// True for the boolean true or the string "true".
		/// </summary>
		public bool ValueAsBoolean
		{
			get { return (m_nType == JsonType.Boolean || m_nType == JsonType.String) && m_sValue == "true"; }
		}

		/// <summary>
		/// The number of a number or numeric string; NaN for others.
		/// </summary>
		public double ValueAsNumber
		{
			get
			{
				double d;
				if ((m_nType == JsonType.Number || m_nType == JsonType.String)
					&& Double.TryParse(m_sValue, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
					return d;
				return Double.NaN;
			}
		}

		/// <summary>
		/// The members of an object, in their order; null for others.
		/// </summary>
		public IDictionary<string, JsonValue> ValueAsObject
		{
			get { return m_vMembers; }
		}

		/// <summary>
		/// The items of an array; null for others.
		/// </summary>
		public JsonValue[] ValueAsArray
		{
			get { return m_vItems != null ? m_vItems.ToArray() : null; }
		}

		internal List<JsonValue> Items
		{
			get { return m_vItems; }
		}

		/// <summary>
		/// Member of an object; null if there is none or it is the JSON null. Setting null stores
		/// the JSON null.
		/// </summary>
		public JsonValue this[string sName]
		{
			get
			{
				JsonValue aValue;
				if (m_vMembers == null)
					return null;
				if (!m_vMembers.TryGetValue(sName, out aValue))
				{
					int nDot = sName.IndexOf('.');
					if (nDot <= 0 || !m_vMembers.TryGetValue(sName.Substring(0, nDot), out aValue) || aValue == null)
						return null;
					return aValue[sName.Substring(nDot + 1)];
				}
				return aValue.m_nType == JsonType.Null ? null : aValue;
			}
			set
			{
				m_vMembers[sName] = value ?? Null;
			}
		}

		/// <summary>
		/// Item of an array; null for the JSON null.
		/// </summary>
		public JsonValue this[int nIndex]
		{
			get
			{
				JsonValue aValue = m_vItems[nIndex];
				return aValue.m_nType == JsonType.Null ? null : aValue;
			}
		}

		public static JsonValue Parse(string sJson)
		{
			return new JsonParser(sJson).ParseDocument();
		}

		/// <summary>
		/// The value as compact JSON text.
		/// </summary>
		public override string ToString()
		{
			StringBuilder sb = new StringBuilder();
			_Write(sb);
			return sb.ToString();
		}

		/// <summary>
		/// The JSON text in UTF-8.
		/// </summary>
		public byte[] ToByteArray()
		{
			return Encoding.UTF8.GetBytes(ToString());
		}

		private void _Write(StringBuilder sb)
		{
			switch (m_nType)
			{
			case JsonType.Object:
				sb.Append('{');
				bool fFirst = true;
				foreach (KeyValuePair<string, JsonValue> kvp in m_vMembers)
				{
					if (!fFirst)
						sb.Append(',');
					fFirst = false;
					WriteString(sb, kvp.Key);
					sb.Append(':');
					kvp.Value._Write(sb);
				}
				sb.Append('}');
				break;
			case JsonType.Array:
				sb.Append('[');
				for (int i = 0; i < m_vItems.Count; i++)
				{
					if (i > 0)
						sb.Append(',');
					m_vItems[i]._Write(sb);
				}
				sb.Append(']');
				break;
			case JsonType.String:
				WriteString(sb, m_sValue);
				break;
			case JsonType.Number:
			case JsonType.Boolean:
				sb.Append(m_sValue);
				break;
			default:
				sb.Append("null");
				break;
			}
		}

		internal static void WriteString(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
				case '"': sb.Append("\\\""); break;
				case '\\': sb.Append("\\\\"); break;
				case '\b': sb.Append("\\b"); break;
				case '\f': sb.Append("\\f"); break;
				case '\n': sb.Append("\\n"); break;
				case '\r': sb.Append("\\r"); break;
				case '\t': sb.Append("\\t"); break;
				default:
					if (c < ' ')
						sb.Append("\\u").Append(((int)c).ToString("x4"));
					else
						sb.Append(c);
					break;
				}
			}
			sb.Append('"');
		}

		private static JsonValue _Number(string sValue)
		{
			return new JsonValue(JsonType.Number, sValue);
		}

		// Values convert to and from the C# types the callers store and read.

		public static implicit operator JsonValue(string s)
		{
			return s == null ? null : new JsonValue(JsonType.String, s);
		}

		public static implicit operator JsonValue(bool f)
		{
			return new JsonValue(JsonType.Boolean, f ? "true" : "false");
		}

		public static implicit operator JsonValue(int n)
		{
			return _Number(n.ToString(CultureInfo.InvariantCulture));
		}

		public static implicit operator JsonValue(long n)
		{
			return _Number(n.ToString(CultureInfo.InvariantCulture));
		}

		public static implicit operator JsonValue(double d)
		{
			return _Number(d.ToString("R", CultureInfo.InvariantCulture));
		}

		public static implicit operator JsonValue(decimal d)
		{
			return _Number(d.ToString(CultureInfo.InvariantCulture));
		}

		public static implicit operator string(JsonValue aValue)
		{
			return aValue == null ? null : aValue.m_sValue;
		}

		public static implicit operator bool(JsonValue aValue)
		{
			return aValue.ValueAsBoolean;
		}

		public static implicit operator decimal(JsonValue aValue)
		{
			return Decimal.Parse(aValue.m_sValue, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		public static explicit operator double(JsonValue aValue)
		{
			return Double.Parse(aValue.m_sValue, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		public static explicit operator int(JsonValue aValue)
		{
			return (int)Decimal.Parse(aValue.m_sValue, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		public static explicit operator long(JsonValue aValue)
		{
			return (long)Decimal.Parse(aValue.m_sValue, NumberStyles.Float, CultureInfo.InvariantCulture);
		}
	}
}
