/*
 * Resolves, once in the constructor, the colors, corner radius and border thickness for a message
 * box of a given style from the current theme's attributes, then exposes them read-only. Branding
 * takes its own back and text pair and falls back as a pair to the general branding colors. Every
 * other style maps to icon, back and text attributes. There, a zero text color falls back to the
 * icon color, and a zero back color becomes a faint tint of the text color.
 * CreateBackgroundDrawable turns the stored values into a GradientDrawable.
 */
using System;

using Android.Content;
using Android.Graphics;
using Color = Android.Graphics.Color;
using Android.Graphics.Drawables;

using Galvira.AppBase;
using AppThemeMessageStyle = Galvira.AppBase.AppThemeMessageStyle;

namespace Galvira.BotUtil
{
	public class BotMessageTheme
	{
		int m_nCornerRadius;
		int m_nBorderThickness;
		Color m_tIconColor;
		Color m_tBackColor;
		Color m_tTextColor;

		public BotMessageTheme( Context aContext, AppThemeMessageStyle nStyle )
		{
			// Values at or below half a pixel leave the field at 0, meaning no rounding. Larger
			// values round to whole pixels, so 3.6 becomes 4.
			float fCornerRadius = BotTheme.GetDimension( aContext, Resource.Attribute.shinyMessageCornerRadius );
			if( fCornerRadius > 0.5f )
				m_nCornerRadius = (int) Math.Round( (double) fCornerRadius );

			float fThickness = BotTheme.GetDimension( aContext, Resource.Attribute.shinyMessageBorderThickness );
			if( fThickness > 0.5f )
				m_nBorderThickness = (int) Math.Round( (double) fThickness );

			if( nStyle == AppThemeMessageStyle.Branding )
			{
                m_tBackColor = BotTheme.GetColor(aContext, Resource.Attribute.shinyMessageBrandingBackColor, false);
                m_tTextColor = BotTheme.GetColor(aContext, Resource.Attribute.shinyMessageBrandingTextColor, false);

                // If either branding message color is zero, both are replaced together, so back
                // and text always come from the same pair.
                if (m_tBackColor == 0 || m_tTextColor == 0)
                {
                    m_tBackColor = BotTheme.GetColor(aContext, Resource.Attribute.shinyColorBranding, false);
                    m_tTextColor = BotTheme.GetColor(aContext, Resource.Attribute.shinyColorBrandingText, false);
                }

                // The icon follows the text color, and the early return skips the zero-color
                // fallbacks further down.
                m_tIconColor = m_tTextColor;
                return;
			}

			int nIconAttributeID, nBackAttributeID, nTextAttributeID;
			switch( nStyle )
			{
			// Unknown styles share the Normal attributes.
			default:
			case AppThemeMessageStyle.Normal:
				nIconAttributeID = Resource.Attribute.shinyColorTextPrimary;
				nBackAttributeID = Resource.Attribute.shinyColorBackgroundPanel;
				nTextAttributeID = Resource.Attribute.shinyColorTextPrimary;
				break;

			case AppThemeMessageStyle.Information:
				nIconAttributeID = Resource.Attribute.shinyColorIconInfo;
				nBackAttributeID = Resource.Attribute.shinyMessageInfoBackColor;
				nTextAttributeID = Resource.Attribute.shinyMessageInfoTextColor;
				break;

			case AppThemeMessageStyle.Warning:
				nIconAttributeID = Resource.Attribute.shinyColorIconWarn;
				nBackAttributeID = Resource.Attribute.shinyMessageWarnBackColor;
				nTextAttributeID = Resource.Attribute.shinyMessageWarnTextColor;
				break;

			case AppThemeMessageStyle.Success:
				nIconAttributeID = Resource.Attribute.shinyColorIconSuccess;
				nBackAttributeID = Resource.Attribute.shinyMessageSuccessBackColor;
				nTextAttributeID = Resource.Attribute.shinyMessageSuccessTextColor;
				break;

			case AppThemeMessageStyle.Error:
				nIconAttributeID = Resource.Attribute.shinyColorIconError;
				nBackAttributeID = Resource.Attribute.shinyMessageErrorBackColor;
				nTextAttributeID = Resource.Attribute.shinyMessageErrorTextColor;
				break;
			}

			m_tIconColor = BotTheme.GetColor( aContext, nIconAttributeID, false );
			m_tBackColor = BotTheme.GetColor( aContext, nBackAttributeID, false );
			m_tTextColor = BotTheme.GetColor( aContext, nTextAttributeID, false );

			if( m_tTextColor == 0 )
				m_tTextColor = m_tIconColor;

			// Keeps the text color's RGB with alpha 34 out of 255 as a light tint. For example,
			// text (200,0,0) gives a back color of (200,0,0,34).
			if( m_tBackColor == 0 )
				m_tBackColor = new Color( m_tTextColor.R, m_tTextColor.G, m_tTextColor.B, 34 );
		}

		public int CornerRadius
		{
			get{ return m_nCornerRadius; }
		}

		public int BorderThickness
		{
			get{ return m_nBorderThickness; }
		}

		public Color IconColor
		{
			get{ return m_tIconColor; }
		}

		public Color BackColor
		{
			get{ return m_tBackColor; }
		}

		public Color TextColor
		{
			get{ return m_tTextColor; }
		}

		public Drawable CreateBackgroundDrawable()
		{
			GradientDrawable aDrawable = new GradientDrawable();

			// A zero radius or thickness leaves square corners or no border. The border is drawn
			// in the text color.
			if( m_nCornerRadius > 0 )
				aDrawable.SetCornerRadius( m_nCornerRadius );

			if( m_nBorderThickness > 0 )
				aDrawable.SetStroke( m_nBorderThickness, m_tTextColor );

			aDrawable.SetColor(m_tBackColor);
			return aDrawable;
		}
	}
}
