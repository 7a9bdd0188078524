/*
 * Lists an account's standing orders through the PaymtListAdapter base. It supplies the subtotal
 * shown at each date separator and the actions for the plus item and for item taps. The plus item
 * builds a new standing order for the account, asks whether it is a debit or a credit, then passes
 * it to MainActivity.NewPaymt. Tapping a local SEPA order of an online account opens a menu to run
 * the order once or set it up as a standing order; every other tap uses the base behaviour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Views;
using Android.Widget;

namespace Galvira.Banking
{
	// ViewAcctStosListAdapter
	// 
	// Display Acct Standing Orders in a List
	// 
	internal sealed class ViewAcctStosListAdapter : PaymtListAdapter
	{
		public ViewAcctStosListAdapter(ViewBase aViewBase, ICollection vPaymts) : base(aViewBase, vPaymts, Resource.Layout.ViewAcctStosListItem) {}

		/// <summary>
		/// Sums DecValue over all standing orders of the same account whose Date equals this
		/// payment's Date. For example, orders of 50 and 25 on one date give 75 for both of them.
		/// </summary>
		protected override decimal GetSeparatorValue(FinModel.Paymt aPaymt)
		{
			decimal nTotalSto = 0;
			
			foreach (FinModel.Paymt oPaymt in aPaymt.Acct.Stos) {
				if (oPaymt.Date == aPaymt.Date) {
					nTotalSto += oPaymt.DecValue;
				}
			}

			return nTotalSto;
		}

		protected override void OnPlusItemClick(FinModel.Acct aAcct)
		{
			// The new order starts with class ANY and the account's currency; Debit is set only
			// after the user answers the dialog.
			FinModel.AcctSto aSto = new FinModel.AcctSto(aAcct.Model);
			aSto.Class = FinModel.PaymtClass.ANY;
			aSto.Acct = aAcct;
			aSto.CurrencyCode = aAcct.Currency;

			BotUtil.BotDialogs.Choose(
				MainActivity,
				Resource.String.DebitCreditQuestion,
				Resource.String.DebitCreditCapts,
				(object aSender, DialogClickEventArgs aClick) => {
					// Choice 0 marks a debit and 1 a credit; any other index leaves Debit as it is
					// and still opens the order.
					switch (aClick.Which) {
					case 0:
						aSto.Debit = true;
						break;
					case 1:
						aSto.Debit = false;
						break;
					}

					MainActivity.NewPaymt(aSto);
				}
			);
		}

		protected override void OnListItemClick(FinModel.Paymt aPaymt)
		{
			// The cast requires every item in this list to be an AcctSto; any other Paymt type
			// throws InvalidCastException.
			FinModel.AcctSto oSto = (FinModel.AcctSto) aPaymt;

			// if local SEPA order and acct is online, ask for single payment or standing order setup
			if (oSto.State == FinModel.AcctStoState.Local &&
				oSto.Class == FinModel.PaymtClass.SEPA &&
				oSto.Acct != null &&
				oSto.Acct.IsOnlineAccount) {
				_ChooseRemittOrSetup(oSto);
			}
			else {
				base.OnListItemClick(aPaymt);
			}
		}

		private void _ChooseRemittOrSetup(FinModel.AcctSto aSto)
		{
			BotUtil.BotMenu oMenu = new BotUtil.BotMenu(MainActivity);
			oMenu.MenuTitle = aSto.Caption;

			// Both branches add two entries in the same order: index 0 is the single payment type
			// for the order's direction, and index 1 is the standing-order setup. The click
			// handler below depends on this order.
			if (aSto.Debit) {
				BotUtil.BotMenuItem oItem1 = new BotUtil.BotMenuItem();
				oItem1.Text = FinModel.OutboxOrder.GetOrderTypeText(FinModel.OutboxOrderType.SepaSingRemitt);
				oMenu.AddItem(oItem1);

				BotUtil.BotMenuItem oItem2 = new BotUtil.BotMenuItem();
				oItem2.Text = MainActivity.GetString(Resource.String.SetupSepaStandingOrder);
				oMenu.AddItem(oItem2);
			}
			else {
				BotUtil.BotMenuItem oItem1 = new BotUtil.BotMenuItem();
				oItem1.Text = FinModel.OutboxOrder.GetOrderTypeText(FinModel.OutboxOrderType.SepaSingDirDeb);
				oMenu.AddItem(oItem1);

				BotUtil.BotMenuItem oItem2 = new BotUtil.BotMenuItem();
				oItem2.Text = MainActivity.GetString(Resource.String.SetupSepaStandingOrder);
				oMenu.AddItem(oItem2);
			}

			oMenu.Choose(
				(object aSender, DialogClickEventArgs aClick) => {
					// Index 0 copies the order into a one-off SEPA payment with the same debit
					// flag. Any other index opens the setup order form for the matching direction.
					if (aSto.Debit) {
						if (aClick.Which == 0) {
							var oPaymt = aSto.CreatePaymt(FinModel.PaymtClass.SEPA, true);
							MainActivity.Payments.NewSepaRemitt(oPaymt);
						}
						else {
							MainActivity.Payments.OpenOrder(aSto, FinModel.OutboxOrderType.SepaSetupStandingOrder, OrderFormMode.ShowOrder);
						}
					}
					else {
						if (aClick.Which == 0) {
							var oPaymt = aSto.CreatePaymt(FinModel.PaymtClass.SEPA, false);
							MainActivity.Payments.NewSepaDirDeb(oPaymt);
						}
						else {
							MainActivity.Payments.OpenOrder(aSto, FinModel.OutboxOrderType.SepaSetupStandingDirDeb, OrderFormMode.ShowOrder);
						}
					}
				}
			);
		}
	}
}
