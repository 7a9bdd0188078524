/*
 * Shows the orders in the Model's outbox, sorted by date in the direction stored in the view
 * settings. It also exposes outbox state to the UI: a badge with the number of active orders, the
 * unread count, check-all support and a default order to select. Changes to the outbox refresh the
 * list, and BeginUpdate and EndUpdate are forwarded unchanged to the outbox.
 */
using System;
using System.Collections.Generic;
using Galvira.FinModel;

namespace Galvira.BankingViews
{
	//***************************************************************************
	//	Class: OutboxView
	//---------------------------------------------------------------------------
	/// <summary>
	/// This class implements a View that displays EBICS OutboxOrders stored in
	/// the Model's Outbox.
	/// </summary>
	//---------------------------------------------------------------------------

	public class OutboxView : ModelObjectView<OutboxOrder>
	{
		//---------------------------------------------------------------------------

		public OutboxView (Model aModel) : base (aModel, ViewID.OutboxView)
		{
			m_vOutbox = aModel.Outbox;
			m_vOutbox.Changed += new EventHandler (Outbox_Changed);

			Refresh (null);
		}

		//---------------------------------------------------------------------------

		public override void Dispose ()
		{
			if (m_vOutbox != null) {

				m_vOutbox.Changed -= new EventHandler (Outbox_Changed);
				m_vOutbox = null;
			}

			base.Dispose ();
		}

		//---------------------------------------------------------------------------

		public override string EmptyText {

			get {
				return (Txt.Get ("OutboxView_Empty"));
			}
		}

		//---------------------------------------------------------------------------

		public override string BadgeText {

			get {

				// No badge (null) when no order is active; three active orders give the badge text
				// "3".
				int nCount = m_vOutbox.ActiveCount;

				if (nCount == 0)
					return (null);
				else
					return (nCount.ToString ());
			}
		}

		//---------------------------------------------------------------------------

		public override TableScrollPosition DefaultScrollPosition {

			get {

				// For the OID, EntryDate and ExecutedDate columns, descending order scrolls to the
				// bottom and ascending to the top. With no column or an undefined order,
				// ViewSettings.SortOrderDescending decides in the same way, and any other column
				// starts at the top.
				if ((SortColumn == "OID") || (SortColumn == "EntryDate") || (SortColumn == "ExecutedDate")) {

					if (SortOrder == TableSortOrder.Descending)
						return (TableScrollPosition.Bottom);
					else
						return (TableScrollPosition.Top);
				}
				else if ((SortColumn == null) || (SortOrder == TableSortOrder.Undefined)) {

					if (ViewSettings.SortOrderDescending)
						return (TableScrollPosition.Bottom);
					else
						return (TableScrollPosition.Top);
				}
				else
					return (TableScrollPosition.Top);
			}
		}

		//---------------------------------------------------------------------------

		public override int UnreadCount {

			get {
				return (m_vOutbox.UnreadCount);
			}
		}

		//---------------------------------------------------------------------------

		public override void CheckAll ()
		{
			m_vOutbox.CheckAll ();
		}

		//---------------------------------------------------------------------------

		public override bool EnableCheckAll {

			get {
				return (m_vOutbox.EnableCheckAll);
			}
		}

		//---------------------------------------------------------------------------

		public ICommand GetSendOrdersCommand (OnlineBanking aOnlineBanking)
		{
			// The dispatcher passed to CommandSendOrders invokes each action at once on the
			// calling thread.
			return (new CommandSendOrders (Model, fnAction => fnAction (), aOnlineBanking));
		}

		//---------------------------------------------------------------------------

		public bool HaveActiveOrders {

			get {
				return (m_vOutbox.HaveActiveOrders);
			}
		}

		//---------------------------------------------------------------------------

		public OutboxOrder GetDefault ()
		{
			// Prefers the first active order. With none active it falls back to the last order in
			// the outbox, and an empty outbox yields null.
			if (m_vOutbox.Count > 0) {

				OutboxOrder[]	vActiveOrders = m_vOutbox.GetActiveOrders ();

				if (vActiveOrders.Length > 0)
					return (vActiveOrders[0]);

				return (m_vOutbox [m_vOutbox.Count - 1]);
			}

			return (null);
		}

		//---------------------------------------------------------------------------

		public void BeginUpdate ()
		{
			m_vOutbox.BeginUpdate ();
		}

		//---------------------------------------------------------------------------

		public void EndUpdate ()
		{
			m_vOutbox.EndUpdate ();
		}

		//---------------------------------------------------------------------------

		protected override void OnProvideObjects (List<OutboxOrder> vObjects)
		{
			foreach (OutboxOrder o in m_vOutbox) {

				vObjects.Add (o);
			}
		}

		//---------------------------------------------------------------------------

		protected override void OnSortObjects (List<OutboxOrder> vObjects)
		{
			// Sorting goes by date through OutboxOrderDateComparer, with the direction taken from
			// ViewSettings.SortOrderDescending.
			IComparer <OutboxOrder>		aSortOrder = new OutboxOrderDateComparer (ViewSettings.SortOrderDescending);

			vObjects.Sort (aSortOrder);
		}

		//---------------------------------------------------------------------------

		void Outbox_Changed (object sender, EventArgs e)
		{
			// Forwards the outbox's event args to Refresh instead of null.
			Refresh (e);
		}

		//---------------------------------------------------------------------------

		Outbox		m_vOutbox;
	}
}
