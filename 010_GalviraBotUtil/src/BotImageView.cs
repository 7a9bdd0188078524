using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Galvira.BotUtil
{
    public class BotImageView : ImageView
    {
	    // Constructors
        public BotImageView(IntPtr p, Android.Runtime.JniHandleOwnership h) : base(p, h) { _Init(null, null); }
	    public BotImageView(Context aContext) : base(aContext) { _Init(aContext, null); }
	    public BotImageView(Context aContext, global::Android.Util.IAttributeSet vAttrs) : base(aContext, vAttrs) { _Init(aContext, vAttrs); }
	    public BotImageView(Context aContext, global::Android.Util.IAttributeSet vAttrs, int nDefStyle) : base(aContext, vAttrs, nDefStyle) { _Init(aContext, vAttrs); }

	    // Public properties
        public int ImageWidth { get { return m_nImageWidth; } }
        public int ImageHeight { get { return m_nImageHeight; } }
        public Android.Graphics.Rect ImageBounds
        {
            get
            {
                // Compute the scaled image coordinates within the view
                float fScale = Math.Min(1f, Math.Min((float)m_nViewWidth / (float)m_nImageWidth, (float)m_nViewHeight / (float)m_nImageHeight));
                // The left and top offsets come from the scaled image size; for example, a
                // 400-wide view and a 200-wide image give a left of 100.
                int l = (m_nViewWidth - (int)Math.Round(m_nImageWidth * fScale)) / 2;
                int t = (m_nViewHeight - (int)Math.Round(m_nImageHeight * fScale)) / 2;
                int w = (int)Math.Round(m_nImageWidth * fScale);
                int h = (int)Math.Round(m_nImageHeight * fScale);
                // The third and fourth arguments of Rect are right and bottom, so the offsets
                // are added to the scaled width and height.
                return new Android.Graphics.Rect(l, t, l + w, t + h);
            }
        }

	    // Public methods
        public override void SetImageBitmap(Bitmap bm)
        {
            // Only bitmaps set through this method update the stored image size; drawables or
            // resources set in other ways leave it unchanged.
            m_nImageWidth = bm != null ? bm.Width : 0;
            m_nImageHeight = bm != null ? bm.Height : 0;
            base.SetImageBitmap(bm);
        }

        // Overridden from: Android.Views.View
        protected override void OnLayout(bool changed, int m_nLeft, int m_nTop, int m_nRight, int m_nBottom)
        {
            base.OnLayout(changed, m_nLeft, m_nTop, m_nRight, m_nBottom);
            // The view size is stored on each layout pass so that ImageBounds can use it.
            m_nViewWidth = m_nRight - m_nLeft;
            m_nViewHeight = m_nBottom - m_nTop;
        }

        // Internal implementation
        private void _Init(Context aContext, global::Android.Util.IAttributeSet vAttrs)
        {
            // CenterInside keeps the aspect ratio and never enlarges the image.
            SetScaleType(Android.Widget.ImageView.ScaleType.CenterInside);
        }

        private int m_nViewWidth;
        private int m_nViewHeight;
        private int m_nImageWidth;
        private int m_nImageHeight;
    }
}
