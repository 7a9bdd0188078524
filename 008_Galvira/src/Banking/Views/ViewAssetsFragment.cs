using System;

using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;

using Galvira.FinModel;
using Galvira.Forms;
using Galvira.BankingForms;

namespace Galvira.Banking.Views
{
	/// <summary>
	/// Displays the account assets view.
	/// </summary>

	public class ViewAssetsFragment : ViewBaseFragment
	{
		private AcctAssetsView               m_aAssetsView;
		private ViewAcctAssetsListAdapter    m_aAssetsAdapter;

		public ViewAssetsFragment() : base(Resource.Layout.viewassets_fragment)
		{
		}

		protected override IModelObjectView OnBankingCreateView(View aFragmentView, Bundle aSavedInstanceState)
		{
			m_aAssetsView = new AcctAssetsView(ModelSession.Singleton.Model);
			m_aAssetsView.Changed += new EventHandler(AssetsView_Changed);

			m_aAssetsAdapter = new ViewAcctAssetsListAdapter(m_aAssetsView, 
				ViewAcctAssetsListAdapterFlags.UseProxyObjects);
			ListView.Adapter = m_aAssetsAdapter;

			// Fill the adapter before enabling refresh and the FAB, which read the view state.
			_UpdateAdapter();

			EnableActionMode(true);
			_EnableRefresh();
			_EnableFAB();

			return m_aAssetsView;
		}

		protected override void OnBankingDestroyView()
		{
			if (m_aAssetsView != null)
			{
				// Unsubscribe before Dispose so the disposed view can't call back into this
				// fragment.
				m_aAssetsView.Changed -= new EventHandler(AssetsView_Changed);
				m_aAssetsView.Dispose();
				m_aAssetsView = null;
			}

			// The adapter is dropped with the view it wraps; a new one is built in
			// OnBankingCreateView.
			m_aAssetsAdapter = null;
		}

		protected override void OnBankingListViewItemClick(int nPosition)	
		{
			AcctAsset aAsset = m_aAssetsAdapter.GetAssetAt(nPosition);
			if (aAsset != null)
			{
				Payments?.ShowAsset(aAsset, FormMode.View);
			}
		}

		protected override void OnBankingSwipeRefresh()
		{
			m_aAssetsView.SendReceive(Banking);
		}

		protected override void OnBankingFABClick()
		{
			// Make a new asset
			AcctAsset aAsset = m_aAssetsView.NewAsset();
			// NewAsset may return null, in which case nothing is shown.
			if (aAsset != null)
			{
				// Show the new asset. 
				Payments?.ShowAsset(aAsset, FormMode.View);
			}
		}

		protected override void OnBankingInProgressChanged(bool fInProgress)
		{
			_EnableRefresh();
		}

		protected override ModelObject OnBankingGetObjectAt(int nPosition)
		{
			return m_aAssetsAdapter.GetAssetAt(nPosition);
		}

		public override bool OnDeleteModelObjects(ActionMode aActionMode, ModelObjectList vSelectedObjects)
		{
			// Confirm and delete
			Payments?.DeleteAssets(vSelectedObjects, 
				delegate
				{
					// Called back
					aActionMode.Finish();
				});

			// Return true so that ModelObjectView doesn't respond in any way 
			// because we've handled it here.
			return true;
		}

		private void AssetsView_Changed(object sender, EventArgs e)
		{
			_UpdateAdapter();
			_EnableRefresh();
			_EnableFAB();
		}

		private void _UpdateAdapter()
		{
			// Update the adapter with the items and empty text
			m_aAssetsAdapter.SetItems(m_aAssetsView.GetObjects());
			SetEmptyText(m_aAssetsView.EmptyText);
		}

		private void _EnableRefresh()
		{
			// Ready to refresh if not in progress
			if ((Banking == null) || Banking.InProgress)
			{
				EnableRefresh(false);
			}
			else
			{
				// Return true if I have at least one account to refresh
				Acct[] vAccts = m_aAssetsView.GetSendReceiveAccts();
				// A null or empty account list disables pull to refresh.
				EnableRefresh((vAccts != null) && (vAccts.Length > 0));
			}
		}

		private void _EnableFAB()
		{
			// Enable the FAB if we allow new assets
			EnableFAB(m_aAssetsView.HaveOfflineAccts, 0);
		}
	}
}
