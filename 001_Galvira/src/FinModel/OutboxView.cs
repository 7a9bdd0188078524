// OutboxView.cs - Outbox View

using System;
using System.Collections.Generic;

using Galvira.Util;

namespace Galvira.FinModel
{
    /// <summary>
    /// A list view over the model's outbox. It fills itself from the outbox, sorts by entry date in
    /// the direction the view settings give, and refreshes when the outbox or that setting changes.
    /// </summary>
    public class OutboxView : ModelObjectView<OutboxOrder>
    {
        private Outbox m_vOutbox;
        private InvokeUI m_fnInvokeUI;

        public OutboxView(Model aModel, InvokeUI fnInvokeUI)
            : base(aModel, fnInvokeUI, ViewID.Outbox)
        {
            m_vOutbox = aModel.Outbox;
            m_fnInvokeUI = fnInvokeUI;
            // The view is filled once before the handlers are attached, so it holds the current
            // orders without waiting for an event.
            Refresh();
            m_vOutbox.Changed += new EventHandler(Outbox_Changed);
            ViewSettings.Changed += new ViewSettingsChangedEventHandler(ViewSettings_Changed);
        }

        protected override void Dispose(bool fDisposing)
        {
            if (fDisposing)
            {
                // Removing a newly created delegate works because delegates compare equal by
                // target and method.
                m_vOutbox.Changed -= new EventHandler(Outbox_Changed);
                ViewSettings.Changed -= new ViewSettingsChangedEventHandler(ViewSettings_Changed);
            }
            base.Dispose(fDisposing);
        }

        public override string BadgeText
        {
            get 
            { 
                // Null when no orders are active, so no badge is shown.
                int nCount = m_vOutbox.ActiveCount;
                return nCount != 0 ? nCount.ToString() : null;
            }
        }

        public override TableScrollPosition DefaultScrollPosition
        {
            get
            {
                // For ID and date columns, an ascending sort starts the view at the bottom, where
                // the last rows are, and a descending sort starts at the top. Without a sort
                // column or order, the stored sort direction decides the same way. Any other
                // column starts at the top.
                if (SortColumn == "OID" || SortColumn == "EntryDate" || SortColumn == "ExecutedDate")
                {
                    return SortOrder != TableSortOrder.Descending ? TableScrollPosition.Bottom : TableScrollPosition.Top;
                }
                else if (SortColumn == null || SortOrder == TableSortOrder.None)
                {
                    return !ViewSettings.SortOrderDescending ? TableScrollPosition.Bottom : TableScrollPosition.Top;
                }

                return TableScrollPosition.Top;
            }
        }

        public ICommand GetSendOrdersCommand(IOnlineBanking aOnlineBanking)
        {
            return new CommandSendOrders(Model, m_fnInvokeUI, aOnlineBanking);
        }

        /// <summary>
        /// Prefers the first of the active orders as GetActiveOrders returns them, otherwise the
        /// last order in the outbox. Null when the outbox is empty.
        /// </summary>
        public OutboxOrder GetDefault()
        {
            if (m_vOutbox.Count > 0)
            {
                OutboxOrder[] aActiveOrders = m_vOutbox.GetActiveOrders();
                if (aActiveOrders.Length > 0) return aActiveOrders[0];
                return m_vOutbox[m_vOutbox.Count - 1];
            }

            return null;
        }

        // =====================================================================
        // Overrides
        // =====================================================================

        protected override void OnProvideObjects(List<OutboxOrder> vObjects)
        {
            foreach (OutboxOrder aOutboxOrder in m_vOutbox) vObjects.Add(aOutboxOrder);
        }

        protected override void OnSortObjects(List<OutboxOrder> vObjects)
        {
            // Always sorts by entry date, time and OID, whatever SortColumn is; only the direction
            // comes from the settings.
            bool fDescending = ViewSettings.SortOrderDescending;
            IComparer<OutboxOrder> aComparer = new OutboxOrderDateComparer(fDescending);
            vObjects.Sort(aComparer);
        }

        // =====================================================================
        // Event Handlers
        // =====================================================================

        private void Outbox_Changed(object sender, EventArgs e)
        {
            Refresh();
        }

        private void ViewSettings_Changed(object sender, ViewSettingsChangedEventArgs e)
        {
            // Other settings are ignored, since only this one changes the direction OnSortObjects
            // uses.
            if (e.Setting == "ViewAcctSortOrderDescending") Refresh();
        }
    }
}
