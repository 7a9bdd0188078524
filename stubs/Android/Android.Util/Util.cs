// Stand-in for the Android platform: Android.Util (display metrics of a 720x1280 xhdpi phone, attribute sets
// read from layout XML, Log to the console's error stream, Size, SparseBooleanArray, TypedValue).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Android.Util
{
	public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

	public enum DisplayMetricsDensity { Low = 120, Medium = 160, Default = 160, Tv = 213, High = 240, Xhigh = 320, Xxhigh = 480, Xxxhigh = 640 }

	public class DisplayMetrics : Java.Lang.Object
	{
		public float Density { get; set; } = 2f;
		public DisplayMetricsDensity DensityDpi { get; set; } = DisplayMetricsDensity.Xhigh;
		public float ScaledDensity { get; set; } = 2f;
		public int WidthPixels { get; set; } = 720;
		public int HeightPixels { get; set; } = 1280;
		public float Xdpi { get; set; } = 320f;
		public float Ydpi { get; set; } = 320f;
	}

	public class TypedValue : Java.Lang.Object
	{
		public const int TypeNull = 0;
		public const int TypeReference = 1;
		public const int TypeString = 3;
		public const int TypeDimension = 5;
		public const int TypeIntColorArgb8 = 28;

		public int Type;
		public int Data;
		public int ResourceId;
		public string String;

		internal void Set(string s)
		{
			String = s;
			ResourceId = Android.StandIn.ResourceTable.IdOfReference(s);
			Type = ResourceId != 0 ? TypeReference : TypeString;
			if (s.StartsWith("#"))
			{
				Type = TypeIntColorArgb8;
				Data = Android.Content.Res.Resources.ParseColor(s);
			}
		}

		public static float ApplyDimension(ComplexUnitType nUnit, float fValue, DisplayMetrics aMetrics)
		{
			switch (nUnit)
			{
				case ComplexUnitType.Dip: return fValue * aMetrics.Density;
				case ComplexUnitType.Sp: return fValue * aMetrics.ScaledDensity;
				case ComplexUnitType.Pt: return fValue * aMetrics.Xdpi / 72f;
				case ComplexUnitType.In: return fValue * aMetrics.Xdpi;
				case ComplexUnitType.Mm: return fValue * aMetrics.Xdpi / 25.4f;
				default: return fValue;
			}
		}
	}

	public interface IAttributeSet : Android.Runtime.IJavaObject
	{
		int AttributeCount { get; }
		string GetAttributeName(int nIndex);
		string GetAttributeValue(int nIndex);
		string GetAttributeValue(string sNamespace, string sName);
		int GetAttributeResourceValue(string sNamespace, string sName, int nDefault);
		int GetAttributeIntValue(string sNamespace, string sName, int nDefault);
		bool GetAttributeBooleanValue(string sNamespace, string sName, bool fDefault);
		string IdAttribute { get; }
		int StyleAttribute { get; }
	}

	/// <summary>The attributes of one element of a layout file.</summary>
	public sealed class XmlAttributeSet : Java.Lang.Object, IAttributeSet
	{
		readonly List<XAttribute> m_vAttributes;

		public XmlAttributeSet(XElement aElement)
		{
			Element = aElement;
			m_vAttributes = aElement.Attributes().Where(a => !a.IsNamespaceDeclaration).ToList();
		}

		public XElement Element { get; }

		public int AttributeCount => m_vAttributes.Count;
		public string GetAttributeName(int nIndex) => m_vAttributes[nIndex].Name.LocalName;
		public string GetAttributeValue(int nIndex) => m_vAttributes[nIndex].Value;
		public string GetAttributeValue(string sNamespace, string sName) => m_vAttributes.FirstOrDefault(a => a.Name.LocalName == sName && (sNamespace == null || a.Name.NamespaceName == sNamespace))?.Value;
		public int GetAttributeResourceValue(string sNamespace, string sName, int nDefault) { int n = Android.StandIn.ResourceTable.IdOfReference(GetAttributeValue(sNamespace, sName)); return n == 0 ? nDefault : n; }
		public int GetAttributeIntValue(string sNamespace, string sName, int nDefault) => int.TryParse(GetAttributeValue(sNamespace, sName), NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n : nDefault;
		public bool GetAttributeBooleanValue(string sNamespace, string sName, bool fDefault) { string s = GetAttributeValue(sNamespace, sName); return s == null ? fDefault : s == "true"; }
		public string IdAttribute => GetAttributeValue(null, "id");
		public int StyleAttribute => Android.StandIn.ResourceTable.IdOfReference(GetAttributeValue("", "style"));

		/// <summary>Value of an attribute by its name in any namespace (android:, app:, res-auto), or null.</summary>
		public string ValueOf(string sName) => sName == null ? null : m_vAttributes.FirstOrDefault(a => string.Equals(a.Name.LocalName, sName, StringComparison.OrdinalIgnoreCase))?.Value;
	}

	public static class Log
	{
		public static int Debug(string sTag, string sMessage) => 0;
		public static int Info(string sTag, string sMessage) => 0;
		public static int Verbose(string sTag, string sMessage) => 0;
		public static int Warn(string sTag, string sMessage) { Console.Error.WriteLine("W/" + sTag + ": " + sMessage); return 0; }
		public static int Error(string sTag, string sMessage) { Console.Error.WriteLine("E/" + sTag + ": " + sMessage); return 0; }
		public static int Error(string sTag, string sMessage, Java.Lang.Throwable aError) => Error(sTag, sMessage + ": " + aError?.Message);
	}

	public sealed class Size : Java.Lang.Object
	{
		public Size(int nWidth, int nHeight) { Width = nWidth; Height = nHeight; }
		public int Width { get; }
		public int Height { get; }
	}

	public class SparseBooleanArray : Java.Lang.Object
	{
		readonly SortedDictionary<int, bool> m_vValues = new SortedDictionary<int, bool>();
		public int Size() => m_vValues.Count;
		public int KeyAt(int nIndex) => m_vValues.Keys.ElementAt(nIndex);
		public bool ValueAt(int nIndex) => m_vValues.Values.ElementAt(nIndex);
		public bool Get(int nKey) => m_vValues.TryGetValue(nKey, out bool f) && f;
		public bool Get(int nKey, bool fDefault) => m_vValues.TryGetValue(nKey, out bool f) ? f : fDefault;
		public void Put(int nKey, bool f) => m_vValues[nKey] = f;
		public void Delete(int nKey) => m_vValues.Remove(nKey);
		public void Clear() => m_vValues.Clear();
		public int IndexOfKey(int nKey) => m_vValues.Keys.ToList().IndexOf(nKey);
	}
}
