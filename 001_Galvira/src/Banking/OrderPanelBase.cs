/*
 * Base for order form panels that let the user pick the ordering account from an array handed to
 * the constructor. OnFormCreate looks up the account button and the icon, name and info views, and
 * any of them may be missing from the layout, so every later update checks them for null. The
 * current account is set in one of two ways: a subclass calls FillInOrderAcct, or the user picks
 * one in the button's chooser dialog. Both paths refresh the shown account details and then call
 * OnOrderAcctChanged, which subclasses override to react.
 */
using System;
using Android.App;
using Android.Content;
using Android.Widget;
using Android.Views;
using Galvira.BotUtil;
using Galvira.FinModel;

namespace Galvira.Banking
	{
	public abstract class OrderPanelBase : Galvira.Forms.FormPanelImpl
		{
		protected OrderPanelBase(Acct[] vOrderAccts)
			{
			m_vOrderAccts = vOrderAccts;
			}
			
			
			#region Protected methods
			
		/// <summary>
		/// Sets the account from code; unlike a dialog choice it notifies even when the account is
		/// unchanged, refreshes the button too and does not revalidate the form.
		/// </summary>
		protected void FillInOrderAcct(Acct aOrderAcct)
			{
			m_aOrderAcct = aOrderAcct;

			_UpdateAcctButton();
			_UpdateAcctInfo();
			
			OnOrderAcctChanged(EventArgs.Empty);
			}
			
		protected Acct OrderAcct
			{ get { return m_aOrderAcct; } }
			
		protected override void OnFormCreate()
			{
			m_aAcctButton = (ImageButton)FragmentView.FindViewById(Resource.Id.OrderPanel_AcctButton);
			m_aAcctIconView = (ImageView)FragmentView.FindViewById(Resource.Id.OrderPanel_AcctIconView);
			m_aAcctNameTextView = (TextView)FragmentView.FindViewById(Resource.Id.OrderPanel_AcctNameView);
			m_aAcctInfoTextView = (TextView)FragmentView.FindViewById(Resource.Id.OrderPanel_AcctInfoView);
			
			if (m_aAcctButton != null) m_aAcctButton.Click += AcctButton_Click;
			}
			
		protected override void OnFormEnable(bool fEnable)
			{
			_UpdateAcctButton();
			}
			
		#endregion
		
		
		#region Private methods
			
		private void AcctButton_Click(object sender, EventArgs e)
			{
			if (!FormEnabled || m_vOrderAccts==null || m_vOrderAccts.Length == 0) return;
			
			AlertDialog.Builder aBuilder = BotDialogs.CreateAlert(Activity, Resource.String.OrderPanel_AcctDialog_Title);

			// Adapter
			AcctListAdapter aAdapter;
			aAdapter = new AcctListAdapter(Activity.LayoutInflater, m_vOrderAccts, Resource.Layout.EnumSelectorPanel, 17367044);
			
			// Event handler
			aBuilder.SetAdapter(aAdapter, AcctChooser_Click);
			
			AlertDialog aDialog = aBuilder.Create();
			aDialog.SetCanceledOnTouchOutside(true);
			aDialog.Show();
			}
			
		private void AcctChooser_Click(object sender, DialogClickEventArgs e)
			{
			// e.Which is the row position in the dialog list, and it indexes m_vOrderAccts
			// directly because the adapter was built from the same array.
			Acct aOrderAcct = m_vOrderAccts[e.Which];
			
			if (aOrderAcct!=null && aOrderAcct!=m_aOrderAcct)
				{
				m_aOrderAcct = aOrderAcct;
				_UpdateAcctInfo();
				
				OnOrderAcctChanged(EventArgs.Empty);
				FormRevalidateComponents();
				}
			}

		protected virtual void OnOrderAcctChanged(EventArgs e)
			{
			}

		private void _UpdateAcctButton()
			{
			if (m_aAcctButton != null)
				{
				// The button only shows when there is a real choice: with one account it stays
				// invisible, and with two accounts on an enabled form it shows.
				if (FormEnabled && m_vOrderAccts!=null && m_vOrderAccts.Length > 1) m_aAcctButton.Visibility = ViewStates.Visible;
				else m_aAcctButton.Visibility = ViewStates.Invisible;
				}
			}
				
		private void _UpdateAcctInfo()
			{
			if (m_aAcctIconView != null) m_aAcctIconView.SetImageResource(AcctHeader.GetIconResourceId(m_aOrderAcct));
			if (m_aAcctNameTextView != null) m_aAcctNameTextView.Text = m_aOrderAcct.AcctName;
			if (m_aAcctInfoTextView != null) m_aAcctInfoTextView.Text = m_aOrderAcct.AcctInfoDisplayString;
			}

		#endregion

			
		#region Private fields
			
		private Acct[] m_vOrderAccts;
		private Acct m_aOrderAcct;
		
		private ImageButton m_aAcctButton;
		private ImageView m_aAcctIconView;
		private TextView m_aAcctNameTextView;
		private TextView m_aAcctInfoTextView;
		
		#endregion
		}
	}
