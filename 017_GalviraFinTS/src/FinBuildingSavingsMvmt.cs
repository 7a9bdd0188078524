using System;
using System.Collections.Generic;
using Galvira.Swift;

namespace Galvira.FinTS
{
    /// <summary>
    /// Represents a single movement on a customer building saving contract.
    /// </summary>

    public class FinBuildingSavingsMvmt
    {
        private SwiftAmt m_tEntryAmt;
        private SwiftDate m_tValueDate;
        private SwiftDate m_tEntryDate;
        private string m_sEntryText;


        /// <summary>
        /// sCurrency is applied to every movement, because the movement groups carry no currency of
        /// their own.
        /// </summary>
        internal FinBuildingSavingsMvmt(FinSegment aDIBUM, int nDEG, string sCurrency)
        {
            // Amounts arrive without a sign. A balance indicator of "D" makes the amount negative,
            // and every other value, including null, leaves it positive.
            decimal nAmt = aDIBUM.GetDecimalElement(nDEG, 1);
            string sBalIndicator = aDIBUM.GetStringElement(nDEG, 2);
            if (sBalIndicator == "D")
            {
                nAmt = -nAmt;
            }

            m_tEntryAmt = new SwiftAmt(nAmt, sCurrency);
            m_tValueDate = aDIBUM.GetDateElement(nDEG, 3);
            m_tEntryDate = aDIBUM.GetDateElement(nDEG, 4);
            m_sEntryText = aDIBUM.GetStringElement(nDEG, 5);
        }

        /// <summary>
        /// Retrieves the amount of the customer movement.
        /// </summary>
        public SwiftAmt EntryAmount
        {
            get { return m_tEntryAmt; }
        }


        /// <summary>
        /// Retrieves the value date of the customer movement.
        /// </summary>
        public SwiftDate ValueDate
        {
            get { return m_tValueDate; }
        }


        /// <summary>
        /// Retrieves the entry date of the customer movement.
        /// </summary>
        public SwiftDate EntryDate
        {
            get { return m_tEntryDate; }
        }


        /// <summary>
        /// Retrieves the entry text of the customer movement.
        /// </summary>
        public string EntryText
        {
            get { return m_sEntryText; }
        }
    }



    /// <summary>
    /// Provides classes and methods to analyze responses to HKBUM requests by a client.
    /// </summary>

    public class FinBuildingSavingsMvmts : FinOrder
    {
        private string m_sContractNumber;
        private string m_sContractCurrency;
        private SwiftBalance m_aOpeningBalance;
        private SwiftBalance m_aClosingBalance;
        private List<FinBuildingSavingsMvmt> m_vMvmts;


        // Constructor
        public FinBuildingSavingsMvmts(FinSegment aDKBUM)
            : base(aDKBUM, "FinBuildingSavingsMvmts")
        {
            m_vMvmts = new List<FinBuildingSavingsMvmt>();
        }


        /// <summary>
        /// Retrieves the contract number of the account the order belongs to.
        /// </summary>

        public string ContractNumber
        {
            get { return m_sContractNumber; }
        }


        /// <summary>
        /// Retrieves the contract currency of the account the order belongs to.
        /// </summary>

        public string ContractCurrency
        {
            get { return m_sContractCurrency; }
        }


        /// <summary>
        /// Retrieves the opening balance of the account the order belongs to.
        /// </summary>

        public SwiftBalance OpeningBalance
        {
            get { return m_aOpeningBalance; }
        }


        /// <summary>
        /// Retrieves the closing balance of the account the order belongs to.
        /// </summary>

        public SwiftBalance ClosingBalance
        {
            get { return m_aClosingBalance; }
        }


        /// <summary>
        /// Specifies FinBuildingSavingsMvmt objects.
        /// </summary>

        public FinBuildingSavingsMvmt[] BuildingSavingsMvmts
        {
            get { return m_vMvmts.ToArray(); }
        }


        /// <summary>
        /// This method is not intended to be used by API users. Signals that the execution of the order has been completed.
        /// </summary>

        protected override void OnExecuteComplete()
        {
            // Decode balances and movements in the DIBUM-segments.
            foreach (FinSegment aSegment in ResponseSegments)
            {
                // Header fields are overwritten for each response segment, so with several
                // segments the values of the last one remain. Movements from all segments
                // accumulate.
                m_sContractNumber = aSegment.GetStringElement(2, 1);
                m_sContractCurrency = aSegment.GetStringElement(3, 1);
                m_aOpeningBalance = aSegment.GetBalance(4, 1);
                m_aClosingBalance = aSegment.GetBalance(5, 1);
                int iMaxDEG = aSegment.MaxDEG;
                // When the segment holds no currency, the movements are given EUR;
                // ContractCurrency itself stays null.
                string sCurrency = m_sContractCurrency ?? "EUR";
                // Elements 2 to 5 are the header; every element from 6 on is one movement.
                for (int nDEG = 6; nDEG <= iMaxDEG; nDEG++)
                {
                    FinBuildingSavingsMvmt aMvmt = new FinBuildingSavingsMvmt(aSegment, nDEG, sCurrency);
                    m_vMvmts.Add(aMvmt);
                }
            }
        }


        // Inserts the scroll reference into the order.
        protected override bool InsertScrollRef(string sScrollRef)
        {
            // The scroll reference is written to element 5.
            OrderSegment.SetStringElement(5, 1, sScrollRef);
            return true;
        }
    }
}
