/*
 * Shows text on a rounded, bordered badge background. Colours come from the theme, then from
 * layout attributes, then from the two properties. Each change rebuilds a GradientDrawable and
 * swaps it in as the view background. Padding, text colour and a 10sp text size are applied once,
 * at construction.
 */
using System;

using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Widget;

namespace Galvira.BotUtil
{
/// <summary>
/// Android TextView subclass with custom background drawable
/// </summary>

public class BotBadgeTextView : TextView
	{
	#region Construction

	/// <summary>
	/// With no context, _Init does nothing, so this path gets no badge background, padding or text
	/// styling.
	/// </summary>
	public BotBadgeTextView(IntPtr p, JniHandleOwnership h) : base(p, h)
		{
		_Init(null, null);
		}
	
	public BotBadgeTextView(Context aContext) : base(aContext)
		{
		_Init(aContext, null);
		}

	public BotBadgeTextView(Context aContext, IAttributeSet vAttrs) : base(aContext, vAttrs)
		{
		_Init(aContext, vAttrs);
		}

	public BotBadgeTextView(Context aContext, IAttributeSet vAttrs, int nDefStyle) : base(aContext, vAttrs, nDefStyle)
		{
		_Init(aContext, vAttrs);
		}


	#endregion

	#region Properties

	public Color BadgeColor
		{
		get { return(m_tBadgeColor); }
		// Only a changed colour rebuilds the background; assigning the same colour has no effect.
		set { if (value != m_tBadgeColor) { m_tBadgeColor = value; _InitBackgroundDrawable(); } }
		}

	public Color BadgeBorderColor
		{
		get { return(m_tBadgeBorderColor); }
		set { if (value != m_tBadgeBorderColor) { m_tBadgeBorderColor = value; _InitBackgroundDrawable(); } }
		}

	#endregion

	#region Implementation

	void _Init(Context aContext, IAttributeSet vAttrs)
		{
		if (aContext != null)
			{
			m_tBadgeColor = BotTheme.GetColor(aContext, Resource.Attribute.shinyColorBranding, false);
			m_tBadgeBorderColor = BotTheme.GetColor(aContext, Resource.Attribute.shinyColorBrandingText, false);

			if (vAttrs != null)
				{
				TypedArray aAttrs = aContext.ObtainStyledAttributes(vAttrs, Resource.Styleable.BotBadgeTextView);
		
				m_tBadgeColor = aAttrs.GetColor(Resource.Styleable.BotBadgeTextView_badgeColor, (int)m_tBadgeColor);
				m_tBadgeBorderColor = aAttrs.GetColor(Resource.Styleable.BotBadgeTextView_badgeBorderColor, (int)m_tBadgeBorderColor);
		
				aAttrs.Dispose();
				}

			_InitBackgroundDrawable();

			int nPX = Bot.ScaleSP(Context, 6);
			int nPY = Bot.ScaleSP(Context, 2);
			SetPadding(nPX, nPY, nPX, nPY);

			// The text colour is read from the theme again and does not follow BadgeBorderColor
			// when that property changes later.
			SetTextColor(BotTheme.GetColor(Context, Resource.Attribute.shinyColorBrandingText, false));
			SetTextSize(ComplexUnitType.Sp, 10);
			}
		}

	void _InitBackgroundDrawable()
		{
		// The new drawable is installed before the old one is disposed, so the view never holds a
		// disposed background.
		Drawable aDrawable = _CreateBackgroundDrawable(Context);
		base.Background = aDrawable;
		if (m_aBackgroundDrawable != null)
			{
			m_aBackgroundDrawable.Dispose();
			m_aBackgroundDrawable = null;
			}

		m_aBackgroundDrawable = aDrawable;
		Invalidate();
		}

	Drawable _CreateBackgroundDrawable(Context aContext)
		{
		GradientDrawable aDrawable = new GradientDrawable();
		aDrawable.SetShape(ShapeType.Rectangle);
		// The 8dp corner radius and the 1dp stroke are scaled for the context's density; fill and
		// border take the current field values.
		aDrawable.SetCornerRadius(Bot.ScaleDP(aContext, 8));
		aDrawable.SetColor(m_tBadgeColor);

		aDrawable.SetStroke(Bot.ScaleDP(aContext, 1), m_tBadgeBorderColor);

		return(aDrawable);
		}

	#endregion

	#region Data

	Color							m_tBadgeColor;
	Color							m_tBadgeBorderColor;
	Drawable						m_aBackgroundDrawable;
	#endregion
	}
}
