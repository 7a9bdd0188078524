/*
 * Drives an HHD-UC optical TAN transfer by flashing five vertical bars, one clock bar and four
 * data bars, drawn with arrow marks at the top and bottom. Setting ChallengeHHDUC builds the byte
 * block to send and resets the step counter; Start posts the view itself as a runnable on a
 * main-looper Handler, and every Run advances one step, invalidates, and reposts after Interval
 * milliseconds. OnDraw turns the current step into a five-bit pattern and paints it. Attaching to
 * a window resumes a started transfer and forces full screen brightness; detaching cancels the
 * timer and releases the brightness override. Tapping the left or right half narrows or widens the
 * bars, and the width is persisted in the app settings.
 */
using System;
using System.Collections;

using AndroidX.AppCompat.Widget;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

using Galvira.BotUtil;
using Galvira.AppBase;
using Galvira.FinTS;

namespace Galvira.BankingForms
{
    /// <summary>
    /// The on-screen light source used for an HHD-UC optical TAN transfer.
    /// </summary>
    public class TanBeamerView : View, Java.Lang.IRunnable
    {
        /// <summary>
        /// The challenge whose transmission block is being flashed; null means nothing to send.
        /// </summary>
        private FinChallengeHHDUC m_aChallengeHHDUC;
        /// <summary>
        /// The challenge's block preceded by two fixed bytes, 0x00 and 0xFF; null shows all bars
        /// dark.
        /// </summary>
        private byte[] m_vbTransmissionBlock;
        /// <summary>
        /// Counts half-nibble steps: each byte spans four steps, two per nibble, and the clock bar
        /// flips on every step.
        /// </summary>
        private int m_nTransmissionStep;
        /// <summary>
        /// Bound to the main looper so Run, and the Invalidate in it, execute on the UI thread.
        /// </summary>
        private Handler m_aTimer = new Handler(Looper.MainLooper);
        /// <summary>
        /// Milliseconds between steps; 50 ms gives 20 steps per second.
        /// </summary>
        private int m_nInterval = 50;
        /// <summary>
        /// Total width of the five-bar block in dp, before scaling to pixels.
        /// </summary>
        private int m_nWidthDP = 288;
        /// <summary>
        /// Stays true across detach, so a running transfer restarts when the view is attached
        /// again.
        /// </summary>
        private bool m_fStarted;

        /// <summary>
        /// The JNI constructor does not call _Init, so the saved width is not read on this path.
        /// </summary>
        public TanBeamerView(IntPtr p, JniHandleOwnership h)
            : base(p, h)
        {
        }//ctor

        public TanBeamerView (Context aContext) : base (aContext)
        {
            _Init();
        }//ctor

        public TanBeamerView (Context aContext, IAttributeSet vAttrs) : base (aContext, vAttrs)
        {
            _Init();
        }//ctor

        public TanBeamerView (Context aContext, IAttributeSet vAttrs, int nDefStyle) : base (aContext, vAttrs, nDefStyle)
        {
            _Init();
        }//ctor

        //---------------------------------------------------------

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (e.Action == MotionEventActions.Down)
            {
                float x = e.GetX();
                if (x > Width / 2)
                {
                    // Each tap changes the width by 8 dp: right half widens, left half narrows.
                    m_nWidthDP += 8;
                }
                else
                {
                    m_nWidthDP -= 8;
                }//if

                // Saved immediately so _Init restores the same width the next time the view is
                // created.
                App.Singleton.Settings.SetIntValue("TanBeamerView_WidthDP", m_nWidthDP);
                Invalidate();

                return true;
            }

            return base.OnTouchEvent(e);
        }//OnTouchEvent()

        protected override void OnMeasure(int nWidthMeasureSpec, int nHeightMeasureSpec)
        {
            MeasureSpecMode nWidthMode = MeasureSpec.GetMode(nWidthMeasureSpec);
            int nWidth;
            // For AtMost as well as Exactly the view takes the full offered size, so wrap_content
            // fills the available space.
            if (nWidthMode == MeasureSpecMode.AtMost || nWidthMode == MeasureSpecMode.Exactly)
            {
                nWidth = MeasureSpec.GetSize(nWidthMeasureSpec);
            }
            else
            {
                // Unspecified mode falls back to the suggested minimum.
                nWidth = SuggestedMinimumWidth;
            }//if

            MeasureSpecMode nHeightMode = MeasureSpec.GetMode(nHeightMeasureSpec);
            int nHeight;
            if (nHeightMode == MeasureSpecMode.AtMost || nHeightMode == MeasureSpecMode.Exactly)
            {
                nHeight = MeasureSpec.GetSize(nHeightMeasureSpec);
            }
            else
            {
                nHeight = SuggestedMinimumHeight;
            }//if

            SetMeasuredDimension(nWidth, nHeight);
        }//OnMeasure()

        protected override void OnDraw(Canvas aCanvas)
        {
            base.OnDraw(aCanvas);
            
            BitArray vPattern = _GetCurrentPattern();
            _PaintFlickerImage(aCanvas, vPattern);
        }//OnDraw()

        protected override void OnAttachedToWindow()
        {
            base.OnAttachedToWindow();

            // Only a transfer that was already started is resumed; Start itself does not change
            // the brightness.
            if (m_fStarted)
            {
                Start();

                Activity aActivity = Bot.FindActivity(this.Context);
                if (aActivity != null)
                {
                    Window aWindow = aActivity.Window;
                    WindowManagerLayoutParams aWindowAttrs = aWindow.Attributes;
                    // Full screen brightness for the window while flashing.
                    aWindowAttrs.ScreenBrightness = 1.0f;
                    aWindow.Attributes = aWindowAttrs;
                }//if
            }
        }//OnAttachedToWindow()

        protected override void OnDetachedFromWindow()
        {
            // Cancels the pending step so the runnable does not keep the detached view posting
            // itself.
            m_aTimer.RemoveCallbacks(this);

            Activity aActivity = Bot.FindActivity(this.Context);
            if (aActivity != null)
            {
                Window aWindow = aActivity.Window;
                WindowManagerLayoutParams aWindowAttrs = aWindow.Attributes;
                // A value of -1 removes the brightness override and returns the window to the
                // user's setting.
                aWindowAttrs.ScreenBrightness = -1.0f;
                aWindow.Attributes = aWindowAttrs;
            }//if

            base.OnDetachedFromWindow();
        }//OnDetachedFromWindow()

        void Java.Lang.IRunnable.Run()
        {
            if (m_fStarted)
            {
                // The wrap test runs after the increment. With a 4-byte block, steps run 2 up to
                // 15 and then return to 2, so the low nibble of the first byte (step 0 and 1) is
                // flashed only if the counter was never moved past it.
                m_nTransmissionStep++;

                if (m_vbTransmissionBlock == null || m_nTransmissionStep / 4 >= m_vbTransmissionBlock.Length)
                {
                    // Restarts at step 2, the same value the ChallengeHHDUC setter uses.
                    m_nTransmissionStep = 2;
                }//if

                Invalidate();

                // Reposts itself only while started; Stop clears the flag and removes pending
                // posts.
                m_aTimer.PostDelayed(this, m_nInterval);
            }//if
        }//Run()

        //---------------------------------------------------------

        /// <summary>
        /// Start playing the TAN.
        /// </summary>
        public void Start()
        {
            m_fStarted = true;
            m_aTimer.RemoveCallbacks(this);
            m_aTimer.PostDelayed(this, m_nInterval);
        }//Start()

        /// <summary>
        /// Stop playing the TAN.
        /// </summary>
        public void Stop()
        {
            m_aTimer.RemoveCallbacks(this);
            m_fStarted = false;
        }//Stop()

        //---------------------------------------------------------

        /// <summary>
        /// Define the speed at which the TAN is played.  (in milliseconds)  (20 = 50Hz)
        /// </summary>
        public int Interval
        {
            get => m_nInterval;
            set => m_nInterval = value;
        }

        /// <summary>
        /// The current HHD-UC record.
        /// </summary>
        public FinChallengeHHDUC ChallengeHHDUC
        {
            get => m_aChallengeHHDUC;
            set
            {
                // Remembers the running state so a new challenge keeps playing without the caller
                // calling Start again.
                bool fWasRunning = m_fStarted;
                Stop();

                m_vbTransmissionBlock = null;
                m_nTransmissionStep = 0;

                m_aChallengeHHDUC = value;
                if (m_aChallengeHHDUC != null)
                {
                    byte[] vTransmissionBlock = m_aChallengeHHDUC.CreateTransmissionBlock();
                    if (vTransmissionBlock != null)
                    {
                        // Two prefix bytes are placed before the block; the copy starts at offset
                        // 2.
                        m_vbTransmissionBlock = new byte[2 + vTransmissionBlock.Length];
                        m_vbTransmissionBlock[0] = 0x00;
                        m_vbTransmissionBlock[1] = 0xFF;
                        Buffer.BlockCopy(vTransmissionBlock, 0, m_vbTransmissionBlock, 2, vTransmissionBlock.Length);
                        
                        // Begins at the high nibble of the first prefix byte: step 2 gives byte
                        // index 2/4 = 0, nibble (2>>1)&1 = 1.
                        m_nTransmissionStep = 2;
                    }//if
                }//if

                // Redraws at once so a cleared or replaced challenge shows immediately, even when
                // stopped.
                Invalidate();

                if (fWasRunning)
                {
                    Start();
                }//if
            }
        }//ChallengeHHDUC

        //---------------------------------------------------------

        private void _Init()
        {
            // Loads the persisted width, keeping 288 when no value is stored.
            m_nWidthDP = App.Singleton.Settings.GetIntValue("TanBeamerView_WidthDP", m_nWidthDP);
        }//_Init()

        private BitArray _GetCurrentPattern()
        {
            // All five bits start false, so with no block every bar is painted black.
            BitArray vPattern = new BitArray(5);

            if (m_vbTransmissionBlock != null)
            {
                int nBitStep = m_nTransmissionStep;

                // Bit 0 is the clock: on for even steps, off for odd ones.
                vPattern.Set(0, (nBitStep & 0x01) == 0);

                nBitStep >>= 1;
                // Trace for step 9: the clock is off (odd), nBitStep becomes 4, byte index 4/2 = 2
                // (the first challenge byte), and 4 is even, so the low nibble is used.
                byte bByte = m_vbTransmissionBlock[nBitStep / 2];
                if ((nBitStep & 0x01) != 0)
                {
                    bByte >>= 4;
                }//if

                // Bits 1 to 4 take the nibble's bits from least to most significant.
                vPattern.Set(1, (bByte & 0x01) != 0);
                vPattern.Set(2, (bByte & 0x02) != 0);
                vPattern.Set(3, (bByte & 0x04) != 0);
                vPattern.Set(4, (bByte & 0x08) != 0);
            }//if

            return vPattern;
        }//_GetCurrentPattern()

        private void _PaintFlickerImage(Canvas g, BitArray vPattern)
        {
            int nWidth = Width;
            int nHeight = Height;

            int nMargin = Bot.ScaleDP(Context, 8);
            int nWidthDP = Bot.ScaleDP(Context, m_nWidthDP);

            int nBarcodeHeight = nHeight - nMargin * 2;

            // The barcode is divided into five columns.
            float fSegmentWidth = nWidthDP * 10.5f / 52.5f;
            float fSegmentHeight = nBarcodeHeight;

            // Centres the block horizontally; the integer division can drop half a pixel.
            float fMainX = (nWidth - nWidthDP) / 2;
            float fMainY = nMargin;
            float fMainYH = fMainY + fSegmentHeight;

            using Paint aBackgroundPaint = new Paint();
            aBackgroundPaint.Color = Color.Black;
            aBackgroundPaint.SetStyle(Paint.Style.Fill);

            using Paint aForegroundPaint = new Paint();
            aForegroundPaint.Color = Color.White;
            aForegroundPaint.SetStyle(Paint.Style.Fill);

            // Each bar covers the middle three quarters of its column (1/8 to 7/8), leaving
            // visible gaps between adjacent bars.
            float fSegment = fMainX;
            for (int i = 0; i < vPattern.Length; i++)
            {
                Paint aSegmentPaint = vPattern[i] ? aForegroundPaint : aBackgroundPaint;
                using RectF aSegmentRect = new RectF(
                    fSegment + 1f / 8 * fSegmentWidth,
                    fMainY,
                    fSegment + 7f / 8 * fSegmentWidth,
                    fMainYH);
                // The corner radius is half the 8 dp margin.
                g.DrawRoundRect(aSegmentRect, nMargin / 2, nMargin / 2, aSegmentPaint);
                fSegment += fSegmentWidth;
            }//for

            //---------------------------------------------------------

            int nArrowDP = Bot.ScaleDP(Context, 16);

            // Left marker: a downward triangle at the top edge, centred over the first column.
            int nBarX = (int)Math.Round(fMainX + fSegmentWidth / 2 - nArrowDP / 2);
            // Right marker, centred over the fifth column at 4.5 column widths from the block's
            // left edge.
            int nBarY = (int)Math.Round(fMainX + 4 * fSegmentWidth + fSegmentWidth / 2 - nArrowDP / 2);

            using Paint aArrowPaint = new Paint();
            aArrowPaint.Color = Color.Gray;
            aArrowPaint.AntiAlias = true;
            aArrowPaint.SetStyle(Paint.Style.Fill);

            // Left:
            using (Path aArrowPath = new Path())
            {
                aArrowPath.MoveTo(nBarX, 0);
                aArrowPath.LineTo(nBarX + nArrowDP, 0);
                aArrowPath.LineTo(nBarX + nArrowDP / 2, nArrowDP / 2);
                aArrowPath.Close();

                g.DrawPath(aArrowPath, aArrowPaint);
            }//using

            // Right:
            using (Path aArrowPath = new Path())
            {
                aArrowPath.MoveTo(nBarY, 0);
                aArrowPath.LineTo(nBarY + nArrowDP, 0);
                aArrowPath.LineTo(nBarY + nArrowDP / 2, nArrowDP / 2);
                aArrowPath.Close();

                g.DrawPath(aArrowPath, aArrowPaint);
            }//using

            //---------------------------------------------------------

            int nArrowOuterDP = Bot.ScaleDP(Context, 2);
            int nArrowInnerDP = Bot.ScaleDP(Context, 16);
            // The bottom marks are placed from 2 dp and 16 dp insets and a 20 dp triangle, with
            // triangles in each pair separated by twice a 1 dp gap.
            int nArrowOuterY = nHeight - nArrowOuterDP - nArrowInnerDP;
            int nArrowInnerY = nArrowOuterDP + nArrowInnerDP;

            int nArrowOuterX1 = nWidth - nArrowOuterDP - nArrowInnerDP;
            int nArrowTriangleSize = Bot.ScaleDP(Context, 20);
            int nArrowTriangleCenter = nArrowTriangleSize / 2;
            int nArrowTriangleY0 = nArrowOuterY - nArrowTriangleSize / 2;
            int nMicroGap = Bot.ScaleDP(Context, 1);

            //----- Left/out:

            _DrawTriangle(
                g,
                aArrowPaint,
                nArrowInnerY - nMicroGap - nArrowTriangleCenter,
                nArrowTriangleY0,
                nArrowInnerY - nMicroGap,
                nArrowOuterY,
                nArrowInnerY - nMicroGap - nArrowTriangleCenter,
                nArrowTriangleY0 + nArrowTriangleSize);

            //----- Left/in:
            _DrawTriangle(
                g,
                aArrowPaint,
                nArrowInnerY + nMicroGap,
                nArrowOuterY,
                nArrowInnerY + nMicroGap + nArrowTriangleCenter,
                nArrowTriangleY0,
                nArrowInnerY + nMicroGap + nArrowTriangleCenter,
                nArrowTriangleY0 + nArrowTriangleSize);

            //----- Right/out:
            _DrawTriangle(
                g,
                aArrowPaint,
                nArrowOuterX1 - nMicroGap - nArrowTriangleCenter,
                nArrowOuterY,
                nArrowOuterX1 - nMicroGap,
                nArrowTriangleY0,
                nArrowOuterX1 - nMicroGap,
                nArrowTriangleY0 + nArrowTriangleSize);

            //----- Right/in:
            _DrawTriangle(
                g,
                aArrowPaint,
                nArrowOuterX1 + nMicroGap,
                nArrowTriangleY0,
                nArrowOuterX1 + nMicroGap + nArrowTriangleCenter,
                nArrowOuterY,
                nArrowOuterX1 + nMicroGap,
                nArrowTriangleY0 + nArrowTriangleSize);
        }//_PaintFlickerImage()

        /// <summary>
        /// Fills the closed three-point path with the given paint; coordinates are in canvas
        /// pixels.
        /// </summary>
        private void _DrawTriangle(
            Canvas g,
            Paint aPaint,
            float x1,
            float y1,
            float x2,
            float y2,
            float x3,
            float y3)
        {
            using Path aArrowPath = new Path();
            aArrowPath.MoveTo(x1, y1);
            aArrowPath.LineTo(x2, y2);
            aArrowPath.LineTo(x3, y3);
            aArrowPath.Close();
            g.DrawPath(aArrowPath, aPaint);
        }//_DrawTriangle()
    }//class TanBeamerView
}//ns
