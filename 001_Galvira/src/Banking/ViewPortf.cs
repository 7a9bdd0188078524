/*
 * Shows the portfolio items of the account the view is set up for, together with an account
 * header, a footer total and the sum of the checked items. OnSetup takes the account's portfolio,
 * enables add only for offline accounts and send/receive only for online accounts, and binds the
 * views. Each refresh rebuilds or redraws the ViewPortfListAdapter, then updates the header and
 * footer. In multiple-choice mode the status bar is hidden and the selection bar shows the count
 * and EUR sum of the checked items. Leaving that mode restores the footer. Deletion is bracketed
 * by BeginUpdate and EndUpdate on the account.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;

using Galvira.Banking;
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.FinTS;
using Galvira.Forms;
using System.Diagnostics.CodeAnalysis;

namespace Galvira.Banking
{
	// ----------------------------------------------------------------------------

	/// <summary>
	/// View of an account's portfolio data.
	/// </summary>

	internal sealed class ViewPortf : ViewBase
	{
		/// <summary>
		/// Set in OnSetup rather than the constructor, and cleared in OnTeardown. Refresh, add and
		/// the footer therefore need OnSetup to have run first.
		/// </summary>
		AcctPortf m_aPortf;
		/// <summary>
		/// Rebuilt on a full refresh or when null. OnTeardown nulls it.
		/// </summary>
		ViewPortfListAdapter m_aAdapter;

		TextView m_aNumberOfElementsTextView;
		TextView m_aCheckedAmountTextView;
		/// <summary>
		/// The header is hidden when there is no account or the activity is in split view.
		/// </summary>
		View m_aAcctHeader;
		ImageView m_aAcctIconView;
		TextView m_aAcctNameTextView;
		TextView m_aAcctInfoTextView;
		ImageButton m_aDeleteImageButton;
		ImageButton m_aPrintImageButton;
		/// <summary>
		/// Hidden while rows are being checked, and shown again when multiple-choice mode ends.
		/// </summary>
		View m_aStatusBar;
		TextView m_aStatusTextView;

		// --------------------------------------------------------------------
		// Constructor
		//

		internal ViewPortf(MainActivity aMainActivity)
			: base(aMainActivity, ViewID.Portfolio, Resource.Layout.View_Portf)
		{
		}

		// --------------------------------------------------------------------
		// At show/hide
		//

		protected override void OnSetup(Acct aAcct, ViewGroup aViewLayout)
		{
			// The account is dereferenced at once, so OnSetup needs a non-null account.
			m_aPortf = aAcct.Portf;

			// An account gets the add button or send/receive depending on whether it is offline or
			// online.
			EnableAddButton(aAcct.IsOfflineAccount);
			EnableSendReceiveButton(aAcct.IsOnlineAccount);

			m_aNumberOfElementsTextView = aViewLayout.FindViewById<TextView>(Resource.Id.listview_edit_element_text_view);
			m_aCheckedAmountTextView = aViewLayout.FindViewById<TextView>(Resource.Id.listview_edit_amount_text_view);

			View aAcctMainBorder = aViewLayout.FindViewById<View>(Resource.Id.listview_edit_acct_main_border);
			// Invisible rather than Gone, so the border keeps its space in the layout.
			aAcctMainBorder.Visibility = ViewStates.Invisible;

			m_aAcctHeader = aViewLayout.FindViewById<View>(Resource.Id.listview_edit_acct_header);
			m_aAcctIconView = aViewLayout.FindViewById<ImageView>(Resource.Id.listview_edit_acct_icon_image_view);
			m_aAcctNameTextView = aViewLayout.FindViewById<TextView>(Resource.Id.listview_edit_acct_name_text_view);
			m_aAcctInfoTextView = aViewLayout.FindViewById<TextView>(Resource.Id.listview_edit_acct_info_text_view);

			m_aDeleteImageButton = aViewLayout.FindViewById<ImageButton>(Resource.Id.portf_delete_image_button);
			m_aDeleteImageButton.Click += new System.EventHandler(DeleteImageButton_Click);

			m_aPrintImageButton = aViewLayout.FindViewById<ImageButton>(Resource.Id.portf_print_image_button);
			m_aPrintImageButton.Click += new System.EventHandler(PrintImageButton_Click);

			m_aStatusBar = aViewLayout.FindViewById<View>(Resource.Id.listview_edit_status_bar);
			m_aStatusTextView = aViewLayout.FindViewById<TextView>(Resource.Id.listview_edit_status_text_view);
		}

		// ----------------------------------------------------------------------------

		protected override void OnTeardown()
		{
			m_aNumberOfElementsTextView = null;
			m_aCheckedAmountTextView = null;

			m_aDeleteImageButton.Click -= new System.EventHandler(DeleteImageButton_Click);
			m_aDeleteImageButton = null;

			m_aPrintImageButton.Click -= new System.EventHandler(PrintImageButton_Click);
			m_aPrintImageButton = null;

			m_aStatusBar = null;
			m_aStatusTextView = null;

			m_aPortf = null;
			m_aAdapter = null;
		}

		// ----------------------------------------------------------------------------

		protected override void OnRefresh(bool fFullRefresh)
		{
			if (fFullRefresh || m_aAdapter == null)
			{
				// The adapter receives this view and the current portfolio.
				m_aAdapter = new ViewPortfListAdapter(this, m_aPortf);
				SetListAdapter(m_aAdapter, null);
			}
			else
			{
				m_aAdapter.NotifyDataSetChanged();
			}

			// The header and footer are recomputed on both refresh paths.
			_UpdateAcctInfo();
			_UpdateFooter();
		}

		// ----------------------------------------------------------------------------

		protected override ModelObject OnGetObject(int nPosition)
		{
			// Null from the adapter means the position holds no portfolio item.
			return m_aAdapter.GetPortfItemAt(nPosition);
		}

		// --------------------------------------------------------------------
		// Input
		//

		protected override void OnAdd()
		{
			_NewPortfItem();
		}

		protected override void OnPlusItemClick()
		{
			_NewPortfItem();
		}

		protected override void OnListItemClick(int nPosition)
		{
			AcctPortfItem aPortfItem = m_aAdapter.GetPortfItemAt(nPosition);
			if (aPortfItem != null)
			{
				_EditPortfItem(aPortfItem);
			}
		}

		// ----------------------------------------------------------------------------

		protected override void OnSendReceive()
		{
			// Sends and receives portfolio data for the account this view is showing.
			OnlineBanking.SendReceivePortfolio(MainActivity, Acct);
		}

		// ----------------------------------------------------------------------------

		protected override void OnChoiceModeChanged(Android.Widget.ChoiceMode nChoiceMode)
		{
			if (nChoiceMode == ChoiceMode.Multiple)
			{
				// The status bar gives way to the selection bar and its checked-amount text.
				m_aStatusBar.Visibility = ViewStates.Gone;
				_UpdateSelectionBar();
				_UpdateContextToolbar();
			}
			else
			{
				// When multiple-choice mode ends, the footer total is recomputed.
				m_aStatusBar.Visibility = ViewStates.Visible;
				_UpdateFooter();
			}
		}

		// ----------------------------------------------------------------------------

		protected override void OnCheckedItemChanged(int nPosition)
		{
			_UpdateSelectionBar();
			_UpdateContextToolbar();
		}

		// --------------------------------------------------------------------
		// Input events
		//

		private void DeleteImageButton_Click(object sender, System.EventArgs e)
		{
			_DeleteObjects();
		}

		private void PrintImageButton_Click(object sender, System.EventArgs e)
		{
			PrintPDF(ViewID.Portfolio);
		}

		// --------------------------------------------------------------------
		// Helpers
		//
		//

		private void _UpdateAcctInfo()
		{
			Acct aAcct = Acct;

			// With no account or in split view, the header is hidden and nothing else is set.
			if (aAcct == null || MainActivity.SplitView)
			{
				m_aAcctHeader.Visibility = ViewStates.Gone;
				return;
			}

			m_aAcctHeader.Visibility = ViewStates.Visible;

			// Each header child is optional, so only the views found in the layout are filled.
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

		// ----------------------------------------------------------------------------

		private void _UpdateFooter()
		{
			Acct aAcct = Acct;
			// Needs a non-null Acct and m_aPortf, both of which come from OnSetup.
			Model aModel = aAcct.Model;

			// The footer shows the total value in the base currency.
			//
			string sAmountText = null;
			int nTextColor = Resource.Color.BotStatusNeutralText;
			// The footer total is always expressed in EUR.
			string sBaseCurrency = "EUR";
			// The portfolio computes its current total converted to the given currency.
			decimal tAmount = m_aPortf.GetTotalValueCurrent(sBaseCurrency);
			sAmountText = aModel.FormatCurrency(tAmount, sBaseCurrency);
			// Zero and positive totals get the credit color, negative ones the debit color. For
			// example, -0.01 is shown in debit.
			nTextColor = tAmount >= 0 ? Resource.Color.BotStatusCreditText : Resource.Color.BotStatusDebitText;

			m_aStatusTextView.Text = sAmountText;
			m_aStatusTextView.SetTextColor(MainActivity.Resources.GetColor(nTextColor));
		}

		// ----------------------------------------------------------------------------

		private void _UpdateContextToolbar()
		{
			ModelObjectList vList = GetCheckedObjects();
			// No checked list counts as zero, which disables both buttons.
			int cChecked = vList != null ? vList.Count : 0;

			EnableToolbarButton(m_aDeleteImageButton, cChecked > 0, true);
			EnableToolbarButton(m_aPrintImageButton, cChecked > 0, true);
		}

		// ----------------------------------------------------------------------------

		private void _UpdateSelectionBar()
		{
			List<int> vPositions = GetCheckedItemPositions();

			// -1 marks that no positions list came back. It is reset to 0 as soon as a list
			// exists, before the summing.
			decimal tAmount = -1;
			int cChecked = 0;
			string sOutputCurrency = "EUR";

			if (vPositions != null)
			{
				tAmount = 0;
				for (int i = 0; i < vPositions.Count; i++)
				{
					AcctPortfItem aPortfItem = m_aAdapter.GetPortfItemAt(vPositions[i]);
					if (aPortfItem != null)
					{
						// Each checked item's current value is converted from its own currency to
						// EUR by the model's exchange rates and added. For example, 100 EUR plus
						// an item converting to 50 EUR gives 150.
						tAmount += aPortfItem.Model.ExchangeRates.Convert(aPortfItem.ValueCurrency, sOutputCurrency, aPortfItem.ValueCurrent);
					}
				}

				// The count covers every checked position, including any that did not resolve to
				// an item.
				cChecked = vPositions.Count;
			}

			m_aNumberOfElementsTextView.Text = MainActivity.Resources.GetQuantityString(Resource.String.NObjectsChecked, cChecked, cChecked);

			string sAmountText = null;
			int nTextColor = Resource.Color.BotNeutralText;

			// The amount is shown only when tAmount is above -1. With no positions list the text
			// is cleared and the neutral color is used. A sum of 150 is shown formatted in the
			// credit color.
			if (tAmount > -1)
			{
				sAmountText = MainActivity.Model.FormatCurrency(tAmount, sOutputCurrency);
				nTextColor = tAmount >= 0 ? Resource.Color.BotCreditText : Resource.Color.BotDebitText;
			}

			m_aCheckedAmountTextView.Text = sAmountText;
			m_aCheckedAmountTextView.SetTextColor(MainActivity.Resources.GetColor(nTextColor));
		}

		// --------------------------------------------------------------------
		// Operations
		//

		private void _NewPortfItem()
		{
			// The new item is built for the portfolio's account and opened in a form in New mode.
			// It is not added to m_aPortf here.
			var aPortfItem = new AcctPortfItem(m_aPortf.Acct);
			var aPanel = new PortfItemPanel(aPortfItem.Model);

			MainActivity.ShowPrintableObject(
				 5,
				 aPanel,
				 aPortfItem,
				 GetString(Resource.String.PipPortfolioItem),
				 FormMode.New,
				 0);
		}

		// ----------------------------------------------------------------------------

		private void _EditPortfItem(AcctPortfItem aItem)
		{
			// An existing item opens in EditDone mode, on a panel built from the item's model.
			var aPanel = new PortfItemPanel(aItem.Model);

			MainActivity.ShowPrintableObject(
				 6,
				 aPanel,
				 aItem,
				 GetString(Resource.String.PipPortfolioItem),
				 FormMode.EditDone,
				 0);
		}

		// ----------------------------------------------------------------------------

		private void _DeleteObjects()
		{
			ModelObjectList vModelObjectList = GetCheckedObjects();
			// Nothing happens when no rows are checked.
			if (vModelObjectList == null || vModelObjectList.Count == 0)
			{
				return;
			}

			// BeginUpdate and EndUpdate bracket the delete call on the account and must stay
			// paired.
			Acct.BeginUpdate();

			MainActivity.DeleteObjects(MainActivity, m_aPortf, vModelObjectList, Resource.String.ConfirmDeleteObjects);

			Acct.EndUpdate();
		}
	}
}
