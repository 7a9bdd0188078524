using Android.Content;
using Android.Graphics.Drawables;
using Android.Views;

using Android.Widget;

using Galvira.BankingViews;
using Galvira.BotUtil;
using Galvira.FinModel;

namespace Galvira.BotBanking.ListAdapters
{
    //=======================================================================
    /// <summary>
    /// Adapter for displaying payment transactions for a certain account.
    /// </summary>
    public sealed class ViewAcctPaymtListAdapter : PaymtListAdapter
    {
        // view constructors
        // -----------------------------------------------------------

        public ViewAcctPaymtListAdapter(AcctPaymtsView aModelView) : 
            base(aModelView, 0, true, false)
        {
            this.m_aModelView = aModelView;
        }

        // overridables
        // -----------------------------------------------------------

        //-------------------------------------------------------------------
        /// <summary>
        /// Return the transaction tally balance for the given transaction
        /// during a certain period, or -1 if the account does not support
        /// tally balances.
        /// </summary>

        protected override decimal GetSeparatorValue(Paymt aPaymt, string sCurrencyCode)
        {
            // A null payment gives -1, the same value that means tally balances are not supported.
            if (aPaymt == null)
            {
                return -1M;
            }

            // The balance is the one for the payment's date in the given currency.
            return m_aModelView.GetTotalEntryBalance(
                aPaymt.Date.ToDateTime(),
                sCurrencyCode);
        }

        // fields
        // -----------------------------------------------------------

        AcctPaymtsView m_aModelView;
    }
}
