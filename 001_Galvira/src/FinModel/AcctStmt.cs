using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
    public sealed class AcctStmt : ModelCollection
    {

        // STATE -----------------------------------------------------

        Acct m_aAcct;                               // account we belong to
        AcctStmtMasterEntries m_vMasterEntries;     // split master entries

        // Multicurrency flags
        List<string> m_vsCurrencies;                // currencies of the foreign entries



        // LIFECYCLE -------------------------------------------------

        internal AcctStmt(Model aModel, Acct aAcct)
            : base(aModel, 2000, PersistFormat.Bin)
        {
            m_aAcct = aAcct;
            m_vMasterEntries = new AcctStmtMasterEntries(aModel, this);
            m_vsCurrencies = new List<string>();

            // Load the statement
            string sDir = "Acct" + aAcct.OID.ToString() + Path.DirectorySeparatorChar + "Stmt";
            Load(sDir);

            // load fixups: ensure that all the stmt lines of a PayPal account are in the same currency
            string sAcctCurrency = aAcct.Currency;
            // Load only runs the fixups after every entry is read. The fixups edit entries in
            // place, so they run before balances are recomputed.
            foreach (AcctStmtEntry aEntry in this) {
                if (aEntry.CurrencyCode != sAcctCurrency) {
                    // Here is a really bad surprise coming from the CoreData ObjC port.
                    // The previous didn't check whether the account was a PayPal account,
                    // so all entry currencies were changed to the account currency.
                    // This has the unpleasant side effect of meddling with accounts
                    // which had an incorrect currency set and caused the transactions
                    // in the wrong currency to be ignored (because the UI only showed
                    // the same currency)
                    if (aAcct.AcctType != AcctTypes.PayPal) {
                        // For accounts other than PayPal, every entry is forced to the account
                        // currency. Only PayPal accounts keep foreign entries and record their
                        // currencies.
                        aEntry.CurrencyCode = sAcctCurrency;
                    }
                    else if (!m_vsCurrencies.Contains(aEntry.CurrencyCode)) {
                        m_vsCurrencies.Add(aEntry.CurrencyCode);
                    }
                }
            }

            // Orphan masters are removed before the check below, so a slave whose master was just
            // dropped is also detached.
            m_vMasterEntries.RemoveOrphanEntries();

            // load fixups: fix damaged split entries
            foreach (AcctStmtEntry aEntry in this) {
                if (aEntry.Split != AcctStmtEntrySplit.None) {
                    AcctStmtEntry aMaster = FindSplitMaster(aEntry.SplitOID);
                    if (aMaster == null) {
                        // A slave or master without a master entry is turned back into a plain
                        // entry, so that FindSplitSlaves, Export and RecomputeBalances never see a
                        // dangling SplitOID.
                        aEntry.SetSplit(AcctStmtEntrySplit.None, 0);
                    }
                }
            }
            
            // load fixup: recompute balances
            RecomputeBalances(m_aAcct.StmtBalanceValue);
        }

        // ATTRIBUTES ------------------------------------------------

        // owner account
        public Acct Acct {
            get { return m_aAcct; }
        }

        internal AcctStmtMasterEntries MasterEntries {
            get { return m_vMasterEntries; }
        }

        // currencies of foreign transactions
        internal string[] Currencies {
            get { return m_vsCurrencies.ToArray(); }
        }




        // STMT ENTRIES ----------------------------------------------

        // unread items
        public override int UnreadCount {
            get
            {
                int nCount = 0;
                foreach (AcctStmtEntry aEntry in this) {
                    if (! aEntry.ReadStatus) {
                        nCount++;
                    }
                }
                return nCount;
            }
        }

        // value of unread items
        public decimal UnreadValue {
            get
            {
                decimal dValue = 0;
                foreach (AcctStmtEntry aEntry in this) {
                    if (! aEntry.ReadStatus) {
                        dValue += aEntry.DecValueInAcctCurrency();
                    }
                }
                return dValue;
            }
        }

        public override void CheckAll()
        {
            BeginUpdate();
            m_vMasterEntries.BeginUpdate();
            foreach (AcctStmtEntry aEntry in this) {
                aEntry.Check();
            }
            foreach (AcctStmtEntry aEntry in m_vMasterEntries) {
                aEntry.Check();
            }
            m_vMasterEntries.EndUpdate();
            EndUpdate();
        }

        public override bool EnableCheckAll
        {
            get {
                foreach (AcctStmtEntry aEntry in this) {
                    if (aEntry.EnableCheckAll) {
                        return true;
                    }
                }
                foreach (AcctStmtEntry aEntry in m_vMasterEntries) {
                    if (aEntry.EnableCheckAll) {
                        return true;
                    }
                }
                return false;
            }
        }

        public AcctStmtEntry this[int nIndex] {
            get { return (AcctStmtEntry)ObjectAt(nIndex); }
        }
 
        public AcctStmtEntry FirstEntry {
            // This relies on ObjectAt returning null for an out-of-range index when the statement
            // is empty. FirstEntryDate and LastEntryDate test for that null.
            get { return (AcctStmtEntry)ObjectAt(0); }
        }

        public SwiftDate FirstEntryDate {
            get
            {
                AcctStmtEntry aEntry = FirstEntry;
                return (aEntry == null) ? SwiftDate.NullDate : aEntry.EntryDate;
            }
        }

        public AcctStmtEntry LastEntry {
            get { return (AcctStmtEntry)ObjectAt(Count - 1); }
        }

        public SwiftDate LastEntryDate {
            get
            {
                AcctStmtEntry aEntry = LastEntry;
                return (aEntry == null) ? SwiftDate.NullDate : aEntry.EntryDate;
            }
        }



        // DASHBOARD -------------------------------------------------

        // Collect acct summary items
        internal void GetSummaryItems(AcctSummaryItems vItems)  // ref
        {
            int nCount = this.UnreadCount;
            if (nCount == 0) {
                return;     // nothing found
            }

            // Consolidate unread entries to not cram the dashboard
            int nMax = ViewSettings.MaxSummaryEntries;
            // A limit of 1, or more unread entries than the limit, collapses everything into one
            // item. That item carries the total value in account currency, while single items
            // carry each entry's own value and currency.
            if (nMax == 1 || nCount > nMax) {
                string sCaption = (nCount == 1)
                    ? Txt.Get("AcctStmt_UnreadCountOne")
                    : Txt.Format("AcctStmt_UnreadCount", nCount);
                vItems.Add(new AcctSummaryItem(
                    Model,
                    m_aAcct,
                    AcctSummaryFlags.Important,
                    sCaption,
                    LastEntryDate.ToDateTime(),
                    UnreadValue,
                    m_aAcct.Currency
                ));
                return;
            } 

            // Otherwise individual unread entries
            List<AcctSummaryItem> vNew = new List<AcctSummaryItem>(nCount);
            foreach (AcctStmtEntry aEntry in this) {
                if (!aEntry.ReadStatus) {
                    vNew.Add(new AcctSummaryItem(
                        Model,
                        m_aAcct,
                        AcctSummaryFlags.None,
                        aEntry.Caption,
                        aEntry.EntryDate.ToDateTime(),
                        aEntry.DecValue,            // native value
                        aEntry.CurrencyCode
                    ));
                }
            }
            vItems.AddRange(vNew);     // new range
        }



        // IMPORT AND EXPORT -----------------------------------------

        // Download import of a SWIFT statement from the bank
        // Called by AcctCtl in the main thread to extend account
        internal void ImportSwiftStatement(SwiftStatement aStatement)
        {
            IList vStmtLines = aStatement.StatementLines;
            List<AcctStmtEntry> vNewEntries = new List<AcctStmtEntry>(vStmtLines.Count);
            foreach (SwiftStatementLine aLine in vStmtLines) {
                AcctStmtEntry aEntry = AcctStmtEntry.ImportStmtLine(m_aAcct, aLine);
                vNewEntries.Add(aEntry);
            }
            ImportDownloadNew(vNewEntries, aStatement.ClosingBalance);
        }


        // Download import the new entries 
        // Called by AcctCtl in the main thread to extend account
        internal int ImportDownloadNew(IList vNewEntries, SwiftBalance aBookedBalance)
        {
            // With nothing to import, only a booked balance that is not older than the stored one
            // is applied.
            if (vNewEntries.Count == 0) {
                if (aBookedBalance != null && aBookedBalance.Date >= m_aAcct.StmtBalanceDate) {
                    m_aAcct.SetStmtBalance(aBookedBalance.DecValue, aBookedBalance.Date);     // update unread balance
                }
                return 0;           // no new entries
            }

            BeginUpdate();

            try {
                // Collect list of new or updated entries
                SwiftDate tNewFirstDate = ((AcctStmtEntry)vNewEntries[0]).EntryDate;
                List<AcctStmtEntry> vNewOrUpdatedEntries = new List<AcctStmtEntry>();
                // first, all master entries at or after the date of the first new entry
                foreach (AcctStmtEntry aEntry in m_vMasterEntries) {
                    if (aEntry.EntryDate >= tNewFirstDate) {
                        vNewOrUpdatedEntries.Add(aEntry);
                    }
                }
                // then, all simple entries at or after the date of the first new entry
                foreach (AcctStmtEntry aOldEntry in this) {
                    if (aOldEntry.EntryDate >= tNewFirstDate) {
					    AcctStmtEntry aMasterOldEntry = aOldEntry;
                        if (aOldEntry.Split == AcctStmtEntrySplit.SplitSlave) {
                            // check if this is a split slave of a master we have seen already
                            aMasterOldEntry = vNewOrUpdatedEntries.Find(aM => aM.OID == aOldEntry.SplitOID);
                            if (aMasterOldEntry == null) {
                                continue;   // ignore this split slave, its master was before tNewFirstDate
                            }
                            // remove this master and go on looping over the old entries
                            vNewOrUpdatedEntries.Remove(aMasterOldEntry);
                        }
                        // is this entry also a new entry?
                        AcctStmtEntry aMatchingNewEntry = null;
                        int nMatchingScore = 0;
                        foreach (AcctStmtEntry aNewEntry in vNewEntries) {
                            // new and old entry dates must by identical
                            if (aNewEntry.EntryDate == aMasterOldEntry.EntryDate) {
                                int nScore = aMasterOldEntry.Match(aNewEntry);
                                if (nScore > 0 && nScore > nMatchingScore) {
                                    aMatchingNewEntry = aNewEntry;
                                    nMatchingScore = nScore;
                                }
                            }
                        }
                        if (aMatchingNewEntry != null) {
                            // This old entry is identical to a new entry, so we can update the old entry
                            // with bank information we now have, which we didn't have previously.
                            if (aMasterOldEntry.BookingStatus == AcctStmtEntryStatus.Pending &&
                                aMatchingNewEntry.BookingStatus == AcctStmtEntryStatus.Booked)
                            {
                                aMasterOldEntry.BookingStatus = AcctStmtEntryStatus.Booked;
                                aMasterOldEntry.ValueDate = aMatchingNewEntry.ValueDate;
                                aMasterOldEntry.TransactionCode = aMatchingNewEntry.TransactionCode;
                                aMasterOldEntry.EntryText = aMatchingNewEntry.EntryText;
                                aMasterOldEntry.Primanota = aMatchingNewEntry.Primanota;
                                aMasterOldEntry.BankRef = aMatchingNewEntry.BankRef;
                                aMasterOldEntry.PayeePayerName = aMatchingNewEntry.PayeePayerName;
                                aMasterOldEntry.PayeePayerBankCode = aMatchingNewEntry.PayeePayerBankCode;
                                aMasterOldEntry.PayeePayerAcctNo = aMatchingNewEntry.PayeePayerAcctNo;
                                aMasterOldEntry.PaymtPurpose = aMatchingNewEntry.PaymtPurpose;
                                aMasterOldEntry.EndToEndId = aMatchingNewEntry.EndToEndId;
                                aMasterOldEntry.PmtInfId = aMatchingNewEntry.PmtInfId;
                                aMasterOldEntry.PurposeCode = aMatchingNewEntry.PurposeCode;
                                aMasterOldEntry.MandateId = aMatchingNewEntry.MandateId;
                                aMasterOldEntry.MandateDateOfSignature = aMatchingNewEntry.MandateDateOfSignature;
                                aMasterOldEntry.CreditorId = aMatchingNewEntry.CreditorId;
                                aMasterOldEntry.LocalInstrumentCode = aMatchingNewEntry.LocalInstrumentCode;
                                aMasterOldEntry.SequenceType = aMatchingNewEntry.SequenceType;
                            }
                            // Removing the match takes it out of the list the caller passed in.
                            // The returned count is what remains after this.
                            vNewEntries.Remove(aMatchingNewEntry);
                        }
                    }
                }

                // Add truly new entries
                if (vNewEntries.Count > 0) {

                    // compute net change
                    decimal dNet = 0;
                    Payees aPayees = Model.Payees;
                    aPayees.BeginUpdate();

                    // We need to track auto-settlement catches for batch reconcilement
                    AcctPaymts aPaymts = m_aAcct.Paymts;
                    if (aPaymts != null) {
                        aPaymts.BeginUpdate();
                    }
                    try {

                        foreach (AcctStmtEntry aNewEntry in vNewEntries) {
                            aNewEntry.Acct = m_aAcct;
                            // The net change includes entries absorbed into a batch, because they
                            // still move the balance.
                            dNet += aNewEntry.DecValue;

                            // if it matches an outstanding batch, it has been reconciled as a split
                            if (_MatchBatch(aNewEntry)) {
                                continue;
                            }

                            // Save the new entry
                            _InternalAddEntry(aNewEntry);
                            aPayees.AddPayeeFromStmtEntry(aNewEntry);

                            // Match individual transfer before standing order
                            bool fDebitEntryMatched = _MatchPaymt(aNewEntry);
                            if (!fDebitEntryMatched) {
                                fDebitEntryMatched = _MatchSto(aNewEntry);
                            }

                            // Apply marker to unmatched new entries?
                            if (!fDebitEntryMatched) {
                                if (aNewEntry.Debit) {
                                    if (Model.FlagUnknownDebitsInRed) {
                                        aNewEntry.Flag = AcctStmtEntryFlag.Red;
                                    }
                                }
                                else {
                                    if (Model.FlagUnknownCreditsInGreen) {
                                        aNewEntry.Flag = AcctStmtEntryFlag.Green;
                                    }
                                }
                            }
                        }

                        // safety: purge
                        _InternalPurge();

                        if (aBookedBalance != null && aBookedBalance.Date >= m_aAcct.StmtBalanceDate) {
                            m_aAcct.SetStmtBalance(aBookedBalance.DecValue, aBookedBalance.Date);     // new booked balance
                        }
                        else {
                            // If no balance, we simulate it
                            m_aAcct.SetStmtBalance(m_aAcct.StmtBalanceValue + dNet, SwiftDate.Now);
                        }

                    } finally {     // unwind variables

                        if (aPaymts != null) {
                            aPaymts.EndUpdate();
                        }
                        aPayees.EndUpdate();
                    }

                    // Now reschedule any potentially affected standing orders
                    AcctStos aStos = m_aAcct.Stos;
                    if (aStos != null) {
                        // This runs after the updates on payments and payees have ended, so
                        // rescheduling sees reconciled payments already removed.
                        aStos.Reschedule();
                    }
                }

            } finally {     // unwind variables
                EndUpdate();
            }

            return vNewEntries.Count;
        }


        // Export the statement
        public SwiftBalance Export(SwiftDate tFromDate, SwiftDate tToDate, bool fIncludeSplitsOnly, IList vExportCollection)
        {
            int nLastMasterOID = -1;
            for (int i = 0; i < Count; i++) {
                AcctStmtEntry aEntry = this[i];
                SwiftDate tEntryDate = aEntry.EntryDate;
                if (tFromDate.IsNull || tEntryDate >= tFromDate) {
                    if (!tToDate.IsNull && tEntryDate > tToDate) {
                        break;
                    }
                    // Unless split slaves are requested, each master is written once in place of
                    // its consecutive slaves. Slaves of one master that are not adjacent would
                    // export the master more than once.
                    if (aEntry.Split == AcctStmtEntrySplit.SplitSlave && !fIncludeSplitsOnly) {
                        // the slave will be skipped, instead its master entry
                        // is exported once for multiple slaves in a row
                        if (aEntry.SplitOID != nLastMasterOID) {
                            nLastMasterOID = aEntry.SplitOID;
                            AcctStmtEntry aSplitMasterEntry = FindSplitMaster(nLastMasterOID);
                            if (aSplitMasterEntry != null) {
                                vExportCollection.Add(aSplitMasterEntry);   // add master entry
                            }
                        }
                    } else {
                        vExportCollection.Add(aEntry);
                    }
                }
            }

            // generate opening balance
            decimal dOpeningBalance;
            if (Count > 0) {
                // The opening balance is taken before tFromDate. With a null tFromDate this relies
                // on what ToDateTime returns for the null date.
                dOpeningBalance = EntryBalance(tFromDate.ToDateTime(), true);
                return new SwiftBalance(dOpeningBalance, m_aAcct.Currency, tFromDate);
            } else {
                return new SwiftBalance(m_aAcct.StmtBalanceValue, m_aAcct.Currency, m_aAcct.StmtBalanceDate);
            }
        }



        // ARCHIVE OPERATIONS ----------------------------------------

        // add single
        public override int Add(ModelObject aObject)
        {
            AcctStmtEntry aStmtEntry = (AcctStmtEntry)aObject;
            Model.Categories.AutoAddCategory(aStmtEntry.UserCategory);

            BeginUpdate();
            int nIndex = _InternalAddEntry(aStmtEntry);
            // The balance is moved by the entry's value and dated with the last entry's date, not
            // with the added entry's date.
            m_aAcct.SetStmtBalance(m_aAcct.StmtBalanceValue + aStmtEntry.DecValue, LastEntryDate);
            EndUpdate();
            return nIndex;
        }

        // add multiple (used only for merge)
        public void AddRange(ICollection vStmtEntries)
        {
            foreach (AcctStmtEntry aEntry in vStmtEntries) {
                if (aEntry.CurrencyCode == null) {
                    aEntry.CurrencyCode = m_aAcct.Currency;
                }
                aEntry.Acct = m_aAcct;
            }
            // This inserts without adjusting the account balance. The caller owns the balance.
            InsertObjects(vStmtEntries);
        }

        // single delete
        public override void Remove(ModelObject aObject)
        {
            AcctStmtEntry aEntryToRemove = (AcctStmtEntry)aObject;
            if (aEntryToRemove.Split != AcctStmtEntrySplit.None) {
                // Split entries are left alone here. SplitDelete or RemoveStmtEntries handle them
                // with their masters.
                return;     // we don't delete individual split slaves or master entries
            }

            m_aAcct.BeginUpdate();
            BeginUpdate();

            RemoveObject(aEntryToRemove);
            // LastStmtDownloadDate is cleared so the next download fetches the range again and can
            // restore the deleted entry.
            m_aAcct.LastStmtDownloadDate = SwiftDate.NullDate;
            m_aAcct.SetStmtBalance(m_aAcct.StmtBalanceValue - aEntryToRemove.DecValue, LastEntryDate);
            EndUpdate();

            m_aAcct.EndUpdate();
        }

        // many delete
        public void RemoveStmtEntries(ModelObjectList vStmtEntries)
        {
            decimal dRemovedMass = 0;

            BeginUpdate();
            m_vMasterEntries.BeginUpdate();
            foreach (AcctStmtEntry aEntry in vStmtEntries) {
                if (Contains(aEntry)) {
                    dRemovedMass += aEntry.DecValue;
                    RemoveObject(aEntry);
                    if (aEntry.Split != 0) {
                        AcctStmtEntry aSplitEntry = m_vMasterEntries.Find(aEntry.SplitOID);
                        if (aSplitEntry != null) {
                            // Deleting any slave deletes its master as well. The other slaves stay
                            // behind and are cleared by the load fixup on the next load.
                            m_vMasterEntries.Remove(aSplitEntry);   // possibly delete master entry as well
                        }
                    }
                } else if (m_vMasterEntries.Contains(aEntry)) {
                    // A master's value is subtracted once, and its slaves, which together make up
                    // that value, are not subtracted again.
                    dRemovedMass += aEntry.DecValue;
                    m_vMasterEntries.Remove(aEntry);    // delete master split entry and all its slaves
                    ModelObjectList vSplitSlaves = FindSplitSlaves(aEntry.OID);
                    RemoveObjects(vSplitSlaves);    // delete slaves
                }
            }
            EndUpdate();
            m_vMasterEntries.EndUpdate();

            m_aAcct.BeginUpdate();
            m_aAcct.LastStmtDownloadDate = SwiftDate.NullDate;
            m_aAcct.SetStmtBalance(m_aAcct.StmtBalanceValue - dRemovedMass, LastEntryDate);
            m_aAcct.EndUpdate();
        }

        internal static void MoveCurrencyEntries(AcctStmt aFromStmt, AcctStmt aToStmt, string sCurrency)
        {
            ModelObjectList vMoveSelection = new ModelObjectList();
            foreach (AcctStmtEntry aEntry in aFromStmt) {
                // Split entries are not moved, so a split never ends up divided between two
                // statements.
                if (aEntry.CurrencyCode == sCurrency && aEntry.Split == AcctStmtEntrySplit.None) {
                    vMoveSelection.Add(aEntry);
                }
            }
            aFromStmt.RemoveStmtEntries(vMoveSelection);
            foreach (AcctStmtEntry aEntry in vMoveSelection) {
                aEntry.Acct = aToStmt.Acct;
            }
            aToStmt.AddRange(vMoveSelection);
        }

        // purge transactions which are prior to the purge date
        /// <summary>
        /// Adds the payees of the statement's debits to the payees (as downloads do).
        /// </summary>
        public void AutoAddPayees()
        {
            foreach (AcctStmtEntry aEntry in this)
                Model.Payees.AddPayeeFromStmtEntry(aEntry);
        }

        public bool Purge()
        {
            return _InternalPurge();
        }



        // SPLIT OPERATIONS ------------------------------------------

        public ModelObjectList Split(AcctStmtEntrySplitSlaves vSplitSlaves)
        {
            BeginUpdate();
            m_vMasterEntries.BeginUpdate();

            // If the sum of slaves doesn't match the amount of this transaction, enter the remainder here
            if (vSplitSlaves.Remainder != 0) {
                // Slaves must add up to the master amount. Any difference is added as one more
                // slave.
                vSplitSlaves.Add(vSplitSlaves.NewSplit());
            }

            // The balance is saved because Remove below subtracts the master's value. The slaves
            // replace it with the same total, so the old balance is restored afterwards.
            decimal dBalance = m_aAcct.StmtBalanceValue;
            AcctStmtEntry aMasterEntry = vSplitSlaves.MasterEntry;

            // the user can edit a master entry multiple times to change the slaves.
            // delete all previous slaves of this master entry
            if (aMasterEntry.Split == AcctStmtEntrySplit.None) {
                aMasterEntry.ReadStatus = true;
                // Remove is only reached while the entry is still unsplit. It leaves the list
                // before being marked as master, because masters live only in m_vMasterEntries.
                Remove(aMasterEntry);
                aMasterEntry.SetSplit(AcctStmtEntrySplit.SplitMaster, 0);
                m_vMasterEntries.Add(aMasterEntry);
            } else {
                ModelObjectList vSlaves = FindSplitSlaves(aMasterEntry.OID);
                RemoveObjects(vSlaves);
            }

            // slaves are kept in this stmt collection
            ModelObjectList vSplitEntries = new ModelObjectList();
            foreach (AcctStmtEntrySplitSlave aSplitSlave in vSplitSlaves) {
                AcctStmtEntry aSlaveEntry = aSplitSlave.Original;
                if (aSlaveEntry == null) {
                    aSlaveEntry = new AcctStmtEntry(aMasterEntry);
                }
                aSlaveEntry.PaymtPurpose = new SwiftTextLines(aSplitSlave.Purpose);
                aSlaveEntry.UserCategory = aSplitSlave.UserCategory;
                aSlaveEntry.Debit = aSplitSlave.Debit;
                aSlaveEntry.Amount = aSplitSlave.Amount;
                aSlaveEntry.SetSplit(AcctStmtEntrySplit.SplitSlave, aMasterEntry.OID);
                aSlaveEntry.ReadStatus = true;

                // Slaves are inserted directly, so the stored balance is not changed by each
                // slave.
                InsertObject(aSlaveEntry);  // slave amount wins, balance stays the way it is
                vSplitEntries.Add(aSlaveEntry);
            }

            EndUpdate();
            m_vMasterEntries.EndUpdate();

            // restore the balance from before the split
            m_aAcct.SetStmtBalance(dBalance, LastEntryDate);

            return vSplitEntries;
        }

        public void SplitDelete(AcctStmtEntry aSplitEntry)
        {
            AcctStmtEntry aMasterEntry = null;
            switch (aSplitEntry.Split)
            {
                case AcctStmtEntrySplit.SplitMaster:
                    aMasterEntry = aSplitEntry;
                    break;

                case AcctStmtEntrySplit.SplitSlave:
                    aMasterEntry = aSplitEntry.Stmt.FindSplitMaster(aSplitEntry.SplitOID);
                    break;
            }
            // A slave whose master is missing, or an unsplit entry, has nothing to undo.
            if (aMasterEntry == null || aMasterEntry.Split != AcctStmtEntrySplit.SplitMaster)
            {
                return;
            }

            BeginUpdate();
            m_vMasterEntries.BeginUpdate();

            // first, delete all slaves
            ModelObjectList vSlaves = FindSplitSlaves(aMasterEntry.OID);
            RemoveObjects(vSlaves);

            // Now delete the master from the master entries.
            m_vMasterEntries.Remove(aMasterEntry);

            // Transform the master entry to a normal entry and reenter it.
            aMasterEntry.SetSplit(AcctStmtEntrySplit.None, 0);
            // The master comes back without a balance change, because its slaves carried the same
            // total.
            InsertObject(aMasterEntry);

            EndUpdate();
            m_vMasterEntries.EndUpdate();
        }

        /// <summary>
        /// True if the entries hold some but not all slaves of a split; nSplit gets the split
        /// kinds that occur among them, or-ed.
        /// </summary>
        public static bool ContainsPartialSplits(ModelObjectList vStmtEntries, out AcctStmtEntrySplit nSplit)
        {
            nSplit = AcctStmtEntrySplit.None;
            bool fPartial = false;
            foreach (AcctStmtEntry aEntry in vStmtEntries) {
                nSplit |= aEntry.Split;
                if (aEntry.Split == AcctStmtEntrySplit.SplitSlave && !fPartial)
                    foreach (AcctStmtEntry aSlave in aEntry.Stmt.FindSplitSlaves(aEntry.SplitOID))
                        if (!vStmtEntries.Contains(aSlave))
                            fPartial = true;
            }
            return fPartial;
        }

        public AcctStmtEntry FindSplitMaster(int nSplitOID)
        {
            return m_vMasterEntries.Find(nSplitOID);
        }

        public ModelObjectList FindSplitSlaves(int nSplitOID)
        {
            ModelObjectList vMatching = new ModelObjectList();
            foreach (AcctStmtEntry aEntry in this) {
                if (aEntry.Split == AcctStmtEntrySplit.SplitSlave && aEntry.SplitOID == nSplitOID) {
                    vMatching.Add(aEntry);
                }
            }
            return vMatching;
        }



        // COMPUTATIF ------------------------------------------------

        // compute balance before or after an entry in the FromDate/ToDate range of the stmt
        public decimal EntryBalance(DateTime tEntryDate, bool fOpening)
        {
            // we have to use binary search here, since the user can view/search on very large
            // statements of many tens of thousands entries.
            SwiftDate tSearchDate = new SwiftDate(tEntryDate);
            int nMin = 0;
            int nMax = Count;
            while (nMin < nMax) {
                int n = (nMin + nMax) / 2;
                // Binary search needs the entries sorted by entry date; OnSorted recomputes
                // balances after each sort, so the stored balances match this order.
                SwiftDate tDate = this[n].EntryDate;
                if (tSearchDate == tDate) {
                    if (fOpening) {     // we have to walk backwards
                        // Several entries can share one date and the probe can land on any of
                        // them. Walk back to the first so the opening balance covers the whole
                        // day.
                        while (n > 0 && (tDate = this[n - 1].EntryDate) == tSearchDate) {
                            n--;
                        }
                        return this[n].PreEntryBalance;
                    } else {            // we walk forwards
                        // Walk forward to the last entry of that date so the closing balance
                        // includes every entry booked on it.
                        while (n < Count - 1 && (tDate = this[n + 1].EntryDate) == tSearchDate) {
                            n++;
                        }
                        return this[n].EntryBalance;
                    }
                }
                if (tSearchDate > tDate) {       // search in right part of range
                    nMin = n + 1;
                } else {
                    nMax = n;
                }
            }
            // When no entry matches, nMin is the first entry after the search date. If it is past
            // the end, the date lies after all entries and the current statement balance applies.
            // Example: dates 1st, 3rd, 5th and a search for the 4th give nMin = 2, so the result
            // is the 5th's pre-entry balance.
            if (nMin >= Count) {
                return m_aAcct.StmtBalanceValue;
            }
            return this[nMin].PreEntryBalance;
        }
 

        internal AcctStmtEntry FindBestMatch(Paymt aArchetypePaymt, SwiftDate tMinDate, int nMinScore)
        {
            AcctStmtEntry aBestMatch = null;
            int nHighestScore = 0;
            int nMatchCount = 0;
            foreach (AcctStmtEntry aEntry in this) {
                // An entry qualifies when either its value date or its entry date is at or after
                // tMinDate.
                if (aEntry.ValueDate >= tMinDate || aEntry.EntryDate >= tMinDate) {
                    int nScore = aEntry.Match(aArchetypePaymt);
                    if (nScore > 0) {
                        if (nScore > nHighestScore) {
                            aBestMatch = aEntry;
                            nHighestScore = nScore;
                            nMatchCount = 1;
                        }
                        else if (nScore == nHighestScore) {
                            nMatchCount++;
                        }
                    }
                }
            }
            
            // filter by minimum score. To limit overfitting, we also reject the match if there are multiple matches
            if (nHighestScore >= nMinScore && nMatchCount == 1) {  // allow reconcilement only if there's one exact match
                return aBestMatch;
            }
            return null;
        }


        // find the first duplicate in the stmt
        internal AcctStmtEntry FindDuplicate(AcctStmtEntry aStmtEntry)
        {
            foreach (AcctStmtEntry aEntry in this) {
                if (aEntry.IsDuplicate(aStmtEntry)) {
                    return aEntry;
                }
            }
            // Plain and slave entries are checked before masters, and the first hit is returned.
            return m_vMasterEntries.FindDuplicate(aStmtEntry);
        }


        // recompute all entry balances for binary searches, note that we walk backwards here
        // because we have to compute from the known closing balance.
        internal void RecomputeBalances(decimal dClosingBalance)
        {
            SwiftDate tCurrentDate = SwiftDate.NullDate;
            decimal dBalance = dClosingBalance;
            decimal dPreBalance = dClosingBalance;
            int nCurrentMasterOID = 0;
            int nCount = Count;
            AcctStmtEntry aMasterEntry = null;
            int nSplitCount = 0;
            // The walk starts from the known closing balance and undoes each entry's value.
            // Example: a closing balance of 100 and a last entry of +30 give that entry 100 after
            // it, and 70 is carried to the entry before.
            for (int i = nCount - 1; i >= 0; i--) {
                AcctStmtEntry aEntry = this[i];
                // Foreign currency entries never change the running balance and get no balances
                // set here.
                if (aEntry.CurrencyCode != m_aAcct.Currency) {
                    continue;     // don't count foreign currency entries
                }
                // All entries of one date share the balance after the last of them, the day's
                // balance (EntryDayBalance).
                if (aEntry.EntryDate != tCurrentDate) {
                    dPreBalance = dBalance;     // closing balance of current date
                    tCurrentDate = aEntry.EntryDate;
                }
                aEntry.SetEntryBalance(dBalance, dPreBalance);
                // is this a split slave entry? In this case the master entry gets
                // the balances and the number of its slaves.
                if (nCurrentMasterOID != aEntry.SplitOID) {
                    if (aMasterEntry != null) {
                        aMasterEntry.SplitCount = nSplitCount;
                    }
                    nCurrentMasterOID = aEntry.SplitOID;
                    // A SplitOID of 0 or -1 means no master. The entry still gets a SplitIndex,
                    // but no master is credited.
                    if (nCurrentMasterOID != 0 && nCurrentMasterOID != -1) {
                        aMasterEntry = FindSplitMaster(nCurrentMasterOID);
                        if (aMasterEntry != null) {
                            // The master receives the balances of the last slave reached. Because
                            // the walk runs backwards, that slave is the latest one.
                            aMasterEntry.SetEntryBalance(dBalance, dPreBalance);
                        }
                    } else {
                        aMasterEntry = null;
                    }
                    nSplitCount = 0;
                }
                // SplitIndex counts from the newest slave, since the loop runs backwards.
                aEntry.SplitIndex = nSplitCount;
                nSplitCount++;
                dBalance -= aEntry.DecValue;    // continue counting for next entry
            }
            // The last run of slaves has no following change of SplitOID to close it, so its count
            // is set after the loop.
            if (aMasterEntry != null) {
                aMasterEntry.SplitCount = nSplitCount;
            }
        }



        // RECONCILE -------------------------------------------------

        // reconcile a stmt entry with a local paymt
        public void ReconcilePaymt(AcctStmtEntry aEntry, AcctPaymt aPaymt)
        {
            // Only batch masters and plain payments reconcile. A payment that is a batch member
            // does nothing.
            switch (aPaymt.State & AcctPaymtState.BatchFlags) {
                case AcctPaymtState.BatchMaster:
                    ReconcileBatch(aEntry, aPaymt);
                    break;
                case AcctPaymtState.Null:
                    ReconcileSingle(aEntry, aPaymt);
                    break;
            }
        }


        public void ReconcileSingle(AcctStmtEntry aEntry, AcctPaymt aPaymt)
        {
            // fill outstanding form into stmt entry
            aEntry.BeginUpdate();
            aEntry.UserCategory = aPaymt.UserCategory;
            aEntry.Flag = aPaymt.Flag;
            if (aEntry.PayeePayerName == null) {
                aEntry.PayeePayerName = aPaymt.PayeePayerName;
            }
            if (aEntry.PayeePayerBankCode == null && aEntry.PayeePayerAcctNo == null) {
                aEntry.PayeePayerBankCode = aPaymt.PayeePayerBankCode;
                aEntry.PayeePayerAcctNo = aPaymt.PayeePayerAcctNo;
            }
            aEntry.EndUpdate();
            aPaymt.Remove();
        }


        public void ReconcileBatch(AcctStmtEntry aEntry, AcctPaymt aPaymt)
        {
            // Note that we must all stay within our update block
            // due to the reload, otherwise sorting gets messed up.
            BeginUpdate();

            // Turn the stmt entry into a master entry with split slaves
            if (aEntry.Parent != null) {
                aEntry.Remove();
            }
            aEntry.SetSplit(AcctStmtEntrySplit.SplitMaster, 0);
            m_vMasterEntries.Add(aEntry);

            ModelObjectList vBatch = aPaymt.Paymts.GetBatch(aPaymt);
            foreach (AcctPaymt aBatchPaymt in vBatch) {
                AcctStmtEntry aNewEntry = new AcctStmtEntry(aBatchPaymt);
                aNewEntry.EntryDate = aEntry.EntryDate;
                aNewEntry.ValueDate = aEntry.ValueDate;
                aNewEntry.EntryText = aEntry.EntryText;
                aNewEntry.Primanota = aEntry.Primanota;
                aNewEntry.PurposeCode = aEntry.PurposeCode;
                aNewEntry.LocalInstrumentCode = aEntry.LocalInstrumentCode;
                aNewEntry.SequenceType = aEntry.SequenceType;
                aNewEntry.IntRemittMethod = aEntry.IntRemittMethod;
                aNewEntry.UserCategory = aEntry.UserCategory;
                aNewEntry.Flag = aEntry.Flag;
                aNewEntry.ReadStatus = aEntry.ReadStatus;
                // Slaves take the statement entry's dates and texts but keep each payment's own
                // amount and payee, and they point to the master by its OID.
                aNewEntry.SetSplit(AcctStmtEntrySplit.SplitSlave, aEntry.OID);
                _InternalAddEntry(aNewEntry);
            }
            EndUpdate();

            aPaymt.Remove();
        }


        // READ OPERATIONS -------------------------------------------

        protected override bool OnReadBin(PersistBinData aBinData)
        {
            AcctStmtEntry aEntry = new AcctStmtEntry(Model, m_aAcct, aBinData);
            // Masters are stored in the same file, but only AcctStmtMasterEntries keeps them, so
            // they never enter the sorted list or the balance walk.
            if (aEntry.Split != AcctStmtEntrySplit.SplitMaster) {   // split master is not a real member in this list
                LoadObject(aEntry);
            }
            return true;
        }


        // Balances depend on the order of the entries, so we have to
        // recompute them on each sort.
        protected override void OnSorted(EventArgs aArgs)
        {
            base.OnSorted(aArgs);
            RecomputeBalances(m_aAcct.StmtBalanceValue);
        }


        // CHANGED NOTIFICATION --------------------------------------

        protected override void OnChanged(EventArgs aArgs)
        {
            base.OnChanged(aArgs);
            m_aAcct.OnContentChanged(EventArgs.Empty);
        }



        // DASHBOARD -------------------------------------------------
        
        // Guess whether the selection contains one complete split entry and nothing else
        internal static bool IsCompleteSplit(ModelObjectList vSelection)
        {
            if (vSelection == null || vSelection.Count == 0) {
                return false;
            }

            // get OID of first slave
            AcctStmtEntry aEntry = (AcctStmtEntry)vSelection[0];
            int nSplitOID = aEntry.SplitOID;

            // ensure that the selection contains only slaves with the same master
            foreach (AcctStmtEntry aSlaveEntry in vSelection) {
                if (aSlaveEntry.Split != AcctStmtEntrySplit.SplitSlave || aSlaveEntry.SplitOID != nSplitOID) {
                    return false;
                }
            }

            // check whether all the slaves of this master are present in the selection
            foreach (AcctStmtEntry aStmtEntry in aEntry.Stmt) {
                // Every entry with this SplitOID in the statement must be selected. A selection of
                // only some slaves is not complete.
                if (aStmtEntry.SplitOID == nSplitOID && !vSelection.Contains(aStmtEntry)) {
                    return false;   // the selection is not complete
                }
            }

            // it's a complete split!
            return true;
        }

        internal static bool ContainsSplitSlave(ModelObjectList vSelection)
        {
            if (vSelection == null || vSelection.Count == 0) {
                return false;
            }

            foreach (AcctStmtEntry aEntry in vSelection) {
                if (aEntry.Split == AcctStmtEntrySplit.SplitSlave) {
                    return true;
                }
            }

            return false;
        }



        // INTERNAL OPERATIONS ---------------------------------------

        // Attempt to find a matching paymt from the account's outbox
        private bool _MatchPaymt(AcctStmtEntry aEntry)
        {
            AcctPaymts aPaymts = m_aAcct.Paymts;
            if (aPaymts == null) {
                return false;
            }

            AcctPaymt aOutstandingPaymt = aPaymts.FindBestMatch(
                aEntry, 
                1,
                AcctPaymtState.Local | AcctPaymtState.AdvisedPaymt | AcctPaymtState.PostdatedRemitt | AcctPaymtState.OutboxRemittSent,
                SwiftDate.NullDate, SwiftDate.NullDate
            );
            if (aOutstandingPaymt == null) {
                return false;
            }

            ReconcileSingle(aEntry, aOutstandingPaymt);
            return true;
        }


        // Attempt to find a matching batch transfer from the account's outbox
        // Called only in the download import when a new transfer appears and 
        // the outbox contains a batch transfer
        private bool _MatchBatch(AcctStmtEntry aMasterEntry)
        {
            AcctPaymts aPaymts = m_aAcct.Paymts;
            if (aPaymts == null) {
                return false;
            }

            AcctPaymt aOutstandingPaymt = aPaymts.FindBatchMatch(
                aMasterEntry,
                AcctPaymtState.Local | AcctPaymtState.AdvisedPaymt | AcctPaymtState.PostdatedRemitt | AcctPaymtState.OutboxRemittSent
            );
            if (aOutstandingPaymt == null) {
                return false;
            }

            ReconcileBatch(aMasterEntry, aOutstandingPaymt);
            return true;
        }


        // Attempt to find a matching STO for auto-confirmation
        private bool _MatchSto(AcctStmtEntry aEntry)
        {
            if (m_aAcct.Stos == null) {
                return false;
            }

            AcctSto aBestSto = m_aAcct.Stos.FindBestMatch(
                aEntry,
                AcctStoState.All,
                3
            );
            if (aBestSto != null) {

                // Overtake user category and mark the entry as OK
                aEntry.UserCategory = aBestSto.UserCategory;
                if (Model.FlagExpectedEntriesAsOK) {
                    aEntry.Flag = AcctStmtEntryFlag.OK;
                }
                return true;
            }

            return false;
        }


        // add a stmt entry -----------------------------------------

        private int _InternalAddEntry(AcctStmtEntry aStmtEntry)
        {
            if (aStmtEntry.CurrencyCode == null) {
                // A missing currency defaults to the account currency, so RecomputeBalances counts
                // the entry.
                aStmtEntry.CurrencyCode = m_aAcct.Currency;
            }
            aStmtEntry.Acct = m_aAcct;

            int nInsertIndex = InsertObject(aStmtEntry);

            return nInsertIndex;
        }


        // purge entries which are before the purge date
        private bool _InternalPurge()
        {
            if (Count == 0) {
                return false;
            }
            
            // Do we have a purge date?
            SwiftDate tPurgeDate = m_aAcct.PurgeDate;
            if (tPurgeDate.IsNull) {
                return false;
            }
            
            // Can we purge?
            SwiftDate tFirstDate = FirstEntryDate;
            if (tFirstDate >= tPurgeDate) {
                return false;
            }
            
            // Purge
            BeginUpdate();
            // Entries are sorted by date, so removing from the front until the purge date is
            // reached removes all older entries.
            while (Count > 0) {
                AcctStmtEntry aEntry = FirstEntry;
                if (aEntry.EntryDate >= tPurgeDate) {
                    break;      // from now on all dates are at or after the purge date
                }
                RemoveObject(aEntry);
            }
            EndUpdate();
            // Masters are purged separately, because their slaves may already be gone from this
            // list.
            m_vMasterEntries.Purge(tPurgeDate);
            return true;
        }

    }
}
