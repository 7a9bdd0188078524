/*
 * Draws a round-masked or centred avatar in a native Android view. Callers set the image, colours
 * and placeholder text or icon through properties. Every setter that changes a value drops the
 * cached masked bitmap and invalidates the view, so the next OnDraw rebuilds the bitmap lazily
 * through _GetMaskedAvatarBitmap. In the masked style a circle of AvatarColor is filled, and then
 * the image is clipped into it; with no image, a placeholder icon or else placeholder text is
 * centred on it. In the centred style only the image is drawn, at its own pixel size, with no
 * circle or placeholder.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Java.Util;

namespace Galvira.BotUtil
{
/// <summary>
/// Native Android view showing an avatar image or a placeholder
/// </summary>

public class BotAvatarView : View
	{
	#region Types

	/// <summary>
	/// Only two drawing modes exist and the other members alias them, so a switch on the value only
	/// ever sees MaskCircular or CenterImage.
	/// </summary>
	public enum Style
		{
		MaskCircular,
		CenterImage,

		// The names the payee forms and lists use: the masked shapes are drawn as a circle, the
		// own account's icon centred.
		Circle = MaskCircular,
		RoundRect = MaskCircular,
		Normal = MaskCircular,
		Personal = CenterImage,
		}

	#endregion

	#region Construction

	/// <summary>
	/// Used when the runtime wraps an existing Java object; with no context, _Init leaves the
	/// colours and placeholder text at their defaults.
	/// </summary>
	public BotAvatarView(IntPtr p, JniHandleOwnership h) : base(p, h)
		{
		_Init(null, null);
		}
	
	public BotAvatarView(Context aContext) : base(aContext)
		{
		_Init(aContext, null);
		}

	public BotAvatarView(Context aContext, IAttributeSet vAttrs) : base(aContext, vAttrs)
		{
		_Init(aContext, vAttrs);
		}

	public BotAvatarView(Context aContext, IAttributeSet vAttrs, int nDefStyle) : base(aContext, vAttrs, nDefStyle)
		{
		_Init(aContext, vAttrs);
		}

	/// <summary>
	/// Only the masked bitmap this view built is disposed; the caller-supplied avatar bitmap is
	/// just dereferenced and stays the caller's to dispose.
	/// </summary>
	protected override void Dispose(bool fDisposing)
		{
		_DisposeMaskedAvatarBitmap();
		m_aAvatarBitmap = null;
		m_sAvatarPlaceholderText = null;

		base.Dispose(fDisposing);
		}

	#endregion

	#region Properties

	public Style AvatarStyle
		{
		get { return(m_nAvatarStyle); }
		// As in the setters below, a changed value discards the cached masked bitmap so the next
		// draw rebuilds it from the new input; an equal value does nothing, not even a redraw.
		set { if (value != m_nAvatarStyle) { m_nAvatarStyle = value; _DisposeMaskedAvatarBitmap(); Invalidate(); } }
		}

	public Bitmap AvatarBitmap
		{
		get { return(m_aAvatarBitmap); }
		// Comparison is by reference, so changing the pixels of the same Bitmap and assigning it
		// again does not rebuild the masked copy.
		set { if (value != m_aAvatarBitmap) { m_aAvatarBitmap = value; _DisposeMaskedAvatarBitmap(); Invalidate(); } }
		}

	public Color AvatarColor
		{
		get { return(m_tAvatarColor); }
		set { if (value != m_tAvatarColor) { m_tAvatarColor = value; _DisposeMaskedAvatarBitmap(); Invalidate(); } }
		}

	public string AvatarPlaceholderText
		{
		get { return(m_sAvatarPlaceholderText); }
		set { if (value != m_sAvatarPlaceholderText) { m_sAvatarPlaceholderText = value; _DisposeMaskedAvatarBitmap(); Invalidate(); } }
		}

	public Color AvatarPlaceholderColor
		{
		get { return(m_tAvatarPlaceholderColor); }
		set { if (value != m_tAvatarPlaceholderColor) { m_tAvatarPlaceholderColor = value; _DisposeMaskedAvatarBitmap(); Invalidate(); } }
		}

	public Drawable AvatarPlaceholderIcon
		{
		get { return(m_aAvatarPlaceholderIcon); }
		set { if (value != m_aAvatarPlaceholderIcon) { m_aAvatarPlaceholderIcon = value; _DisposeMaskedAvatarBitmap(); Invalidate(); } }
		}

	#endregion

	#region Overrides

	protected override void OnDraw(Canvas aCanvas)
		{
		base.OnDraw(aCanvas);

		int nSX = PaddingLeft;
		int nSY = PaddingTop;
		// Content area inside the padding; the masked bitmap is scaled to fill exactly this
		// rectangle, so an area whose aspect differs from the bitmap's scales it unevenly.
		int nW = Width - PaddingLeft - PaddingRight;
		int nH = Height - PaddingTop - PaddingBottom;

		// One paint with anti-aliasing and bitmap filtering serves both branches and is disposed
		// after the switch.
		Paint aBitmapPaint = new Paint(PaintFlags.AntiAlias | PaintFlags.FilterBitmap);

		switch (m_nAvatarStyle)
			{
			case Style.MaskCircular:
				// Built on the first draw after any property change and reused until the next
				// change.
				Bitmap aBitmap = _GetMaskedAvatarBitmap();

				if (aBitmap != null)
					{
					aCanvas.DrawBitmap(aBitmap, new Rect(0, 0, aBitmap.Width, aBitmap.Height), new Rect(nSX, nSY, nSX + nW, nSY + nH), aBitmapPaint);
					}

				break;
			case Style.CenterImage:
				if (m_aAvatarBitmap != null)
					{
					int nW2 = m_aAvatarBitmap.Width;
					int nH2 = m_aAvatarBitmap.Height;

					// Centres the image at its natural size; a bitmap larger than the area gets a
					// negative offset and overflows it, e.g. an area 100 wide and a bitmap 140
					// wide give x = PaddingLeft − 20.
					int nX2 = (nSX + (nW - nW2) / 2);
					int nY2 = (nSY + (nH - nH2) / 2);

					aCanvas.DrawBitmap(m_aAvatarBitmap, new Rect(0, 0, nW2, nH2), new Rect(nX2, nY2, nX2 + nW2, nY2 + nH2), aBitmapPaint);
					}

				break;
			}

		aBitmapPaint.Dispose();
		}

	#endregion

	#region Implementation

	/// <summary>
	/// Theme colours are read first and serve as fallbacks for the layout attributes, so an
	/// attribute left out of the XML keeps the theme value; placeholder text comes only from the
	/// XML and is null when absent.
	/// </summary>
	void _Init(Context aContext, IAttributeSet vAttrs)
		{
		if (aContext != null)
			{
			m_tAvatarColor = BotTheme.GetColor(aContext, Bot.AttrColorPrimary, false);
			m_tAvatarPlaceholderColor = BotTheme.GetColor(aContext, Bot.AttrColorControlNormal, false);

			if (vAttrs != null)
				{
				TypedArray aAttrs = aContext.ObtainStyledAttributes(vAttrs, Resource.Styleable.BotAvatarView);
		
				m_tAvatarColor = aAttrs.GetColor(Resource.Styleable.BotAvatarView_avatarColor, (int)m_tAvatarColor);
				m_sAvatarPlaceholderText = aAttrs.GetString(Resource.Styleable.BotAvatarView_avatarPlaceholderText);
				m_tAvatarPlaceholderColor = aAttrs.GetColor(Resource.Styleable.BotAvatarView_avatarPlaceholderColor, (int)m_tAvatarPlaceholderColor);
		
				aAttrs.Dispose();
				}
			}
		}

	Bitmap _GetMaskedAvatarBitmap()
		{
		if (m_aMaskedAvatarBitmap == null)
			{
			m_aMaskedAvatarBitmap = _CreateMaskedAvatarBitmap();
			}

		return(m_aMaskedAvatarBitmap);
		}

	/// <summary>
	/// Called by every setter and by Dispose; does nothing when no masked bitmap is cached.
	/// </summary>
	void _DisposeMaskedAvatarBitmap()
		{
		if (m_aMaskedAvatarBitmap != null)
			{
			m_aMaskedAvatarBitmap.Dispose();
			m_aMaskedAvatarBitmap = null;
			}
		}

	/// <summary>
	/// Builds the masked bitmap at the avatar's own size, or 384×384 with no avatar, and fills a
	/// circle whose radius is half the shorter side. Example: a 200×100 avatar gives centre (100,
	/// 50) and radius 50, so the circle touches the top and bottom edges and the outer side strips
	/// stay transparent.
	/// </summary>
	Bitmap _CreateMaskedAvatarBitmap()
		{
		int nBmpW = (m_aAvatarBitmap != null) ? m_aAvatarBitmap.Width : 384;
		int nBmpH = (m_aAvatarBitmap != null) ? m_aAvatarBitmap.Height : 384;

		float fBmpCX = (nBmpW / 2f);
		float fBmpCY = (nBmpH / 2f);

		float fR = Math.Min(fBmpCX, fBmpCY);

		Bitmap aAspectBitmap = Bitmap.CreateBitmap(nBmpW, nBmpH, Bitmap.Config.Argb8888);
		Canvas aCanvas = new Canvas(aAspectBitmap);

		Paint aBaseColorPaint = new Paint(PaintFlags.AntiAlias | PaintFlags.FilterBitmap);
		aBaseColorPaint.Color = m_tAvatarColor;
		aCanvas.DrawCircle(fBmpCX, fBmpCY, fR, aBaseColorPaint);
		aBaseColorPaint.Dispose();

		if (m_aAvatarBitmap != null)
			{
			Paint aBitmapPaint = new Paint();
			// SrcIn keeps the avatar's pixels only where the circle is already painted, which is
			// why the circle must be drawn first; the avatar is drawn unscaled at the origin
			// because the bitmap has its size.
			aBitmapPaint.SetXfermode(new PorterDuffXfermode(PorterDuff.Mode.SrcIn));
			aCanvas.DrawBitmap(m_aAvatarBitmap, 0f, 0f, aBitmapPaint);
			aBitmapPaint.Dispose();
			}
		else if (m_aAvatarPlaceholderIcon != null)
			{
			// The image wins over the icon and the icon over the text; the icon is a square of
			// side fR centred on the circle, for 384×384 that is 192×192 at (96, 96).
			int nIconW = (int)fR;
			int nIconH = (int)fR;
			int nIconL = (int)(fBmpCX - (fR / 2));
			int nIconT = (int)(fBmpCY - (fR / 2));
			
			m_aAvatarPlaceholderIcon.SetBounds(nIconL, nIconT, nIconL + nIconW, nIconT + nIconH);
			m_aAvatarPlaceholderIcon.Draw(aCanvas);
			}
		else if (!string.IsNullOrEmpty(m_sAvatarPlaceholderText))
			{
			Paint aTextPaint = new Paint(PaintFlags.AntiAlias | PaintFlags.FilterBitmap);
			aTextPaint.Color = m_tAvatarPlaceholderColor;
			// Text height equals the radius, and subtracting the measured bounds' centre from the
			// circle centre puts the glyphs' visual centre, not the baseline, at the middle.
			aTextPaint.TextSize = fR;
			Rect aTextBounds = new Android.Graphics.Rect();
			aTextPaint.GetTextBounds(m_sAvatarPlaceholderText, 0, m_sAvatarPlaceholderText.Length, aTextBounds);
			aCanvas.DrawText(m_sAvatarPlaceholderText, (fBmpCX - aTextBounds.ExactCenterX()), (fBmpCY - aTextBounds.ExactCenterY()), aTextPaint);
			aTextPaint.Dispose();
			}

		// The canvas is released, but the bitmap it drew into is returned and becomes the cache
		// this view owns.
		aCanvas.Dispose();

		return(aAspectBitmap);
		}

	#endregion

	#region Data

	Style		m_nAvatarStyle;
	Bitmap		m_aAvatarBitmap;
	Color		m_tAvatarColor;
	string		m_sAvatarPlaceholderText;
	Color		m_tAvatarPlaceholderColor;
	Drawable	m_aAvatarPlaceholderIcon;
	/// <summary>
	/// Built lazily from the fields above and owned by this view; null means it must be rebuilt
	/// before drawing.
	/// </summary>
	Bitmap		m_aMaskedAvatarBitmap;

	#endregion
	}
}
