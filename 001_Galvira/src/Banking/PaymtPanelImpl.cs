/*
 * Extends the payment form with toolbar actions that pass the payment on to a Payments object.
 * OnFormFillIn shows the cancel action only for a postdated remittance and the order action only
 * for a local payment, so a payment in any other state shows neither. The order action opens a
 * one-item menu whose entry depends on whether the payment is a debit. Choosing that entry closes
 * the form and starts a new SEPA remittance or direct debit. GetResourceID supplies the image for
 * the order button's "order" key.
 */
using System;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Util;

using Galvira.Util;
using Galvira.Swift;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Sepa;
using Galvira.BotUtil;

namespace Galvira.Banking
{
	internal class PaymtPanelImpl : PaymtPanel
	{
		/// <summary>
		/// Every toolbar action hands its payment to this object; it is set once in the
		/// constructor.
		/// </summary>
		private Payments m_aPayments;
		private FormToolbarComponent m_aOrderToolbarComponent = null;
		private FormToolbarComponent m_aCancelToolbarComponent = null;
		
		//-------------------------------------------------------------------
		public PaymtPanelImpl(Payments aPayments, AcctPaymt aPaymt)
			:base(aPaymt)
		{
			m_aPayments = aPayments;
		}
		
		//-------------------------------------------------------------------
		protected override void OnFormCreate()
		{
			base.OnFormCreate();

			m_aCancelToolbarComponent = AddToolbarComponent(GetString(2131493085), null);
			m_aCancelToolbarComponent.Click += CancelToolbarComponent_Click;

			m_aOrderToolbarComponent = AddToolbarComponent(GetString(2131493086), "order");
			m_aOrderToolbarComponent.Click += OrderToolbarComponent_Click;
		}

		//-------------------------------------------------------------------
		protected override void OnFormFillIn(object aObject)
		{
			base.OnFormFillIn(aObject);
			
			AcctPaymt aAcctPaymt = (AcctPaymt)aObject;

			m_aCancelToolbarComponent.Visible = aAcctPaymt.State == AcctPaymtState.PostdatedRemitt;
			m_aOrderToolbarComponent.Visible = aAcctPaymt.State == AcctPaymtState.Local;
		}

		//-------------------------------------------------------------------
		protected internal override int GetResourceID(string sImageName)
		{
			int nImageResourceID = 0;
			
			switch (sImageName)
			{
				// Only the "order" key is resolved here; any other name, including keys the base
				// panel knows, falls through to the base lookup.
				case "order":			nImageResourceID = 2130837654; break;
				default:				nImageResourceID = base.GetResourceID(sImageName); break;
			}
			
			return nImageResourceID;
		}

		//-------------------------------------------------------------------
		private void CancelToolbarComponent_Click(object sender, EventArgs e)
		{
			// The form object is read before FormCancel is called, so the handler still holds the
			// payment it hands to CancelPostdatedSingRemitt.
			AcctPaymt aAcctPaymt = (AcctPaymt)FormObject;
			FormCancel();
			m_aPayments.CancelPostdatedSingRemitt(aAcctPaymt);
		}

		//-------------------------------------------------------------------
		private void OrderToolbarComponent_Click(object sender, EventArgs e)
		{
			AcctPaymt aAcctPaymt = (AcctPaymt)FormObject;

			BotMenu aMenu = new BotMenu(Activity);
			aMenu.MenuTitle = aAcctPaymt.Caption;
			if (aAcctPaymt.Debit)
			{
				BotMenuItem aSingRemittMenuItem = new BotMenuItem();
				aSingRemittMenuItem.Text = OutboxOrder.GetOrderTypeText(OutboxOrderType.SepaSingRemitt);
				aMenu.AddItem(aSingRemittMenuItem);
			}
			else
			{
				BotMenuItem aSingDirDebMenuItem = new BotMenuItem();
				aSingDirDebMenuItem.Text = OutboxOrder.GetOrderTypeText(OutboxOrderType.SepaSingDirDeb);
				aMenu.AddItem(aSingDirDebMenuItem);
			}
			// The menu holds exactly one item, so the callback does not check which entry was
			// clicked; it branches on Debit again, the same test that chose the item.
			aMenu.Choose((object aSender, DialogClickEventArgs aClick) =>
			{
				FormCancel();
				if (aAcctPaymt.Debit)
				{
					aAcctPaymt.PaymtPurposeReplacePlaceholders();
					m_aPayments.NewSepaRemitt(aAcctPaymt);
				}
				else
				{
					aAcctPaymt.PaymtPurposeReplacePlaceholders();
					m_aPayments.NewSepaDirDeb(aAcctPaymt);
				}
			});
		}
	}
}
