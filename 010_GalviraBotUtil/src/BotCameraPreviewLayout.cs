/*
 * Frame layout that fits its children into the largest rectangle with the camera preview's aspect
 * ratio and centres that rectangle, leaving empty bands along the sides that don't fit.
 * BotCameraActivity sets the preview size and the orientation flag after opening the camera, and
 * each change requests a new layout.
 */
using System;

using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace Galvira.BotUtil
{
/// <summary>
/// FrameLayout designed to contain and control size for BotCameraActivity camera preview surface
/// </summary>
public class BotCameraPreviewLayout : FrameLayout
	{
	#region Construction

	public BotCameraPreviewLayout(IntPtr p, JniHandleOwnership h) : base(p, h)
		{
		_Init();
		}

	public BotCameraPreviewLayout(Context aContext) : base(aContext)
		{
		_Init();
		}

	public BotCameraPreviewLayout(Context aContext, IAttributeSet vAttrs) : base(aContext, vAttrs)
		{
		_Init();
		}

	public BotCameraPreviewLayout(Context aContext, IAttributeSet vAttrs, int nDefStyle) : base(aContext, vAttrs, nDefStyle)
		{
		_Init();
		}

	#endregion

	#region Properties

	public int PreviewWidth
		{
		get { return(m_nPreviewWidth); }
		set { if (value != m_nPreviewWidth) { m_nPreviewWidth = value; RequestLayout(); } }
		}

	public int PreviewHeight
		{
		get { return(m_nPreviewHeight); }
		set { if (value != m_nPreviewHeight) { m_nPreviewHeight = value; RequestLayout(); } }
		}

	public bool PreviewLandscape
		{
		get { return(m_fLandscape); }
		set { if (value != m_fLandscape) { m_fLandscape = value; RequestLayout(); } }
		}
	#endregion

	#region Overrides

	/// <summary>
	/// Replaces FrameLayout's own child placement entirely; when either preview dimension is zero,
	/// no child is laid out.
	/// </summary>
	protected override void OnLayout(bool fChanged, int nLeft, int nTop, int nRight, int nBottom)
		{
		if ((m_nPreviewWidth == 0) || (m_nPreviewHeight == 0))
			{
			return;
			}

		int nW = nRight - nLeft;
		int nH = nBottom - nTop;

		// With the landscape flag off, the preview's width and height swap, so the preview is
		// fitted as portrait.
		int nPreviewW = m_fLandscape ? m_nPreviewWidth : m_nPreviewHeight;
		int nPreviewH = m_fLandscape ? m_nPreviewHeight : m_nPreviewWidth;

		// scale vertically to fit width, maintaining aspect ratio
		int nScaledH = (nPreviewH * nW) / nPreviewW;

		// scale horizontally to fit height, maintaining aspect ratio
		int nScaledW = (nPreviewW * nH) / nPreviewH;

		// emulate CENTER_INSIDE but with margins:
		int nL, nT, nR, nB;
		// Example: a 1080×1920 frame with a 1440×1080 preview and the flag off fits 1080 wide by
		// 1440 high, since 1440 × 1080 / 1080 = 1440 ≤ 1920, and is placed (1920 − 1440) / 2 = 240
		// px down.
		if (nScaledH <= nH)
			{
			// maximize horizontally
			nL = nLeft;
			nT = nTop + ((nH - nScaledH) / 2);
			nR = nRight;
			nB = nT + nScaledH;
			}
		else
			{
			// maximize vertically
			nL = nLeft + ((nW - nScaledW) / 2);
			nT = nTop;
			nR = nL + nScaledW;
			nB = nBottom;
			}

		int nCount = ChildCount;
		for (int i=0; i<nCount; i++)
			{
			View v = GetChildAt(i);
			if (v.Visibility != ViewStates.Gone)
				{
				// Each visible child gets the fitted rectangle inset by its margins; gone children
				// are skipped.
				if (v.LayoutParameters is LayoutParams lp)
					{
					v.Layout(nL + lp.LeftMargin, nT + lp.TopMargin, nR - lp.RightMargin, nB - lp.BottomMargin);
					}
				else
					{
					v.Layout(nL, nT, nR, nB);
					}
				}
			}
		}

	#endregion

	#region Implementation

	void _Init()
		{
		// Defaults until the activity reports the real preview size.
		m_nPreviewWidth = 1920;
		m_nPreviewHeight = 1080;

		m_fLandscape = false;
		}

	#endregion

	#region Data

	int					m_nPreviewWidth;
	int					m_nPreviewHeight;
	bool				m_fLandscape;

	#endregion
	}
}
