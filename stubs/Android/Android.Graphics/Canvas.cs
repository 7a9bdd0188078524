// Stand-in for the Android platform: Canvas, Paint, Path, geometry and Typeface. No drawing is done: a canvas
// keeps its target bitmap and size, paints and paths keep what they are set to.
using System;
using System.Collections.Generic;

namespace Android.Graphics
{
	public class Canvas : Java.Lang.Object
	{
		readonly Bitmap m_aBitmap;
		public Canvas() { }
		public Canvas(Bitmap aBitmap) { m_aBitmap = aBitmap; }
		public int Width => m_aBitmap?.Width ?? 0;
		public int Height => m_aBitmap?.Height ?? 0;
		public void DrawPath(Path aPath, Paint aPaint) { }
		public void DrawRoundRect(RectF aRect, float rx, float ry, Paint aPaint) { }
		public void DrawBitmap(Bitmap aBitmap, Rect aSrc, Rect aDst, Paint aPaint) { }
		public void DrawBitmap(Bitmap aBitmap, Rect aSrc, RectF aDst, Paint aPaint) { }
		public void DrawBitmap(Bitmap aBitmap, float fLeft, float fTop, Paint aPaint) { }
		public void DrawBitmap(Bitmap aBitmap, Matrix aMatrix, Paint aPaint) { }
		public void DrawCircle(float cx, float cy, float fRadius, Paint aPaint) { }
		public void DrawRect(float l, float t, float r, float b, Paint aPaint) { }
		public void DrawRect(Rect aRect, Paint aPaint) { }
		public void DrawRect(RectF aRect, Paint aPaint) { }
		public void DrawLine(float x1, float y1, float x2, float y2, Paint aPaint) { }
		public void DrawOval(RectF aRect, Paint aPaint) { }
		public void DrawArc(RectF aRect, float fStart, float fSweep, bool fUseCenter, Paint aPaint) { }
		public void DrawText(string s, float x, float y, Paint aPaint) { }
		public void DrawColor(Color aColor) { if (m_aBitmap != null) m_aBitmap.EraseColor(aColor.ToArgb()); }
		public void DrawColor(Color aColor, PorterDuff.Mode aMode) => DrawColor(aColor);
		public void DrawPaint(Paint aPaint) { }
		public int Save() => 1;
		public void Restore() { }
		public void Translate(float dx, float dy) { }
		public void Rotate(float fDegrees) { }
		public void Rotate(float fDegrees, float px, float py) { }
		public void Scale(float sx, float sy) { }
		public bool ClipRect(Rect aRect) => true;
		public bool ClipRect(RectF aRect) => true;
		public bool ClipRect(float l, float t, float r, float b) => true;
	}

	[Flags]
	public enum PaintFlags { AntiAlias = 1, FilterBitmap = 2, Dither = 4, UnderlineText = 8, StrikeThruText = 16, FakeBoldText = 32, SubpixelText = 128 }

	public class Paint : Java.Lang.Object
	{
		public Paint() { }
		public Paint(PaintFlags nFlags) { Flags = nFlags; }
		public Paint(Paint aOther) { Color = aOther.Color; TextSize = aOther.TextSize; Typeface = aOther.Typeface; Flags = aOther.Flags; }

		public sealed class Style : Java.Lang.Object
		{
			Style() { }
			public static Style Fill { get; } = new Style();
			public static Style Stroke { get; } = new Style();
			public static Style FillAndStroke { get; } = new Style();
		}

		public sealed class Align : Java.Lang.Object
		{
			Align() { }
			public static Align Left { get; } = new Align();
			public static Align Center { get; } = new Align();
			public static Align Right { get; } = new Align();
		}

		public sealed class Cap : Java.Lang.Object
		{
			Cap() { }
			public static Cap Butt { get; } = new Cap();
			public static Cap Round { get; } = new Cap();
			public static Cap Square { get; } = new Cap();
		}

		public PaintFlags Flags { get; set; }
		public Color Color { get; set; }
		public int Alpha { get => Color.A; set => Color = new Color(Color.R, Color.G, Color.B, value); }
		public float TextSize { get; set; } = 12f;
		public float StrokeWidth { get; set; }
		public bool AntiAlias { get => Flags.HasFlag(PaintFlags.AntiAlias); set => Flags = value ? Flags | PaintFlags.AntiAlias : Flags & ~PaintFlags.AntiAlias; }
		public bool SubpixelText { get; set; }
		public bool FakeBoldText { get; set; }
		public bool Dither { get; set; }
		public bool FilterBitmap { get; set; }
		public Typeface Typeface { get; set; }
		public Style GetStyle() => m_aStyle;
		Style m_aStyle = Style.Fill;
		public void SetStyle(Style aStyle) => m_aStyle = aStyle;
		public Typeface SetTypeface(Typeface aTypeface) { Typeface = aTypeface; return aTypeface; }
		public Xfermode SetXfermode(Xfermode aMode) => aMode;
		public ColorFilter SetColorFilter(ColorFilter aFilter) => aFilter;
		public void SetARGB(int a, int r, int g, int b) => Color = new Color(r, g, b, a);
		public Align TextAlign { get; set; } = Align.Left;
		public Cap StrokeCap { get; set; } = Cap.Butt;
		public void SetShadowLayer(float fRadius, float dx, float dy, Color aColor) { }

		// A plain text metric: each character is 0.55 em wide, the height is the text size.
		public float MeasureText(string s) => (s?.Length ?? 0) * TextSize * 0.55f;
		public void GetTextBounds(string s, int nStart, int nEnd, Rect aBounds) => aBounds.Set(0, -(int)TextSize, (int)Math.Ceiling((nEnd - nStart) * TextSize * 0.55f), 0);
		public float Ascent() => -TextSize * 0.8f;
		public float Descent() => TextSize * 0.2f;
	}

	public class Path : Java.Lang.Object
	{
		readonly List<(char, float, float)> m_vSteps = new List<(char, float, float)>();
		public void MoveTo(float x, float y) => m_vSteps.Add(('M', x, y));
		public void LineTo(float x, float y) => m_vSteps.Add(('L', x, y));
		public void QuadTo(float x1, float y1, float x2, float y2) => m_vSteps.Add(('L', x2, y2));
		public void CubicTo(float x1, float y1, float x2, float y2, float x3, float y3) => m_vSteps.Add(('L', x3, y3));
		public void Close() => m_vSteps.Add(('Z', 0, 0));
		public void Reset() => m_vSteps.Clear();
		public bool IsEmpty => m_vSteps.Count == 0;
		public void AddRect(RectF aRect, Direction aDir) { MoveTo(aRect.Left, aRect.Top); LineTo(aRect.Right, aRect.Top); LineTo(aRect.Right, aRect.Bottom); LineTo(aRect.Left, aRect.Bottom); Close(); }
		public void AddCircle(float x, float y, float r, Direction aDir) { }

		public sealed class Direction : Java.Lang.Object
		{
			Direction() { }
			public static Direction Cw { get; } = new Direction();
			public static Direction Ccw { get; } = new Direction();
		}
	}

	public class Rect : Java.Lang.Object
	{
		public int Left, Top, Right, Bottom;
		public Rect() { }
		public Rect(int l, int t, int r, int b) { Left = l; Top = t; Right = r; Bottom = b; }
		public Rect(Rect o) : this(o.Left, o.Top, o.Right, o.Bottom) { }
		public int Width() => Right - Left;
		public int Height() => Bottom - Top;
		public int CenterX() => (Left + Right) / 2;
		public int CenterY() => (Top + Bottom) / 2;
		public float ExactCenterX() => (Left + Right) * 0.5f;
		public float ExactCenterY() => (Top + Bottom) * 0.5f;
		public void Set(int l, int t, int r, int b) { Left = l; Top = t; Right = r; Bottom = b; }
		public bool Contains(int x, int y) => x >= Left && x < Right && y >= Top && y < Bottom;
		public void Offset(int dx, int dy) { Left += dx; Right += dx; Top += dy; Bottom += dy; }
		public void Inset(int dx, int dy) { Left += dx; Right -= dx; Top += dy; Bottom -= dy; }
		public bool IsEmpty => Left >= Right || Top >= Bottom;
	}

	public class RectF : Java.Lang.Object
	{
		public float Left, Top, Right, Bottom;
		public RectF() { }
		public RectF(float l, float t, float r, float b) { Left = l; Top = t; Right = r; Bottom = b; }
		public RectF(Rect o) : this(o.Left, o.Top, o.Right, o.Bottom) { }
		public float Width() => Right - Left;
		public float Height() => Bottom - Top;
		public float CenterX() => (Left + Right) / 2;
		public float CenterY() => (Top + Bottom) / 2;
		public void Set(float l, float t, float r, float b) { Left = l; Top = t; Right = r; Bottom = b; }
		public bool Contains(float x, float y) => x >= Left && x < Right && y >= Top && y < Bottom;
		public void Inset(float dx, float dy) { Left += dx; Right -= dx; Top += dy; Bottom -= dy; }
	}

	public class Point : Java.Lang.Object
	{
		public int X, Y;
		public Point() { }
		public Point(int x, int y) { X = x; Y = y; }
		public void Set(int x, int y) { X = x; Y = y; }
	}

	public class PointF : Java.Lang.Object
	{
		public float X, Y;
		public PointF() { }
		public PointF(float x, float y) { X = x; Y = y; }
	}

	public class Matrix : Java.Lang.Object
	{
		internal float Rotation;
		public bool PostRotate(float fDegrees) { Rotation += fDegrees; return true; }
		public bool PostRotate(float fDegrees, float px, float py) => PostRotate(fDegrees);
		public bool PreRotate(float fDegrees) => PostRotate(fDegrees);
		public void SetRotate(float fDegrees) => Rotation = fDegrees;
		public bool PostScale(float sx, float sy) => true;
		public bool PostTranslate(float dx, float dy) => true;
		public void Reset() => Rotation = 0;
	}

	public class Xfermode : Java.Lang.Object { }
	public class ColorFilter : Java.Lang.Object { }

	public class PorterDuffXfermode : Xfermode
	{
		public PorterDuffXfermode(PorterDuff.Mode aMode) { Mode = aMode; }
		public PorterDuff.Mode Mode { get; }
	}

	public class PorterDuffColorFilter : ColorFilter
	{
		public PorterDuffColorFilter(Color aColor, PorterDuff.Mode aMode) { }
	}

	public class PorterDuff : Java.Lang.Object
	{
		public sealed class Mode : Java.Lang.Object
		{
			Mode() { }
			public static Mode SrcIn { get; } = new Mode();
			public static Mode SrcOver { get; } = new Mode();
			public static Mode SrcAtop { get; } = new Mode();
			public static Mode Multiply { get; } = new Mode();
			public static Mode Clear { get; } = new Mode();
			public static Mode DstIn { get; } = new Mode();
		}
	}

	public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

	public class Typeface : Java.Lang.Object
	{
		Typeface(string sFamily, TypefaceStyle nStyle) { Family = sFamily; Style = nStyle; }
		internal string Family { get; }
		public TypefaceStyle Style { get; }
		public bool IsBold => Style.HasFlag(TypefaceStyle.Bold);
		public bool IsItalic => Style.HasFlag(TypefaceStyle.Italic);
		public static Typeface Default { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);
		public static Typeface DefaultBold { get; } = new Typeface("sans-serif", TypefaceStyle.Bold);
		public static Typeface SansSerif { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);
		public static Typeface Serif { get; } = new Typeface("serif", TypefaceStyle.Normal);
		public static Typeface Monospace { get; } = new Typeface("monospace", TypefaceStyle.Normal);
		public static Typeface Create(string sFamily, TypefaceStyle nStyle) => new Typeface(sFamily, nStyle);
		public static Typeface Create(Typeface aFamily, TypefaceStyle nStyle) => new Typeface(aFamily?.Family ?? "sans-serif", nStyle);
		public static Typeface DefaultFromStyle(TypefaceStyle nStyle) => new Typeface("sans-serif", nStyle);

		// The font file must be among the assets, as on a device.
		public static Typeface CreateFromAsset(Android.Content.Res.AssetManager aAssets, string sPath)
		{
			using (aAssets.Open(sPath)) { }
			return new Typeface(sPath, TypefaceStyle.Normal);
		}

		public static Typeface CreateFromFile(string sPath) => new Typeface(sPath, TypefaceStyle.Normal);
	}

	public enum Format { Unknown = 0, Translucent = -3, Transparent = -2, Opaque = -1, Rgba8888 = 1, Rgb565 = 4 }

	public enum ImageFormatType { Unknown = 0, Rgb565 = 4, Nv16 = 16, Yuy2 = 20, Nv21 = 17, Jpeg = 256, Yv12 = 842094169 }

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
