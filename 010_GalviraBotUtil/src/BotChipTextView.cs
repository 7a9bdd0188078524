/*
 * Draws a rounded, pill-shaped text label that can have an optional icon on the left and an
 * optional close icon on the right. Setting any property rebuilds only what it affects. Icons and
 * their tints rebuild the compound drawables, and the two icons also recompute the side padding.
 * Stroke and fill settings rebuild the background shape. A touch-down near the right edge raises
 * CloseIconClick instead of ordinary TextView handling, but only while a close icon is set.
 */
using System;
using Android.Content;
using Android.Runtime;
using Android.Content.Res;
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Views;
using Android.Util;
using Android.Widget;

namespace Galvira.BotUtil
{

public class BotChipTextView : TextView
{
    private const int  DEFAULT_HEIGHT_DP = 32;
    /// <summary>
    /// The corner radius is half the height, so a 32 dp chip gets 16 dp corners and fully rounded
    /// ends.
    /// </summary>
    private const int  DEFAULT_RADIUS_DP = DEFAULT_HEIGHT_DP/2;
    private const int  DEFAULT_IPADDING_DP = 8;
    private const int  DEFAULT_HPADDING_DP = 36; // padding when there is no icon and closeIcon

    // dimensions in DPs based on material design spec
    // (dimensions in SPs have different behavior when font scale != 1)

    private Drawable m_aChipIcon;
    /// <summary>
    /// Color.Transparent here means no tint, so the icon is drawn with its own colors.
    /// </summary>
    private Color m_tChipIconTint;
    private Drawable m_aCloseIcon;
    private Color m_tCloseIconTint;
    private ColorStateList m_aChipStrokeColor;
    /// <summary>
    /// This value is in dp. It is scaled to pixels when the stroke is built, and 0 means no stroke
    /// is drawn.
    /// </summary>
    private int m_nChipStrokeWidth;
    private ColorStateList m_aChipBackgroundColor;


    public event EventHandler CloseIconClick;


    public BotChipTextView(IntPtr p, JniHandleOwnership h) : base(p, h)
    {
        _Init();
    }

    public BotChipTextView(Context aContext) : base(aContext)
    {
        _Init();
    }
    public BotChipTextView(Context aContext, IAttributeSet vAttrs) : base(aContext, vAttrs)
    {
        _Init();
    }
    public BotChipTextView(Context aContext, IAttributeSet vAttrs, int nDefStyle) : base(aContext, vAttrs, nDefStyle)
    {
        _Init();
    }

    public Drawable ChipIcon
    {
        get
        {
            return m_aChipIcon;
        }
        set
        {
            // Changing the icon alters the left padding as well as the drawables, so both are
            // refreshed. The tint setters only refresh the drawables.
            if (value != m_aChipIcon)
            {
                m_aChipIcon = value;
                _UpdateCompoundDrawables();
                _UpdatePadding();
            }
        }
    }

    public Color ChipIconTint
    {
        get
        {
            return m_tChipIconTint;
        }
        set
        {
            Color tValue = value;
            if (tValue != m_tChipIconTint)
            {
                m_tChipIconTint = value;
                _UpdateCompoundDrawables();
            }
        }
    }

    public Drawable CloseIcon
    {
        get
        {
            return m_aCloseIcon;
        }
        set
        {
            if (value != m_aCloseIcon)
            {
                m_aCloseIcon = value;
                _UpdateCompoundDrawables();
                _UpdatePadding();
            }
        }
    }

    public Color CloseIconTint
    {
        get
        {
            return m_tCloseIconTint;
        }
        set
        {
            Color tValue = value;
            if (tValue != m_tCloseIconTint)
            {
                m_tCloseIconTint = value;
                _UpdateCompoundDrawables();
            }
        }
    }

    public ColorStateList ChipStrokeColor
    {
        get
        {
            return m_aChipStrokeColor;
        }
        set
        {
            if (value != m_aChipStrokeColor)
            {
                m_aChipStrokeColor = value;
                _UpdateBackgroundDrawable();
            }
        }
    }

    public int ChipStrokeWidth
    {
        get
        {
            return m_nChipStrokeWidth;
        }
        set
        {
            if (value != m_nChipStrokeWidth)
            {
                m_nChipStrokeWidth = value;
                _UpdateBackgroundDrawable();
            }
        }
    }

    public ColorStateList ChipBackgroundColor
    {
        get
        {
            return m_aChipBackgroundColor;
        }
        set
        {
            if (value != m_aChipBackgroundColor)
            {
                m_aChipBackgroundColor = value;
                _UpdateBackgroundDrawable();
            }
        }
    }

    public override bool OnTouchEvent(MotionEvent e)
    {
        double nClosePX = e.GetX();
        int nWidth = Width;
        // The close hit zone is the rightmost 56 dp of the view, whatever the icon's actual size.
        // With a 300 px wide view and 112 px for the zone, touches at x of 188 or more count.
        int nCloseIconWidth = Bot.ScaleDP(Context, 56);
        // Only the Down action in that zone raises the event and consumes it. Every other touch
        // goes to the normal TextView handling.
        if ((m_aCloseIcon != null) && (nClosePX >= nWidth-nCloseIconWidth) && (e.Action == MotionEventActions.Down))
        {
            OnCloseIconClick(EventArgs.Empty);
            return true;
        }
        else
        {
            return base.OnTouchEvent(e);
        }
    }

    protected virtual void OnCloseIconClick(EventArgs e)
    {
        if (CloseIconClick != null)
        {
            CloseIconClick(this, e);
        }
    }

    private void _Init()
    {
        m_tChipIconTint = Color.Transparent;
        m_aChipStrokeColor = null;
        m_nChipStrokeWidth = 0;
        // The default fill is a single translucent gray used for every state. The tints start as
        // Transparent, meaning untinted.
        m_aChipBackgroundColor = ColorStateList.ValueOf(new Color(51, 51, 51, DEFAULT_HEIGHT_DP));
        m_tCloseIconTint = Color.Transparent;
        _UpdateBackgroundDrawable();

        // This sets the 8 dp gap between the text and each icon.
        CompoundDrawablePadding = Bot.ScaleDP(Context, DEFAULT_IPADDING_DP);
        _UpdatePadding();

        Gravity = GravityFlags.Left | GravityFlags.CenterVertical;

        SetTextColor(BotTheme.GetColor(Context, Resource.Attribute.shinyColorTextPrimary, false));
        SetTextSize(global::Android.Util.ComplexUnitType.Sp, 14.0f);
    }

    private void _UpdateCompoundDrawables()
    {
        Drawable aChipIconDrawable = null;
        Drawable aCloseIconDrawable = null;

        if (m_aChipIcon != null)
        {
            aChipIconDrawable = m_aChipIcon;
            // The drawable is wrapped and mutated before tinting, so the tint goes on a private
            // copy of its state and not on other users of the same drawable.
            if (m_tChipIconTint != Color.Transparent)
            {
                aChipIconDrawable = AndroidX.Core.Graphics.Drawable.DrawableCompat.Wrap(aChipIconDrawable);
                aChipIconDrawable = aChipIconDrawable.Mutate();
                AndroidX.Core.Graphics.Drawable.DrawableCompat.SetTint(aChipIconDrawable, (int)m_tChipIconTint);
            }
        }
        if (m_aCloseIcon != null)
        {
            aCloseIconDrawable = m_aCloseIcon;
            if (m_tCloseIconTint != Color.Transparent)
            {
                aCloseIconDrawable = AndroidX.Core.Graphics.Drawable.DrawableCompat.Wrap(m_aCloseIcon);
                aCloseIconDrawable = aCloseIconDrawable.Mutate();
                AndroidX.Core.Graphics.Drawable.DrawableCompat.SetTint(aCloseIconDrawable, (int)m_tCloseIconTint);
            }
        }
        // The chip icon goes on the left and the close icon on the right, each at its intrinsic
        // size. A null leaves that side empty.
        SetCompoundDrawablesWithIntrinsicBounds(aChipIconDrawable, null, aCloseIconDrawable, null);
    }

    private void _UpdatePadding()
    {
        // Each side starts at ScaleDP(36) and loses ScaleDP(32) when an icon occupies it. This
        // leaves a small gap before the icon, while a side without an icon keeps the full text
        // inset.
        int nPaddingPx = Bot.ScaleDP(Context, DEFAULT_HPADDING_DP);
        int nClosePaddingPx = nPaddingPx;
        if (m_aChipIcon != null)
        {
            nPaddingPx -= Bot.ScaleDP(Context, DEFAULT_HEIGHT_DP);
        }
        if (m_aCloseIcon != null)
        {
            nClosePaddingPx -= Bot.ScaleDP(Context, DEFAULT_HEIGHT_DP);
        }
        SetPadding(nPaddingPx, 0, nClosePaddingPx, 0);
    }

    private void _UpdateBackgroundDrawable()
    {
        Drawable aDrawable = _CreateBackgroundDrawable();
        Background = aDrawable;
    }
    private Drawable _CreateBackgroundDrawable()
    {
        var aDrawable = new GradientDrawable();
        aDrawable.SetShape(ShapeType.Rectangle);
        // A fresh GradientDrawable is built on every change instead of editing the current one, so
        // it always matches all three stroke and fill fields.
        aDrawable.SetCornerRadius(Bot.ScaleDP(Context, DEFAULT_RADIUS_DP));
        aDrawable.SetColor(m_aChipBackgroundColor);
        // The stroke needs both a positive width and a color. If either is missing, the chip is a
        // plain filled shape.
        if (m_nChipStrokeWidth > 0 && m_aChipStrokeColor != null)
        {
            aDrawable.SetStroke(Bot.ScaleDP(Context, m_nChipStrokeWidth), m_aChipStrokeColor);
        }
        return aDrawable;
    }
}

}
