/*
 * Feeds a list of account assets to an Android list view, optionally preceded by one status row
 * showing the model view's status label and value. Callers pass the current assets to SetItems,
 * which replaces the array and triggers a redraw. The list then asks Count, GetItemViewType and
 * GetView for each position. Positions map to array indices by subtracting one when the status row
 * is enabled. Item ids are the assets' OIDs, so the list can track rows across refreshes.
 */
namespace Galvira.BankingForms {
//----------------------------------------------------------------------------

using System;

using Android.Graphics;
using Android.Text.Util;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;

using Galvira.BotUtil;
using Galvira.FinModel;

//----------------------------------------------------------------------------

public sealed class ViewAcctAssetsListAdapter : BaseAdapter {

	//------------------------------------------------------------------------

	private const int ITEMVIEWTYPE_ASSET = 0;
	/// <summary>
	/// Two view types give Android two separate recycling pools, so a status row view is never
	/// handed back for an asset row.
	/// </summary>
	private const int ITEMVIEWTYPE_STATUS = 1;
	private const int ITEMVIEWTYPE__COUNT = 2;

	//------------------------------------------------------------------------

	public ViewAcctAssetsListAdapter(AcctAssetsView aModelView, ViewAcctAssetsListAdapterFlags nFlags)
	{
		m_aModelView = aModelView;
		// Starts empty so Count and GetAssetAt work before the first SetItems call.
		m_vAssets = new AcctAsset[0];
		m_nFlags = nFlags;
	}

	//------------------------------------------------------------------------

	public void SetItems(AcctAsset[] vAssets)
	{
		// A null array is treated as an empty list.
		m_vAssets = vAssets ?? new AcctAsset[0];
		NotifyDataSetChanged();
	}

	//------------------------------------------------------------------------

	public override int Count {
		get {
			int nRetCount = m_vAssets.Length;
			// The status row is added only when there is at least one asset, so an empty asset
			// list shows nothing at all rather than a lone status row.
			if (nRetCount > 0 && (m_nFlags & ViewAcctAssetsListAdapterFlags.WithStatusItem) != 0) {
				nRetCount++;
			}
			return nRetCount;
		}
	}

	//------------------------------------------------------------------------

	public override Java.Lang.Object GetItem(int nPosition)
	{
		// The item object is just the row's id boxed as a Java Long, so the status row yields
		// InvalidItemId.
		return new Java.Lang.Long(GetItemId(nPosition));
	}

	//------------------------------------------------------------------------

	public override long GetItemId(int nPosition)
	{
		AcctAsset aAsset = GetAssetAt(nPosition);
		// Positions with no asset, such as the status row or an out-of-range index, report
		// InvalidItemId.
		return aAsset != null ? aAsset.OID : global::Android.Widget.AdapterView.InvalidItemId;
	}

	//------------------------------------------------------------------------

	public override bool HasStableIds {
		get {
			return true;
		}
	}

	//------------------------------------------------------------------------

	public override int GetItemViewType(int nPosition)
	{
		if ((m_nFlags & ViewAcctAssetsListAdapterFlags.WithStatusItem) != 0) {
			if (nPosition == 0) {
				return ITEMVIEWTYPE_STATUS;
			}
			nPosition--;
		}

		return ITEMVIEWTYPE_ASSET;
	}

	//------------------------------------------------------------------------

	public override int ViewTypeCount {
		get {
			return ITEMVIEWTYPE__COUNT;
		}
	}

	//------------------------------------------------------------------------

	public override bool AreAllItemsEnabled()
	{
		return false;
	}

	//------------------------------------------------------------------------

	public override bool IsEnabled(int nPosition)
	{
		// Only asset rows can be selected; the status row is display-only.
		return GetItemViewType(nPosition) == ITEMVIEWTYPE_ASSET;
	}

	//------------------------------------------------------------------------

	public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
	{
		View aRetView = null;

		switch (GetItemViewType(nPosition)) {
		case ITEMVIEWTYPE_STATUS:
			aRetView = _GetStatusView(aConvertView, aParentView);
			break;
		case ITEMVIEWTYPE_ASSET:
			AcctAsset aAsset = GetAssetAt(nPosition);
			aRetView = _GetAssetView(aConvertView, aParentView, aAsset);
			break;
		}

		return aRetView;
	}

	//------------------------------------------------------------------------

	public AcctAsset GetAssetAt(int nPosition)
	{
		if ((m_nFlags & ViewAcctAssetsListAdapterFlags.WithStatusItem) != 0) {
			// With the status row at position 0, position 1 maps to array index 0. Position 0
			// becomes -1 and falls through to null below.
			nPosition--;
		}
		return (nPosition >= 0 && nPosition < m_vAssets.Length) ? m_vAssets[nPosition] : null;
	}

	//------------------------------------------------------------------------

	private View _GetStatusView(View aView, ViewGroup aParentView)
	{
		if (aView == null) {
			// Android recycles views per view type, so a passed-in view already has the status
			// layout and only its texts need refreshing.
			aView = Bot.Inflate(aParentView, Resource.Layout.viewacct_assetstatusitem);
		}

		TextView aStatus1Text = aView.FindViewById<TextView>(global::Android.Resource.Id.Text1);
		TextView aStatus2Text = aView.FindViewById<TextView>(global::Android.Resource.Id.Text2);

		aStatus1Text.Text = m_aModelView.StatusLabel;
		aStatus2Text.Text = m_aModelView.StatusValueDisplayString;

		// Zero counts as a plus amount and gets the plus color.
		if (m_aModelView.StatusValue >= 0.0M) {
			aStatus2Text.SetTextColor(BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextPlusAmount));
		} else {
			aStatus2Text.SetTextColor(BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextMinusAmount));
		}

		return aView;
	}

	//------------------------------------------------------------------------

	private View _GetAssetView(View aConvertView, ViewGroup aParentView, AcctAsset aAsset)
	{
		if (aConvertView == null) {
			aConvertView = Bot.Inflate(aParentView, Resource.Layout.viewacct_assetlistitem);
		}

		TextView aPrimaryText = aConvertView.FindViewById<TextView>(global::Android.Resource.Id.Text1);
		TextView aAmountText = aConvertView.FindViewById<TextView>(Resource.Id.viewasset_amount);

		// Ghost assets get the ghosted variant of the primary text color, applied to both the
		// caption and the amount.
		Color aColor = BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextPrimary, aAsset.IsGhost);
		aPrimaryText.Text = aAsset.ListPrimaryText;
		aPrimaryText.SetTypeface(Typeface.Default, aAsset.IsEmphasized ? TypefaceStyle.Bold : TypefaceStyle.Normal);
		aPrimaryText.SetTextColor(aColor);
		// The amount is formatted through the model reached via the asset's parent. That parent
		// must be a Persist, or this cast throws.
		aAmountText.Text = ((Persist)aAsset.Parent).Model.FormatCurrency(aAsset.Amount, aAsset.CurrencyCode);
		aAmountText.SetTypeface(Typeface.Default, aAsset.IsEmphasized ? TypefaceStyle.Bold : TypefaceStyle.Normal);
		aAmountText.SetTextColor(aColor);

		return aConvertView;
	}

	//------------------------------------------------------------------------

	private AcctAssetsView				m_aModelView;
	private AcctAsset[]					m_vAssets;
	private ViewAcctAssetsListAdapterFlags	m_nFlags;

	//------------------------------------------------------------------------

}

//----------------------------------------------------------------------------

}
