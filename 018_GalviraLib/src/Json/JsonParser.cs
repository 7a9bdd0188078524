using System;
using System.Globalization;
using System.Text;
using Galvira.Util;

namespace Galvira.Json
{
	/// <summary>
	/// Reads JSON text (RFC 8259) into JsonValue, JsonObject and JsonArray; FormatException on
	/// text that is not JSON.
	/// </summary>
	internal class JsonParser
	{
		private string m_sText;
		private int m_nPos;

		public JsonParser(string sText)
		{
			m_sText = sText;
		}

		public JsonValue ParseDocument()
		{
			JsonValue aValue = _ParseValue();
			_SkipWhitespace();
			if (m_nPos < m_sText.Length)
				throw _Error("text after the value");
			return aValue;
		}

		private JsonValue _ParseValue()
		{
			_SkipWhitespace();
			if (m_nPos >= m_sText.Length)
				throw _Error("value expected");
			char c = m_sText[m_nPos];
			switch (c)
			{
			case '{':
				return _ParseObject();
			case '[':
				return _ParseArray();
			case '"':
				return new JsonValue(JsonType.String, _ParseString());
			case 't':
				_Expect("true");
				return new JsonValue(JsonType.Boolean, "true");
			case 'f':
				_Expect("false");
				return new JsonValue(JsonType.Boolean, "false");
			case 'n':
				_Expect("null");
				return JsonValue.Null;
			default:
				return _ParseNumber();
			}
		}

		private JsonObject _ParseObject()
		{
			JsonObject aObject = new JsonObject();
			m_nPos++;
			_SkipWhitespace();
			if (_TryTake('}'))
				return aObject;
			do
			{
				_SkipWhitespace();
				if (m_nPos >= m_sText.Length || m_sText[m_nPos] != '"')
					throw _Error("member name expected");
				string sName = _ParseString();
				_SkipWhitespace();
				if (!_TryTake(':'))
					throw _Error("':' expected");
				aObject.ValueAsObject[sName] = _ParseValue();
				_SkipWhitespace();
			}
			while (_TryTake(','));
			if (!_TryTake('}'))
				throw _Error("'}' expected");
			return aObject;
		}

		private JsonArray _ParseArray()
		{
			JsonArray aArray = new JsonArray();
			m_nPos++;
			_SkipWhitespace();
			if (_TryTake(']'))
				return aArray;
			do
			{
				aArray.Add(_ParseValue());
				_SkipWhitespace();
			}
			while (_TryTake(','));
			if (!_TryTake(']'))
				throw _Error("']' expected");
			return aArray;
		}

		private string _ParseString()
		{
			StringBuilder sb = new StringBuilder();
			m_nPos++;
			while (true)
			{
				if (m_nPos >= m_sText.Length)
					throw _Error("unterminated string");
				char c = m_sText[m_nPos++];
				if (c == '"')
					return sb.ToString();
				if (c != '\\')
				{
					sb.Append(c);
					continue;
				}
				if (m_nPos >= m_sText.Length)
					throw _Error("unterminated string");
				c = m_sText[m_nPos++];
				switch (c)
				{
				case '"': case '\\': case '/': sb.Append(c); break;
				case 'b': sb.Append('\b'); break;
				case 'f': sb.Append('\f'); break;
				case 'n': sb.Append('\n'); break;
				case 'r': sb.Append('\r'); break;
				case 't': sb.Append('\t'); break;
				case 'u':
					int nCode;
					if (m_nPos + 4 > m_sText.Length
						|| !Int32.TryParse(m_sText.AsSpan(m_nPos, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out nCode))
						throw _Error("bad \\u escape");
					// A surrogate pair comes as two escapes, each adding its half.
					sb.Append((char)nCode);
					m_nPos += 4;
					break;
				default:
					throw _Error("bad escape");
				}
			}
		}

		private JsonValue _ParseNumber()
		{
			int nStart = m_nPos;
			while (m_nPos < m_sText.Length && "+-0123456789.eE".IndexOf(m_sText[m_nPos]) >= 0)
				m_nPos++;
			string sNumber = m_sText.Substring(nStart, m_nPos - nStart);
			double d;
			if (sNumber == "" || !Double.TryParse(sNumber, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
				throw _Error("value expected");
			return new JsonValue(JsonType.Number, sNumber);
		}

		private void _Expect(string sWord)
		{
			if (String.CompareOrdinal(m_sText, m_nPos, sWord, 0, sWord.Length) != 0)
				throw _Error("value expected");
			m_nPos += sWord.Length;
		}

		private bool _TryTake(char c)
		{
			if (m_nPos < m_sText.Length && m_sText[m_nPos] == c)
			{
				m_nPos++;
				return true;
			}
			return false;
		}

		private void _SkipWhitespace()
		{
			while (m_nPos < m_sText.Length && (m_sText[m_nPos] == ' ' || m_sText[m_nPos] == '\t' || m_sText[m_nPos] == '\r' || m_sText[m_nPos] == '\n'))
				m_nPos++;
		}

		private FormatException _Error(string sText)
		{
			return new FormatException("JSON: " + sText + " at " + m_nPos);
		}
	}
}
