// Stand-in for the Android platform: SharedPreferences, kept in memory and written to
// <data folder>/shared_prefs/<name>.xml on Commit/Apply, in the device's own file format.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Android.Content
{
	public interface ISharedPreferences : Android.Runtime.IJavaObject
	{
		IDictionary<string, object> All { get; }
		ISharedPreferencesEditor Edit();
		int GetInt(string sKey, int nDefault);
		string GetString(string sKey, string sDefault);
		ICollection<string> GetStringSet(string sKey, ICollection<string> vDefault);
	}

	public interface ISharedPreferencesEditor : Android.Runtime.IJavaObject
	{
		bool Commit();
		ISharedPreferencesEditor PutInt(string sKey, int n);
		ISharedPreferencesEditor PutString(string sKey, string s);
		ISharedPreferencesEditor PutStringSet(string sKey, ICollection<string> vs);
		ISharedPreferencesEditor Remove(string sKey);
	}

	internal sealed class PreferenceStore : Java.Lang.Object, ISharedPreferences
	{
		static readonly Dictionary<string, PreferenceStore> s_vStores = new Dictionary<string, PreferenceStore>();
		readonly string m_sFile;
		readonly Dictionary<string, object> m_vValues = new Dictionary<string, object>();

		PreferenceStore(string sFile)
		{
			m_sFile = sFile;
			if (File.Exists(sFile))
				foreach (var e in XDocument.Load(sFile).Root.Elements())
				{
					string sKey = (string)e.Attribute("name");
					string sValue = (string)e.Attribute("value");
					switch (e.Name.LocalName)
					{
						case "string": m_vValues[sKey] = e.Value; break;
						case "int": m_vValues[sKey] = int.Parse(sValue); break;
						case "long": m_vValues[sKey] = long.Parse(sValue); break;
						case "float": m_vValues[sKey] = float.Parse(sValue, System.Globalization.CultureInfo.InvariantCulture); break;
						case "boolean": m_vValues[sKey] = sValue == "true"; break;
						case "set": m_vValues[sKey] = e.Elements("string").Select(s => s.Value).ToList(); break;
					}
				}
		}

		internal static void ResetDevice() { lock (s_vStores) s_vStores.Clear(); }

		internal static PreferenceStore Get(string sName)
		{
			lock (s_vStores)
			{
				if (!s_vStores.TryGetValue(sName, out var aStore))
					s_vStores[sName] = aStore = new PreferenceStore(Path.Combine(StandIn.Device.DataDir, "shared_prefs", sName + ".xml"));
				return aStore;
			}
		}

		T Get<T>(string sKey, T tDefault) { lock (m_vValues) return m_vValues.TryGetValue(sKey, out object o) && o is T t ? t : tDefault; }

		public IDictionary<string, object> All { get { lock (m_vValues) return new Dictionary<string, object>(m_vValues); } }
		public ISharedPreferencesEditor Edit() => new Editor(this);
		public int GetInt(string sKey, int nDefault) => Get(sKey, nDefault);
		public string GetString(string sKey, string sDefault) => Get(sKey, sDefault);
		public ICollection<string> GetStringSet(string sKey, ICollection<string> vDefault) => Get<List<string>>(sKey, null)?.ToList() ?? vDefault;

		void Write()
		{
			var aRoot = new XElement("map");
			lock (m_vValues)
				foreach (var a in m_vValues)
				{
					var aName = new XAttribute("name", a.Key);
					switch (a.Value)
					{
						case string s: aRoot.Add(new XElement("string", aName, s)); break;
						case int n: aRoot.Add(new XElement("int", aName, new XAttribute("value", n))); break;
						case long n: aRoot.Add(new XElement("long", aName, new XAttribute("value", n))); break;
						case float f: aRoot.Add(new XElement("float", aName, new XAttribute("value", f.ToString(System.Globalization.CultureInfo.InvariantCulture)))); break;
						case bool f: aRoot.Add(new XElement("boolean", aName, new XAttribute("value", f ? "true" : "false"))); break;
						case List<string> vs: aRoot.Add(new XElement("set", aName, vs.Select(s => new XElement("string", s)))); break;
					}
				}
			Directory.CreateDirectory(Path.GetDirectoryName(m_sFile));
			new XDocument(new XDeclaration("1.0", "utf-8", "yes"), aRoot).Save(m_sFile);
		}

		sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			readonly PreferenceStore m_aStore;
			readonly Dictionary<string, object> m_vChanges = new Dictionary<string, object>();

			public Editor(PreferenceStore aStore) { m_aStore = aStore; }

			ISharedPreferencesEditor Put(string sKey, object o) { m_vChanges[sKey] = o; return this; }
			public ISharedPreferencesEditor PutInt(string sKey, int n) => Put(sKey, n);
			public ISharedPreferencesEditor PutString(string sKey, string s) => Put(sKey, s);
			public ISharedPreferencesEditor PutStringSet(string sKey, ICollection<string> vs) => Put(sKey, vs?.ToList());
			public ISharedPreferencesEditor Remove(string sKey) => Put(sKey, null);

			public bool Commit()
			{
				lock (m_aStore.m_vValues)
				{
					foreach (var a in m_vChanges)
						if (a.Value == null)
							m_aStore.m_vValues.Remove(a.Key);
						else
							m_aStore.m_vValues[a.Key] = a.Value;
				}
				m_aStore.Write();
				return true;
			}
		}
	}
}
