/*
 * Builds one outlook list of the selected accounts' payments, their standing orders (Stos) and new
 * statement entries, and totals it per currency. OnProvideObjects gathers all three sources into
 * one shared list. Statement entries are added last and checked against everything already in that
 * list, so payments and standing orders win over a matching booked entry. The icon set on offer
 * shrinks when the model has orders switched off.
 */
using System.Collections.Generic;
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.Printing;
using Galvira.FinModel;

namespace Galvira.BankingViews
{
    public class AcctOutlookView : AcctView<Paymt>
    {
        public AcctOutlookView(Model aModel)
            : base(aModel, ViewID.Outlook, OnlineSendReceiveFlags.NO_ORDERS, Txt.Get("AcctOutlookView_SendReceiveCaption"))
        {
            Refresh(null);
        }
        /// <summary>
        /// Icons come in a fixed order: sent, then order icons, received, then direct-debit icons,
        /// processed. Both optional pairs depend on ModelOEM.NoOrders, so with orders off only the
        /// three date icons remain.
        /// </summary>
        public PaymtIcon[] GetPossiblePaymtIcons()
        {
            List<PaymtIcon> aPaymtIcons = new List<PaymtIcon>();
            aPaymtIcons.Add(PaymtIcon.DateSent);
            if (!ModelOEM.NoOrders)
            {
                aPaymtIcons.Add(PaymtIcon.OrderPartner);
                aPaymtIcons.Add(PaymtIcon.OrderTransfer);
            }
            aPaymtIcons.Add(PaymtIcon.DateReceived);
            if (!ModelOEM.NoOrders)
            {
                aPaymtIcons.Add(PaymtIcon.DirDebPartner);
                aPaymtIcons.Add(PaymtIcon.DirDebTransfer);
            }
            aPaymtIcons.Add(PaymtIcon.DateProcessed);
            return aPaymtIcons.ToArray();
        }
        /// <summary>
        /// Returns null instead of an account collection; this view's rows are gathered from
        /// several collections in OnProvideObjects.
        /// </summary>
        protected override ModelCollection OnGetCollection(Acct aAcct)
        {
            return null;
        }
        protected override void OnProvideObjects(List<Paymt> vObjects)
        {
            foreach (Acct aAcct in SelectedAccts)
            {
                if (aAcct.Paymts != null)
                {
                    // The payments an account holds are upcoming: a payment is removed once it is
                    // reconciled with its statement entry.
                    foreach (AcctPaymt aPaymt in aAcct.Paymts.GetPaymts())
                    {
                        if (OnFilterObject(aPaymt))
                        {
                            vObjects.Add(aPaymt);
                        }
                    }
                }
                if (aAcct.Stos != null)
                {
                    // BeginUpdate and EndUpdate bracket the walk over the standing orders.
                    aAcct.Stos.BeginUpdate();
                    foreach (AcctSto aSto in aAcct.Stos)
                    {
                        if (OnFilterObject(aSto))
                        {
                            vObjects.Add(aSto);
                        }
                    }
                    aAcct.Stos.EndUpdate();
                }
                if (aAcct.Stmt != null)
                {
                    foreach (AcctStmtEntry aEntry in aAcct.Stmt)
                    {
                        // Only entries still in the NEW booking state can stand for a payment not
                        // yet covered by this list.
                        if (aEntry.BookingStatus == AcctStmtEntryStatus.NEW)
                        {
                            bool fDuplicate = false;
                            // vObjects also holds rows added for accounts handled earlier in this
                            // loop, so the duplicate test spans all selected accounts, not just
                            // the current one.
                            foreach (Paymt aPaymt in vObjects)
                            {
                                if (aPaymt.IsDuplicate(aEntry))
                                {
                                    fDuplicate = true;
                                    break;
                                }
                            }
                            // The duplicate test runs before the filter, so an entry matching a
                            // hidden payment is still dropped.
                            if (!fDuplicate && OnFilterObject(aEntry))
                            {
                                vObjects.Add(aEntry);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Sums every listed row converted into sCurrency; an empty list gives 0.
        /// </summary>
        protected override void OnGetStatus(ICollection<Paymt> vObjects, string sCurrency, out string sStatusLabel, out decimal nStatusValue)
        {
            sStatusLabel = Txt.Get("AcctOutlookView_StatusLabel");
            nStatusValue = 0;
            foreach (Paymt aPaymt in vObjects)
            {
                nStatusValue += aPaymt.DecValueInCurrency(sCurrency);
            }
        }
    }
}
