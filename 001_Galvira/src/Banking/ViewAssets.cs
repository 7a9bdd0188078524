/*
 * Shows one account's assets as a list with an account header, a status footer and, in multiple
 * choice mode, a selection bar with the checked count and summed amount plus delete and print
 * buttons. OnSetup binds the controls and builds an AcctAssetsView from the account. OnRefresh
 * turns that view's objects into a ViewAssetsListAdapter, then fills the header and footer. Add
 * and list clicks open an asset form through MainActivity. OnTeardown detaches the button handlers
 * and drops the controls, so OnSetup must run before the other overrides.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.Banking
{
	/// <summary>
	/// ViewAssets.
	/// </summary>
	internal sealed class ViewAssets : ViewBase
	// ****************************************
	{
		// ========================================
		// internal
		#region Construction

		internal ViewAssets(MainActivity aMainActivity)
			: base(aMainActivity, ViewID.Assets, Resource.Layout.ViewAssets)
		{
		}

		#endregion

		// ========================================
		// ViewBase

		protected override void OnSetup(Acct aAcct, ViewGroup aViewLayout)
		{
			// Create assets.
			m_aAssets = aAcct.Assets;
			// The assets view reads from the account's model and gets a delegate that runs work
			// through the activity's RunOnUiThread; it supplies both the list objects and the
			// footer status texts.
			m_aAssetsView = new AcctAssetsView(aAcct.Model, new InvokeUI(this.MainActivity.RunOnUiThread));
			m_aAssetsView.SelectAcct(aAcct);

			// Update add button.
			EnableAddButton(aAcct.IsOfflineAccount);
			// Assets are added by hand only on offline accounts, and fetched by send/receive only
			// on online accounts.
			EnableSendReceiveButton(aAcct.IsOnlineAccount);

			// Find controls.
			m_aNumberOfElementsTextView = aViewLayout.FindViewById<TextView>(Resource.Id.NumberOfElements);
			m_aCheckedAmountTextView = aViewLayout.FindViewById<TextView>(Resource.Id.CheckedAmount);

			View aSelectionBar = aViewLayout.FindViewById(Resource.Id.SelectionBar);
			// The selection bar starts hidden here; this class only fills its texts later.
			aSelectionBar.Visibility = ViewStates.Gone;

			// Find account header.
			m_aAcctHeader = aViewLayout.FindViewById(Resource.Id.AcctHeader);
			m_aAcctIconView = aViewLayout.FindViewById<ImageView>(Resource.Id.AcctIcon);
			m_aAcctNameTextView = aViewLayout.FindViewById<TextView>(Resource.Id.AcctName);
			m_aAcctInfoTextView = aViewLayout.FindViewById<TextView>(Resource.Id.AcctInfo);

			// Find controls.
			m_aDeleteImageButton = aViewLayout.FindViewById<ImageButton>(Resource.Id.DeleteButton);
			m_aDeleteImageButton.Click += DeleteImageButton_Click;
			m_aPrintImageButton = aViewLayout.FindViewById<ImageButton>(Resource.Id.PrintButton);
			m_aPrintImageButton.Click += PrintImageButton_Click;
			m_aStatusBar = aViewLayout.FindViewById(Resource.Id.StatusBar);
			m_aStatusLabelTextView = aViewLayout.FindViewById<TextView>(Resource.Id.StatusLabel);
			m_aStatusValueTextView = aViewLayout.FindViewById<TextView>(Resource.Id.StatusValue);
		}


		protected override void OnTeardown()
		{
			// Free controls.
			m_aNumberOfElementsTextView = null;
			m_aCheckedAmountTextView = null;

			// Handlers are detached before the buttons are dropped so the buttons no longer call
			// into this view after teardown.
			m_aDeleteImageButton.Click -= DeleteImageButton_Click;
			m_aDeleteImageButton = null;
			m_aPrintImageButton.Click -= PrintImageButton_Click;
			m_aPrintImageButton = null;
			m_aStatusBar = null;
			m_aStatusLabelTextView = null;
			m_aStatusValueTextView = null;

			// Free assets.
			m_aAssetsView = null;
			// Clearing the adapter makes the next OnRefresh build a new one, even when it is not a
			// full refresh.
			m_aAdapter = null;
		}

		protected override void OnRefresh(bool fFullRefresh)
		{
			// Update list.
			if (fFullRefresh || m_aAdapter == null)
			{
				// The adapter holds the array GetObjects returns at this moment, so assets added
				// or removed later appear only after a full refresh or a rebuild; the else branch
				// only redraws that same array.
				m_aAdapter = new ViewAssetsListAdapter(MainActivity, m_aAssetsView.GetObjects());
				SetListAdapter(m_aAdapter, null);
			}
			else
			{
				m_aAdapter.NotifyDataSetChanged();
			}

			// Update.
			_UpdateAcctInfo();
			_UpdateFooter();
		}


		/// <summary>
		/// Returns null for a position outside the adapter's array, as GetAssetAt does.
		/// </summary>
		protected override ModelObject OnGetObject(int nPosition)
		{
			return m_aAdapter.GetAssetAt(nPosition);
		}

		protected override void OnAdd()
		{
			_NewAsset();
		}

		protected override void OnPlusItemClick()
		{
			_NewAsset();
		}

		protected override void OnListItemClick(int nPosition)
		{
			// Out-of-range positions yield null, and then the click is ignored.
			AcctAsset aAsset = m_aAdapter.GetAssetAt(nPosition);

			if (aAsset != null)
			{
				_EditAsset(aAsset);
			}
		}

		protected override void OnSendReceive()
		{
			OnlineBanking.SendReceiveAssets(MainActivity, Acct);
		}

		protected override void OnChoiceModeChanged(ChoiceMode nChoiceMode)
		{
			// Entering multiple choice hides the footer status bar and fills the selection bar and
			// toolbar buttons from the current checks; leaving it shows the status bar again with
			// fresh text.
			if (nChoiceMode == ChoiceMode.Multiple)
			{
				m_aStatusBar.Visibility = ViewStates.Gone;
				_UpdateSelectionBar();
				_UpdateContextToolbar();
			}
			else
			{
				m_aStatusBar.Visibility = ViewStates.Visible;
				_UpdateFooter();
			}
		}

		protected override void OnCheckedItemChanged(int nPosition)
		{
			// Every check change recomputes the count, the summed amount and whether delete and
			// print are enabled.
			_UpdateSelectionBar();
			_UpdateContextToolbar();

		}


		// ========================================
		// internal

		// -----------------------------
		// Event handlers

		void DeleteImageButton_Click(object sender, EventArgs e)
		{
			_DeleteObjects();
		}

		void PrintImageButton_Click(object sender, EventArgs e)
		{
			PrintPDF(ViewID.Assets);
		}


		// -----------------------------
		// UI

		private void _UpdateAcctInfo()
		{
			Acct aAcct = Acct;

			// The header is hidden when there is no account and in split view; the null checks
			// below let a layout leave out the icon, name or info view.
			if (aAcct == null || MainActivity.SplitView == true)
			{
				m_aAcctHeader.Visibility = ViewStates.Gone;
			}
			else
			{
				m_aAcctHeader.Visibility = ViewStates.Visible;

				if (m_aAcctIconView != null)
				{
					m_aAcctIconView.SetImageResource(AcctHeader.GetIconResourceId(aAcct));
				}

				if (m_aAcctNameTextView != null)
				{
					m_aAcctNameTextView.Text = aAcct.AcctName;
				}

				if (m_aAcctInfoTextView != null)
				{
					m_aAcctInfoTextView.Text = aAcct.AcctInfoDisplayString;
				}
			}
		}


		private void _UpdateFooter()
		{
			m_aStatusLabelTextView.Text = m_aAssetsView.StatusLabel;
			m_aStatusValueTextView.Text = m_aAssetsView.StatusValueDisplayString;
		}


		private void _UpdateContextToolbar()
		{
			ModelObjectList aObjects = GetCheckedObjects();
			// A null list counts as zero checked, which disables both buttons.
			int nCheckedItems = aObjects != null ? aObjects.Count : 0;

			EnableToolbarButton(m_aDeleteImageButton, nCheckedItems > 0, true);
			EnableToolbarButton(m_aPrintImageButton, nCheckedItems > 0, true);
		}


		private void _UpdateSelectionBar()
		{
			// Example: checked positions 0 and 2 holding assets worth 10 and -25 in EUR give a
			// count of 2, a total of -15 formatted in EUR, and the negative number color.
			List<int> vCheckedItemPositions = GetCheckedItemPositions();

			// Calculate amount of checked elements and total amount.
			decimal nTotalAmount = Bot.NotSpecifiedDecimal;
			int nCheckedItems = 0;
			// Checked amounts are always converted to and summed in EUR, whatever each asset's own
			// currency is.
			string sCurrencyCode = "EUR";

			if (vCheckedItemPositions != null)
			{
				nTotalAmount = 0;

				for (int nIndex = 0; nIndex < vCheckedItemPositions.Count; nIndex++)
				{
					AcctAsset aAsset = m_aAdapter.GetAssetAt(vCheckedItemPositions[nIndex]);

					if (aAsset != null)
					{
						nTotalAmount += aAsset.AmountInCurrency(sCurrencyCode);
					}
				}

				// The count is the number of checked positions, including any for which GetAssetAt
				// returned null and nothing was added to the total.
				nCheckedItems = vCheckedItemPositions.Count;
			}


			// Update view.
			m_aNumberOfElementsTextView.Text = MainActivity.Resources.GetQuantityString(Resource.Plurals.TableElementCount,
					nCheckedItems, nCheckedItems);

			string sAmount = null;
			int nColorId = Resource.Color.NotSpecified;

			// Without a checked-position list the total stays at Bot.NotSpecifiedDecimal, so this
			// test fails and the amount text is set to null with the NotSpecified color.
			if (nTotalAmount > Bot.NotSpecifiedDecimal)
			{
				sAmount = MainActivity.Model.FormatCurrency(nTotalAmount, sCurrencyCode);

				nColorId = nTotalAmount >= 0
						? Resource.Color.NumberPositive : Resource.Color.NumberNegative;
			}

			m_aCheckedAmountTextView.Text = sAmount;
			m_aCheckedAmountTextView.SetTextColor(MainActivity.Resources.GetColor(nColorId));
		}


		// -----------------------------
		// Objects

		private void _NewAsset()
		{
			// Creare asset.
			AcctAsset aAsset = new AcctAsset(m_aAssets.Model);
			aAsset.Acct = m_aAssets.Acct;
			// A new asset starts linked to this view's account and in the account's currency, and
			// its form opens in New mode.
			aAsset.CurrencyCode = m_aAssets.Acct.Currency;

			// Show new asset.
			AssetPanel aPanel = new AssetPanel(aAsset.Model);
			MainActivity.ShowPrintableObject(5, aPanel, aAsset, aAsset.Caption,
					FormMode.New, 0);
		}


		private void _EditAsset(AcctAsset aAsset)
		{
			AssetPanel aPanel = new AssetPanel(aAsset.Model);
			// Assets of offline accounts open in EditDone mode; assets of online accounts open in
			// Show mode.
			if (aAsset.Acct.IsOfflineAccount)
			{
				MainActivity.ShowPrintableObject(6, aPanel, aAsset, aAsset.Caption,
						FormMode.EditDone, 0);
			}
			else
			{
				MainActivity.ShowPrintableObject(8, aPanel, aAsset, aAsset.Caption,
						FormMode.Show, 0);
			}
		}


		private void _DeleteObjects()
		{
			// When nothing is checked, the method returns before the account's update bracket is
			// opened.
			ModelObjectList aObjects = GetCheckedObjects();

			// Check if nothing is selcted.
			if (aObjects == null || aObjects.Count <= 0)
			{
				return;
			}

			// Delete objects.
			Acct.BeginUpdate();

			// Deletion goes through MainActivity with this view's asset collection and the
			// AssetDelete string resource, between the account's BeginUpdate and EndUpdate.
			MainActivity.DeleteObjects(MainActivity, m_aAssets, aObjects, Resource.String.AssetDelete);
			
			Acct.EndUpdate();
		}
		#region Members

		/// <summary>
		/// The account's asset collection; new assets take their model and account from it, and
		/// deletions are applied to it.
		/// </summary>
		private AcctAssets m_aAssets;
		/// <summary>
		/// Built in OnSetup; supplies the list objects and the footer status texts.
		/// </summary>
		private AcctAssetsView m_aAssetsView;

		/// <summary>
		/// Null until the first refresh after setup, and again after teardown.
		/// </summary>
		private ViewAssetsListAdapter m_aAdapter;

		// Layout
		private TextView m_aNumberOfElementsTextView;
		private TextView m_aCheckedAmountTextView;

		private View m_aAcctHeader;
		private ImageView m_aAcctIconView;
		private TextView m_aAcctNameTextView;
		private TextView m_aAcctInfoTextView;

		private ImageButton m_aDeleteImageButton;
		private ImageButton m_aPrintImageButton;
		private View m_aStatusBar;
		private TextView m_aStatusLabelTextView;
		private TextView m_aStatusValueTextView;

		#endregion
	}
}
