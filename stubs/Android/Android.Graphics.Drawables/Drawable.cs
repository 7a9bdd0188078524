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
		public Color? Tint { get; private set; }

		public virtual void Draw(Canvas aCanvas) { }
		public virtual Drawable Mutate() => this;
		public void SetBounds(int l, int t, int r, int b) => m_aBounds = new Rect(l, t, r, b);
		public virtual void SetTint(int nColor) => Tint = new Color(nColor);
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable() { }
		public BitmapDrawable(Resources aResources, Bitmap aBitmap) { Bitmap = aBitmap; }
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

	public enum ShapeType { Rectangle = 0 }

	public class GradientDrawable : Drawable
	{
		public GradientDrawable() { }
		public int Color { get; private set; }
		public float CornerRadius { get; private set; }
		public ShapeType Shape { get; private set; }
		public void SetColor(int nColor) => Color = nColor;
		public void SetColor(ColorStateList aColors) => Color = aColors?.DefaultColor ?? 0;
		public void SetCornerRadius(float fRadius) => CornerRadius = fRadius;
		public void SetShape(ShapeType nShape) => Shape = nShape;
		public void SetStroke(int nWidth, Color aColor) { }
		public void SetStroke(int nWidth, ColorStateList aColors) { }
		int m_nWidth = -1, m_nHeight = -1;
		public override int IntrinsicWidth => m_nWidth;
		public override int IntrinsicHeight => m_nHeight;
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

	public class AnimationDrawable : Drawable
	{
		readonly List<(Drawable, int)> m_vFrames = new List<(Drawable, int)>();
		public bool OneShot { get; set; }
		public bool IsRunning { get; private set; }
		public void AddFrame(Drawable aFrame, int nDuration) => m_vFrames.Add((aFrame, nDuration));
		public void Start() => IsRunning = true;
	}
}

namespace Android.Graphics.Drawables.Shapes
{
	public abstract class Shape : Java.Lang.Object
	{
	}

	public class RectShape : Shape { }
	public class OvalShape : RectShape { }
}
