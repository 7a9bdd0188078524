using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Galvira.Swift;
using Galvira.Util;
namespace Galvira.FinModel
{
    // ######################################################################
    // AcctStos

    /// <summary>
    /// Represents the collection of standing orders for an individual bank account.
    /// </summary>
    public sealed class AcctStos : ModelCollection
    {
        private Acct m_aAcct;

        /// <summary>
        /// Initializes a new instance of the <see cref="AcctStos"/> class.
        /// </summary>
        /// <param name="aModel">The model.</param>
        /// <param name="aAcct">The account.</param>
        internal AcctStos(Model aModel, Acct aAcct) : base(aModel, PersistTypes.AcctSto, PersistFormat.Bin)
        {
            m_aAcct = aAcct;
            // Each account keeps its orders under its own path built from the account OID, e.g.
            // OID 7 gives "Acct7" + separator + "Stos".
            string strPrivPath = "Acct" + aAcct.OID.ToString() + Path.DirectorySeparatorChar + "Stos";
            Load(strPrivPath);

            // Convert any local DTAUS standing orders to SEPA
            BeginUpdate();
            // Only local orders of the DTAUS class are converted; other states and classes are
            // left as read. BeginUpdate and EndUpdate group the conversions into one change.
            foreach (AcctSto aSto in this)
                if (aSto.State == AcctStoState.Local && aSto.Class == PaymtClass.DTAUS)
                    aSto.ConvertDtausToSepa();
            EndUpdate();
        }


        /// <summary>
        /// Gets the account.
        /// </summary>
        /// <value>The account.</value>
        public Acct Acct
        {
            get { return m_aAcct; }
        }

        /// <summary>
        /// Gets the <see cref="Galvira.FinModel.AcctSto"/> with the specified index.
        /// </summary>
        /// <value>The standing order.</value>
        public AcctSto this[int nIndex]
        {
            get { return (AcctSto)ObjectAt(nIndex); }
        }

        /// <summary>
        /// Adds the specified standing order.
        /// </summary>
        /// <param name="aObject">The standing order</param>
        /// <returns>The index of the added standing order.</returns>
        public override int Add(ModelObject aObject)
        {
            AcctSto aSto = (AcctSto)aObject;
            int nIndex = InsertObject(aSto);
            // The order's user category is added to the model's categories, so a category used by
            // a standing order always exists there.
            Model.Categories.AutoAddCategory(aSto.UserCategory);
            return nIndex;
        }

        /// <summary>
        /// Removes the specified standing orders.
        /// </summary>
        /// <param name="vStos">The standing orders.</param>
        public void Remove(ModelObjectList vStos)
        {
            RemoveObjects(vStos);
        }

        /// <summary>
        /// Removes the standing orders with the specified states.
        /// </summary>
        /// <param name="nStates">The states of the standing orders to be removed.</param>
        /// <returns>The removed standing orders.</returns>
        public IList Remove(AcctStoState nStates)
        {
            IList vRemoved = _Select(nStates);
            RemoveObjects(vRemoved);
            return vRemoved;
        }

        /// <summary>
        /// Replaces the specified standing orders.
        /// </summary>
        /// <param name="nStates">The states of the standing orders to be removed.</param>
        /// <param name="vStos">The new standing orders.</param>
        public void Replace(AcctStoState nStates, AcctSto[] vStos)
        {
            // Removal, insertion and rescheduling run inside one update, so listeners see a single
            // change.
            BeginUpdate();
            // Removal happens before the new orders are inserted, and the removed list is kept to
            // look up categories by OrderID below.
            IList vRemoved = Remove(nStates);
            if (vStos != null)
            {
                for (int i = 0; i < vStos.Length; i++)
                {
                    AcctSto aNew = vStos[i];
                    // Carry the user category over from a removed order with the same OrderID, so
                    // replacing the orders keeps the user's categorisation. Only new orders
                    // without their own category and with an OrderID take it, and the first
                    // matching removed order wins.
                    if (aNew.UserCategory == null && aNew.OrderID != null)
                    {
                        for (int j = 0; j < vRemoved.Count; j++)
                        {
                            AcctSto aOld = (AcctSto)vRemoved[j];
                            if (aOld.OrderID == aNew.OrderID)
                            {
                                aNew.UserCategory = aOld.UserCategory;
                                break;
                            }
                        }
                    }
                    InsertObject(aNew);
                }
            }
            // New orders are inserted unscheduled and unsorted, so the whole collection is
            // rescheduled and sorted before EndUpdate.
            Reschedule();
            EndUpdate();
        }


        /// <summary>
        /// Reschedules all standing orders.
        /// </summary>
        public void Reschedule()
        {
            BeginUpdate();
            foreach (AcctSto aSto in this)
                aSto.Reschedule();
            SortObjects();
            EndUpdate();
        }

        /// <summary>
        /// Determines whether the specified standing orders can be paid.
        /// </summary>
        /// <param name="vStos">The standing orders.</param>
        /// <returns>
        /// 	<c>true</c> if they can be paid, otherwise <c>false</c>.
        /// </returns>
        public static bool CanMakePaymts(IEnumerable vStos)
        {
            foreach (AcctSto aSto in vStos)
                if (aSto.State != AcctStoState.Local || !aSto.CanCreateSepa(false, null))
                    return false;
            return true;
        }

        /// <summary>
        /// Creates the payments for the specified standing orders.
        /// </summary>
        /// <param name="vStos">The standing ordders.</param>
        /// <param name="fBatch"><c>true</c> if the payments should be batched.</param>
        /// <returns>The created payments or <c>null</c> if not possible</returns>
        public static ModelObjectList MakePaymts(ICollection vStos, bool fBatch)
        {
            // Validate standing orders
            if (!CanMakePaymts(vStos))
                return null;

            // Collect a paymt for each standing order
            ModelObjectList vPaymts = new ModelObjectList(vStos.Count);
            foreach (AcctSto aSto in vStos)
            {
                // Each payment is created in SEPA format whatever the order's own class, which is
                // why CanMakePaymts requires every order to be able to create SEPA.
                AcctPaymt aPaymt = aSto.CreatePaymt(PaymtClass.SEPA, aSto.Debit);
                aSto.Acct.Paymts.Add(aPaymt);
                vPaymts.Add(aPaymt);
                // The schedule is advanced once per created payment, so the same due date is not
                // paid twice.
                aSto.BumpSchedule();
            }

            // Batch the paymts we just created if multiple
            if (fBatch && vPaymts.Count > 1)
            {
                vPaymts[0].Model.MakeBatches(vPaymts, false);
            }

            return vPaymts;
        }

        internal void OutboxNotify(OutboxOrder aOrder)
        {
            foreach (AcctSto aSto in this)
                if (aSto.OutboxOID == aOrder.OID)
                    aSto.OutboxNotify(aOrder);
            // Rescheduling runs after every notification, even when no order refers to the outbox
            // order.
            Reschedule();
        }

        internal void OutboxDelete(int nOutboxOID)
        {
            // Make a list of affected standing orders
            ModelObjectList vDelStos = new ModelObjectList();
            foreach (AcctSto aSto in this)
                if (aSto.OutboxOID == nOutboxOID)
                    vDelStos.Add(aSto);
            // All orders pointing at the deleted outbox entry are removed together, including none
            // if the list is empty.
            RemoveList(vDelStos);
        }

        /// <summary>
        /// Gets the total amount of all standing orders.
        /// </summary>
        /// <returns>The total amount</returns>
        public decimal TotalAmount()
        {
            decimal decTotal = 0;
            foreach (AcctSto aSto in this)
                decTotal += aSto.DecValue;
            return decTotal;
        }

        /// <summary>
        /// Gets the total amount of all standing orders due at the specified date.
        /// </summary>
        /// <param name="tDueDate">The due date.</param>
        /// <returns>The total due amount</returns>
        public decimal TotalAmountDue(DateTime tDueDate)
        {
            decimal decTotal = 0;
            SwiftDate swDueDate = new SwiftDate(tDueDate);
            foreach (AcctSto aSto in this)
                if (!aSto.NextScheduledDate.IsNull && aSto.NextScheduledDate <= swDueDate)
                    decTotal += aSto.DecValue;
            return decTotal;
        }

        /// <summary>
        /// Gets the number of standing orders of this account that are due now.
        /// </summary>
        /// <value>The total count due</value>
        public int TotalCountDue
        {
            get
            {
                int nResult = 0;
                SwiftDate swNow = SwiftDate.Now;
                foreach (AcctSto aSto in this)
                    if (aSto.IsDue(swNow))
                        nResult++;
                return nResult;
            }
        }

        /// <summary>
        /// Gets the number of standing orders of this account that the list emphasizes.
        /// </summary>
        public int TotalCountEmphasized
        {
            get
            {
                int nResult = 0;
                foreach (AcctSto aSto in this)
                    if (aSto.IsEmphasized)
                        nResult++;
                return nResult;
            }
        }

        // ==================================================================================================
        // Match support

        /// <summary>
        /// Finds the standing order that best matches the specified paymt archetype.
        /// </summary>
        /// <param name="aArchetypePaymt">The paymt archetype.</param>
        /// <param name="nStates">The states to restrict the search.</param>
        /// <param name="nMinScore">The minimum score to accept.</param>
        /// <returns>The standing order found, or <c>null</c> if none.</returns>
        internal AcctSto FindBestMatch(Paymt aArchetypePaymt, AcctStoState nStates, int nMinScore)
        {
            AcctSto aMatch = null;
            int nHighScore = 0;
            int nHighCount = 0;
            foreach (AcctSto aSto in this)
            {
                // nStates is a flag set; an order is searched if its state shares any flag with
                // it.
                if ((aSto.State & nStates) != 0)
                {
                    int nScore = aSto.Match(aArchetypePaymt);
                    if (nScore > 0)
                    {
                        if (nScore > nHighScore)
                        {
                            aMatch = aSto;
                            nHighScore = nScore;
                            nHighCount = 1;
                        }
                        else if (nScore == nHighScore)
                            nHighCount++;
                    }
                }
            }
            // Only a unique best match is returned: if two or more standing orders tie on the
            // highest score the result is null, as it is when the highest score is below
            // nMinScore. Orders scoring zero or less never count, so with nMinScore of zero or
            // less a payment matching nothing still yields null.
            return (nHighScore >= nMinScore && nHighCount == 1) ? aMatch : null;
        }

        // ==================================================================================================
        // UI support

        /// <summary>
        /// Gets the summary items at the current time.
        /// </summary>
        /// <param name="vItems">The summary items.</param>
        internal void GetSummaryItems(AcctSummaryItems vItems)
        {
            // Get debits and credits that are due right now
            SwiftDate swNow = SwiftDate.Now;
            List<AcctSummaryItem> vDebits = new List<AcctSummaryItem>();
            List<AcctSummaryItem> vCredits = new List<AcctSummaryItem>();
            decimal decTotDebit = 0, decTotCredit = 0;
            foreach (AcctSto aSto in this)
            {
                // Only local standing orders count
                if ((aSto.State & AcctStoState.Local) != 0)
                {
                    // There must be a next scheduled date
                    SwiftDate swDate = aSto.NextScheduledDate;
                    if (!swDate.IsNull)
                    {
                        // Date must be due now
                        if (aSto.NextScheduledDate <= swNow)
                        {
                            if (aSto.Debit)
                            {
                                vDebits.Add(new AcctSummaryItem(Model, m_aAcct, AcctSummaryFlags.Important,
                                    aSto.Caption, aSto.NextScheduledDate.ToDateTime(), aSto.DecValue,
                                    aSto.CurrencyCode));
                                // Single items show the order's own value and currency, while the
                                // totals are converted to the account currency for the grouped
                                // item.
                                decTotDebit += aSto.DecValueInAcctCurrency();
                            }
                            else
                            {
                                vCredits.Add(new AcctSummaryItem(Model, m_aAcct, AcctSummaryFlags.Important,
                                    aSto.Caption, aSto.NextScheduledDate.ToDateTime(), aSto.DecValue,
                                    aSto.CurrencyCode));
                                decTotCredit += aSto.DecValueInAcctCurrency();
                            }
                        }
                    }
                }
            }

            // Build debit and credit items
            int nDebitCount = vDebits.Count;
            int nCreditCount = vCredits.Count;
            int nMaxSummaryEntries = ViewSettings.MaxSummaryEntries;
            if (nDebitCount > 0)
            {
                // With a maximum of one entry, or more due orders than allowed entries, the orders
                // collapse into one grouped item in the account currency. The grouped item uses
                // DateTime.MinValue in place of a single date. For example, with a maximum of 3
                // and 4 due debits one grouped item is added; with 2 due debits both are listed.
                if (nMaxSummaryEntries == 1 || nDebitCount > nMaxSummaryEntries)
                    vItems.Add(new AcctSummaryItem(Model, m_aAcct,
                        AcctSummaryFlags.Important,
                        nDebitCount > 1 ? Txt.Format("AcctStos_SummaryItemDebit", nDebitCount)
                        : Txt.Get("AcctStos_SummaryItemDebitOne"),
                        DateTime.MinValue, decTotDebit, m_aAcct.Currency));
                else
                    vItems.AddRange(vDebits);
            }
            if (nCreditCount > 0)
            {
                if (nMaxSummaryEntries == 1 || nCreditCount > nMaxSummaryEntries)
                    vItems.Add(new AcctSummaryItem(Model, m_aAcct,
                        AcctSummaryFlags.Important,
                        nCreditCount > 1 ? Txt.Format("AcctStos_SummaryItemCredit", nCreditCount)
                        : Txt.Get("AcctStos_SummaryItemCreditOne"),
                        DateTime.MinValue, decTotCredit, m_aAcct.Currency));
                else
                    vItems.AddRange(vCredits);
            }
        }

        // ==================================================================================================
        // Overrides 

        /// <summary>
        /// Called when reading binary data.
        /// </summary>
        /// <param name="aBinData">The binary data.</param>
        /// <returns>
        /// 	<c>true</c> if this should be considered an instance of this class and the object should be added to the list, otherwise <c>false</c>.
        /// </returns>
        protected override bool OnReadBin(PersistBinData aBinData)
        {
            AcctSto aSto = new AcctSto(Model, m_aAcct, aBinData);
            // Records in this state are consumed but not loaded, and returning true still claims
            // the record for this class.
            if (aSto.State == AcctStoState._QuatetecFuzzy)
                return true;    // not an AcctSto

            LoadObject(aSto);
            return true;
        }

        /// <summary>
        /// Raises the <see cref="E:Changed"/> event.
        /// </summary>
        /// <param name="aArgs">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected override void OnChanged(EventArgs aArgs)
        {
            base.OnChanged(aArgs);
            // Changes to the standing orders also count as changes to the owning account's
            // content.
            m_aAcct.OnContentChanged(EventArgs.Empty);
        }

        // ==================================================================================================
        // Internal implementation

        /// <summary>
        /// Select the standing orders with the specified state.
        /// </summary>
        /// <param name="nStates">The states to select</param>
        /// <returns>The standing orders</returns>
        private IList _Select(AcctStoState nStates)
        {
            ArrayList aSelection = new ArrayList();
            foreach (AcctSto aSto in this)
            {
                // nStates is a flag set; an order is selected if its state shares any flag with
                // it, so several states can be removed in one call.
                if ((aSto.State & nStates) != 0)
                    aSelection.Add(aSto);
            }
            return aSelection;
        }
    }

    // ######################################################################
    // AcctSummaryItems

    /// <summary>
    /// Represents a collection of <see cref="AcctSummaryItem"/> instances.
    /// </summary>
    public sealed class AcctSummaryItems : Collection<AcctSummaryItem>
    {
        /// <summary>
        /// Adds a range of items to this collection
        /// </summary>
        /// <param name="vItems">The items to add.</param>
        public void AddRange(ICollection<AcctSummaryItem> vItems)
        {
            foreach (AcctSummaryItem aItem in vItems)
                Add(aItem);
        }
    }
}
