/*
 * Shows account assets in an Android list, optionally headed by one status row whose label and
 * amount come from the model view. With the WithStatusItem flag, every asset sits one position
 * lower. Count, GetItemViewType, GetAssetAt and GetView all apply that same offset, so they must
 * change together. SetItems swaps the array and notifies the list. The status row is counted only
 * when there is at least one asset. The status row cannot be selected.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

using Galvira.BankingViews;
using Galvira.BotUtil;
using Galvira.FinModel;
using AcctAssetsView = Galvira.BankingViews.AcctAssetsView;

namespace Galvira.BotBanking.ListAdapters
{
    //=======================================================================
    /// <summary>
    /// A ListAdapter providing views for a statement account asset list.
    /// </summary>
    public sealed class ViewAcctAssetsListAdapter : BaseAdapter
    {
        // const
        // ----------------------------------------------------------

        private const int ITEMVIEWTYPE_ASSET  = 0;
        /// <summary>
        /// View type values must run from 0 to ViewTypeCount - 1, because ListView keeps recycled
        /// views per type index.
        /// </summary>
        private const int ITEMVIEWTYPE_STATUS = 1;
        private const int ITEMVIEWTYPE__COUNT = 2;
        
        //-------------------------------------------------------------------
        // ctor
        //-------------------------------------------------------------------

        public ViewAcctAssetsListAdapter(AcctAssetsView aModelView, ViewAcctAssetsListAdapterFlags nFlags)
        {
            m_aModelView = aModelView;
            // Starts empty so Count and GetAssetAt never meet a null array before SetItems.
            m_vAssets = new AcctAsset[] { };
            m_nFlags = nFlags;
        }

        //-------------------------------------------------------------------
        // public methods
        //-------------------------------------------------------------------

        //-------------------------------------------------------------------

        public void SetItems(AcctAsset[] vAssets)
        {
            // A null array is treated as empty, so the list then shows no rows at all.
            m_vAssets = vAssets == null ? new AcctAsset[] { } : vAssets;
            NotifyDataSetChanged();
        }

        // IListAdapter
        // --------------------------------------------------------------

        //-------------------------------------------------------------------
        /// <summary>
        /// Get the number of items this adapter represents.
        /// </summary>

        public override int Count
        {
            get
            {
                int nCount = m_vAssets.Length;

                // With no assets the status row is dropped too: three assets with the flag give 4
                // rows, and zero assets give 0.
                if (nCount > 0)
                {
					if ((m_nFlags & ViewAcctAssetsListAdapterFlags.WithStatusItem) != 0)
					{
						nCount++;
					}
                }

                return nCount;
            }
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Return the item at the given position. 
        /// </summary>

        public override Java.Lang.Object GetItem(int nPosition)
        {
            // The item is the row id wrapped in a Java Long, so the status row and out-of-range
            // positions yield -1.
            return new Java.Lang.Long(GetItemId(nPosition));
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Return the id of the item at the given positiom, or -1 of there is
        /// no such item.
        /// </summary>

        public override long GetItemId(int nPosition)
        {
            AcctAsset aAsset = GetAssetAt(nPosition);
            // Asset rows use the asset's OID as id. The status row and positions past the end give
            // -1.
            return (aAsset != null ? aAsset.OID : -1L);
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// True, ids are stable while item data is changing.
        /// </summary>

        public override bool HasStableIds
        {
            // Ids come from asset OIDs, so a row's id follows its asset rather than its position.
            get { return true; }
        }

        //-------------------------------------------------------------------

        public override int GetItemViewType(int nPosition)
        {
            if ((m_nFlags & ViewAcctAssetsListAdapterFlags.WithStatusItem) != 0)
			{
				if (nPosition == 0)
				{
					return ITEMVIEWTYPE_STATUS;
				}
				else
				{
					nPosition--;
				}
			}

            // Without the flag, or after the status row, every position is treated as an asset
            // row.
            return ITEMVIEWTYPE_ASSET;
        }

        //-------------------------------------------------------------------

        public override int ViewTypeCount
        {
            get { return ITEMVIEWTYPE__COUNT; }
        }

        //-------------------------------------------------------------------

        public override bool AreAllItemsEnabled()
        {
            // False because the status row is disabled, which makes ListView ask IsEnabled for
            // each position.
            return false;
        }

        //-------------------------------------------------------------------

        public override bool IsEnabled(int nPosition)
        {
            // Only asset rows can be clicked or selected; the status row cannot.
            return (GetItemViewType(nPosition) == ITEMVIEWTYPE_ASSET);
        }

        // methods
        // --------------------------------------------------------------

        //-------------------------------------------------------------------
        /// <summary>
        /// Create or update the View in the given list item position.
        /// </summary>

        public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
        {
            // A recycled convert view passed in here came from a row of the same view type, so
            // each helper can reuse it as is.
            int nViewType = GetItemViewType(nPosition);
            switch (nViewType)
            {
                case ITEMVIEWTYPE_STATUS:
                    return _GetStatusView(aConvertView, aParentView);
                case ITEMVIEWTYPE_ASSET:
                    AcctAsset aAsset = GetAssetAt(nPosition);
                    return _GetAssetView(aConvertView, aParentView, aAsset);
            }

            // Reached only for an unknown view type, which GetItemViewType never returns.
            return null;
        }

        public AcctAsset GetAssetAt(int nPosition) 
        {
			if ((m_nFlags & ViewAcctAssetsListAdapterFlags.WithStatusItem) != 0)
			{
				// Undo the status row offset: with the flag, position 1 maps to asset index 0, and
				// position 0 becomes -1.
				nPosition--;
			}

			// Negative indices, meaning the status row, and indices past the end both return null.
			if (nPosition < 0 || nPosition >= m_vAssets.Length)
            {
                return null;
            }

            return m_vAssets[nPosition];
        }

        //-------------------------------------------------------------------

        private View _GetStatusView(View aView, ViewGroup aParentView)
		{
			if (aView == null)
			{
				// A new view is inflated only when the list has no recycled status view to give.
				aView = Bot.Inflate(aParentView, Resource.Layout.viewacct_assetstatusitem);
			}
            TextView aListPrimaryView = aView.FindViewById<TextView>(Android.Resource.Id.Text1);
            TextView aAmountView = aView.FindViewById<TextView>(Android.Resource.Id.Text2);
            aListPrimaryView.Text = m_aModelView.StatusLabel;
            aAmountView.Text = m_aModelView.StatusValueDisplayString;
            // A status value of zero uses the plus colour, like positive values.
            if (m_aModelView.StatusValue >= 0)
            {
                aAmountView.SetTextColor(BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextPlusAmount, false));
            }
            else
            {
                aAmountView.SetTextColor(BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextMinusAmount, false));
            }
            return aView;
		}

		//-------------------------------------------------------------------

		private View _GetAssetView(View aConvertView, ViewGroup aParentView, AcctAsset aAsset)
		{
			if (aConvertView == null)
			{
				aConvertView = Bot.Inflate(aParentView, Resource.Layout.viewacct_assetlistitem);
			}

			TextView aListPrimaryView = aConvertView.FindViewById<TextView>(Android.Resource.Id.Text1);
			TextView aAmountView = aConvertView.FindViewById<TextView>(Resource.Id.viewasset_amount);
			// One colour, chosen using the asset's ghost state, is applied to both text views
			// below.
			Color aTextColor = BotTheme.GetColor(aParentView.Context, Resource.Attribute.shinyColorTextPrimary, aAsset.IsGhost);
			 
			aListPrimaryView.Text = aAsset.ListPrimaryText;
			// The typeface is set every time, so a recycled row does not keep bold text from an
			// emphasised asset shown before.
			aListPrimaryView.SetTypeface(Typeface.Default, aAsset.IsEmphasized ? TypefaceStyle.Bold : TypefaceStyle.Normal);
			aListPrimaryView.SetTextColor(aTextColor);
			aAmountView.Text = ModelAmount.FormatCurrency(aAsset.Amount, aAsset.CurrencyCode);
			aAmountView.SetTypeface(Typeface.Default, aAsset.IsEmphasized ? TypefaceStyle.Bold : TypefaceStyle.Normal);
			aAmountView.SetTextColor(aTextColor);

			return aConvertView;
		}

		// fields
		// --------------------------------------------------------------

        AcctAssetsView m_aModelView;
        /// <summary>
        /// Never null: the constructor and SetItems both replace null with an empty array.
        /// </summary>
        AcctAsset[] m_vAssets;
		/// <summary>
		/// Fixed at construction; only WithStatusItem is tested.
		/// </summary>
		ViewAcctAssetsListAdapterFlags m_nFlags;
	}
}
