/*
 * Adds toolbar actions to the standing-order form that pass the order on to a Payments object.
 * Visibility is set on each fill-in. Ordering needs a local order, cancel needs a bank-held one,
 * and modify needs a bank-held SEPA order, all on an online account. The order action opens a
 * two-item menu whose entries depend on whether the order is a debit. The clicked index chooses
 * between a one-off SEPA payment created from the order and setting up the standing order or
 * direct debit.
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
	internal class StandingOrderPanelImpl : StandingOrderPanel
	{
		private Payments m_aPayments;
		private FormToolbarComponent m_aOrderToolbarComponent = null;
		private FormToolbarComponent m_aCancelToolbarComponent = null;
		private FormToolbarComponent m_aModifyToolbarComponent = null;
		
		//-------------------------------------------------------------------
		public StandingOrderPanelImpl(Payments aPayments, AcctSto aSto)
			:base(aSto)
		{
			m_aPayments = aPayments;
		}
		
		//-------------------------------------------------------------------
		protected override void OnFormCreate()
		{
			base.OnFormCreate();

			m_aOrderToolbarComponent = AddToolbarComponent(Txt.Get("StandingOrderPanelImpl_ToolOrder"), "order");
			m_aOrderToolbarComponent.Click += OrderToolbarComponent_Click;

			m_aCancelToolbarComponent = AddToolbarComponent(Txt.Get("StandingOrderPanelImpl_ToolCancel"), null);
			m_aCancelToolbarComponent.Click += CancelToolbarComponent_Click;

			m_aModifyToolbarComponent = AddToolbarComponent(Txt.Get("StandingOrderPanelImpl_ToolModify"), null);
			m_aModifyToolbarComponent.Click += ModifyToolbarComponent_Click;
		}

		//-------------------------------------------------------------------
		protected override void OnFormFillIn(object aObject)
		{
			base.OnFormFillIn(aObject);
			
			AcctSto aAcctSto = (AcctSto)aObject;

			// Each action also needs a non-null account that is online; the null check comes
			// first, so IsOnlineAccount is not read on a missing account.
			m_aOrderToolbarComponent.Visible = (aAcctSto.State == AcctStoState.Local && aAcctSto.Acct != null && aAcctSto.Acct.IsOnlineAccount);
			m_aCancelToolbarComponent.Visible = (aAcctSto.State == AcctStoState.Bank && aAcctSto.Acct != null && aAcctSto.Acct.IsOnlineAccount);
			m_aModifyToolbarComponent.Visible = (aAcctSto.State == AcctStoState.Bank && aAcctSto.Acct != null && aAcctSto.Acct.IsOnlineAccount && aAcctSto.Class == PaymtClass.SEPA);
		}

		//-------------------------------------------------------------------
		protected internal override int GetResourceID(string sImageName)
		{
			int nImageResourceID = 0;
			
			switch (sImageName)
			{
				// Only the "order" key has its own image here; other names fall through to the
				// base lookup.
				case "order":			nImageResourceID = 2130837654; break;
				default:				nImageResourceID = base.GetResourceID(sImageName); break;
			}
			
			return nImageResourceID;
		}

		//-------------------------------------------------------------------
		private void OrderToolbarComponent_Click(object sender, EventArgs e)
		{
			AcctSto aSto = (AcctSto)FormObject;

			BotMenu aMenu = new BotMenu(Activity);
			aMenu.MenuTitle = aSto.Caption;
			// Items are added in a fixed order, single payment first and setup second, and the
			// callback's index test relies on that order.
			if (aSto.Debit)
			{
				BotMenuItem aSingRemittMenuItem = new BotMenuItem();
				aSingRemittMenuItem.Text = OutboxOrder.GetOrderTypeText(OutboxOrderType.SepaSingRemitt);
				aMenu.AddItem(aSingRemittMenuItem);

				BotMenuItem aSetupStoMenuItem = new BotMenuItem();
				aSetupStoMenuItem.Text = OutboxOrder.GetOrderTypeText(OutboxOrderType.SepaSetupStandingOrder);
				aMenu.AddItem(aSetupStoMenuItem);
			}
			else
			{
				BotMenuItem aSingDirDebMenuItem = new BotMenuItem();
				aSingDirDebMenuItem.Text = OutboxOrder.GetOrderTypeText(OutboxOrderType.SepaSingDirDeb);
				aMenu.AddItem(aSingDirDebMenuItem);

				BotMenuItem aSetupStoMenuItem = new BotMenuItem();
				aSetupStoMenuItem.Text = OutboxOrder.GetOrderTypeText(OutboxOrderType.SepaSetupStandingDirDeb);
				aMenu.AddItem(aSetupStoMenuItem);
			}
			aMenu.Choose((object aSender, DialogClickEventArgs aClick) =>
			{
				FormCancel();
				if (aSto.Debit)
				{
					// Index 0 is the single-payment item: CreatePaymt builds a SEPA payment from
					// the order, with true for the debit case; any other index sets up the
					// standing order itself.
					if (aClick.Which == 0)
					{
						AcctPaymt aSepaRemitt = aSto.CreatePaymt(PaymtClass.SEPA, true);
						m_aPayments.NewSepaRemitt(aSepaRemitt);
					}
					else
					{
						m_aPayments.SetupStandingOrder(aSto);
					}
				}
				else
				{
					if (aClick.Which == 0)
					{
						AcctPaymt aSepaDirDeb = aSto.CreatePaymt(PaymtClass.SEPA, false);
						m_aPayments.NewSepaDirDeb(aSepaDirDeb);
					}
					else
					{
						m_aPayments.SetupStandingDirDeb(aSto);
					}
				}
			});
		}

		//-------------------------------------------------------------------
		private void CancelToolbarComponent_Click(object sender, EventArgs e)
		{
			// The order is read before FormCancel is called, so the handler still holds it for
			// CancelStandingOrder.
			AcctSto aAcctSto = (AcctSto)FormObject;
			FormCancel();
			m_aPayments.CancelStandingOrder(aAcctSto);
		}

		//-------------------------------------------------------------------
		private void ModifyToolbarComponent_Click(object sender, EventArgs e)
		{
			AcctSto aAcctSto = (AcctSto)FormObject;
			// As with cancel, the form is closed first and the order is then passed to
			// ModifyStandingOrder.
			FormCancel();
			m_aPayments.ModifyStandingOrder(aAcctSto);
		}
	}
}
