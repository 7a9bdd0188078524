// Stand-in for the Android platform: Resources over the registered resource table (strings, plurals, arrays,
// colours, dimensions from Resources/values; drawables are blank), the theme and styled attributes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.StandIn;
using Android.Util;

namespace Android.Content.Res
{
	public class Resources : Java.Lang.Object
	{
		internal static readonly Resources Device = new Resources();

		public Resources() { }

		public virtual DisplayMetrics DisplayMetrics { get; } = new DisplayMetrics();
		public virtual Configuration Configuration { get; } = new Configuration();

		public class NotFoundException : Java.Lang.RuntimeException
		{
			public NotFoundException() { }
			public NotFoundException(string sMessage) : base(sMessage) { }
		}

		static NotFoundException NotFound(string sKind, int nId) => new NotFoundException(sKind + " resource ID #0x" + nId.ToString("x"));

		//---------------------------------------------------------------------
		// Strings

		public string GetString(int nId) => ResourceTable.Value("string", nId) ?? throw NotFound("String", nId);
		public string GetText(int nId) => GetString(nId);
		public Java.Lang.ICharSequence GetTextFormatted(int nId) => new Java.Lang.String(GetString(nId));
		public string[] GetStringArray(int nId) => ResourceTable.s_vArrays.TryGetValue(ResourceTable.ArrayName(nId) ?? "", out var vs) ? vs.Select(Resolve).ToArray() : throw NotFound("Array", nId);

		public string GetQuantityString(int nId, int nQuantity)
		{
			if (!ResourceTable.s_vPlurals.TryGetValue(ResourceTable.NameOf("plurals", nId) ?? "", out var vForms))
				throw NotFound("Plurals", nId);
			string sForm = nQuantity == 0 && vForms.ContainsKey("zero") ? "zero" : nQuantity == 1 && vForms.ContainsKey("one") ? "one" : "other";
			return vForms.TryGetValue(sForm, out string s) ? s : vForms.Values.First();
		}

		public string GetQuantityString(int nId, int nQuantity, params Java.Lang.Object[] vArgs) => JavaFormat.Format(GetQuantityString(nId, nQuantity), vArgs);

		// "@string/x" in a value refers to that string
		internal static string Resolve(string s)
		{
			if (s != null && s.StartsWith("@") && s.Contains('/'))
			{
				string sKind = s.Substring(1, s.IndexOf('/') - 1).Replace("+", "");
				if (sKind == "string" || sKind == "color" || sKind == "dimen" || sKind == "integer" || sKind == "bool")
					return ResourceTable.Value(sKind, ResourceTable.IdOfReference(s)) ?? s;
			}
			return s;
		}

		//---------------------------------------------------------------------
		// Values

		public Color GetColor(int nId) => new Color(ParseColor(ResourceTable.Value("color", nId) ?? throw NotFound("Color", nId)));
		public float GetDimension(int nId) => ParseDimension(ResourceTable.Value("dimen", nId) ?? throw NotFound("Dimension", nId));

		// Drawables are blank.
		public Drawable GetDrawable(int nId) => new BitmapDrawable(this, null) { ResourceId = nId };

		public int GetIdentifier(string sName, string sDefType, string sDefPackage)
		{
			if (sName.Contains('/'))
			{
				sDefType = sName.Substring(0, sName.IndexOf('/'));
				sName = sName.Substring(sName.IndexOf('/') + 1);
				if (sDefType.Contains(':'))
				{
					sDefPackage = sDefType.Substring(0, sDefType.IndexOf(':'));
					sDefType = sDefType.Substring(sDefType.IndexOf(':') + 1);
				}
			}
			return ResourceTable.IdOf(sDefType, sDefPackage == "android" ? "android:" + sName : sName);
		}

		internal Theme NewTheme(string sStyle) => new Theme(sStyle);

		//---------------------------------------------------------------------
		// Parsing

		internal static int ParseColor(string s)
		{
			s = Resolve(s?.Trim());
			if (string.IsNullOrEmpty(s) || s[0] != '#')
				return s == "@android:color/white" ? -1 : s == "@android:color/transparent" ? 0 : unchecked((int)0xff000000);
			string sHex = s.Substring(1);
			if (sHex.Length == 3 || sHex.Length == 4)
				sHex = string.Concat(sHex.Select(c => new string(c, 2)));
			uint n = uint.Parse(sHex, NumberStyles.HexNumber);
			if (sHex.Length == 6)
				n |= 0xff000000;
			return unchecked((int)n);
		}

		internal static float ParseDimension(string s)
		{
			s = Resolve(s?.Trim()) ?? "0";
			var aMetrics = Device.DisplayMetrics;
			int n = s.Length;
			while (n > 0 && char.IsLetter(s[n - 1]))
				n--;
			float f = float.Parse(s.Substring(0, n), CultureInfo.InvariantCulture);
			switch (s.Substring(n))
			{
				case "dp":
				case "dip": return f * aMetrics.Density;
				case "sp": return f * aMetrics.ScaledDensity;
				case "pt": return f * aMetrics.Xdpi / 72f;
				case "in": return f * aMetrics.Xdpi;
				case "mm": return f * aMetrics.Xdpi / 25.4f;
				default: return f;
			}
		}

		//---------------------------------------------------------------------

		public class Theme : Java.Lang.Object
		{
			internal Theme(string sStyle) { Style = sStyle; }
			internal string Style { get; private set; }

			internal string Lookup(int nAttr)
			{
				string sName = AttrName(nAttr);
				return sName == null ? null : ResourceTable.StyleItem(Style, sName);
			}

			internal static string AttrName(int nAttr) => ResourceTable.NameOf("attr", nAttr);

			public TypedArray ObtainStyledAttributes(int[] vAttrs) => new TypedArray(vAttrs.Select(Lookup).ToArray());

			public TypedArray ObtainStyledAttributes(IAttributeSet aSet, int[] vAttrs, int nDefStyleAttr, int nDefStyleRes)
			{
				var vsValues = vAttrs.Select(a => (aSet as XmlAttributeSet)?.ValueOf(AttrName(a)) ?? Lookup(a)).ToArray();
				return new TypedArray(vsValues) { Theme = this };
			}
		}
	}

	public class TypedArray : Java.Lang.Object
	{
		readonly string[] m_vsValues;
		internal TypedArray(string[] vsValues) { m_vsValues = vsValues; }
		internal Resources.Theme Theme { get; set; }

		string Raw(int nIndex)
		{
			string s = nIndex >= 0 && nIndex < m_vsValues.Length ? m_vsValues[nIndex] : null;
			if (s != null && s.StartsWith("?"))
				s = ResourceTable.StyleItem(Theme?.Style, s.Substring(1).Replace("attr/", "").Replace("android:", ""));
			return s;
		}

		public int IndexCount => m_vsValues.Count(s => s != null);
		public void Recycle() { }

		public string GetString(int nIndex) => Resources.Resolve(Raw(nIndex));
		public int GetInt(int nIndex, int nDefault) => int.TryParse(GetString(nIndex), NumberStyles.Integer, CultureInfo.InvariantCulture, out int n) ? n : nDefault;
		public int GetInteger(int nIndex, int nDefault) => GetInt(nIndex, nDefault);
		public Color GetColor(int nIndex, int nDefault) => new Color(Raw(nIndex) == null ? nDefault : Resources.ParseColor(Raw(nIndex)));
		public float GetDimension(int nIndex, float fDefault) => Raw(nIndex) == null ? fDefault : Resources.ParseDimension(Raw(nIndex));
		public int GetDimensionPixelSize(int nIndex, int nDefault) => Raw(nIndex) == null ? nDefault : (int)Math.Round(GetDimension(nIndex, 0));
		public int GetResourceId(int nIndex, int nDefault) { int n = ResourceTable.IdOfReference(Raw(nIndex)); return n == 0 ? nDefault : n; }
	}

	public class ColorStateList : Java.Lang.Object
	{
		readonly int[] m_vnColors;

		public ColorStateList(int[][] vnStates, int[] vnColors) { m_vnColors = vnColors; }

		public static ColorStateList ValueOf(Color aColor) => new ColorStateList(new[] { new int[0] }, new[] { aColor.ToArgb() });
		public int DefaultColor => m_vnColors.Length == 0 ? 0 : m_vnColors[m_vnColors.Length - 1];
	}

	[Flags]
	public enum ScreenLayout { SizeSmall = 1, SizeNormal = 2, SizeLarge = 3, SizeXlarge = 4, SizeMask = 15, LongYes = 32 }

	public class Configuration : Java.Lang.Object
	{
		public Configuration() { }
		public Configuration(Configuration aOther)
		{
			ScreenLayout = aOther.ScreenLayout;
			ScreenWidthDp = aOther.ScreenWidthDp;
			ScreenHeightDp = aOther.ScreenHeightDp;
			SmallestScreenWidthDp = aOther.SmallestScreenWidthDp;
			Locale = aOther.Locale;
		}

		public ScreenLayout ScreenLayout { get; set; } = ScreenLayout.SizeNormal | ScreenLayout.LongYes;
		public int ScreenWidthDp { get; set; } = 360;
		public int ScreenHeightDp { get; set; } = 640;
		public int SmallestScreenWidthDp { get; set; } = 360;
		public Java.Util.Locale Locale { get; set; } = Java.Util.Locale.Default;
		public void SetLocale(Java.Util.Locale aLocale) => Locale = aLocale;
	}

	public sealed class AssetManager : Java.Lang.Object
	{
		internal static readonly AssetManager Device = new AssetManager();
		AssetManager() { }

		static string Root => ResourceTable.AssetsDir ?? "Assets";

		public Stream Open(string sName) => File.OpenRead(System.IO.Path.Combine(Root, sName));
	}
}
