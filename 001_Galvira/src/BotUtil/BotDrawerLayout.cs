/*
 * A DrawerLayout that rewrites the incoming measure specs so the base layout is always measured in
 * EXACTLY mode, even inside parents that measure with AT_MOST or UNSPECIFIED, such as wrap_content
 * or scrolling containers.
 */
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Support.V4.Widget;

namespace Galvira.BotUtil
{
	public class BotDrawerLayout : DrawerLayout
	{
		public BotDrawerLayout(Context aContext)
			: base(aContext)
		{
		}

		public BotDrawerLayout(Context aContext, Android.Util.IAttributeSet vAttrs)
			: base(aContext, vAttrs)
		{
		}

		public BotDrawerLayout(Context aContext, Android.Util.IAttributeSet vAttrs, int nDefStyle)
			: base(aContext, vAttrs, nDefStyle)
		{
		}

		protected override void OnMeasure(int nWidthMeasureSpec, int nHeightMeasureSpec)
		{
			MeasureSpecMode nMeasureSpecWidthMode = View.MeasureSpec.GetMode(nWidthMeasureSpec);
			MeasureSpecMode nMeasureSpecHeightMode = View.MeasureSpec.GetMode(nHeightMeasureSpec);
			int nWidth = View.MeasureSpec.GetSize(nWidthMeasureSpec);
			int nHeight = View.MeasureSpec.GetSize(nHeightMeasureSpec);

			MeasureSpecMode newWidthSpec = nMeasureSpecWidthMode;
			// AT_MOST keeps the offered size as exact, so "at most 1080 px" becomes "exactly 1080
			// px" and the layout fills the room it is given. UNSPECIFIED brings no size, so the
			// suggested minimum width is used instead; EXACTLY passes through unchanged.
			switch (newWidthSpec)
			{
				case MeasureSpecMode.Unspecified:
					{
						nMeasureSpecWidthMode = MeasureSpecMode.Exactly;
						nWidth = this.SuggestedMinimumWidth;
					}
					break;
				case MeasureSpecMode.AtMost:
					{
						nMeasureSpecWidthMode = MeasureSpecMode.Exactly;
					}
					break;
			}

			MeasureSpecMode newHeightSpec = nMeasureSpecHeightMode;
			// Same mapping for the height, using the suggested minimum height when unspecified.
			switch (newHeightSpec)
			{
				case MeasureSpecMode.Unspecified:
					{
						nMeasureSpecHeightMode = MeasureSpecMode.Exactly;
						nHeight = this.SuggestedMinimumHeight;
					}
					break;
				case MeasureSpecMode.AtMost:
					{
						nMeasureSpecHeightMode = MeasureSpecMode.Exactly;
					}
					break;
			}
			base.OnMeasure(View.MeasureSpec.MakeMeasureSpec(nWidth, nMeasureSpecWidthMode),
				View.MeasureSpec.MakeMeasureSpec(nHeight, nMeasureSpecHeightMode));
		}
	}
}
