/*
 * Lists the standing orders of the selected accounts, hiding deleted ones and sorting by payment
 * date, with a status line summing their monthly values in the status currency. It refreshes on
 * construction and again whenever the NotifyAdvanceDays setting changes. Dispose removes that
 * subscription once, guarded by a flag, and the badge counts emphasized orders across all selected
 * accounts.
 */
using System;
using System.Collections.Generic;
using Galvira.FinModel;

namespace Galvira.BankingViews
{
	public class AcctStosView : AcctView<AcctSto>
	{
		// Constructor and Dispose:

		public AcctStosView(Model aModel) : base(aModel, ViewID.AcctStos, OnlineSendReceiveFlags.ReceiveStos, Txt.Get("AcctStosView_SendReceiveCaption"))
		{
			// Fields:

			m_fViewSettings = true;
			ViewSettings.Changed += ViewSettings_Changed;

			// Initial refresh:

			Refresh(null);
		}

		public override void Dispose()
		{
			// Fields:

			if (m_fViewSettings)
			{
				ViewSettings.Changed -= ViewSettings_Changed;
				m_fViewSettings = false;
			}

			base.Dispose();
		}

		#region AcctStosView stuff:

		/// <summary>
		/// Order and Transfer are offered only when ModelOEM.NoOrders is false, while Standing and
		/// Payee are offered in every case.
		/// </summary>
		public PaymtIcon[] GetPossiblePaymtIcons()
		{
			List<PaymtIcon> vPossibleIcons = new List<PaymtIcon>();

			if (!ModelOEM.NoOrders)
			{
				vPossibleIcons.Add(PaymtIcon.Order);
				vPossibleIcons.Add(PaymtIcon.Transfer);
			}

			vPossibleIcons.Add(PaymtIcon.Standing);
			vPossibleIcons.Add(PaymtIcon.Payee);
			return vPossibleIcons.ToArray();
		}

		/// <summary>
		/// The new standing order belongs to the session's first account; null when there is none.
		/// </summary>
		public AcctSto NewSto(bool fDebit)
		{
			Acct aAcct = this.Session.FirstAcct;

			if (aAcct == null)
				return null;

			return new AcctSto(aAcct, fDebit);
		}
		
		#endregion

		#region View stuff:

		/// <summary>
		/// Descending OID or scheduled date scrolls to the bottom and ascending to the top, the
		/// reverse of the statement view. The default-order rule is the same as in the statement
		/// view.
		/// </summary>
		public override TableScrollPosition DefaultScrollPosition
		{
			get
			{
				if (SortColumn == "OID" || SortColumn == "ScheduledDate")
				{
					return SortOrder == TableSortOrder.Descending ? TableScrollPosition.Bottom : TableScrollPosition.Top;
				}

				if (SortColumn == null || SortOrder == TableSortOrder.Default)
				{
					return ViewSettings.SortOrderDescending ? TableScrollPosition.Top : TableScrollPosition.Bottom;
				}

				return TableScrollPosition.Top;
			}
		}

		public override int BadgeCount
		{
			get
			{
				int nBadgeCount = 0;

				foreach (Acct aAcct in SelectedAccts)
				{
					AcctStos vStos = aAcct.Stos;
					nBadgeCount += vStos.TotalCountEmphasized;
				}

				return nBadgeCount;
			}
		}
		
		#endregion

		// AcctView implementation:

		protected override ModelCollection OnGetCollection(Acct aAcct)
		{
			return aAcct.Stos;
		}

		protected override void OnSortObjects(List<AcctSto> vObjects)
		{
			// The comparer receives the inverse of SortOrderDescending, so these rows run opposite
			// to the configured statement order.
			IComparer<AcctSto> aComparer = new PaymtDateComparer<AcctSto>(!ViewSettings.SortOrderDescending);

			vObjects.Sort(aComparer);
		}

		protected override bool OnFilterObject(AcctSto aObject)
		{
			return !aObject.IsDeleted;
		}

		/// <summary>
		/// Sums each order's monthly value converted to sCurrency; orders worth 100 and 50 a month
		/// give 150.
		/// </summary>
		protected override void OnGetStatus(ICollection<AcctSto> vObjects, string sCurrency, out string sStatusLabel, out decimal nStatusValue)
		{
			sStatusLabel = Txt.Get("AcctStosView_StatusLabel");
			nStatusValue = 0;

			foreach (AcctSto aSto in vObjects)
				nStatusValue += aSto.MonthlyValueInCurrency(sCurrency);
		}

		private void ViewSettings_Changed(object sender, ViewSettingsChangedEventArgs e)
		{
			if (e.Setting == "NotifyAdvanceDays")
				Refresh(e);
		}

		#region Fields:

		private bool m_fViewSettings;

		#endregion
	}
}
