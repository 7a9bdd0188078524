using System;
using Galvira.Swift;
using Galvira.Sepa;

namespace Galvira.FinTS
{
    /// <summary>
    /// Direct debit indication.
    /// </summary>
    public class FinSepaDirectDebitIndication
    {
        /// <summary>
        /// Customer's account from where we can debit funds.
        /// </summary>
        public FinAcct CustAcct
        {
            get { return m_aCustAcct; }
            set { m_aCustAcct = value; }
        }

        /// <summary>
        /// Creditor's account on which we can credit funds.
        /// </summary>
        public FinAcct CreditorAcct
        {
            get { return m_aCreditorAcct; }
            set { m_aCreditorAcct = value; }
        }

        /// <summary>
        /// Name of the creditor. Must NOT be longer than 70 characters.
        /// </summary>
        public string CreditorName
        {
            get { return m_sCreditorName; }
            set
            {
                // Null is allowed. Longer values throw instead of being truncated, and the same
                // holds for the other length-checked setters.
                if (value != null && value.Length > (int)FinMaxLen.CreditorName)
                    throw new ArgumentException();
                m_sCreditorName = value;
            }
        }

        /// <summary>
        /// Creditor's ID. Must be a valid SEPA creditor ID.
        /// </summary>
        public string CreditorId
        {
            get { return m_sCreditorId; }
            set
            {
                // Null skips the creditor ID check; any other value must pass
                // SepaCreditorID.IsValid.
                if (value != null && !SepaCreditorID.IsValid(value))
                    throw new ArgumentException();
                m_sCreditorId = value;
            }
        }

        /// <summary>
        /// Entry date of the indication.
        /// </summary>
        public SwiftDate EntryDate
        {
            get { return m_tEntryDate; }
        }

        /// <summary>
        /// Entry time of the indication.
        /// </summary>
        public SwiftTime EntryTime
        {
            get { return m_tEntryTime; }
        }

        /// <summary>
        /// Sets entry date/time.
        /// </summary>
        public void SetEntryDateTime(SwiftDate tEntryDate, SwiftTime tEntryTime)
        {
            m_tEntryDate = tEntryDate;
            m_tEntryTime = tEntryTime;
        }

        /// <summary>
        /// Gets or sets value date.
        /// </summary>
        public SwiftDate ValueDate
        {
            get { return m_tValueDate; }
            set { m_tValueDate = value; }
        }

        /// <summary>
        /// Gets or sets the amount.
        /// </summary>
        public SwiftAmt Amount
        {
            get { return m_tAmount; }
            set
            {
                // The check looks at the new value, so a non-positive amount is rejected.
                if (!value.IsNull && value.Value <= 0)
                    throw new ArgumentException();
                m_tAmount = value;
            }
        }

        /// <summary>
        /// Gets or sets the payment purpose (KREF remittance info).
        /// Must NOT be longer than 140 characters.
        /// </summary>
        public string PaymtPurpose
        {
            get { return m_sPaymtPurpose; }
            set
            {
                if (value != null && value.Length > (int)FinMaxLen.PaymtPurpose)
                    throw new ArgumentException();
                m_sPaymtPurpose = value;
            }
        }

        /// <summary>
        /// Gets or sets the end to end ID. Must NOT be longer than 35 characters.
        /// </summary>
        public string EndToEndId
        {
            get { return m_sEndToEndId; }
            set
            {
                if (value != null && value.Length > (int)FinMaxLen.EndToEndId)
                    throw new ArgumentException();
                m_sEndToEndId = value;
            }
        }

        /// <summary>
        /// Gets or sets the mandate ID. Must NOT be longer than 35 characters.
        /// </summary>
        public string MandateId
        {
            get { return m_sMandateId; }
            set
            {
                if (value != null && value.Length > (int)FinMaxLen.MandateId)
                    throw new ArgumentException();
                m_sMandateId = value;
            }
        }

        /// <summary>
        /// Gets or sets the ZKA codes.
        /// </summary>
        public SepaGermanBankTransactionCode ZkaCodes
        {
            get { return m_aZkaCodes; }
            set { m_aZkaCodes = value; }
        }

        /// <summary>
        /// Gets or sets the internal order ID.
        /// </summary>
        public string OrderID
        {
            get { return m_sOrderID; }
            set
            {
                if (value != null && value.Length > (int)FinMaxLen.InternalOrderID)
                    throw new ArgumentException();
                m_sOrderID = value;
            }
        }

        /// <summary>
        /// Gets or sets a Boolean value indicating whether direct debit was rejected or not.
        /// </summary>
        public bool Rejected
        {
            get { return m_fRejected; }
            set { m_fRejected = value; }
        }

        /// <summary>
        /// Rejection date.
        /// </summary>
        public SwiftDate RejectedDate
        {
            get { return m_tRejectedDate; }
            set { m_tRejectedDate = value; }
        }

        /// <summary>
        /// Fills all fields straight from an HIDSB segment and bypasses the setter checks, so bank
        /// values longer than the limits are kept as they are.
        /// </summary>
        internal void SetSegmentHIDSB(FinSegment aHIDSB)
        {
            m_aCustAcct = aHIDSB.GetIntlAccount((int)FinSepaDirectDebitInfoFields.CustomerAcct, 1);

            m_tEntryDate = aHIDSB.GetDateElement((int)FinSepaDirectDebitInfoFields.EntryDate, 1);

            // Entry time is the second element of the same entry-date group.
            m_tEntryTime = aHIDSB.GetTimeElement((int)FinSepaDirectDebitInfoFields.EntryDate, 2);

            m_tAmount = aHIDSB.GetAmount((int)FinSepaDirectDebitInfoFields.Amt, 1);

            m_aCreditorAcct = aHIDSB.GetIntlAccount((int)FinSepaDirectDebitInfoFields.CreditorAcct, 1);

            m_sCreditorName = aHIDSB.GetStringElement((int)FinSepaDirectDebitInfoFields.CreditorName, 1);

            // The transaction codes string is handed to SepaGermanBankTransactionCode.Parse as
            // read; this code does not test it for null.
            m_aZkaCodes = SepaGermanBankTransactionCode.Parse(aHIDSB.GetStringElement((int)FinSepaDirectDebitInfoFields.TransactionCodes, 1));

            m_sEndToEndId = aHIDSB.GetStringElement((int)FinSepaDirectDebitInfoFields.EndToEndId, 1);

            m_sMandateId = aHIDSB.GetStringElement((int)FinSepaDirectDebitInfoFields.MandateId, 1);

            m_sCreditorId = aHIDSB.GetStringElement((int)FinSepaDirectDebitInfoFields.CreditorId, 1);

            m_sPaymtPurpose = aHIDSB.GetStringElement((int)FinSepaDirectDebitInfoFields.PaymtPurpose, 1);

            m_sOrderID = aHIDSB.GetStringElement((int)FinSepaDirectDebitInfoFields.InternalOrderId, 1);

			m_tValueDate = aHIDSB.GetDateElement((int)FinSepaDirectDebitInfoFields.ValueDate, 1);

            m_fRejected = aHIDSB.GetBoolElement((int)FinSepaDirectDebitInfoFields.Reject, 1);

            m_tRejectedDate = aHIDSB.GetDateElement((int)FinSepaDirectDebitInfoFields.RejectDate, 1);
        }

        #region Data members

        private FinAcct m_aCustAcct;
        private FinAcct m_aCreditorAcct;
        private string m_sCreditorName;
        private string m_sCreditorId;
        private SwiftDate m_tEntryDate;
        private SwiftTime m_tEntryTime;
        private SwiftDate m_tValueDate;
        private SwiftAmt m_tAmount;
        private string m_sPaymtPurpose;
        private string m_sEndToEndId;
        private string m_sMandateId;
        private SepaGermanBankTransactionCode m_aZkaCodes;
        private string m_sOrderID;
        private bool m_fRejected;
        private SwiftDate m_tRejectedDate;
        #endregion
    }
}
