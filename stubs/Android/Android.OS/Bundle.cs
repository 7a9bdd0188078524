// Stand-in for the Android platform: Bundle and IParcelable (a plain key/value map).
using System;
using System.Collections.Generic;

namespace Android.OS
{
	public interface IParcelable : Android.Runtime.IJavaObject { }

	public sealed class Bundle : Java.Lang.Object, IParcelable
	{
		readonly Dictionary<string, object> m_vValues = new Dictionary<string, object>();

		public Bundle() { }
		public Bundle(Bundle aOther) { if (aOther != null) PutAll(aOther); }

		T GetValue<T>(string sKey, T tDefault) => m_vValues.TryGetValue(sKey, out object o) && o is T t ? t : tDefault;

		public void PutAll(Bundle aOther) { foreach (var a in aOther.m_vValues) m_vValues[a.Key] = a.Value; }
		internal object GetRaw(string sKey) => m_vValues.TryGetValue(sKey, out object o) ? o : null;
		internal void PutRaw(string sKey, object o) => m_vValues[sKey] = o;

		public void PutInt(string sKey, int n) => m_vValues[sKey] = n;
		public int GetInt(string sKey) => GetValue(sKey, 0);
		public void PutBoolean(string sKey, bool f) => m_vValues[sKey] = f;
		public bool GetBoolean(string sKey) => GetValue(sKey, false);
		public void PutString(string sKey, string s) => m_vValues[sKey] = s;
		public string GetString(string sKey) => GetValue<string>(sKey, null);
	}
}
