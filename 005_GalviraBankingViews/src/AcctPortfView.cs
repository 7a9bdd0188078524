/*
 * Lists the selected accounts' portfolio items and keeps invested, current and revenue totals for
 * them. OnGetStatus recomputes the three totals on each call, and the total properties, success
 * string and printed summary read those stored values, so they reflect the latest status run. New
 * items can only be created on an offline account, and offline accounts can send and receive only
 * when a stock info service is present.
 */
using System.Collections.Generic;
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.Printing;
using Galvira.FinModel;

namespace Galvira.BankingViews
{
    public class AcctPortfView : AcctView<AcctPortfItem>
    {
        public AcctPortfView(Model aModel)
            : base(aModel, ViewID.Portf, OnlineSendReceiveFlags.NO_SECURITIES, Txt.Get("AcctPortfView_SendReceiveCaption"))
        {
            Refresh(null);
        }
        public AcctPortfViewListFlags ListFlags
        {
            get
            {
                // The status item is always included; the chart item is added only when the
                // balance chart is enabled.
                AcctPortfViewListFlags aListFlags = AcctPortfViewListFlags.WithStatusItem;
                if (ViewSettings.BalanceChartEnabled)
                {
                    aListFlags |= AcctPortfViewListFlags.WithChartItem;
                }
                return aListFlags;
            }
        }
        public override string EmptyText
        {
            get { return Txt.Get("AcctPortfView_Empty"); }
        }
        public override bool HasNewButton
        {
            get { return true; }
        }
        public override bool EnableNewButton
        {
            get { return ModelSession.Singleton.HaveOfflineAcctTypes(AcctTypes.INVESTMENT); }
        }
        /// <summary>
        /// The item goes to the first offline account among the selected ones; if none is offline,
        /// null is returned.
        /// </summary>
        public AcctPortfItem NewPortfItem()
        {
            foreach (Acct aAcct in SelectedAccts)
            {
                if (aAcct.IsOfflineAccount)
                {
                    return new AcctPortfItem(aAcct);
                }
            }
            return null;
        }
        public decimal TotalInvestValue
        {
            get { return m_nTotalInvestValue; }
        }
        public decimal TotalCurrentValue
        {
            get { return m_nTotalCurrentValue; }
        }
        public decimal TotalRevenueValue
        {
            get { return m_nTotalRevenueValue; }
        }
        public string TotalSuccessLabel
        {
            get
            {
                return Txt.Get("AcctPortfView_TotalSuccessLabel");
            }
        }
        public string TotalSuccessString
        {
            get
            {
                string sValue = null;
                // Both totals must be nonzero, which also keeps the division away from zero.
                // Example: 2000 invested and 150 revenue give 150 / 2000 * 100 = 7.5 percent,
                // followed by the revenue amount.
                if ((m_nTotalInvestValue != 0) && (m_nTotalRevenueValue != 0))
                {
                    sValue = AcctPortf.FormatPercent(m_nTotalRevenueValue / m_nTotalInvestValue * 100, true) + " | " + AcctPortf.FormatCurrency(m_nTotalRevenueValue, StatusCurrency, true);
                }
                return sValue;
            }
        }
        protected override ModelCollection OnGetCollection(Acct aAcct)
        {
            return aAcct.Portf;
        }
        protected override bool OnSupportsSendReceive(OnlineContact aContact, Acct aAcct)
        {
            // A missing account never supports send and receive.
            if (aAcct == null)
            {
                return false;
            }
            else if (aAcct.IsOnlineAccount)
            {
                return base.OnSupportsSendReceive(aContact, aAcct);
            }
            else
            {
                // Offline accounts depend only on whether a stock info service is available.
                return Model.GetStockInfoService() != null;
            }
        }
        protected override void OnGetStatus(ICollection<AcctPortfItem> vObjects, string sCurrency, out string sStatusLabel, out decimal nStatusValue)
        {
            sStatusLabel = Txt.Get("AcctPortfView_StatusLabel");
            nStatusValue = 0;
            // Totals are reset first so repeated status runs do not add onto earlier sums.
            m_nTotalInvestValue = 0;
            m_nTotalCurrentValue = 0;
            m_nTotalRevenueValue = 0;
            foreach (AcctPortfItem aPortfItem in vObjects)
            {
                m_nTotalInvestValue += aPortfItem.ValueInvestInCurrency(sCurrency);
                m_nTotalCurrentValue += aPortfItem.ValueCurrentInCurrency(sCurrency);
                m_nTotalRevenueValue += aPortfItem.RevenueInCurrency(sCurrency);
            }
            // The status value shown is the current value, not the invested amount or revenue.
            nStatusValue = m_nTotalCurrentValue;
        }
        protected override void OnFillReport(ModelDocument aReport, AcctPortfItem[] vObjects, bool fAllObjects)
        {
            Galvira.Printing.ReportSnippet aSnippet = TableLayout.CreateReportSnippet(Model.Settings, vObjects);
            aReport.AddSnippet(aSnippet);
            // The summary is added only when all objects are printed, since its totals cover the
            // whole list and not a partial selection.
            if (fAllObjects)
            {
                ReportDictionary aSummary = new ReportDictionary();
                aSummary.TopMargin = 40;
                aSummary.AddItem(TotalSuccessLabel, TotalSuccessString);
                aSummary.AddItem(StatusLabel, StatusValueDisplayString);
                aReport.AddSnippet(aSummary);
            }
        }
        /// <summary>
        /// Set only by OnGetStatus and read by the total properties and the report.
        /// </summary>
        private decimal m_nTotalInvestValue;
        private decimal m_nTotalCurrentValue;
        private decimal m_nTotalRevenueValue;
    }
}
