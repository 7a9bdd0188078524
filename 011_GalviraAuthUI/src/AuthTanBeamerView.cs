/*
 * Draws an optical flicker pattern: five vertical bars switched black or white on a timer, plus
 * marker triangles. Setting ChallengeHHDUC builds a transmission block of 0x00, 0xFF and then the
 * challenge bytes. Each timer tick advances a step counter and invalidates the view, and OnDraw
 * turns the current step into a five-bit pattern. Bar zero toggles every step as a clock, while
 * bars one to four show one nibble of the block for two steps. The timer runs on the main looper
 * while the view is started and attached. Attaching forces full screen brightness, and detaching
 * restores it. Touches widen or narrow the bars and save the width.
 */
using System;
using System.Collections;
using System.Runtime;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;

using Galvira.BotUtil;
using Galvira.AppBase;
using AuthChallengeHHDUC = Galvira.FinTS.FinChallengeHHDUC;

#pragma warning disable 0168    // unused variable

namespace Galvira.AuthUI {

public class AuthTanBeamerView: View, Java.Lang.IRunnable {

	/// <summary>
	/// Runtime wrapping constructor; it skips _Init, so the saved width is not loaded here.
	/// </summary>
	public AuthTanBeamerView(IntPtr p, JniHandleOwnership h): base(p, h) {
		}
	public AuthTanBeamerView(Context aContext): base(aContext) {
		_Init();
		}
	public AuthTanBeamerView(Context aContext, IAttributeSet vAttrs): base(aContext, vAttrs) {
		_Init();
		}
	public AuthTanBeamerView(Context aContext, IAttributeSet vAttrs, Int32 nDefStyle): base(aContext, vAttrs, nDefStyle) {
		_Init();
		}

	public override Boolean OnTouchEvent(MotionEvent e) {
		if (e.Action == MotionEventActions.Down) {
			// A tap on the right half widens the bars by 8 dp and a tap on the left half narrows
			// them.
			if (e.GetX() > (Width / 2)) {
				m_nWidthDP += 8;
				}
			else {
				m_nWidthDP -= 8;
				}
			// The width is saved so that views created later read it back in _Init.
			AppBase.App.Singleton.Settings.SetIntValue("TanBeamerView_WidthDP", m_nWidthDP);
			Invalidate();
			return true;
			}
		return base.OnTouchEvent(e);
		}

	protected override void OnMeasure(Int32 nWidthMeasureSpec, Int32 nHeightMeasureSpec) {
		MeasureSpecMode aMeasureSpecMode = MeasureSpec.GetMode(nWidthMeasureSpec);
		Int32 nWidth;
		// Exactly and AtMost both take the full offered size, so the view fills whatever its
		// parent allows; only Unspecified falls back to the suggested minimum.
		if ((aMeasureSpecMode == MeasureSpecMode.Exactly) || (aMeasureSpecMode == MeasureSpecMode.AtMost)) {
			nWidth = MeasureSpec.GetSize(nWidthMeasureSpec);
			}
		else {
			nWidth = SuggestedMinimumWidth;
			}
		aMeasureSpecMode = MeasureSpec.GetMode(nHeightMeasureSpec);
		Int32 nHeight;
		if ((aMeasureSpecMode == MeasureSpecMode.Exactly) || (aMeasureSpecMode == MeasureSpecMode.AtMost)) {
			nHeight = MeasureSpec.GetSize(nHeightMeasureSpec);
			}
		else {
			nHeight = SuggestedMinimumHeight;
			}
		SetMeasuredDimension(nWidth, nHeight);
		}

	protected override void OnDraw(Canvas aCanvas) {
		base.OnDraw(aCanvas);
		BitArray vCurrentPattern = _GetCurrentPattern();
		_PaintFlickerImage(aCanvas, vCurrentPattern);
		}

	protected override void OnAttachedToWindow() {
		base.OnAttachedToWindow();
		// The timer resumes only if Start was called before attaching. The brightness raised here
		// is reset to -1 (follow the system setting) on detach.
		if (m_fStarted) {
			Start();
			Activity aActivity = Bot.FindActivity(Context);
			if (aActivity != null) {
				Window aWindow = aActivity.Window;
				WindowManagerLayoutParams aWindowManagerLayoutParams = aWindow.Attributes;
				aWindowManagerLayoutParams.ScreenBrightness = 1f;
				aWindow.Attributes = aWindowManagerLayoutParams;
				}
			}
		}
	protected override void OnDetachedFromWindow() {
		// Stops ticking while detached but keeps m_fStarted set, so reattaching resumes.
		m_aTimer.RemoveCallbacks(this);
		Activity aActivity = Bot.FindActivity(Context);
		if (aActivity != null) {
			Window aWindow = aActivity.Window;
			WindowManagerLayoutParams aWindowManagerLayoutParams = aWindow.Attributes;
			aWindowManagerLayoutParams.ScreenBrightness = -1f;
			aWindow.Attributes = aWindowManagerLayoutParams;
			}
		base.OnDetachedFromWindow();
		}

	void Java.Lang.IRunnable.Run() {
		if (m_fStarted) {
			m_nTransmissionStep++;
			// There are four steps per byte. For example, a 3-byte challenge gives a 5-byte block,
			// so when the step reaches 20 (20/4 = 5) it wraps.
			if ((m_vbTransmissionBlock != null) && ((m_nTransmissionStep / 4) >= m_vbTransmissionBlock.Length)) {
				//start new cycle with step two
				//don't show step zero: overexposed
				//don't show step one: triggering special effect
				m_nTransmissionStep = 2;
				}
			Invalidate();
			// The tick reschedules itself; the chain ends when Stop clears the flag or removes the
			// callbacks.
			m_aTimer.PostDelayed(this, m_nInterval);
			}
		}
	public void Start() {
		m_fStarted = true;

		// Removing any pending tick first stops repeated Start calls from running parallel chains.
		m_aTimer.RemoveCallbacks(this);

		m_aTimer.PostDelayed(this, m_nInterval);
		}
	public void Stop() {
		m_aTimer.RemoveCallbacks(this);

		m_fStarted = false;
		}

	public Int32 Interval {
		get {
			return m_nInterval;
			}
		set {
			// The interval is in milliseconds and is read at each rescheduling, so a change
			// applies from the next tick.
			m_nInterval = value;
			}
		}

	public AuthChallengeHHDUC ChallengeHHDUC {
		get {
			return m_aChallengeHHDUC;
			}
		set {
			// Pauses the timer while the block is replaced and restarts it only if it was running.
			Boolean fRunning = m_fStarted;
			Stop();

			m_vbTransmissionBlock = null;
			m_nTransmissionStep = 0;
			m_aChallengeHHDUC = value;
			if (m_aChallengeHHDUC != null) {
				Byte[] vbChallengeHHDUC = m_aChallengeHHDUC.CreateTransmissionBlock();
				if (vbChallengeHHDUC != null) {
					// If CreateTransmissionBlock returns null, the block stays null and every bar
					// draws black.
					m_vbTransmissionBlock = new Byte[2 + vbChallengeHHDUC.Length];
					m_vbTransmissionBlock[0] = (Byte)0;
					m_vbTransmissionBlock[1] = (Byte)0xff;
					Buffer.BlockCopy(vbChallengeHHDUC, 0, m_vbTransmissionBlock, 2, vbChallengeHHDUC.Length);
					m_nTransmissionStep = 2;
					}
				}
			Invalidate();

			if (fRunning) {
				Start();
				}
			}
		}


/*
Implementation
*/

private void _Init() {
	// The default of 288 dp applies until the user adjusts the width.
	m_nWidthDP = AppBase.App.Singleton.Settings.GetIntValue("TanBeamerView_WidthDP", m_nWidthDP);
	}

private AuthChallengeHHDUC m_aChallengeHHDUC;
private Byte[] m_vbTransmissionBlock;
private Int32 m_nTransmissionStep;

/// <summary>
/// Runs on the main looper, so ticks and Invalidate happen on the UI thread.
/// </summary>
private Handler m_aTimer = new Handler(Looper.MainLooper);
private Boolean m_fStarted;
private Int32 m_nInterval = 50;

private Int32 m_nWidthDP = 288;


/*
Painting
*/

private BitArray _GetCurrentPattern() {
	BitArray vPattern = new BitArray(5);
	if (m_vbTransmissionBlock != null) {
		Int32 nIndexedStep = m_nTransmissionStep;
		// Bar 0 is white on even steps. Example: at step 5 bar 0 is black; 5 >> 1 = 2 selects byte
		// 1, low nibble, and for 0xFF bars 1 to 4 are white.
		vPattern.Set(0, (nIndexedStep & (1<<0)) == 0);
		nIndexedStep >>= 1;
		// Each nibble stays on screen for two consecutive steps while the clock bar changes
		// between them.
		Byte bThisNibbles = m_vbTransmissionBlock[nIndexedStep/2];
		if ((nIndexedStep & (1<<0)) != 0) {
			bThisNibbles >>= 4;
			}
		vPattern.Set(1, (bThisNibbles & (1<<0)) != 0);
		vPattern.Set(2, (bThisNibbles & (1<<1)) != 0);
		vPattern.Set(3, (bThisNibbles & (1<<2)) != 0);
		vPattern.Set(4, (bThisNibbles & (1<<3)) != 0);
		}
	return vPattern;
	}

private void _PaintFlickerImage(Canvas aCanvas, BitArray vPattern) {
	Int32 nViewWidth = Width;
	Int32 nViewHeight = Height;
	Int32 nCellMarginDP = Galvira.BotUtil.Bot.ScaleDP(Context, 8);
	Int32 nCellWidthDP = Galvira.BotUtil.Bot.ScaleDP(Context, m_nWidthDP);
	Int32 nCellWidth = nCellWidthDP;
	Int32 nCellHeight = nViewHeight - 2*nCellMarginDP;
	// Five pitches of 10.5/52.5 fill the configured width, and each bar covers 1/8 to 7/8 of its
	// pitch. Example: 288 px wide gives a pitch of 57.6 and bars about 43.2 wide.
	float nCellPitch = nCellWidth * 10.5f/52.5f;
	float fCellCardHeight = nCellHeight;
	// Centres the bars horizontally; when the bar width exceeds the view width, the left edge goes
	// negative and the bars are clipped.
	float fCellCardLeft = (nViewWidth - nCellWidth)/2;
	float fCellCardTop = nCellMarginDP;
	float fCellCardBottom = fCellCardTop + fCellCardHeight;
	Paint aBlackPaint = new Paint();
	aBlackPaint.Color = Color.Black;
	aBlackPaint.SetStyle(Paint.Style.Fill);
	Paint aWhitePaint = new Paint();
	aWhitePaint.Color = Color.White;
	aWhitePaint.SetStyle(Paint.Style.Fill);
	float fCellCardActualLeft = fCellCardLeft;
	for (Int32 nIndex = 0; nIndex < vPattern.Length; nIndex++) {
		Paint aPaint = vPattern[nIndex] ? aWhitePaint : aBlackPaint;
		RectF aRectF = new RectF(fCellCardActualLeft + (1f/8)*nCellPitch, fCellCardTop, fCellCardActualLeft + (7f/8)*nCellPitch, fCellCardBottom);
		aCanvas.DrawRoundRect(aRectF, nCellMarginDP/2, nCellMarginDP/2, aPaint);
		aRectF.Dispose();
		aRectF = null;
		fCellCardActualLeft += nCellPitch;
		}
	aBlackPaint.Dispose();
	aBlackPaint = null;
	aWhitePaint.Dispose();
	aWhitePaint = null;

	// Two small downward triangles on the top edge, centred over the first and last bars.
	Int32 nTriangleSide = Galvira.BotUtil.Bot.ScaleDP(Context, 16);
	Int32 nLeftTriangleLeft = (Int32)Math.Round(fCellCardLeft + nCellPitch/2 - nTriangleSide/2);
	Int32 nRightTriangleLeft = (Int32)Math.Round(fCellCardLeft + 4f*nCellPitch + nCellPitch/2 - nTriangleSide/2);

	Android.Graphics.Path aLeftTriangle = new Android.Graphics.Path();
	aLeftTriangle.MoveTo(nLeftTriangleLeft+0, 0);
	aLeftTriangle.LineTo(nLeftTriangleLeft+nTriangleSide, 0);
	aLeftTriangle.LineTo(nLeftTriangleLeft+nTriangleSide/2, nTriangleSide/2);
	aLeftTriangle.Close();
	Android.Graphics.Path aRightTriangle = new Android.Graphics.Path();
	aRightTriangle.MoveTo(nRightTriangleLeft+0, 0);
	aRightTriangle.LineTo(nRightTriangleLeft+nTriangleSide, 0);
	aRightTriangle.LineTo(nRightTriangleLeft+nTriangleSide/2, nTriangleSide/2);
	aRightTriangle.Close();

	Paint aRedPaint = new Paint{Color = Color.Gray, AntiAlias = true};
	aRedPaint.SetStyle(Paint.Style.Fill);
	aCanvas.DrawPath(aLeftTriangle, aRedPaint);
	aCanvas.DrawPath(aRightTriangle, aRedPaint);

	aLeftTriangle.Dispose();
	aRightTriangle.Dispose();

	// Draws two pairs of small triangles across the bottom edge. Each pair sits on either side of
	// a vertical line, one gap from it, at x = nSpotTop for one pair and x = nSpotRight for the
	// other.
	Int32 nSpotMargin = Galvira.BotUtil.Bot.ScaleDP(Context, 2);
	Int32 nSpotWidth = Galvira.BotUtil.Bot.ScaleDP(Context, 16);
	Int32 nSpotBottom = nViewHeight - nSpotMargin - nSpotWidth;
	Int32 nSpotTop = nSpotMargin + nSpotWidth;
	Int32 nSpotRight = nViewWidth - nSpotMargin - nSpotWidth;
	Int32 nTriangleMargin = Galvira.BotUtil.Bot.ScaleDP(Context, 20);
	Int32 nTriangleHeight = nTriangleMargin/2;
	Int32 nTriangleCenterY = nSpotBottom - nTriangleMargin/2;
	Int32 nTriangleGap = Galvira.BotUtil.Bot.ScaleDP(Context, 1);
	_DrawTriangle(aCanvas, aRedPaint, nSpotTop-nTriangleGap-nTriangleHeight, nTriangleCenterY, nSpotTop-nTriangleGap, nSpotBottom, nSpotTop-nTriangleGap-nTriangleHeight, nTriangleCenterY+nTriangleMargin);
	_DrawTriangle(aCanvas, aRedPaint, nSpotTop+nTriangleGap, nSpotBottom, nSpotTop+nTriangleGap+nTriangleHeight, nTriangleCenterY, nSpotTop+nTriangleGap+nTriangleHeight, nTriangleCenterY+nTriangleMargin);
	_DrawTriangle(aCanvas, aRedPaint, nSpotRight-nTriangleGap-nTriangleHeight, nSpotBottom, nSpotRight-nTriangleGap, nTriangleCenterY, nSpotRight-nTriangleGap, nTriangleCenterY+nTriangleMargin);
	_DrawTriangle(aCanvas, aRedPaint, nSpotRight+nTriangleGap, nTriangleCenterY, nSpotRight+nTriangleGap+nTriangleHeight, nSpotBottom, nSpotRight+nTriangleGap, nTriangleCenterY+nTriangleMargin);
	aRedPaint.Dispose();
	}

/// <summary>
/// Fills a closed three-point path with the given paint, then releases the path's native object.
/// </summary>
private void _DrawTriangle(Canvas aCanvas, Paint aPaint, float x1, float y1, float x2, float y2, float x3, float y3) {
	Android.Graphics.Path aPath = new Android.Graphics.Path();
	aPath.MoveTo(x1, y1);
	aPath.LineTo(x2, y2);
	aPath.LineTo(x3, y3);
	aPath.Close();
	aCanvas.DrawPath(aPath, aPaint);
	aPath.Dispose();
	}

}//end class

}//end namespace
