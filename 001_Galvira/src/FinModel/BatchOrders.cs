using System;
using System.Collections;
using System.Collections.Generic;

using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.BatchOrders

	/// <summary>
	/// Batch (collective) orders made of selected payments, on top of the model's batching.
	/// </summary>
	public static class BatchOrders
	{
		/// <summary>
		/// The collective order the selected payments would make: SEPA or international, taken
		/// from the first payment; None if they cannot form one that its account can send.
		/// </summary>
		public static OutboxOrderType CanObtainBatchOrder(ModelObjectList vPaymts)
		{
			if (vPaymts == null || vPaymts.Count == 0 || !(vPaymts[0] is AcctPaymt))
				return OutboxOrderType.None;
			AcctPaymt aFirst = (AcctPaymt)vPaymts[0];
			OutboxOrderType nOrderType = _GetBatchOrderType(aFirst.Class, aFirst.Debit);
			if (nOrderType == OutboxOrderType.None || aFirst.Acct == null || !aFirst.Acct.OpensOrder(nOrderType))
				return OutboxOrderType.None;
			// A single batch master is itself the order; other selections must be able to form one.
			if (vPaymts.Count == 1 && (aFirst.State & AcctPaymtState.BatchMaster) != 0)
				return nOrderType;
			return Model.CanCreateBatch(vPaymts, aFirst.Class) ? nOrderType : OutboxOrderType.None;
		}

		/// <summary>
		/// The batch master of the selection, made if needed; with fDoNotBatchSinglePaymt a single
		/// payment is returned as it is. Null if the selection cannot form a batch.
		/// </summary>
		public static AcctPaymt ObtainBatchOrder(ModelObjectList vPaymts, bool fDoNotBatchSinglePaymt)
		{
			if (vPaymts == null || vPaymts.Count == 0 || !(vPaymts[0] is AcctPaymt))
				return null;
			return Model.ObtainBatch(vPaymts, ((AcctPaymt)vPaymts[0]).Class, fDoNotBatchSinglePaymt);
		}

		/// <summary>
		/// Joins the payments into batches where they fit together; the result holds the batch
		/// masters and the payments left single.
		/// </summary>
		public static ModelObjectList MakeBatches(ICollection vPaymts, bool fWithPmtInfIdOnly)
		{
			foreach (AcctPaymt aPaymt in vPaymts)
				return aPaymt.Model.MakeBatches(vPaymts, fWithPmtInfIdOnly);
			return new ModelObjectList();
		}

		/// <summary>
		/// True if the selection holds only local batch masters.
		/// </summary>
		public static bool CanBreakBatch(ModelObjectList vPaymts)
		{
			if (vPaymts == null || vPaymts.Count == 0)
				return false;
			foreach (ModelObject aObject in vPaymts) {
				AcctPaymt aPaymt = aObject as AcctPaymt;
				if (aPaymt == null || (aPaymt.State & AcctPaymtState.BatchMaster) == 0)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Dissolves the batches and returns their payments, which are single again.
		/// </summary>
		public static ModelObjectList BreakBatch(ModelObjectList vBatchMasters)
		{
			ModelObjectList vPaymts = new ModelObjectList();
			foreach (AcctPaymt aMaster in vBatchMasters) {
				AcctPaymts vAcctPaymts = aMaster.Acct.Paymts;
				vPaymts.AddList(vAcctPaymts.GetBatch(aMaster));
				vAcctPaymts.BreakBatch(aMaster);
			}
			return vPaymts;
		}

		private static OutboxOrderType _GetBatchOrderType(PaymtClass nClass, bool fDebit)
		{
			switch (nClass) {
			case PaymtClass.SEPA:   return fDebit ? OutboxOrderType.SepaMultRemitt : OutboxOrderType.SepaMultDirDeb;
			case PaymtClass.DTAZV:  return fDebit ? OutboxOrderType.MultIntRemitt : OutboxOrderType.None;
			}
			return OutboxOrderType.None;
		}
	}

	/////////////////////////////////////////////////////////////////////////
	// FinModel.BulkOrders

	/// <summary>
	/// Several local payments sent at once, each as the order its account makes of it.
	/// </summary>
	public static class BulkOrders
	{
		/// <summary>
		/// True if the selection holds more than one payment and each opens an order.
		/// </summary>
		public static bool CanBulkSubmitOrder(ModelObjectList vPaymts)
		{
			if (vPaymts == null || vPaymts.Count < 2)
				return false;
			foreach (ModelObject aObject in vPaymts) {
				AcctPaymt aPaymt = aObject as AcctPaymt;
				if (aPaymt == null || !aPaymt.Acct.OpensOrder(aPaymt.DeriveOrderType()))
					return false;
			}
			return true;
		}

		/// <summary>
		/// Posts each payment to the outbox as its order and returns the orders.
		/// </summary>
		public static OutboxOrder[] BulkSubmitOrder(Model aModel, ICollection vPaymts)
		{
			List<OutboxOrder> vOrders = new List<OutboxOrder>(vPaymts.Count);
			foreach (AcctPaymt aPaymt in vPaymts) {
				OutboxOrderType nOrderType = aPaymt.DeriveOrderType();
				OutboxOrder aOrder = aPaymt.CanSubmitOrder(nOrderType) ? aPaymt.SubmitOrder(aModel.Outbox, nOrderType) : null;
				if (aOrder != null)
					vOrders.Add(aOrder);
			}
			return vOrders.ToArray();
		}
	}

	/////////////////////////////////////////////////////////////////////////
	// FinModel.AcctPaymtsNotification, AcctStosNotification

	/// <summary>
	/// The home screen's note on the local payments due within the notice days
	/// (ViewSettings.NotifyAdvanceDays); it goes when none is due.
	/// </summary>
	public static class AcctPaymtsNotification
	{
		private const string NOTIFICATIONKEY = "AcctPaymtsNotification";

		public static void ProduceNotifications(Model aModel)
		{
			SwiftDate tDue = new SwiftDate(DateTime.Today.AddDays(ViewSettings.NotifyAdvanceDays));
			int nCount = 0;
			foreach (Acct aAcct in aModel.Accts)
				if (aAcct.Paymts != null)
					foreach (AcctPaymt aPaymt in aAcct.Paymts)
						if (aPaymt.IsDue(tDue))
							nCount++;
			_Produce(aModel, NOTIFICATIONKEY, nCount, "AcctPaymtsNotification_Due", ViewID.Payments);
		}

		internal static void _Produce(Model aModel, string sKey, int nCount, string sTextKey, ViewID nViewID)
		{
			aModel.Notifications.RemoveByKey(sKey);
			if (nCount > 0)
			{
				ModelNotification aNotification = new ModelNotification(sKey, ModelNotificationSeverity.Warning, Txt.Format(sTextKey, nCount), ModelNotificationAction.ShowView);
				aNotification.ActionContext = nViewID;
				aModel.Notifications.Add(aNotification);
			}
		}
	}

	/// <summary>
	/// The home screen's note on the standing orders due within the notice days.
	/// </summary>
	public static class AcctStosNotification
	{
		private const string NOTIFICATIONKEY = "AcctStosNotification";

		public static void ProduceNotifications(Model aModel)
		{
			SwiftDate tDue = new SwiftDate(DateTime.Today.AddDays(ViewSettings.NotifyAdvanceDays));
			int nCount = 0;
			foreach (Acct aAcct in aModel.Accts)
				if (aAcct.Stos != null)
					foreach (AcctSto aSto in aAcct.Stos)
						if (aSto.IsDue(tDue) && AcctStos.CanMakePaymts(new AcctSto[] { aSto }))
							nCount++;
			AcctPaymtsNotification._Produce(aModel, NOTIFICATIONKEY, nCount, "AcctStosNotification_Due", ViewID.StandingOrders);
		}
	}

	/////////////////////////////////////////////////////////////////////////
	// FinModel.AcctOrdersNotification

	public static class AcctOrdersNotification
	{
		/// <summary>
		/// The local standing orders of the accounts (all accounts without a selection) that
		/// are due today and can be made into payments.
		/// </summary>
		public static ICollection GetAllAcctStosForNotification(Model aModel, Acct[] vAccts)
		{
			List<AcctSto> vStos = new List<AcctSto>();
			SwiftDate tToday = SwiftDate.Now;
			foreach (Acct aAcct in (vAccts != null && vAccts.Length > 0) ? (IEnumerable)vAccts : aModel.Accts) {
				if (aAcct.Stos == null)
					continue;
				foreach (AcctSto aSto in aAcct.Stos)
					if (aSto.IsDue(tToday) && AcctStos.CanMakePaymts(new AcctSto[] { aSto }))
						vStos.Add(aSto);
			}
			return vStos;
		}
	}
}
