/*
 * Supports editing how a statement entry is split into parts. AcctStmtEntrySplitSlave holds one
 * part's side, amount, category and purpose, copied from an existing slave entry when one is given
 * and empty otherwise, and refers to the statement and the master entry. AcctStmtEntrySplitSlaves
 * loads the master's existing slaves from the statement, gives each part placed in it this list as
 * Parent, raises Changed on every insert, replace or removal, and uses Remainder to check that the
 * parts' signed values add up to the master's. NewSplit prepares a part for the open remainder
 * without adding it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Galvira.FinModel
{
    //////////////////////////////////////////////////////////////////////////////
    /*!
        \brief Teilbuchung einer aufgeteilten Kontoauszugsbuchung.
    */
    public sealed class AcctStmtEntrySplitSlave : ICategorizableObject
    {
        private AcctStmt m_aStmt; // containing statement
        private AcctStmtEntry m_aMasterEntry;
        private AcctStmtEntry m_aStmtEntry;

        private bool m_fDebit;
        private decimal m_nAmount;
        private string m_sUserCategory;
        private string m_sPurpose;

        //--------------------------------------------------------------------------
        public AcctStmtEntrySplitSlave(AcctStmt aStmt, AcctStmtEntry aMasterEntry,
                                       AcctStmtEntry aStmtEntry = null)
        {
            m_aStmt = aStmt;
            m_aMasterEntry = aMasterEntry;
            m_aStmtEntry = aStmtEntry;

            // Without an existing entry the part starts as a credit of zero with no category or
            // purpose; the values are copied, so later edits leave the entry untouched.
            if (aStmtEntry != null)
            {
                m_fDebit = aStmtEntry.Debit;
                m_nAmount = aStmtEntry.Amount;
                m_sUserCategory = aStmtEntry.UserCategory;
                m_sPurpose = aStmtEntry.PaymtPurposeDisplayString;
            }
        }

        public AcctStmt Stmt { get { return m_aStmt; } }
        public AcctStmtEntry Master { get { return m_aMasterEntry; } }

        /// <summary>
        /// The split list the part was made for; it is in the list once added.
        /// </summary>
        public AcctStmtEntrySplitSlaves Parent { get; internal set; }

        public string AmountDisplayString
        {
            // Formats the signed value in the master entry's currency.
            get { return m_aStmt.Model.FormatCurrency(DecValue, m_aMasterEntry.CurrencyCode); }
        }
        public AcctStmtEntry Original { get { return m_aStmtEntry; } }

        public string Purpose
        {
            get { return m_sPurpose; }
            set
            {
                m_sPurpose = Model.Trim(value);
            }
        }

        public bool Debit
        {
            get { return m_fDebit; }
            set { m_fDebit = value; }
        }

        public decimal Amount
        {
            get { return m_nAmount; }
            set
            {
                // Negative amounts are clamped to zero; the sign is kept only in Debit.
                if (value < 0)
                    m_nAmount = 0;
                else
                    m_nAmount = value;
            }
        }

        public decimal DecValue
        {
            // e.g. a debit part of 25 gives -25.
            get { return m_fDebit 
                       ? -m_nAmount
                       : m_nAmount; }
        }

        public string UserCategory
        {
            get { return m_sUserCategory; }
            set
            {
                // Sonderwerte
                string sCat = value;
                // The auto, need-category and root pseudo names clear the choice so that the
                // suggestion applies. The omit name becomes an empty string, which AutoCategory
                // returns as it is because it is not null.
                if (sCat != null)
                    sCat = sCat.Trim();
                if (sCat == Categories.AutoCategoryFullName
                 || sCat == Categories.NeedCategoryFullName
                 || sCat == Categories.RootCategoryFullName)
                {
                    sCat = null; // reset to automatic categorization
                }
                else if (sCat == Categories.OmitCategoryFullName)
                    sCat = string.Empty; // omit from statistic development
                m_sUserCategory = sCat;
            }
        }

        public string AutoCategory 
        {
            get
            {
                return m_sUserCategory ?? SuggestedCategory;
            }
        }

        public string SuggestedCategory
        {
            get
            {
                // The suggestion is recomputed on each read from the keywords of the purpose text;
                // no match gives null.
                List<string> vsTokens = new List<string>();
                CategoryRule.ExtractKeywords(m_sPurpose, vsTokens);
                Category aMatch = m_aStmt.Model.Categories.FindMatch(vsTokens);

                return (aMatch == null) ? null : aMatch.FullName;
            }
        }
    }
    //////////////////////////////////////////////////////////////////////////////

    public class AcctStmtEntrySplitSlaves : Collection<AcctStmtEntrySplitSlave>
    {
        private AcctStmt m_aStmt;
        private AcctStmtEntry m_aMasterEntry;

        public AcctStmtEntrySplitSlaves(AcctStmtEntry aEntry)
        {
            // None: the entry is its own master and the list stays empty. Master: its slaves are
            // loaded. Slave: its master is looked up by SplitOID and that master's slaves are
            // loaded.
            m_aStmt = aEntry.Stmt;
            switch (aEntry.Split)
            {
                case AcctStmtEntrySplit.None:
                    m_aMasterEntry = aEntry;
                    break;
                case AcctStmtEntrySplit.SplitMaster:
                    m_aMasterEntry = aEntry;
                    _CreateList();
                    break;
                case AcctStmtEntrySplit.SplitSlave:
                    m_aMasterEntry = m_aStmt.FindSplitMaster(aEntry.SplitOID);
                    _CreateList();
                    break;
            }
        }

        public AcctStmt Stmt { get { return m_aStmt; } }
        public AcctStmtEntry MasterEntry { get { return m_aMasterEntry; } }

        /// <summary>
        /// Raised when parts are added, removed or replaced.
        /// </summary>
        public event EventHandler Changed;

        protected override void InsertItem(int nIndex, AcctStmtEntrySplitSlave aSlave)
        {
            // Every part placed in the list gets this list as Parent; removing a part leaves its
            // Parent unchanged.
            aSlave.Parent = this;
            base.InsertItem(nIndex, aSlave);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void SetItem(int nIndex, AcctStmtEntrySplitSlave aSlave)
        {
            aSlave.Parent = this;
            base.SetItem(nIndex, aSlave);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        protected override void RemoveItem(int nIndex)
        {
            base.RemoveItem(nIndex);
            Changed?.Invoke(this, EventArgs.Empty);
        }

        public bool Acceptable
        {
            get
            {
                return this.Count > 0 && Remainder == 0;
            }
        }

        public decimal Remainder
        {
            get
            {
                decimal nRemainder = 0;
                foreach (var aSplit in this)
                    nRemainder += aSplit.DecValue;

                // Example: a master DecValue of -100 with parts of -60 and -30 leaves -10; parts
                // summing to -100 leave 0.
                return m_aMasterEntry.DecValue - nRemainder;
            }
        }

        public AcctStmtEntrySplitSlave NewSplit()
        {
            var aSplit = new AcctStmtEntrySplitSlave(m_aStmt, m_aMasterEntry);
            // Parent is set, but the part is not added; the caller adds it to the list.
            aSplit.Parent = this;

            decimal nRemainder = this.Remainder;
            // A negative remainder becomes a debit part of its absolute value, e.g. -10 gives
            // Debit with Amount 10; a zero remainder gives a credit part of zero.
            if (nRemainder < 0)
            {
                aSplit.Debit = true;
                aSplit.Amount = -nRemainder;
            }
            else
            {
                aSplit.Debit = false;
                aSplit.Amount = nRemainder;
            }

            aSplit.Purpose = m_aMasterEntry.PaymtPurposeDisplayString;
            
            return aSplit;
        }

        private void _CreateList()
        {
            // Slaves are found in the statement by the master's OID, in the order FindSplitSlaves
            // returns them; Add goes through InsertItem, so each part gets Parent and Changed is
            // raised.
            var aSlaves = m_aStmt.FindSplitSlaves(m_aMasterEntry.OID);
            foreach (AcctStmtEntry aStmtEntry in aSlaves)
            {
                this.Add(new AcctStmtEntrySplitSlave(m_aStmt, m_aMasterEntry, aStmtEntry));
            }
        }
    }
}
