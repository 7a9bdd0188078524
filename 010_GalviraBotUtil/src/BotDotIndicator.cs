/*
 * Draws a horizontal row of Count small dots, such as a page indicator. Each dot is a filled
 * circle, except the dot at HomeIndex, which is drawn as a square. The dot at SelectedIndex is
 * painted in the selected color. The size reported in OnMeasure follows the dot radius, spacing
 * and count, so changing Count also requests a new layout. The other setters only invalidate the
 * view. Radius, spacing and colors come from theme defaults, then from the view's XML attributes.
 */
using System;
using Android.Content;
using Android.Content.Res;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Graphics;

namespace Galvira.BotUtil
{

public class BotDotIndicator : View
{
    private const int DEFAULT_DOTRADIUS_DP = 2;
    /// <summary>
    /// Spacing is the distance from one dot's center to the next, not the gap between dots.
    /// </summary>
    private const int DEFAULT_DOTSPACING_DP = 12;

    /// <summary>
    /// -1 means no dot is selected.
    /// </summary>
    private int m_nSelectedIndex = -1;
    private int m_nHomeIndex = -1;
    private int m_nCount;
    private int m_nDotRadius;
    private int m_nDotSpacing;
    private Color m_tDotSelectedColor;
    private Color m_tDotColor;


    public BotDotIndicator(IntPtr p, JniHandleOwnership h) : base(p, h)
    {
        _Init(null, null);
    }

    public BotDotIndicator(Context aContext) : base(aContext)
    {
        _Init(aContext, null);
    }

    public BotDotIndicator(Context aContext, IAttributeSet vAttrs) : base(aContext, vAttrs)
    {
        _Init(aContext, vAttrs);
    }

    public BotDotIndicator(Context aContext, IAttributeSet vAttrs, int nDefStyle) : base(aContext, vAttrs, nDefStyle)
    {
        _Init(aContext, vAttrs);
    }

    public int Count
    {
        get
        {
            return m_nCount;
        }
        set
        {
            int nValue = value;
            if (nValue < 0)
            {
                // A negative count throws ArgumentException, while the index setters quietly fall
                // back to -1.
                throw new ArgumentException();
            }
            if (value != m_nCount)
            {
                m_nCount = value;
                // Shrinking the count clears a selection that would fall past the end. The home
                // index is not checked here.
                if (m_nSelectedIndex >= m_nCount)
                {
                    m_nSelectedIndex = -1;
                }
                Invalidate();
                RequestLayout();
            }
        }
    }

    public int SelectedIndex
    {
        get
        {
            return m_nSelectedIndex;
        }
        set
        {
            int nValue = value;
            // Out-of-range values become -1, and the check uses the current Count. So set Count
            // before SelectedIndex or HomeIndex, or the index may be cleared.
            if (nValue < 0 || nValue >= m_nCount)
            {
                nValue = -1;
            }
            if (nValue != m_nSelectedIndex)
            {
                m_nSelectedIndex = nValue;
                Invalidate();
            }
        }
    }

    public int HomeIndex
    {
        get
        {
            return m_nHomeIndex;
        }
        set
        {
            int nValue = value;
            if (nValue < 0 || nValue >= m_nCount)
            {
                nValue = -1;
            }
            if (nValue != m_nHomeIndex)
            {
                m_nHomeIndex = nValue;
                Invalidate();
            }
        }
    }

    public Color DotColor
    {
        get
        {
            return m_tDotColor;
        }
        set
        {
            if (value != m_tDotColor)
            {
                m_tDotColor = value;
                Invalidate();
            }
        }
    }

    public Color DotSelectedColor
    {
        get
        {
            return m_tDotSelectedColor;
        }
        set
        {
            if (value != m_tDotSelectedColor)
            {
                m_tDotSelectedColor = value;
                Invalidate();
            }
        }
    }

    protected override void OnMeasure(int nWidthMeasureSpec, int nHeightMeasureSpec) //override
    {
        int nMinWidth = SuggestedMinimumWidth;
        int nMinHeight = SuggestedMinimumHeight;
        int nWidth = nMinWidth;
        int nHeight = nMinHeight;

        int nContentWidth = 0;
        int nContentHeight = 0;

        if (m_nCount > 0)
        {
            // For the first and last dots the full diameter counts, and between centers it is the
            // spacing. With a radius of 2, spacing of 12 and 5 dots, that is 4 + 4×12 = 52 in the
            // same units.
            nContentWidth = 2*m_nDotRadius + (m_nCount-1)*m_nDotSpacing;
            int nHorzWidth = PaddingLeft + nContentWidth + PaddingRight;
            nWidth = Math.Max(nMinWidth, nHorzWidth);

            nContentHeight = 2*m_nDotRadius;
            int nVertHeight = PaddingTop + nContentHeight + PaddingBottom;
            nHeight = Math.Max(nMinHeight, nVertHeight);
        }

        // ResolveSize lets an exact or at-most parent constraint override the desired size.
        int nWidthResolved = ResolveSize(nWidth, nWidthMeasureSpec);
        int nHeightResolved = ResolveSize(nHeight, nHeightMeasureSpec);
        SetMeasuredDimension(nWidthResolved, nHeightResolved);
    }

    protected override void OnDraw(Canvas aCanvas) //override
    {
        // The first dot's center sits one radius inside the left and top padding. Dots are aligned
        // to the top and not centered in a taller view.
        int nDotPX = PaddingLeft + m_nDotRadius;
        int nDotPY = PaddingTop + m_nDotRadius;

        Paint aDotPaint = new Paint();
        aDotPaint.Color = m_tDotColor;
        aDotPaint.SetStyle(Paint.Style.Fill);

        Paint aDotSelectedPaint = new Paint();
        aDotSelectedPaint.Color = m_tDotSelectedColor;
        aDotSelectedPaint.SetStyle(Paint.Style.Fill);

        for (int i=0; i < m_nCount; i++)
        {
            // When the selected and home indices match, the dot is a square in the selected color.
            Paint aPaint = (i == m_nSelectedIndex) ? aDotSelectedPaint : aDotPaint;
            if (i == m_nHomeIndex)
            {
                aCanvas.DrawRect(nDotPX-m_nDotRadius, nDotPY-m_nDotRadius, nDotPX+m_nDotRadius, nDotPY+m_nDotRadius, aPaint);
            }
            else
            {
                aCanvas.DrawCircle(nDotPX, nDotPY, m_nDotRadius, aPaint);
            }
            nDotPX += m_nDotSpacing;
        }

        // The paints are made for each draw and disposed of here, so they do not hold native
        // objects between frames.
        aDotPaint.Dispose();
        aDotSelectedPaint.Dispose();
    }

    private void _Init(Context aContext, IAttributeSet vAttrs)
    {
        // The JNI handle constructor passes a null context. Then nothing is set, leaving a radius
        // and spacing of 0 and default colors.
        if (aContext != null)
        {
            m_nDotRadius = Bot.ScaleDP(aContext, DEFAULT_DOTRADIUS_DP);
            m_nDotSpacing = Bot.ScaleDP(aContext, DEFAULT_DOTSPACING_DP);

            m_tDotColor = BotTheme.GetColor(aContext, global::Android.Resource.Attribute.TextColorSecondary, false);
            // The theme's secondary text color is the default for plain dots, and the accent color
            // is the default for the selected dot. Both are overridden by XML attributes if
            // present.
            m_tDotSelectedColor = BotTheme.GetColor(aContext, Bot.AttrColorAccent, false);

            if (vAttrs != null)
            {
                TypedArray aAttrs = aContext.ObtainStyledAttributes(vAttrs, Resource.Styleable.BotDotIndicator);

                m_nDotRadius = aAttrs.GetDimensionPixelSize(Resource.Styleable.BotDotIndicator_dotRadius, m_nDotRadius);
                m_nDotSpacing = aAttrs.GetDimensionPixelSize(Resource.Styleable.BotDotIndicator_dotSpacing, m_nDotSpacing);
                m_tDotColor = aAttrs.GetColor(Resource.Styleable.BotDotIndicator_dotColor, (int)m_tDotColor);
                m_tDotSelectedColor = aAttrs.GetColor(Resource.Styleable.BotDotIndicator_dotSelectedColor, (int)m_tDotSelectedColor);
                // The home index from XML is stored as given, without the range check the property
                // applies.
                m_nHomeIndex = aAttrs.GetInteger(Resource.Styleable.BotDotIndicator_dotHomeIndex, -1);

                aAttrs.Dispose();
            }
        }
    }
}

}
