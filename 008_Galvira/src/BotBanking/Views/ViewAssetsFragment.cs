/*
 * Shows the model's assets in a list that an AcctAssetsView drives. OnBankingCreateView builds the
 * view and adapter and subscribes to Changed. From then on, every Changed event reloads the
 * adapter and recomputes the refresh and FAB state. OnBankingDestroyView unsubscribes before
 * disposing the view. Tapping an asset opens it read-only, and the FAB creates a new asset and
 * opens it the same way.
 */
using System;

using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Runtime;

using Galvira.Forms;
using Galvira.FinModel;
using Galvira.AppBase;
using Galvira.BankingViews;
using Galvira.BotBanking.ListAdapters;
using AcctAssetsView = Galvira.BankingViews.AcctAssetsView;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;

namespace Galvira.BotBanking.Views
{
	/// <summary>
	/// Fragment that displays a list of assets.
	/// </summary>
	public class ViewAssetsFragment : ViewBaseFragment
	{
		private AcctAssetsView m_aAssetsView;
		private ViewAcctAssetsListAdapter m_aAssetsAdapter;

		public ViewAssetsFragment()
			: base(Resource.Layout.viewassets_fragment)
		{ }

		protected override IModelObjectView OnBankingCreateView(View aFragmentView,
			Bundle aSavedInstanceState)
		{
			m_aAssetsView = new AcctAssetsView(FinModel.ModelSession.Singleton.Model);
			m_aAssetsView.Changed += AssetsView_Changed;

			// Setup our list adapter.
			m_aAssetsAdapter = new ViewAcctAssetsListAdapter(m_aAssetsView,
				ViewAcctAssetsListAdapterFlags.WithStatusItem);
			ListView.Adapter = m_aAssetsAdapter;
			// This must follow the adapter assignment, since _UpdateAdapter dereferences
			// m_aAssetsAdapter.
			_UpdateAdapter();

			EnableActionMode(true);

			// Update state.
			_EnableRefresh();
			_EnableFAB();
			return m_aAssetsView;
		}

		protected override void OnBankingDestroyView()
		{
			if (m_aAssetsView != null)
			{
				// Unsubscribe before Dispose, so a late Changed event cannot reach _UpdateAdapter
				// after the adapter reference is cleared.
				m_aAssetsView.Changed -= AssetsView_Changed;
				m_aAssetsView.Dispose();
				m_aAssetsView = null;
			}
			m_aAssetsAdapter = null;
		}

		protected override void OnBankingListViewItemClick(int nPosition)
		{
			var aAsset = m_aAssetsAdapter.GetAssetAt(nPosition);
			// Rows for which GetAssetAt returns null are ignored.
			if (aAsset != null)
				Payments?.ShowAsset(aAsset, FormMode.Readonly);
		}

		protected override void OnBankingSwipeRefresh()
		{
			m_aAssetsView.SendReceive(Banking);
		}

		protected override void OnBankingFABClick()
		{
			// The new asset is handed over like an existing one; ShowAsset opens an asset without
			// a parent as new.
			AcctAsset aAsset = m_aAssetsView.NewAsset();
			// If NewAsset returns null, nothing happens.
			if (aAsset != null)
				Payments?.ShowAsset(aAsset, FormMode.Readonly);
		}

		protected override void OnBankingInProgressChanged(bool fInProgress)
		{
			_EnableRefresh();
		}

		protected override FinModel.ModelObject OnBankingGetObjectAt(int nPosition)
		{
			return m_aAssetsAdapter.GetAssetAt(nPosition);
		}

		public override bool OnDeleteModelObjects(ActionMode aActionMode, FinModel.ModelObjectList vSelectedObjects)
		{
			// Request the paymt parent delete the selected objects.
			Payments?.DeleteAssets(vSelectedObjects,
				() => { aActionMode.Finish(); });
			// The action mode finishes only when Payments calls back. If Payments is null, nothing
			// is deleted and the mode stays open.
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
			m_aAssetsAdapter.SetItems(m_aAssetsView.GetObjects());
			SetEmptyText(m_aAssetsView.EmptyText);
		}

		private void _EnableRefresh()
		{
			// Refresh is off without a banking object or during a send/receive. Otherwise it needs
			// a non-empty account array.
			if (Banking == null || Banking.InProgress)
			{
				EnableRefresh(false);
				return;
			}

			Acct[] vAccts = m_aAssetsView.GetSendReceiveAccts();
			EnableRefresh(vAccts != null && vAccts.Length > 0);
		}

		private void _EnableFAB()
		{
			// Visibility comes straight from EnableNewButton, and 0 is passed as the icon
			// resource.
			EnableFAB(m_aAssetsView.EnableNewButton, 0);
		}
	}
}
