// Stand-in for the Android platform: Android.Graphics.Color (an ARGB value).
using System;
using System.Globalization;

namespace Android.Graphics
{
	public struct Color : IEquatable<Color>
	{
		readonly int m_nArgb;

		public Color(int nArgb) { m_nArgb = nArgb; }
		public Color(int r, int g, int b) : this(r, g, b, 255) { }
		public Color(int r, int g, int b, int a) { m_nArgb = ((a & 0xff) << 24) | ((r & 0xff) << 16) | ((g & 0xff) << 8) | (b & 0xff); }

		public byte A { get => (byte)(m_nArgb >> 24); }
		public byte R { get => (byte)(m_nArgb >> 16); }
		public byte G { get => (byte)(m_nArgb >> 8); }
		public byte B { get => (byte)m_nArgb; }
		public int ToArgb() => m_nArgb;

		public static Color Argb(int a, int r, int g, int b) => new Color(r, g, b, a);
		public static int GetAlphaComponent(int nColor) => (nColor >> 24) & 0xff;
		public static Color ParseColor(string s)
		{
			if (string.IsNullOrEmpty(s) || s[0] != '#' || (s.Length != 7 && s.Length != 9))
				throw new Java.Lang.IllegalArgumentException("Unknown color");
			uint n = uint.Parse(s.Substring(1), NumberStyles.HexNumber);
			return new Color(unchecked((int)(s.Length == 7 ? n | 0xff000000 : n)));
		}

		public static implicit operator int(Color aColor) => aColor.m_nArgb;

		public static Color Transparent => new Color(0);
		public static Color Black => new Color(unchecked((int)0xff000000));
		public static Color White => new Color(-1);
		public static Color Gray => new Color(unchecked((int)0xff808080));
		public static Color Red => new Color(unchecked((int)0xffff0000));

		public bool Equals(Color o) => o.m_nArgb == m_nArgb;
		public override bool Equals(object o) => o is Color c && Equals(c);
		public override int GetHashCode() => m_nArgb;
		public static bool operator ==(Color a, Color b) => a.m_nArgb == b.m_nArgb;
		public static bool operator !=(Color a, Color b) => a.m_nArgb != b.m_nArgb;
		public override string ToString() => "#" + m_nArgb.ToString("x8");
	}
}
