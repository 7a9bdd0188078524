/*
 * Stores key/value settings in the model as ModelSetting objects. Lookup falls back to the
 * application's local settings when the model has no entry of that name. Typed getters parse the
 * stored string and return a default on empty or unreadable text. Typed setters format the value
 * and go through SetValue, which adds, updates or removes an entry. Named properties wrap fixed
 * keys with their defaults; two of them forward to Model properties instead.
 */
using Galvira.Util;
using Galvira.AppBase;

namespace Galvira.FinModel
{
	public class ModelSettings : ModelCollection
	{
		// Constants
		private const string KEY_OUTBOX_SENDIMMEDIATELY = "Outbox_SendImmediately";
		private const string KEY_PRINTING_TEXTSIZEFIXED = "PrintingTextSizeFixed";
		private const string KEY_PRINTING_TEXTSIZE = "PrintingTextSize";
		private const string KEY_PRINTING_TABLELANDSCAPE = "PrintingTableLandscape";
		private const string KEY_PRINTING_FORMSLANDSCAPE = "PrintingFormsLandscape";

		private const float DEFAULT_PRINTING_TEXTSIZE = 8f;

		// State
		private AppSettings m_aLocalSettings;

		// Constructor
		internal ModelSettings(Model aModel)
			: base(aModel, (int)ModelObjectKind.Setting, PersistFormat.Bin)
		{
			// The application settings object is fetched once and kept for every later fallback
			// lookup.
			m_aLocalSettings = App.Singleton.Settings;
			}

		protected override bool OnReadBin(PersistBinData aBinData)
		{
			// Each binary record read during loading becomes one setting object in this
			// collection.
			ModelSetting aSetting = new ModelSetting(Model, aBinData);
			LoadObject(aSetting);
			return true;
			}

		public string GetValue(string sValueName)
		{
			ModelSetting aSetting = _FindSetting(sValueName);
			// A model entry overrides the application value of the same name; removing it exposes
			// the application value again.
			if (aSetting == null)
				return m_aLocalSettings.GetValue(sValueName);
			else
				return aSetting.Value;
			}

		public int GetIntValue(string sValueName, int nDefaultValue)
		{
			string sValue = GetValue(sValueName);
			return Txt.TryParseInt32(sValue, nDefaultValue);
			}

		public bool GetBoolValue(string sValueName, bool fDefaultValue = false)
		{
			string sValue = GetValue(sValueName);
			// Matching ignores case, so "TRUE" is true. Other text goes to integer parsing with
			// fallback 0, and any nonzero result counts as true.
			if (sValue == null || sValue == "")
				return fDefaultValue;
			else if (string.Compare(sValue, "true", true) == 0)
				return true;
			else if (string.Compare(sValue, "false", true) == 0)
				return false;
			else
				return Txt.TryParseInt32(sValue, 0) != 0;
			}

		public double GetDoubleValue(string sValueName, double nDefaultValue = 0.0)
		{
			string sValue = GetValue(sValueName);
			if (sValue == null || sValue == "")
				return nDefaultValue;

			try
				{
				// XmlConvert reads the culture-independent format written by SetDoubleValue, e.g.
				// "8.5"; any parse failure yields the default.
				return System.Xml.XmlConvert.ToDouble(sValue);
				}
			catch 
				{
				return nDefaultValue;
				}
			}

		public void SetValue(string sValueName, string sValue)
		{
			ModelSetting aSetting = _FindSetting(sValueName);
			// Every branch runs inside this single BeginUpdate/EndUpdate pair, including the case
			// where nothing changes.
			BeginUpdate();
			// Null removes the model entry, so reads fall back to the application settings. An
			// empty string is stored, and the getters read it as their default.
			if (sValue == null)
				{
				if (aSetting != null)
					Remove(aSetting);
				}
			else if (aSetting == null)
				{
				aSetting = new ModelSetting(Model);
				aSetting.Name = sValueName;
				aSetting.Value = sValue;
				Add(aSetting);
				}
			else
				{
				aSetting.Value = sValue;
				}
			EndUpdate();
			}

		public void SetIntValue(string sValueName, int nValue)
		{
			SetValue(sValueName, nValue.ToString());
			}

		public void SetBoolValue(string sValueName, bool fValue)
		{
			// These strings are exactly what GetBoolValue matches.
			SetValue(sValueName, fValue ? "true" : "false");
			}

		public void SetDoubleValue(string sValueName, double nValue)
		{
			// This pairs with GetDoubleValue, so 8.5 is stored as "8.5" whatever the current
			// culture.
			SetValue(sValueName, System.Xml.XmlConvert.ToString(nValue));
			}

		/// <summary>
		/// Accounts, payees and standing orders found in downloads are not added by themselves
		/// (the first two are the model's settings).
		/// </summary>
		public bool DoNotAutoAddAccts
		{
			// Unlike the other settings, this value lives on the Model rather than in this
			// collection.
			get { return Model.DoNotAutoAddAccts; }
			set { Model.DoNotAutoAddAccts = value; }
			}

		public bool DoNotAutoAddPayees
		{
			get { return Model.DoNotAutoAddPayees; }
			set { Model.DoNotAutoAddPayees = value; }
			}

		public bool DoNotAutoAddStos
		{
			// The key is a string literal here rather than one of the constants.
			get { return GetBoolValue("DoNotAutoAddStos"); }
			set { SetBoolValue("DoNotAutoAddStos", value); }
			}

		public bool OutboxSendImmediately
		{
			// An absent key reads as true.
			get { return GetBoolValue(KEY_OUTBOX_SENDIMMEDIATELY, true); }
			set { SetBoolValue(KEY_OUTBOX_SENDIMMEDIATELY, value); }
			}

		public bool PrintingTextSizeFixed
		{
			get { return GetBoolValue(KEY_PRINTING_TEXTSIZEFIXED, false); }
			set { SetBoolValue(KEY_PRINTING_TEXTSIZEFIXED, value); }
			}

		public float PrintingTextSize
		{
			// A missing or unreadable value yields 8.
			get { return (float)GetDoubleValue(KEY_PRINTING_TEXTSIZE, DEFAULT_PRINTING_TEXTSIZE); }
			set { SetDoubleValue(KEY_PRINTING_TEXTSIZE, value); }
			}

		public bool PrintingTableLandscape
		{
			get { return GetBoolValue(KEY_PRINTING_TABLELANDSCAPE, true); }
			set { SetBoolValue(KEY_PRINTING_TABLELANDSCAPE, value); }
			}

		public bool PrintingFormsLandscape
		{
			get { return GetBoolValue(KEY_PRINTING_FORMSLANDSCAPE, false); }
			set { SetBoolValue(KEY_PRINTING_FORMSLANDSCAPE, value); }
			}

		private ModelSetting _FindSetting(string sValueName)
		{
			// This is a linear, case-sensitive scan, and the first match wins. The foreach casts
			// each item to ModelSetting.
			foreach (ModelSetting aSetting in this)
				if (aSetting.Name == sValueName)
					return aSetting;

			return null;
			}
		}
	}
