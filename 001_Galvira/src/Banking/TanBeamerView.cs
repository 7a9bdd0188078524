/*
 * Shows a TAN challenge as a row of five flickering bars. Setting ChallengeHHDUC builds the
 * transmission block. Start posts the view itself as a runnable on a Handler, and each Run
 * advances a step counter and invalidates the view. OnDraw then derives the current five-bit
 * pattern from the step and paints it. The leftmost bar is a clock that toggles every step, and
 * the other four carry one half-byte of the block. Taps change the bar width, which is kept in app
 * settings so later views reuse it.
 */
using System;
using System.Collections;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.OS;
using Android.Content;
using Android.Graphics;
using Galvira.FinTS;
using Galvira.AppBase;
using Galvira.BotUtil;

namespace Galvira.Banking
{
	/// <summary>
	/// TanBeamerView implements the optical data transmission using flickering
	/// dots for HHDUC challenges.
	/// </summary>
	[RegisterAttribute ("galvira.banking.TanBeamerView")]
	public class TanBeamerView : View, Java.Lang.IRunnable
	{
		FinChallengeHHDUC m_aChallengeHHDUC;
		/// <summary>
		/// Holds the challenge block prefixed with the two bytes 0x00 and 0xFF. It is null when
		/// there is no challenge or the challenge produced no block.
		/// </summary>
		byte[] m_vbTransmissionBlock;
		/// <summary>
		/// Each byte takes four steps. Steps 4k and 4k+1 show the low half-byte of byte k with the
		/// clock on and then off; steps 4k+2 and 4k+3 show its high half-byte. At the 50 ms
		/// default, one byte takes 200 ms.
		/// </summary>
		int m_nTransmissionStep;
		bool m_fStarted;
		Handler m_aTimer = new Handler();
		int m_nInterval = 50;		// milliseconds
		int m_nWidthDP = 288;

		public TanBeamerView(IntPtr p, JniHandleOwnership h) : base(p, h) { }
		
		public TanBeamerView(Context aContext) : base(aContext)
		{
			_Init();
		}

		public TanBeamerView(Context aContext, IAttributeSet vAttrs) : base(aContext, vAttrs)
		{
			_Init();
		}

		public TanBeamerView(Context aContext, IAttributeSet vAttrs, int nDefStyle) : base(aContext, vAttrs, nDefStyle)
		{
			_Init();
		}

		public int Interval
		{
			get { return m_nInterval; }
			set { m_nInterval = value; }
		}

		public FinChallengeHHDUC ChallengeHHDUC
		{
			get { return m_aChallengeHHDUC; }

			set
			{
				// Stop clears m_fStarted, so the running state is saved first and the timer is
				// restarted afterwards only if it was running.
				bool fStarted = m_fStarted;

				Stop();
				m_vbTransmissionBlock = null;
				m_nTransmissionStep = 0;

				m_aChallengeHHDUC = value;
				if(m_aChallengeHHDUC != null)
				{
					byte[] vbTransmissionBlock = m_aChallengeHHDUC.CreateTransmissionBlock();
					if(vbTransmissionBlock != null)
					{
						m_vbTransmissionBlock = new byte[2 + vbTransmissionBlock.Length];
						m_vbTransmissionBlock[0] = 0x00;
						m_vbTransmissionBlock[1] = 0xFF;

						Buffer.BlockCopy(vbTransmissionBlock, 0, m_vbTransmissionBlock, 2, vbTransmissionBlock.Length);
						// Counting starts at step 2, the high half-byte of the 0x00 prefix, which
						// is also where Run wraps back to.
						m_nTransmissionStep = 2;
					}
				}

				Invalidate();

				if(fStarted)
					Start();
			}
		}

		void _Init()
		{
			m_nWidthDP = App.Singleton.Settings.GetIntValue("TanBeamerView_WidthDP", m_nWidthDP);
		}

		/// <summary>
		/// Called when the user touches the view. This updates
		/// the size of the flicker pattern to better suit the optical
		/// pickup of the TAN challenge device:
		/// 
		/// Tap on left half: Decrease width.
		/// Tap on right half: Increase width.
		/// </summary>
		public override bool OnTouchEvent(MotionEvent e)
		{
			if(e.Action == MotionEventActions.Down)
			{
				float x = e.GetX();

				// A tap right of centre adds 8 dp and any other tap subtracts 8 dp. The new width
				// is saved at once and applied on the redraw.
				if(x > this.Width / 2)
					m_nWidthDP += 8;
				else
					m_nWidthDP -= 8;
				
				App.Singleton.Settings.SetIntValue("TanBeamerView_WidthDP", m_nWidthDP);

				Invalidate();

				return true;
			}

			return base.OnTouchEvent(e);
		}

		protected override void OnMeasure(int nWidthMeasureSpec, int nHeightMeasureSpec)
		{
			var widthMode = MeasureSpec.GetMode(nWidthMeasureSpec);
			int nWidth;
			if(widthMode == MeasureSpecMode.AtMost || widthMode == MeasureSpecMode.Exactly)
				nWidth = MeasureSpec.GetSize(nWidthMeasureSpec);
			else
				nWidth = SuggestedMinimumWidth;

			var heightMode = MeasureSpec.GetMode(nHeightMeasureSpec);
			int nHeight;
			if (heightMode == MeasureSpecMode.AtMost || heightMode == MeasureSpecMode.Exactly)
				nHeight = MeasureSpec.GetSize(nHeightMeasureSpec);
			else
				nHeight = SuggestedMinimumHeight;

			this.SetMeasuredDimension(nWidth, nHeight);
		}

		protected override void OnDraw(Canvas aCanvas)
		{
			base.OnDraw(aCanvas);
			_PaintFlickerImage(aCanvas, _GetCurrentPattern());
		}

		protected override void OnAttachedToWindow()
		{
			base.OnAttachedToWindow();

			// OnDetachedFromWindow drops pending callbacks but keeps m_fStarted, so a started view
			// resumes flickering when it is attached again.
			if(m_fStarted)
				Start();
		}

		protected override void OnDetachedFromWindow()
		{
			m_aTimer.RemoveCallbacks(this);
			
			base.OnDetachedFromWindow();
		}

		void Java.Lang.IRunnable.Run()
		{
			if(m_fStarted)
			{
				// Wraps when the step passes the last byte. For example, with a 12-byte block
				// (including the prefix), step 48 gives 48 / 4 = 12 and resets to 2. With no
				// block, the counter still runs and the pattern stays all black.
				m_nTransmissionStep++;
				if(m_vbTransmissionBlock == null || m_nTransmissionStep / 4 >= m_vbTransmissionBlock.Length)
					m_nTransmissionStep = 2;

				Invalidate();
				m_aTimer.PostDelayed(this, m_nInterval);
			}
		}

		public void Start()
		{
			m_fStarted = true;
			// Removing pending callbacks first keeps only one Run of this view queued, so repeated
			// Start calls do not speed up the flicker.
			m_aTimer.RemoveCallbacks(this);
			m_aTimer.PostDelayed(this, m_nInterval);
		}

		public void Stop()
		{
			m_aTimer.RemoveCallbacks(this);
			m_fStarted = false;
		}

		private BitArray _GetCurrentPattern()
		{
			BitArray vPattern = new BitArray(5);
			if(m_vbTransmissionBlock != null)
			{
				int i = m_nTransmissionStep;
				// Bit 0 is the clock, on at even steps. For example, step 9 gives clock off, i =
				// 4, byte 2 (the first challenge byte) and, since 4 is even, its low half-byte.
				// Bits 1 to 4 take that half-byte's bits from least to most significant.
				vPattern.Set(0, (i & 1) == 0);

				i >>= 1;
				byte b = m_vbTransmissionBlock[i / 2];
				if ((i & 1) != 0)
					b >>= 4;

				vPattern.Set(1, (b & 0x01) != 0);
				vPattern.Set(2, (b & 0x02) != 0);
				vPattern.Set(3, (b & 0x04) != 0);
				vPattern.Set(4, (b & 0x08) != 0);
			}

			return vPattern;
		}

		/// <summary>
		/// Implements the optical data transmission using flickering dots.
		/// This method paints the current flicker pattern, the border markers
		/// and the synchronization indicators onto the given canvas.
		/// </summary>
		private void _PaintFlickerImage(Canvas g, BitArray vPattern)
		{
			int nWidth = this.Width;
			int nHeight = this.Height;
			int nPaddingPix = Bot.ScaleDP(Context, 8);
			int nFlickerWidthPix = Bot.ScaleDP(Context, m_nWidthDP);
			int nFlickerHeightPix = nHeight - 2 * nPaddingPix;

			// 10.5 / 52.5 is one fifth, so the five dot slots exactly fill the flicker width. For
			// example, 576 px gives 115.2 px slots.
			float fDotSize = ((float)(nFlickerWidthPix) * 10.5f / 52.5f);	// 1.3 mm (10.5 px) at 4 mm (52.5 px) plus .1 mm padding
			float fDotInnerHeight = (float)nFlickerHeightPix;
			float fX0 = (float)((nWidth - nFlickerWidthPix) / 2);
			float fY0 = (float)nPaddingPix;
			float fY1 = fY0 + fDotInnerHeight;

			Paint vBlackPen = new Paint();
			vBlackPen.Color = Color.Black;
			vBlackPen.SetStyle(Paint.Style.Fill);

			Paint vWhitePen = new Paint();
			vWhitePen.Color = Color.White;
			vWhitePen.SetStyle(Paint.Style.Fill);

			float x = fX0;
			int i;
			for(i = 0; i < vPattern.Length; i++)
			{
				Paint vPen = (vPattern[i] ? vWhitePen : vBlackPen);
				// Each bar fills the middle 75 % of its slot, from 12.5 % to 87.5 %, leaving a gap
				// between neighbours. Set bits are painted white and clear bits black.
				RectF vRect = new RectF(x + 0.125f * fDotSize, fY0, x + 0.875f * fDotSize, fY1);
				g.DrawRoundRect(vRect, nPaddingPix/2, nPaddingPix/2, vPen);
				vRect.Dispose();
				vRect = null;

				x += fDotSize;
			}
			
			vBlackPen.Dispose();
			vBlackPen = null;

			vWhitePen.Dispose();
			vWhitePen = null;

			// Draw the border markers above the first and the last dot.

			int nMarkerSizePix = Bot.ScaleDP(Context, 16);
			// These are left edges: the centre of the first or fifth slot minus half the marker
			// size. This centres each downward triangle on the top edge over its dot.
			int nMarkerCenterX0 = (int)Math.Round(fX0 + (fDotSize / 2f) - nMarkerSizePix / 2);
			int nMarkerCenterX1 = (int)Math.Round(fX0 + (fDotSize / 2f) + 4 * fDotSize - nMarkerSizePix / 2);

			Android.Graphics.Path vPath0 = new Android.Graphics.Path();
			vPath0.MoveTo(nMarkerCenterX0, 0);
			vPath0.LineTo(nMarkerCenterX0 + nMarkerSizePix, 0);
			vPath0.LineTo(nMarkerCenterX0 + nMarkerSizePix / 2, nMarkerSizePix / 2);
			vPath0.Close();

			Path vPath1 = new Path();
			vPath1.MoveTo(nMarkerCenterX1, 0);
			vPath1.LineTo(nMarkerCenterX1 + nMarkerSizePix, 0);
			vPath1.LineTo(nMarkerCenterX1 + nMarkerSizePix / 2, nMarkerSizePix / 2);
			vPath1.Close();

			Paint vMarkerPen = new Paint();
			vMarkerPen.Color = new Color(64, 96, 128);
			vMarkerPen.AntiAlias = true;
			vMarkerPen.SetStyle(Paint.Style.Fill);

			g.DrawPath(vPath0, vMarkerPen);
			g.DrawPath(vPath1, vMarkerPen);
			
			vPath0.Dispose();
			vPath1.Dispose();

			// Draw synchronization indicator triangles

			int nSynchIndicatorThicknessPix = Bot.ScaleDP(Context, 2);
			int nSynchIndicatorLengthPix = Bot.ScaleDP(Context, 16);
			// Both indicator pairs are centred vertically at about 18 dp above the bottom. The
			// left pair sits about 18 dp from the left edge and the right pair about 18 dp from
			// the right edge.
			int nSynchIndicatorLeftBottom = nHeight - nSynchIndicatorThicknessPix - nSynchIndicatorLengthPix;
			int nSynchIndicatorLeftTop = nSynchIndicatorThicknessPix + nSynchIndicatorLengthPix;
			int nSynchIndicatorRight = nWidth - nSynchIndicatorThicknessPix - nSynchIndicatorLengthPix;

			int nSynchIndicatorWidthPix = Bot.ScaleDP(Context, 20);
			int nSynchIndicatorW2 = nSynchIndicatorWidthPix / 2;
			int nSynchIndicatorY0 = nSynchIndicatorLeftBottom - nSynchIndicatorWidthPix / 2;
			int nSynchIndicatorOffset = Bot.ScaleDP(Context, 1);

			// The left pair points its tips towards each other, and the right pair points outward
			// with its bases facing. Each pair is split by a gap of twice nSynchIndicatorOffset.
			_DrawTriangle(g, vMarkerPen, nSynchIndicatorLeftTop - nSynchIndicatorOffset - nSynchIndicatorW2, nSynchIndicatorY0, nSynchIndicatorLeftTop - nSynchIndicatorOffset, nSynchIndicatorLeftBottom, nSynchIndicatorLeftTop - nSynchIndicatorOffset - nSynchIndicatorW2, nSynchIndicatorY0 + nSynchIndicatorWidthPix);
			_DrawTriangle(g, vMarkerPen, nSynchIndicatorLeftTop + nSynchIndicatorOffset, nSynchIndicatorLeftBottom, nSynchIndicatorLeftTop + nSynchIndicatorOffset + nSynchIndicatorW2, nSynchIndicatorY0, nSynchIndicatorLeftTop + nSynchIndicatorOffset + nSynchIndicatorW2, nSynchIndicatorY0 + nSynchIndicatorWidthPix);
			_DrawTriangle(g, vMarkerPen, nSynchIndicatorRight - nSynchIndicatorOffset - nSynchIndicatorW2, nSynchIndicatorLeftBottom, nSynchIndicatorRight - nSynchIndicatorOffset, nSynchIndicatorY0, nSynchIndicatorRight - nSynchIndicatorOffset, nSynchIndicatorY0 + nSynchIndicatorWidthPix);
			_DrawTriangle(g, vMarkerPen, nSynchIndicatorRight + nSynchIndicatorOffset, nSynchIndicatorY0, nSynchIndicatorRight + nSynchIndicatorOffset + nSynchIndicatorW2, nSynchIndicatorLeftBottom, nSynchIndicatorRight + nSynchIndicatorOffset, nSynchIndicatorY0 + nSynchIndicatorWidthPix);
			
			vMarkerPen.Dispose();
		}

		/// <summary>
		/// Draws a triangle into the Canvas.
		/// </summary>
		private void _DrawTriangle(Canvas g, Paint aPaint, float x1, float y1, float x2, float y2, float x3, float y3)
		{
			Android.Graphics.Path vPath = new Android.Graphics.Path();
			vPath.MoveTo(x1, y1);
			vPath.LineTo(x2, y2);
			vPath.LineTo(x3, y3);
			vPath.Close();

			g.DrawPath(vPath, aPaint);
			
			vPath.Dispose();
		}
	}
}
