using System;

using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Views;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Provider;
using Android.Widget;

using Galvira.BankingForms;
using Galvira.BankingViews;
using Galvira.BotUtil;
using Galvira.FinModel;

namespace Galvira.BotBanking.ListAdapters
{
    /// <summary>
    /// <para>
    /// List adapter for a <see cref="T:Galvira.BankingViews.AcctStosView" /> that displays the
    /// list of standing orders from online accounts in list form for an Android phone app.
    /// </para>
    /// </summary>
    public sealed class ViewAcctStosListAdapter : PaymtListAdapter
    {
        private AcctStosView m_aModelView;

        /// <summary>
        /// <para>
        /// Constructor.
        /// </para>
        /// </summary>
        /// <param name="aModelView">
        /// <para>
        /// The model view to display.
        /// </para>
        /// </param>
        public ViewAcctStosListAdapter(AcctStosView aModelView)
            : base(aModelView, 0, true, false)
        {
            m_aModelView = aModelView;
        }

        /// <summary>
        /// <para>
        /// Gets the separator value to use for the specified statement item, e.g. the balance.
        /// </para>
        /// </summary>
        /// <param name="aPaymt">
        /// <para>
        /// The statement item in question.
        /// </para>
        /// </param>
        /// <param name="sCurrencyCode">
        /// <para>
        /// The currency code to use for the value to retrieve.
        /// </para>
        /// </param>
        /// <returns>
        /// <para>
        /// The separator value.
        /// </para>
        /// </returns>
        protected override decimal GetSeparatorValue(Paymt aPaymt, string sCurrencyCode)
        {
            if (aPaymt == null)
            {
                // A null item yields Decimal.MinValue as the separator value.
                return System.Decimal.MinValue;
            }
            else
            {
                // Each separator shows the total entry balance on that payment's date in the given
                // currency. This is the same rule the statement adapter uses.
                return m_aModelView.GetTotalEntryBalance(aPaymt.Date.ToDateTime(), sCurrencyCode);
            }
        }
    }
}
