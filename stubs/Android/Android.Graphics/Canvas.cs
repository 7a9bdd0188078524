// Stand-in for the Android platform: Canvas, Paint, Path, geometry and Typeface. No drawing is done: paints
// and paths keep what they are set to.
using System;
using System.Collections.Generic;

namespace Android.Graphics
{
	public class Canvas : Java.Lang.Object
	{
		public Canvas() { }
		public Canvas(Bitmap aBitmap) { }
		public void DrawPath(Path aPath, Paint aPaint) { }
		public void DrawRoundRect(RectF aRect, float rx, float ry, Paint aPaint) { }
		public void DrawBitmap(Bitmap aBitmap, Rect aSrc, Rect aDst, Paint aPaint) { }
		public void DrawBitmap(Bitmap aBitmap, Rect aSrc, RectF aDst, Paint aPaint) { }
		public void DrawBitmap(Bitmap aBitmap, float fLeft, float fTop, Paint aPaint) { }
		public void DrawCircle(float cx, float cy, float fRadius, Paint aPaint) { }
		public void DrawRect(float l, float t, float r, float b, Paint aPaint) { }
		public void DrawText(string s, float x, float y, Paint aPaint) { }
	}

	[Flags]
	public enum PaintFlags { AntiAlias = 1, FilterBitmap = 2 }

	public class Paint : Java.Lang.Object
	{
		public Paint() { }
		public Paint(PaintFlags nFlags) { Flags = nFlags; }

		public sealed class Style : Java.Lang.Object
		{
			Style() { }
			public static Style Fill { get; } = new Style();
		}

		public PaintFlags Flags { get; set; }
		public Color Color { get; set; }
		public float TextSize { get; set; } = 12f;
		public bool AntiAlias { get => Flags.HasFlag(PaintFlags.AntiAlias); set => Flags = value ? Flags | PaintFlags.AntiAlias : Flags & ~PaintFlags.AntiAlias; }
		public bool SubpixelText { get; set; }
		public bool FakeBoldText { get; set; }
		public Typeface Typeface { get; set; }
		public void SetStyle(Style aStyle) { }
		public Typeface SetTypeface(Typeface aTypeface) { Typeface = aTypeface; return aTypeface; }
		public Xfermode SetXfermode(Xfermode aMode) => aMode;

		// A plain text metric: each character is 0.55 em wide, the height is the text size.
		public void GetTextBounds(string s, int nStart, int nEnd, Rect aBounds) => aBounds.Set(0, -(int)TextSize, (int)Math.Ceiling((nEnd - nStart) * TextSize * 0.55f), 0);
	}

	public class Path : Java.Lang.Object
	{
		readonly List<(char, float, float)> m_vSteps = new List<(char, float, float)>();
		public void MoveTo(float x, float y) => m_vSteps.Add(('M', x, y));
		public void LineTo(float x, float y) => m_vSteps.Add(('L', x, y));
		public void Close() => m_vSteps.Add(('Z', 0, 0));
	}

	public class Rect : Java.Lang.Object
	{
		public int Left, Top, Right, Bottom;
		public Rect() { }
		public Rect(int l, int t, int r, int b) { Left = l; Top = t; Right = r; Bottom = b; }
		public float ExactCenterX() => (Left + Right) * 0.5f;
		public float ExactCenterY() => (Top + Bottom) * 0.5f;
		public void Set(int l, int t, int r, int b) { Left = l; Top = t; Right = r; Bottom = b; }
	}

	public class RectF : Java.Lang.Object
	{
		public float Left, Top, Right, Bottom;
		public RectF() { }
		public RectF(float l, float t, float r, float b) { Left = l; Top = t; Right = r; Bottom = b; }
	}

	public class Point : Java.Lang.Object
	{
		public int X, Y;
		public Point() { }
		public Point(int x, int y) { X = x; Y = y; }
	}

	public class Matrix : Java.Lang.Object { }

	public class Xfermode : Java.Lang.Object { }

	public class PorterDuffXfermode : Xfermode
	{
		public PorterDuffXfermode(PorterDuff.Mode aMode) { Mode = aMode; }
		public PorterDuff.Mode Mode { get; }
	}

	public class PorterDuff : Java.Lang.Object
	{
		public sealed class Mode : Java.Lang.Object
		{
			Mode() { }
			public static Mode SrcIn { get; } = new Mode();
		}
	}

	public enum TypefaceStyle { Normal = 0, Bold = 1 }

	public class Typeface : Java.Lang.Object
	{
		Typeface(string sFamily, TypefaceStyle nStyle) { Family = sFamily; Style = nStyle; }
		internal string Family { get; }
		public TypefaceStyle Style { get; }
		public static Typeface Default { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);
		public static Typeface SansSerif { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);
		public static Typeface Serif { get; } = new Typeface("serif", TypefaceStyle.Normal);
		public static Typeface Monospace { get; } = new Typeface("monospace", TypefaceStyle.Normal);
		public static Typeface Create(string sFamily, TypefaceStyle nStyle) => new Typeface(sFamily, nStyle);
		public static Typeface Create(Typeface aFamily, TypefaceStyle nStyle) => new Typeface(aFamily?.Family ?? "sans-serif", nStyle);

		// The font file must be among the assets, as on a device.
		public static Typeface CreateFromAsset(Android.Content.Res.AssetManager aAssets, string sPath)
		{
			using (aAssets.Open(sPath)) { }
			return new Typeface(sPath, TypefaceStyle.Normal);
		}
	}

	public enum Format { Translucent = -3, Opaque = -1 }

	public enum ImageFormatType { Rgb565 = 4, Nv16 = 16, Yuy2 = 20, Nv21 = 17, Jpeg = 256, Yv12 = 842094169 }

	public class ImageFormat : Java.Lang.Object
	{
		public static int GetBitsPerPixel(ImageFormatType nFormat)
		{
			switch (nFormat)
			{
				case ImageFormatType.Rgb565:
				case ImageFormatType.Nv16:
				case ImageFormatType.Yuy2: return 16;
				case ImageFormatType.Nv21:
				case ImageFormatType.Yv12: return 12;
				default: return -1;
			}
		}
	}
}
