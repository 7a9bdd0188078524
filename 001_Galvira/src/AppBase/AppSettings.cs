/*
 * Base for string-valued key stores: subclasses supply get, set, delete and list, and this class
 * converts typed values to and from text. Integers use ToString, booleans "true"/"false", dates
 * the "u" pattern and doubles XmlConvert, which is culture-independent. A null string or
 * DateTime.MinValue stands for "no value" and deletes the key.
 */
using System;
using System.Security.Cryptography;
using System.Xml;

namespace Galvira.AppBase
{
	internal abstract class AppSettings : IAppSettings
	{
		public const int TIMEOUT_DEFAULT = 30000; // 30s

		protected abstract string OnGetValue(string sValueName);
		protected abstract void OnSetValue(string sValueName, string sValue);
		protected abstract void OnDeleteValue(string sValueName);
		protected abstract string[] OnGetValueNames();

		protected AppSettings()
		{
		}

		public Int32 Timeout
		{
			get
			{
				// Negative stored values read as 0, so "-5" gives 0; the setter applies the same
				// clamp before storing.
				Int32 nTimeout = GetIntValue("Timeout", TIMEOUT_DEFAULT);
				if (nTimeout < 0)
					nTimeout = 0; // no timeout

				return nTimeout;
			}
			set
			{
				Int32 nValue = value;
				if (nValue < 0)
					nValue = 0; // no timeout

				SetIntValue("Timeout", nValue);
			}
		}

		/// <summary>
		/// The app language the user chose ("de", "de-CH", ...); null stands for the device's
		/// language.
		/// </summary>
		public string Language
		{
			get
			{
				return GetValue("Language");
			}
			set
			{
				SetValue("Language", value);
			}
		}

		public string GetValue(string sValueName)
		{
			return OnGetValue(sValueName);
		}

        public Int32 GetIntValue(string sValueName, Int32 nDefaultValue)
		{
			string sValue = OnGetValue(sValueName);
			// Parsing is left to Txt.TryParseInt32, with the default passed along.
			return Galvira.Util.Txt.TryParseInt32(sValue, nDefaultValue);
		}

		public bool GetBoolValue(string sValueName)
		{
			return GetBoolValue(sValueName, false);
		}

		public bool GetBoolValue(string sValueName, bool fDefaultValue)
		{
			string sValue = OnGetValue(sValueName);
            if (sValue == null || sValue == "")
				return fDefaultValue;

			// The comparison ignores case, so "TRUE" and "False" are accepted; other text is read
			// as an integer through Txt.TryParseInt32 with 0 as fallback and counts as true when
			// nonzero.
			bool fTrue = (string.Compare(sValue, "true", StringComparison.OrdinalIgnoreCase) == 0);
			if (fTrue)
				return true;
			bool fFalse = (string.Compare(sValue, "false", StringComparison.OrdinalIgnoreCase) == 0);
			if (fFalse)
				return false;

			return Galvira.Util.Txt.TryParseInt32(sValue, 0) != 0;
		}

		public DateTime GetDateTimeValue(string sValueName)
		{
			string sValue = OnGetValue(sValueName);
			if (sValue == null || sValue == "")
				return DateTime.MinValue;

			try
			{
				// Expects the universal sortable pattern written by SetDateTimeValue; unparsable
				// text reads as DateTime.MinValue, the same as a missing value.
				DateTime tValue = DateTime.ParseExact(sValue, "u", null);
				return tValue;
			}
			catch
			{
				return DateTime.MinValue;
			}
		}

		public double GetDoubleValue(string sValueName)
		{
			return GetDoubleValue(sValueName, 0.0);
		}

		public double GetDoubleValue(string sValueName, double nDefaultValue)
		{
			string sValue = OnGetValue(sValueName);
			if (sValue == null || sValue == "")
				return nDefaultValue;
			try
			{
				// XmlConvert reads the invariant form, so a value written under one culture reads
				// back the same under another.
				return System.Xml.XmlConvert.ToDouble(sValue);
			}
			catch
			{
				return nDefaultValue;
			}
		}

		public void SetValue(string sValueName, string sValue)
		{
			// A null value deletes the key, so a later read finds nothing stored.
			if (sValue == null)
			{
				OnDeleteValue(sValueName);
				return;
			}
			
			OnSetValue(sValueName, sValue);
		}

		public void SetIntValue(string sValueName, Int32 nValue)
		{
			OnSetValue(sValueName, nValue.ToString());
		}

		public void SetBoolValue(string sValueName, bool fValue)
		{
			OnSetValue(sValueName, fValue ? "true" : "false");
		}

		public void SetDateTimeValue(string sValueName, DateTime tValue)
		{
			// MinValue is what GetDateTimeValue returns for a missing value, so it is stored as
			// absence. The "u" format writes the clock time unchanged with a Z suffix and does not
			// convert to UTC.
			if (tValue == DateTime.MinValue)
				OnDeleteValue(sValueName);
			else
				OnSetValue(sValueName, tValue.ToString("u"));
		}

		public void SetDoubleValue(string sValueName, double nValue)
		{
			OnSetValue(sValueName, XmlConvert.ToString(nValue));
		}

		public void DeleteValue(string sValueName)
		{
			OnDeleteValue(sValueName);
		}

		public void Flush()
		{
			OnFlush();
		}

		public string[] GetValueNames()
		{
			return OnGetValueNames();
		}

		/// <summary>
		/// No-op by default, for stores that write at once; the Android subclass commits on each
		/// write and does not override it.
		/// </summary>
		protected virtual void OnFlush()
		{
		}
	}

	/// <summary>
	/// The app's settings as forms and views read and write them.
	/// </summary>
	public interface IAppSettings
	{
		bool GetBoolValue(string sValueName);
		void SetBoolValue(string sValueName, bool fValue);
	}
}
