using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Galvira.FinTS;
using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
    // ######################################################################
    // AcctPaymts

    /// <summary>
    /// Represents the collection of one-off payments of an account: local drafts, orders in the
    /// outbox, postdated orders at the bank and advised payments, and the batches made of them.
    /// </summary>
    public sealed class AcctPaymts : ModelCollection
    {
        private Acct m_aAcct;

        internal AcctPaymts(Model aModel, Acct aAcct) : base(aModel, 42, PersistFormat.Bin)
        {
            m_aAcct = aAcct;
            // Each account keeps its payments under its own path, e.g. "Acct7" + separator + "Paymts".
            Load("Acct" + aAcct.OID.ToString() + Path.DirectorySeparatorChar + "Paymts");
        }

        public Acct Acct
        {
            get { return m_aAcct; }
        }

        public AcctPaymt this[int nIndex]
        {
            get { return (AcctPaymt)ObjectAt(nIndex); }
        }

        public AcctPaymt[] GetPaymts()
        {
            List<AcctPaymt> vPaymts = new List<AcctPaymt>(Count);
            foreach (AcctPaymt aPaymt in this)
                vPaymts.Add(aPaymt);
            return vPaymts.ToArray();
        }

        /// <summary>
        /// Adds a payment; its user category is added to the model's categories.
        /// </summary>
        public override int Add(ModelObject aObject)
        {
            AcctPaymt aPaymt = (AcctPaymt)aObject;
            if (aPaymt.Acct == null)
                aPaymt.Acct = m_aAcct;
            int nIndex = InsertObject(aPaymt);
            Model.Categories.AutoAddCategory(aPaymt.UserCategory);
            return nIndex;
        }

        /// <summary>
        /// Removes a payment; removing a batch master frees its slaves.
        /// </summary>
        public override void Remove(ModelObject aObject)
        {
            AcctPaymt aPaymt = (AcctPaymt)aObject;
            BeginUpdate();
            if ((aPaymt.State & AcctPaymtState.BatchMaster) != 0)
                _ReleaseSlaves(aPaymt);
            RemoveObject(aPaymt);
            EndUpdate();
        }

        // ==================================================================================================
        // Batches

        /// <summary>
        /// The slaves of a batch master, in the collection's order.
        /// </summary>
        /// <summary>
        /// The payments with any of the states nStates and none of the flags nExcludeFlags.
        /// </summary>
        public AcctPaymt[] GetPaymts(AcctPaymtState nStates, AcctPaymtState nExcludeFlags)
        {
            List<AcctPaymt> vPaymts = new List<AcctPaymt>(Count);
            foreach (AcctPaymt aPaymt in this)
                if ((aPaymt.State & nStates) != 0 && (aPaymt.State & nExcludeFlags) == 0)
                    vPaymts.Add(aPaymt);
            return vPaymts.ToArray();
        }

        public ModelObjectList GetBatch(AcctPaymt aMasterPaymt)
        {
            ModelObjectList vBatch = new ModelObjectList();
            if (aMasterPaymt == null)
                return vBatch;
            int nBatchOID = aMasterPaymt.BatchOID;
            foreach (AcctPaymt aPaymt in this) {
                if ((aPaymt.State & AcctPaymtState.BatchSlave) != 0 && aPaymt.BatchOID == nBatchOID)
                    vBatch.Add(aPaymt);
            }
            return vBatch;
        }

        public int GetBatchCount(AcctPaymt aMasterPaymt)
        {
            return GetBatch(aMasterPaymt).Count;
        }

        public AcctPaymt FindBatchMaster(int nBatchOID)
        {
            foreach (AcctPaymt aPaymt in this) {
                if ((aPaymt.State & AcctPaymtState.BatchMaster) != 0 && aPaymt.BatchOID == nBatchOID)
                    return aPaymt;
            }
            return null;
        }

        /// <summary>
        /// Makes one batch master of the given local payments of this account, which must be
        /// able to form a batch (Model.CanCreateBatch).
        /// </summary>
        public AcctPaymt MakeBatch(ModelObjectList vPaymts, PaymtClass nPaymtClass)
        {
            AcctPaymt aFirst = (AcctPaymt)vPaymts[0];
            BeginUpdate();
            AcctPaymt aMaster = new AcctPaymt(m_aAcct, aFirst.Debit);
            aMaster.Class = nPaymtClass;
            aMaster.State |= AcctPaymtState.BatchMaster;
            aMaster.BatchOID = Model.GenerateOID();
            aMaster.ScheduledDate = aFirst.ScheduledDate;
            aMaster.PmtInfId = aFirst.PmtInfId;
            if (!aFirst.Debit) {
                aMaster.CreditorId = aFirst.CreditorId;
                aMaster.LocalInstrumentCode = aFirst.LocalInstrumentCode;
                aMaster.SequenceType = aFirst.SequenceType;
            }
            foreach (AcctPaymt aPaymt in vPaymts) {
                aPaymt.BeginUpdate();
                aMaster.Amount += Model.ExchangeRates.Convert(aPaymt.CurrencyCode, aMaster.CurrencyCode, aPaymt.Amount);
                aPaymt.State |= AcctPaymtState.BatchSlave;
                aPaymt.BatchOID = aMaster.BatchOID;
                aPaymt.EndUpdate();
            }
            aMaster.UpdateBatchPaymtPurpose(vPaymts.Count);
            Add(aMaster);
            EndUpdate();
            return aMaster;
        }

        /// <summary>
        /// Dissolves a batch: the master goes, the slaves become single payments again.
        /// </summary>
        public void BreakBatch(AcctPaymt aMasterPaymt)
        {
            BeginUpdate();
            _ReleaseSlaves(aMasterPaymt);
            RemoveObject(aMasterPaymt);
            EndUpdate();
        }

        private void _ReleaseSlaves(AcctPaymt aMasterPaymt)
        {
            foreach (AcctPaymt aSlave in GetBatch(aMasterPaymt)) {
                aSlave.State &= ~AcctPaymtState.BatchSlave;
                aSlave.BatchOID = 0;
            }
        }

        // ==================================================================================================
        // Downloads and imports

        /// <summary>
        /// Replaces the advised payments by the ones just reported by the bank.
        /// </summary>
        public void ReplaceAdvisedPaymts(IList<AcctStmtEntry> vAdvised)
        {
            BeginUpdate();
            RemoveObjects(_Select(AcctPaymtState.AdvisedPaymt));
            if (vAdvised != null) {
                foreach (AcctStmtEntry aEntry in vAdvised) {
                    AcctPaymt aPaymt = new AcctPaymt(aEntry);
                    aPaymt.Acct = m_aAcct;
                    InsertObject(aPaymt);
                }
            }
            EndUpdate();
        }

        /// <summary>
        /// Replaces the postdated orders at the bank by the ones just downloaded. Local payments
        /// whose order matches a downloaded one are taken over by it.
        /// </summary>
        public void ReplaceBankPostdatedRemitts(AcctPaymt[] vPaymts)
        {
            BeginUpdate();
            RemoveObjects(_Select(AcctPaymtState.PostdatedRemitt));
            if (vPaymts != null) {
                foreach (AcctPaymt aPaymt in vPaymts) {
                    AcctPaymt aSent = FindBestMatch(aPaymt, 5, AcctPaymtState.OutboxRemittSent, SwiftDate.NullDate, SwiftDate.NullDate);
                    if (aSent != null)
                        RemoveObject(aSent);
                    aPaymt.Acct = m_aAcct;
                    aPaymt.State = AcctPaymtState.PostdatedRemitt;
                    InsertObject(aPaymt);
                }
            }
            EndUpdate();
        }

        /// <summary>
        /// Adds a foreign payment (DTAZV) as a local payment.
        /// </summary>
        public void ImportFinIntRemitt(FinIntRemitt aRemitt)
        {
            AcctPaymt aPaymt = new AcctPaymt(m_aAcct, true);
            aPaymt.ImportFinIntRemitt(aRemitt);
            Add(aPaymt);
        }

        // ==================================================================================================
        // Outbox routing

        internal void OutboxNotify(OutboxOrder aOrder)
        {
            BeginUpdate();
            foreach (AcctPaymt aPaymt in this)
                if (aPaymt.OutboxOID == aOrder.OID)
                    aPaymt.OutboxNotify(aOrder);
            EndUpdate();
        }

        internal void OutboxDelete(int nOutboxOID)
        {
            BeginUpdate();
            foreach (AcctPaymt aPaymt in this) {
                if (aPaymt.OutboxOID == nOutboxOID) {
                    // The order was withdrawn: the payment is a local draft again.
                    aPaymt.OutboxOID = 0;
                    aPaymt.State = (aPaymt.State & AcctPaymtState.BatchFlags) | AcctPaymtState.Local;
                }
            }
            EndUpdate();
        }

        // ==================================================================================================
        // Totals

        public decimal TotalAmount()
        {
            decimal dTotal = 0;
            foreach (AcctPaymt aPaymt in this)
                if ((aPaymt.State & AcctPaymtState.BatchSlave) == 0)
                    dTotal += aPaymt.DecValue;
            return dTotal;
        }

        public decimal TotalAmount(string sCurrencyCode)
        {
            decimal dTotal = 0;
            foreach (AcctPaymt aPaymt in this)
                if ((aPaymt.State & AcctPaymtState.BatchSlave) == 0)
                    dTotal += aPaymt.DecValueInCurrency(sCurrencyCode);
            return dTotal;
        }

        /// <summary>
        /// The number of local payments that are due today or earlier.
        /// </summary>
        public int TotalCountDue
        {
            get {
                int nCount = 0;
                SwiftDate tNow = SwiftDate.Now;
                foreach (AcctPaymt aPaymt in this)
                    if (aPaymt.IsDue(tNow))
                        nCount++;
                return nCount;
            }
        }

        public int TotalCountEmphasized
        {
            get {
                int nCount = 0;
                foreach (AcctPaymt aPaymt in this)
                    if (aPaymt.IsEmphasized)
                        nCount++;
                return nCount;
            }
        }

        // ==================================================================================================
        // Match support

        /// <summary>
        /// Finds the payment in the given states that best matches the archetype, scheduled
        /// within the dates given (a null date does not limit).
        /// </summary>
        internal AcctPaymt FindBestMatch(Paymt aArchetypePaymt, int nMinScore, AcctPaymtState nStates, SwiftDate tMinDate, SwiftDate tMaxDate)
        {
            AcctPaymt aMatch = null;
            int nHighScore = 0;
            int nHighCount = 0;
            foreach (AcctPaymt aPaymt in this) {
                if ((aPaymt.State & nStates) == 0 || (aPaymt.State & AcctPaymtState.BatchSlave) != 0)
                    continue;
                if (!tMinDate.IsNull && aPaymt.ScheduledDate < tMinDate)
                    continue;
                if (!tMaxDate.IsNull && aPaymt.ScheduledDate > tMaxDate)
                    continue;
                int nScore = aPaymt.Match(aArchetypePaymt);
                if (nScore > 0) {
                    if (nScore > nHighScore) {
                        aMatch = aPaymt;
                        nHighScore = nScore;
                        nHighCount = 1;
                    } else if (nScore == nHighScore) {
                        nHighCount++;
                    }
                }
            }
            // As for standing orders, only a unique best match counts.
            return (nHighScore >= nMinScore && nHighCount == 1) ? aMatch : null;
        }

        /// <summary>
        /// All payments of the list in the given states, scheduled within the dates given (a
        /// null date does not limit), that match the archetype with at least the minimum score,
        /// best first.
        /// </summary>
        public static PaymtMatch[] FindMatches(Paymt aArchetypePaymt, AcctPaymts vPaymts, int nMinScore, AcctPaymtState nStates, SwiftDate tMinDate, SwiftDate tMaxDate)
        {
            List<PaymtMatch> vMatches = new List<PaymtMatch>();
            foreach (AcctPaymt aPaymt in vPaymts) {
                if ((aPaymt.State & nStates) == 0 || (aPaymt.State & AcctPaymtState.BatchSlave) != 0)
                    continue;
                if (!tMinDate.IsNull && aPaymt.ScheduledDate < tMinDate)
                    continue;
                if (!tMaxDate.IsNull && aPaymt.ScheduledDate > tMaxDate)
                    continue;
                int nScore = aPaymt.Match(aArchetypePaymt);
                if (nScore >= nMinScore)
                    vMatches.Add(new PaymtMatch(aPaymt, nScore));
            }
            vMatches.Sort((a, b) => b.Score.CompareTo(a.Score));
            return vMatches.ToArray();
        }

        /// <summary>
        /// Finds the batch master in the given states that matches a statement entry booking the
        /// whole batch.
        /// </summary>
        internal AcctPaymt FindBatchMatch(AcctStmtEntry aMasterEntry, AcctPaymtState nStates)
        {
            AcctPaymt aMatch = null;
            int nHighScore = 0;
            foreach (AcctPaymt aPaymt in this) {
                if ((aPaymt.State & AcctPaymtState.BatchMaster) == 0 || (aPaymt.State & nStates) == 0)
                    continue;
                int nScore = aPaymt.Match(aMasterEntry);
                if (nScore > nHighScore) {
                    aMatch = aPaymt;
                    nHighScore = nScore;
                }
            }
            return aMatch;
        }

        // ==================================================================================================
        // Persistence and events

        protected override bool OnReadBin(PersistBinData aBinData)
        {
            AcctPaymt aPaymt = new AcctPaymt(Model, m_aAcct, aBinData);
            LoadObject(aPaymt);
            return true;
        }

        protected override void OnChanged(EventArgs aArgs)
        {
            base.OnChanged(aArgs);
            m_aAcct.OnContentChanged(EventArgs.Empty);
        }

        private IList _Select(AcctPaymtState nStates)
        {
            ArrayList vSelected = new ArrayList();
            foreach (AcctPaymt aPaymt in this)
                if ((aPaymt.State & nStates) != 0)
                    vSelected.Add(aPaymt);
            return vSelected;
        }
    }


    // ######################################################################
    // PaymtsCollection

    /// <summary>
    /// The payments of one kind of an account, as the payment forms add them.
    /// </summary>
    public sealed class PaymtsCollection
    {
        private ModelCollection m_aCollection;

        internal PaymtsCollection(ModelCollection aCollection)
        {
            m_aCollection = aCollection;
        }

        public void Add(Paymt aPaymt)
        {
            m_aCollection.Add(aPaymt);
        }
    }

    /// <summary>
    /// A payment that matches another, with the score of the match.
    /// </summary>
    public sealed class PaymtMatch
    {
        public PaymtMatch(Paymt aPaymt, int nScore)
        {
            Paymt = aPaymt;
            Score = nScore;
        }

        public Paymt Paymt { get; }
        public int Score { get; }
    }
}
