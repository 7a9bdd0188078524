/*
 * Lists the selected accounts' pay checks with a count badge, a scroll start that depends on
 * sorting, and a total in the status currency. Rows come straight from each account's PayChecks
 * collection.
 */
using Galvira.AppBase;
using Galvira.Forms;
using Galvira.Printing;
using Galvira.FinModel;

namespace Galvira.BankingViews
{
    public class AcctPayChecksView : AcctView<AcctPayCheck>
    {
        public AcctPayChecksView(Model aModel)
            : base(aModel, ViewID.PayChecks, OnlineSendReceiveFlags.NO_ACCT_PAYCHECKS, Txt.Get("AcctPayChecksView_SendReceiveCaption"))
        {
            Refresh(null);
        }
        public override string EmptyText
        {
            get { return Txt.Get("AcctPayChecksView_Empty"); }
        }
        public override string BadgeText
        {
            get
            {
                int count = Count;
                // A null badge text, not "0", is given when the view is empty.
                return (count != 0) ? count.ToString() : null;
            }
        }
        public override TableScrollPosition DefaultScrollPosition
        {
            get
            {
                // When sorting by OID or ScheduledDate ascending, the view starts at the top; a
                // descending or other order on these columns starts in the middle.
                if (SortColumn == "OID" || SortColumn == "ScheduledDate")
                {
                    return (SortOrder != TableSortOrder.UP) ? TableScrollPosition.MIDDLE : TableScrollPosition.TOP;
                }
                // With no sort column or no order, the stored view setting decides: descending
                // starts in the middle, ascending at the top.
                if ((SortColumn == null) || (SortOrder == TableSortOrder.NONE))
                {
                    return ViewSettings.SortOrderDescending ? TableScrollPosition.MIDDLE : TableScrollPosition.TOP;
                }
                return TableScrollPosition.MIDDLE;
            }
        }
        protected override ModelCollection OnGetCollection(Acct aAcct)
        {
            return aAcct.PayChecks;
        }
        /// <summary>
        /// Adds each pay check's value converted into sCurrency; an empty list gives 0.
        /// </summary>
        protected override void OnGetStatus(System.Collections.Generic.ICollection<AcctPayCheck> vObjects, string sCurrency, out string sStatusLabel, out decimal nStatusValue)
        {
            sStatusLabel = Txt.Get("AcctPayChecksView_StatusLabel");
            nStatusValue = 0;
            foreach (AcctPayCheck aPayCheck in vObjects)
            {
                nStatusValue += aPayCheck.DecValueInCurrency(sCurrency);
            }
        }
    }
}
