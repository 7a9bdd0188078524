using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

using SkiaSharp;

namespace Galvira.Charting
{
	/// <summary>
	/// Android view that shows a Chart through its renderer; the chart takes the view less its
	/// padding. The renderer draws with SkiaSharp into a bitmap of the view's size, which is then
	/// drawn on the view's canvas.
	/// </summary>
	public class ChartView : View
	{
		private ChartRenderer m_aRenderer;

		public ChartView(Context aContext, IAttributeSet aAttrs) : base(aContext, aAttrs)
		{
		}

		/// <summary>
		/// Setting a renderer redraws the view with it; null leaves the view empty.
		/// </summary>
		public ChartRenderer Renderer
		{
			get { return m_aRenderer; }
			set { m_aRenderer = value; Invalidate(); }
		}

		/// <summary>
		/// The rectangle the chart is drawn in, in view coordinates: the view less its padding.
		/// </summary>
		public SKRect GetChartRect()
		{
			return (new SKRect(PaddingLeft, PaddingTop, Width - PaddingRight, Height - PaddingBottom));
		}

		protected override void OnDraw(Canvas aCanvas)
		{
			base.OnDraw(aCanvas);
			if (m_aRenderer == null || Width <= 0 || Height <= 0)
				return;

			using (SKBitmap aSkBitmap = new SKBitmap(Width, Height))
			using (SKCanvas aSkCanvas = new SKCanvas(aSkBitmap))
			{
				aSkCanvas.Clear(SKColors.Transparent);
				m_aRenderer.Draw(aSkCanvas, GetChartRect());
				int[] vnPixels = System.Array.ConvertAll(aSkBitmap.Pixels, c => (int)(uint)c);
				aCanvas.DrawBitmap(Bitmap.CreateBitmap(vnPixels, Width, Height, Bitmap.Config.Argb8888), 0, 0, null);
			}
		}
	}
}
