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

		public int Size() => m_vValues.Count;
		public bool IsEmpty => m_vValues.Count == 0;
		public ICollection<string> KeySet() => m_vValues.Keys;
		public bool ContainsKey(string sKey) => m_vValues.ContainsKey(sKey);
		public void Remove(string sKey) => m_vValues.Remove(sKey);
		public void Clear() => m_vValues.Clear();
		public void PutAll(Bundle aOther) { foreach (var a in aOther.m_vValues) m_vValues[a.Key] = a.Value; }
		public Java.Lang.Object Get(string sKey) => m_vValues.TryGetValue(sKey, out object o) ? ToJava(o) : null;
		internal object GetRaw(string sKey) => m_vValues.TryGetValue(sKey, out object o) ? o : null;
		internal void PutRaw(string sKey, object o) => m_vValues[sKey] = o;

		static Java.Lang.Object ToJava(object o)
		{
			switch (o)
			{
				case Java.Lang.Object j: return j;
				case string s: return s;
				case int n: return n;
				case long l: return l;
				case bool f: return f;
				case double d: return d;
				default: return null;
			}
		}

		public void PutInt(string sKey, int n) => m_vValues[sKey] = n;
		public int GetInt(string sKey) => GetValue(sKey, 0);
		public int GetInt(string sKey, int nDefault) => GetValue(sKey, nDefault);
		public void PutLong(string sKey, long n) => m_vValues[sKey] = n;
		public long GetLong(string sKey) => GetValue(sKey, 0L);
		public long GetLong(string sKey, long nDefault) => GetValue(sKey, nDefault);
		public void PutDouble(string sKey, double d) => m_vValues[sKey] = d;
		public double GetDouble(string sKey) => GetValue(sKey, 0.0);
		public double GetDouble(string sKey, double dDefault) => GetValue(sKey, dDefault);
		public void PutFloat(string sKey, float f) => m_vValues[sKey] = f;
		public float GetFloat(string sKey) => GetValue(sKey, 0f);
		public void PutBoolean(string sKey, bool f) => m_vValues[sKey] = f;
		public bool GetBoolean(string sKey) => GetValue(sKey, false);
		public bool GetBoolean(string sKey, bool fDefault) => GetValue(sKey, fDefault);
		public void PutString(string sKey, string s) => m_vValues[sKey] = s;
		public string GetString(string sKey) => GetValue<string>(sKey, null);
		public string GetString(string sKey, string sDefault) => GetValue<string>(sKey, null) ?? sDefault;
		public void PutStringArray(string sKey, string[] vs) => m_vValues[sKey] = vs;
		public string[] GetStringArray(string sKey) => GetValue<string[]>(sKey, null);
		public void PutStringArrayList(string sKey, IList<string> vs) => m_vValues[sKey] = vs;
		public IList<string> GetStringArrayList(string sKey) => GetValue<IList<string>>(sKey, null);
		public void PutIntArray(string sKey, int[] vn) => m_vValues[sKey] = vn;
		public int[] GetIntArray(string sKey) => GetValue<int[]>(sKey, null);
		public void PutLongArray(string sKey, long[] vn) => m_vValues[sKey] = vn;
		public long[] GetLongArray(string sKey) => GetValue<long[]>(sKey, null);
		public void PutByteArray(string sKey, byte[] vb) => m_vValues[sKey] = vb;
		public byte[] GetByteArray(string sKey) => GetValue<byte[]>(sKey, null);
		public void PutBooleanArray(string sKey, bool[] vf) => m_vValues[sKey] = vf;
		public bool[] GetBooleanArray(string sKey) => GetValue<bool[]>(sKey, null);
		public void PutBundle(string sKey, Bundle a) => m_vValues[sKey] = a;
		public Bundle GetBundle(string sKey) => GetValue<Bundle>(sKey, null);
		public void PutParcelable(string sKey, IParcelable a) => m_vValues[sKey] = a;
		public Java.Lang.Object GetParcelable(string sKey) => GetValue<Java.Lang.Object>(sKey, null);
		public void PutParcelableArrayList(string sKey, IList<IParcelable> v) => m_vValues[sKey] = v;
		public IList<IParcelable> GetParcelableArrayList(string sKey) => GetValue<IList<IParcelable>>(sKey, null);
		public void PutCharSequence(string sKey, Java.Lang.ICharSequence s) => m_vValues[sKey] = s?.ToString();
		public void PutSerializable(string sKey, Java.Lang.Object o) => m_vValues[sKey] = o;
		public Java.Lang.Object GetSerializable(string sKey) => GetValue<Java.Lang.Object>(sKey, null);
	}
}
