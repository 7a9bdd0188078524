/*
 * Binds a fixed array of account assets to list rows, one row per element, each showing the
 * description and the amount in the asset's currency. Row ids are asset OIDs, reported as stable.
 * GetAssetAt is the bounds-checked accessor the views use; GetItem returns null.
 */
using System;

using Android.Content;
using Android.Views;
using Android.Widget;

using Galvira.FinModel;

namespace Galvira.Banking
{
	/// <summary>
	/// ViewAssetsListAdapter.
	/// </summary>
	internal class ViewAssetsListAdapter : BaseAdapter
	{
		public ViewAssetsListAdapter(MainActivity aMainActivity, AcctAsset[] vAssets)
		{
			m_aMainActivity = aMainActivity;
			m_vAssets = vAssets;
		}


		public override int Count
		{
			get
			{
				return m_vAssets.Length;
			}
		}

		public override Java.Lang.Object GetItem(int nPosition)
		{
			return null;
		}


		public override long GetItemId(int nPosition)
		{
			AcctAsset aAsset = GetAssetAt(nPosition);

			// Out-of-range positions get id -1.
			return aAsset != null ? aAsset.OID : -1;
		}


		public override bool HasStableIds
		{
			get
			{
				return true;
			}
		}

		public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
		{
			AcctAsset aAsset = GetAssetAt(nPosition);

			if (aConvertView == null)
			{
				// A recycled row is reused as is; only a missing row is inflated, without
				// attaching it to the parent.
				aConvertView = m_aMainActivity.LayoutInflater.Inflate(Resource.Layout.ViewAssetsListItem, aParentView, false);
			}

			// Get controls.
			TextView aDescriptionTextView = aConvertView.FindViewById<TextView>(Android.Resource.Id.Text1);
			TextView aAmountTextView = aConvertView.FindViewById<TextView>(Android.Resource.Id.Text2);

			// Bind data.
			aDescriptionTextView.Text = aAsset.Description;
			// The amount is formatted through the model of the asset's parent, using the asset's
			// own currency code.
			aAmountTextView.Text = aAsset.Parent.Model.FormatCurrency(aAsset.Amount, aAsset.CurrencyCode);

			return aConvertView;
		}


		public AcctAsset GetAssetAt(int nPosition)
		{
			// Negative positions and positions at or past the end, such as -1 or Length, yield
			// null.
			return nPosition >= 0 && nPosition < m_vAssets.Length
					? m_vAssets[nPosition] : null;
		}


		#region Members
		private MainActivity m_aMainActivity;
		private AcctAsset[] m_vAssets;
		#endregion
	}
}
