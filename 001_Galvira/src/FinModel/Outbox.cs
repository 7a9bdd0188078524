/*
 * Holds the outbox orders as a model collection persisted in binary form and manages their life
 * cycle. PostOrder purges outdated finished orders, stamps and activates a new order, adds it and
 * raises OrderPosted. Deleting either marks an order Deleted before removing it, or removes it and
 * asks the model to delete it by OID. Protocol entries are matched to orders by order reference.
 * Loading from binary data rebuilds orders without going through PostOrder.
 */
using System;
using System.Collections.Generic;
using Galvira.Util;
using Galvira.Swift;

namespace Galvira.FinModel
{
	public class Outbox : ModelCollection
	{
		#region Events

		public event OutboxOrderEventHandler OrderPosted;
		#endregion

		#region Construction
		internal Outbox(Model aModel)
			: base(aModel, 42, PersistFormat.Bin)
		{
		}
		#endregion

		#region Properties
		/// <summary>
		/// Counts orders whose state is Active, scanning the whole collection on each call.
		/// </summary>
		public int ActiveCount
		{
			get
			{
				int i = 0;
				foreach (OutboxOrder aOutboxOrder in this)
				{
					if (aOutboxOrder.State == OutboxOrderState.Active)
						i++;
				}

				return i;
			}
		}

		public bool HaveActiveOrders
		{
			get
			{
				foreach (OutboxOrder aOutboxOrder in this)
				{
					if (aOutboxOrder.State == OutboxOrderState.Active)
						return true;
				}

				return false;
			}
		}

		public OutboxOrder[] GetActiveOrders()
		{
			List<OutboxOrder> vActiveOrders  = new List<OutboxOrder>();

			foreach (OutboxOrder aOutboxOrder in this)
			{
				if (aOutboxOrder.State == OutboxOrderState.Active)
				{
					vActiveOrders.Add(aOutboxOrder);
				}
			}
			
			return vActiveOrders.ToArray();
		}

		/// <summary>
		/// True as soon as any order reports new protocol entries.
		/// </summary>
		public bool NewProtocolEntries
		{
			get
			{
				foreach (OutboxOrder aOrder in this)
				{
					if (aOrder.NewProtocolEntries)
						return true;
				}

				return false;
			}
		}

		public OutboxOrder this[int nIndex]
		{
			get { return (OutboxOrder)base.ObjectAt(nIndex); }
		}
		#endregion

		#region Methods
		public int PostOrder(OutboxOrder aOrder)
		{
			// before accepting new order
			// delete all outdated orders
			DeleteOutdatedOrders();

			aOrder.SetEntryDateTime(DateTime.Now);
			aOrder.SetState(OutboxOrderState.Active);

			// The index comes from the base collection's Add and is returned to the caller.
			int nIndex  = base.Add(aOrder);

			OnOrderPosted(new OutboxOrderEventArgs(aOrder));

			return nIndex;
		}

		public void RetryOrder(OutboxOrder aOrder)
		{
			this.BeginUpdate();

			aOrder.RetryOrder();

			this.EndUpdate();
		}

		public void DeleteOrder(OutboxOrder aOrder, bool fDeletePaymt = false)
		{
			ModelObjectList vOrder = new ModelObjectList();

			vOrder.Add(aOrder);

			DeleteOrders(vOrder, fDeletePaymt);
		}

		/// <summary>
		/// With fDeletePaymts each order is removed from the collection and deleted in the model by
		/// its OID without being marked Deleted; otherwise Remove marks it Deleted before removing
		/// it. Both modes run inside one update bracket.
		/// </summary>
		public void DeleteOrders(ModelObjectList vOrders, bool fDeletePaymts = false)
		{
			BeginUpdate();

			foreach (OutboxOrder aOrder in vOrders)
			{
				if (fDeletePaymts)
				{
					base.RemoveObject(aOrder);
					this.Model.OutboxDelete(aOrder.OID);
				}
				else
				{
					Remove(aOrder);
				}
			}

			EndUpdate();
		}

		public void DeleteOutdatedOrders()
		{
			// Orders are collected first and deleted after the loop, so the collection is not
			// changed while it is being enumerated.
			ModelObjectList vOrdersToBeDeleted = new ModelObjectList();

			// Active orders are always kept. So are orders without an account or of an account
			// that keeps all its entries (no purge date).
			foreach (OutboxOrder aOrder in this)
			{
				// don't delete non terminated orders!
				if (aOrder.State == OutboxOrderState.Active)
					continue;

				Acct aAcct = aOrder.OrderAcct;

				// only outdate FinTS orders
				if (aAcct == null)
					continue;

				SwiftDate tTreshhold = aAcct.PurgeDate;

				if (tTreshhold.IsNull)
					continue;

				// The test is strict, so an order whose entry date equals the purge date is kept;
				// deletion uses the non-payment mode, which marks each removed order Deleted.
				if (aOrder.EntryDate < tTreshhold)
				{
					vOrdersToBeDeleted.Add(aOrder);
				}
			}

			DeleteOrders(vOrdersToBeDeleted, false);
		}

		public OutboxOrder FindOrder(int nOutboxOID)
		{
			// Non-positive OIDs are rejected without searching.
			if (nOutboxOID <= 0)
				return null;

			return (OutboxOrder)FindObject(nOutboxOID);
		}

		// Used to link CA & PP responses to original order.
		internal void ImportProtocol(OutboxOrderProtocolEntry[] vProtocol)
		{
			// A null array is ignored, entries whose reference matches no order are dropped, and
			// all additions share one update bracket.
			if (vProtocol == null) 
				return;

			this.BeginUpdate();

			for (int i = 0; i < vProtocol.Length; i++)
			{
				OutboxOrderProtocolEntry aOutboxOrderProtocolEntry = vProtocol[i];

				OutboxOrder aOrder = _FindOrderByReference(aOutboxOrderProtocolEntry.OrderReference);

				if (aOrder != null)
				{
					aOrder.AddProtocolEntry(aOutboxOrderProtocolEntry);
				}
			}

			this.EndUpdate();
		}

		public override void Remove(ModelObject aObject)
		{
			OutboxOrder aOrder = (OutboxOrder)aObject;

			// The order is marked Deleted before it leaves the collection.
			aOrder.SetState(OutboxOrderState.Deleted);

			base.RemoveObject(aObject);
		}
		#endregion

		#region Event Handlers
		protected virtual void OnOrderPosted(OutboxOrderEventArgs aEventArgs)
		{
			if (OrderPosted != null)
				OrderPosted(this, aEventArgs);
		}
		#endregion

		#region PersistBin Support
		/// <summary>
		/// Each binary record becomes an OutboxOrder added through LoadObject, so loading neither
		/// stamps, activates nor announces it as PostOrder does.
		/// </summary>
		protected override bool OnReadBin(PersistBinData aBinData)
		{
			OutboxOrder aOrder  = new OutboxOrder(this.Model, aBinData);

			LoadObject(aOrder);

			return true;
		}
		#endregion

		#region Helpers
		/// <summary>
		/// Linear search that returns the first order whose reference equals the given string, or
		/// null.
		/// </summary>
		OutboxOrder _FindOrderByReference(string sOrderReference)
		{
			foreach (OutboxOrder aOrder in this)
			{
				if (aOrder.OrderReference == sOrderReference)
					return aOrder;
			}

			return null;
		}
		#endregion
	}
}
