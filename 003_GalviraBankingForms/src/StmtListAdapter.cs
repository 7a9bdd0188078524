/*
 * Lists account statement entries on top of the shared payment list adapter, adding a category
 * icon, a flag icon and a third text line to each row. Category icons and their tint come from an
 * optional CategoryIconSource. Without one, rows get no category drawable and keep the base icon
 * styling. The flag icon and third line are filled only when the row layout contains them.
 */
namespace Galvira.BankingForms {
//----------------------------------------------------------------------------

using System;

using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.FinTS;

//----------------------------------------------------------------------------

public class StmtListAdapter : PaymtListAdapter {

	//------------------------------------------------------------------------

	public StmtListAdapter(IModelObjectView aModelView, CategoryIconSource aCategoryIconSource, int nItemResID, bool fWithStatusItem, bool fIconClickable) :
		base(aModelView, nItemResID, fWithStatusItem, fIconClickable)
	{
		m_aCategoryIconSource = aCategoryIconSource;
	}

	//------------------------------------------------------------------------

	protected override void	UpdateIconDrawable(AppCompatImageView aIconView, Paymt aPaymt)
	{
		// The base styling runs first so the tint and background set below override it. They apply
		// only for the Shiny OEM and only when an icon source was given.
		base.UpdateIconDrawable(aIconView, aPaymt);

		if (ModelOEM.Shiny && m_aCategoryIconSource != null) {
			Color aColor = m_aCategoryIconSource.GetTintColor(aPaymt.AutoCategoryIconColor);
			ColorStateList aTintList = ColorStateList.ValueOf(aColor);
			// The background reuses the tint's RGB at a tenth of its alpha, rounded. An opaque
			// tint (alpha 255) gives 255 * 0.1 = 25.5, which rounds to 26.
			Color aBackColor = new Color(aColor.R, aColor.G, aColor.B, (byte)Math.Round(aColor.A * 0.1));
			ImageViewCompat.SetImageTintList(aIconView, aTintList);
			aIconView.SetBackgroundColor(aBackColor);
		}
	}

	//------------------------------------------------------------------------

	protected override Drawable GetItemDrawable(Context aContext, Paymt aPaymt)
	{
		Drawable aDrawable = null;

		// Returns null when no icon source was given. Otherwise the icon is looked up by the
		// entry's automatic category icon name.
		if (m_aCategoryIconSource != null) {
			String sIconName = aPaymt.AutoCategoryIconName;
			aDrawable = m_aCategoryIconSource.GetIcon(sIconName);
		}

		return aDrawable;
	}

	//------------------------------------------------------------------------

	protected override View GetPaymtView(int nPosition, Paymt aPaymt, View aView, ViewGroup aParentView)
	{
		View aRetView = base.GetPaymtView(nPosition, aPaymt, aView, aParentView);

		// Every payment shown by this adapter must be an AcctStmtEntry, or this cast throws.
		AcctStmtEntry aEntry = (AcctStmtEntry)aPaymt;

		// The flag icon and tertiary text are optional in the row layout, so each is filled only
		// when the inflated layout contains it.
		ImageView aFlagIcon = aRetView.FindViewById<ImageView>(Resource.Id.viewacct_flagicon);
		if (aFlagIcon != null) {
			aFlagIcon.SetImageDrawable(GetFlagDrawable(aParentView.Context, aEntry.Flag));
		}

		TextView aTertiaryText = aRetView.FindViewById<TextView>(Resource.Id.viewacct_tertiarytext);
		if (aTertiaryText != null) {
			aTertiaryText.Text = aEntry.ListTertiaryText;
			// Ghost entries use the ghost variant of the secondary text color, other entries the
			// normal secondary color.
			aTertiaryText.SetTextColor(aPaymt.IsGhost ? ColorListSecondaryGhost : ColorListSecondaryFore);
		}

		return aRetView;
	}

	//------------------------------------------------------------------------

	private CategoryIconSource	m_aCategoryIconSource;

	//------------------------------------------------------------------------

}

//----------------------------------------------------------------------------

}
