// Stand-in for the Android platform: Android.Util (display metrics of a 720x1280 xhdpi phone, attribute sets
// read from layout XML, Log to the console's error stream, Size, SparseBooleanArray, TypedValue).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Android.Util
{
	public enum ComplexUnitType { Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

	public enum DisplayMetricsDensity { Low = 120, Medium = 160, Tv = 213, High = 240, Xhigh = 320, Xxhigh = 480, Xxxhigh = 640 }

	public class DisplayMetrics : Java.Lang.Object
	{
		public float Density { get; set; } = 2f;
		public DisplayMetricsDensity DensityDpi { get; set; } = DisplayMetricsDensity.Xhigh;
		public float ScaledDensity { get; set; } = 2f;
		public int WidthPixels { get; set; } = 720;
		public int HeightPixels { get; set; } = 1280;
		public float Xdpi { get; set; } = 320f;
	}

	public class TypedValue : Java.Lang.Object
	{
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

		/// <summary>Value of an attribute by its name in any namespace (android:, app:, res-auto), or null.</summary>
		public string ValueOf(string sName) => sName == null ? null : m_vAttributes.FirstOrDefault(a => string.Equals(a.Name.LocalName, sName, StringComparison.OrdinalIgnoreCase))?.Value;
	}

	public static class Log
	{
		public static int Debug(string sTag, string sMessage) => 0;
		public static int Warn(string sTag, string sMessage) { Console.Error.WriteLine("W/" + sTag + ": " + sMessage); return 0; }
		public static int Error(string sTag, string sMessage) { Console.Error.WriteLine("E/" + sTag + ": " + sMessage); return 0; }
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
		public void Put(int nKey, bool f) => m_vValues[nKey] = f;
		public void Delete(int nKey) => m_vValues.Remove(nKey);
		public void Clear() => m_vValues.Clear();
	}
}
