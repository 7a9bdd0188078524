// Stand-in for the Android platform: drawables. They keep their settings and size; none draws anything.
using System;
using System.Collections.Generic;
using Android.Content.Res;
using Android.Graphics.Drawables.Shapes;

namespace Android.Graphics.Drawables
{
	public abstract class Drawable : Java.Lang.Object
	{
		Rect m_aBounds = new Rect();
		protected Drawable() { }

		internal int ResourceId { get; set; }
		public virtual int IntrinsicWidth => -1;
		public virtual int IntrinsicHeight => -1;
		public virtual int MinimumWidth => Math.Max(0, IntrinsicWidth);
		public virtual int MinimumHeight => Math.Max(0, IntrinsicHeight);
		public Rect Bounds { get => m_aBounds; set => m_aBounds = value ?? new Rect(); }
		public virtual int Alpha { get; set; } = 255;
		public virtual int Opacity => (int)Format.Translucent;
		public int Level { get; private set; }
		public Color? Tint { get; private set; }
		public bool IsVisible { get; private set; } = true;
		public int[] GetState() => m_vnState;
		int[] m_vnState = new int[0];

		public virtual void Draw(Canvas aCanvas) { }
		public virtual Drawable Mutate() => this;
		public void SetBounds(int l, int t, int r, int b) => m_aBounds = new Rect(l, t, r, b);
		public virtual void SetAlpha(int nAlpha) => Alpha = nAlpha;
		public virtual void SetColorFilter(ColorFilter aFilter) { }
		public void SetColorFilter(Color aColor, PorterDuff.Mode aMode) { }
		public void ClearColorFilter() { }
		public virtual void SetTint(int nColor) => Tint = new Color(nColor);
		public virtual void SetTintList(ColorStateList aTint) => Tint = aTint == null ? (Color?)null : new Color(aTint.DefaultColor);
		public virtual bool SetState(int[] vnState) { m_vnState = vnState ?? new int[0]; return true; }
		public bool SetLevel(int nLevel) { Level = nLevel; return true; }
		public virtual bool SetVisible(bool fVisible, bool fRestart) { IsVisible = fVisible; return true; }
		public void InvalidateSelf() { }
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable() { }
		public BitmapDrawable(Resources aResources, Bitmap aBitmap) { Bitmap = aBitmap; }
		public BitmapDrawable(Bitmap aBitmap) { Bitmap = aBitmap; }
		public Bitmap Bitmap { get; }
		// A blank drawable resource is 48x48 pixels (24dp at the device's density).
		public override int IntrinsicWidth => Bitmap?.Width ?? 48;
		public override int IntrinsicHeight => Bitmap?.Height ?? 48;
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable() { }
		public ColorDrawable(Color aColor) { Color = aColor; }
		public Color Color { get; set; }
	}

	public enum ShapeType { Rectangle = 0, Oval = 1, Line = 2, Ring = 3 }

	public class GradientDrawable : Drawable
	{
		public GradientDrawable() { }
		public GradientDrawable(Orientation aOrientation, int[] vnColors) { Colors = vnColors; }
		public int[] Colors { get; set; }
		public int Color { get; private set; }
		public float CornerRadius { get; private set; }
		public ShapeType Shape { get; private set; }
		public void SetColor(int nColor) => Color = nColor;
		public void SetColor(ColorStateList aColors) => Color = aColors?.DefaultColor ?? 0;
		public void SetCornerRadius(float fRadius) => CornerRadius = fRadius;
		public void SetCornerRadii(float[] vfRadii) { }
		public void SetShape(ShapeType nShape) => Shape = nShape;
		public void SetStroke(int nWidth, Color aColor) { }
		public void SetStroke(int nWidth, ColorStateList aColors) { }
		public void SetStroke(int nWidth, Color aColor, float fDashWidth, float fDashGap) { }
		public void SetSize(int nWidth, int nHeight) { m_nWidth = nWidth; m_nHeight = nHeight; }
		int m_nWidth = -1, m_nHeight = -1;
		public override int IntrinsicWidth => m_nWidth;
		public override int IntrinsicHeight => m_nHeight;

		public sealed class Orientation : Java.Lang.Object
		{
			Orientation() { }
			public static Orientation TopBottom { get; } = new Orientation();
			public static Orientation LeftRight { get; } = new Orientation();
		}
	}

	public class ShapeDrawable : Drawable
	{
		int m_nWidth = -1, m_nHeight = -1;
		public ShapeDrawable() { }
		public ShapeDrawable(Shape aShape) { Shape = aShape; }
		public Shape Shape { get; set; }
		public Paint Paint { get; } = new Paint();
		public void SetIntrinsicWidth(int n) => m_nWidth = n;
		public void SetIntrinsicHeight(int n) => m_nHeight = n;
		public override int IntrinsicWidth => m_nWidth;
		public override int IntrinsicHeight => m_nHeight;
	}

	public class StateListDrawable : Drawable
	{
		readonly List<(int[], Drawable)> m_vStates = new List<(int[], Drawable)>();
		public void AddState(int[] vnStateSet, Drawable aDrawable) => m_vStates.Add((vnStateSet, aDrawable));
	}

	public class LayerDrawable : Drawable
	{
		readonly Drawable[] m_vLayers;
		public LayerDrawable(Drawable[] vLayers) { m_vLayers = vLayers; }
		public int NumberOfLayers => m_vLayers.Length;
		public Drawable GetDrawable(int nIndex) => m_vLayers[nIndex];
	}

	public class AnimationDrawable : Drawable
	{
		readonly List<(Drawable, int)> m_vFrames = new List<(Drawable, int)>();
		public bool OneShot { get; set; }
		public bool IsRunning { get; private set; }
		public int NumberOfFrames => m_vFrames.Count;
		public void AddFrame(Drawable aFrame, int nDuration) => m_vFrames.Add((aFrame, nDuration));
		public void Start() => IsRunning = true;
		public void Stop() => IsRunning = false;
	}
}

namespace Android.Graphics.Drawables.Shapes
{
	public abstract class Shape : Java.Lang.Object
	{
		public virtual void Draw(Canvas aCanvas, Paint aPaint) { }
	}

	public class RectShape : Shape { }
	public class OvalShape : RectShape { }
	public class RoundRectShape : RectShape
	{
		public RoundRectShape(float[] vfOuterRadii, RectF aInset, float[] vfInnerRadii) { }
	}
}
