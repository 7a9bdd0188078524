/*
 * Holds one SEPA remittance, credit transfer or direct debit, for a FinTS order. It keeps the
 * ordering account, the pain format identifier, the control sum as a EUR amount, the batch booking
 * flag, the transaction count and, when there is a single transaction, the counterparty IBAN and
 * BIC. The SEPA payload lives in either of two forms, a parsed SepaDocument or a raw byte buffer.
 * Setting one form clears the other. Reading a form that is missing builds it from the other and
 * caches it. Raw bytes are decoded as UTF-8 when the whole slice is well-formed multi-byte UTF-8,
 * otherwise as ISO-8859-1.
 */
using System;
using System.IO;
using System.Text;
using Galvira.Swift;
using Galvira.Sepa;

namespace Galvira.FinTS
{
    public class FinSepaRemitt
    {
        private FinAcct m_aOrderingCustAcct;
        private String m_sSepaFormat;
        private SwiftAmt m_tAmt;
        /// <summary>
        /// Copied unchanged from the single payment information block, so a tri-state "not given"
        /// value passes through as is.
        /// </summary>
        private SepaTriState m_nBtchBookg;
        private int m_nCount;
        /// <summary>
        /// Filled only when the document holds exactly one transaction: the creditor IBAN and BIC
        /// for a credit transfer, the debtor ones for a direct debit. In every other case they stay
        /// null.
        /// </summary>
        private String m_sPayeePayerIBAN;
        private String m_sPayeePayerBIC;
        /// <summary>
        /// The constructor never sets this, so it is only filled through ScheduleDate.
        /// </summary>
        private SwiftDate m_tScheduledDate;
        private String m_sOrderID;
        /// <summary>
        /// At most one of these two fields counts at a time; the property setters below null the
        /// other one.
        /// </summary>
        private FinByteBuffer m_aSepaBuffer;
        private SepaDocument m_aSepaDocument;

        /// <summary>
        /// Leaves every field at its default; callers fill the object through the properties.
        /// </summary>
        public FinSepaRemitt()
        {
        }

        /// <summary>
        /// Throws ArgumentNullException when either argument is null. Throws ArgumentException when
        /// the message is not a payment initiation, when it has anything other than exactly one
        /// payment information block, or when that block has zero transactions.
        /// </summary>
        public FinSepaRemitt(FinAcct aAcct, SepaDocument aSepaDoc)
        {
            if (aAcct == null || aSepaDoc == null)
                throw new ArgumentNullException();

            SepaPaymentInitiation aPmtInit = aSepaDoc.Message as SepaPaymentInitiation;
            if ((aPmtInit == null) || (aPmtInit.PaymentInformations.Count != 1))
                throw new ArgumentException();

            SepaPaymentInformation aPmtInf = aPmtInit.PaymentInformations[0];
            if (aPmtInf.NumberOfTransactions == 0)
                throw new ArgumentException();

            m_aOrderingCustAcct = aAcct;
            m_sSepaFormat = aSepaDoc.MessageInfo.PainIdentifier;
            // The message-level control sum becomes the order amount, and the currency is fixed to
            // EUR whatever the document says.
            m_tAmt = new SwiftAmt(aPmtInit.ControlSum, "EUR");
            m_nBtchBookg = aPmtInf.BatchBooking;
            m_nCount = aPmtInf.NumberOfTransactions;
            if (m_nCount == 1)
            {
                SepaTransactionInformation aTxInf = aPmtInf.TransactionInformations[0];
                if (aSepaDoc.MessageType == SepaMessageType.CreditTransfer)
                {
                    // The cast throws InvalidCastException if the transaction object is not the
                    // credit transfer type. The same holds for the direct debit cast below.
                    SepaCreditTransferTransactionInformation aCT_TxInf = (SepaCreditTransferTransactionInformation)aTxInf;
                    m_sPayeePayerIBAN = aCT_TxInf.CreditorAccountIBAN.IBAN;
                    m_sPayeePayerBIC = aCT_TxInf.CreditorAgentBIC.BIC;
                }
                else if (aSepaDoc.MessageType == SepaMessageType.DirectDebit)
                {
                    SepaDirectDebitTransactionInformation aDD_TxInf = (SepaDirectDebitTransactionInformation)aTxInf;
                    m_sPayeePayerIBAN = aDD_TxInf.DebtorAccountIBAN.IBAN;
                    m_sPayeePayerBIC = aDD_TxInf.DebtorAgentBIC.BIC;
                }
            }
            m_aSepaDocument = aSepaDoc;
        }

        public FinAcct OrderingCustAcct {
            get { return m_aOrderingCustAcct; }
            set { m_aOrderingCustAcct = value; }
        }

        public String SepaFormat {
            get { return m_sSepaFormat; }
            set { m_sSepaFormat = value; }
        }

        public SwiftAmt Amount {
            get { return m_tAmt; }
            set { m_tAmt = value; }
        }

        public SepaTriState BatchBooking {
            get { return m_nBtchBookg; }
            set { m_nBtchBookg = value; }
        }

        public SwiftDate ScheduleDate {
            get { return m_tScheduledDate; }
            set { m_tScheduledDate = value; }
        }

        public int Count {
            get { return m_nCount; }
            set { m_nCount = value; }
        }

        public String PayeePayerIBAN {
            get { return m_sPayeePayerIBAN; }
            set { m_sPayeePayerIBAN = value; }
        }

        public String PayeePayerBIC {
            get { return m_sPayeePayerBIC; }
            set { m_sPayeePayerBIC = value; }
        }

        public String OrderID {
            get { return m_sOrderID; }
            set { m_sOrderID = value; }
        }

        /// <summary>
        /// Serialises the document once with WriteDocument into a memory stream and caches the
        /// bytes. The stream starts at 4000 bytes and grows as needed. Once cached, the buffer is
        /// returned as is, so edits to the document object made after that are not in it. The
        /// setter drops the document, so the next SepaDocument read parses these bytes.
        /// </summary>
        public FinByteBuffer SepaBuffer {
            get {
                if (m_aSepaBuffer == null && m_aSepaDocument != null) {
                    byte[] vbBytes = null;
                    using (MemoryStream aSepaStrm = new MemoryStream(4000))
                    {
                        m_aSepaDocument.WriteDocument(aSepaStrm);
                        vbBytes = aSepaStrm.ToArray();
                    }
                    m_aSepaBuffer = new FinByteBuffer(vbBytes);
                }
                return m_aSepaBuffer;
            }
            set {
                m_aSepaBuffer = value;
                m_aSepaDocument = null;
            }
        }

        /// <summary>
        /// Parses only the slice Offset..Offset+Length of the buffer, then caches the result. The
        /// setter drops the buffer, so it is re-serialised on demand.
        /// </summary>
        public SepaDocument SepaDocument {
            get {
                if (m_aSepaDocument == null && m_aSepaBuffer != null)
                {
                    using (TextReader aSepaRdr =
                            _CreateReader(m_aSepaBuffer.Bytes, m_aSepaBuffer.Offset, m_aSepaBuffer.Length))
                    {
                        m_aSepaDocument = SepaDocument.NewDocument(aSepaRdr);
                    }
                }
                return m_aSepaDocument;
            }
            set {
                m_aSepaDocument = value;
                m_aSepaBuffer = null;
            }
        }

        /// <summary>
        /// The MemoryStream is read-only over the caller's array, so no bytes are copied. The
        /// StreamReader owns it, and disposing the reader in the SepaDocument getter closes both.
        /// </summary>
        private TextReader _CreateReader(byte[] vbData, int nOffset, int nLength)
        {
            bool fIsUTF8 = _IsValidUTF8(vbData, nOffset, nLength);
            Encoding aEnc = fIsUTF8 ? Encoding.UTF8 : Encoding.GetEncoding("iso-8859-1");
            MemoryStream aMemStrm = new MemoryStream(vbData, nOffset, nLength, false);
            StreamReader aStreamRdr = new StreamReader(aMemStrm, aEnc);
            return aStreamRdr;
        }

        /// <summary>
        /// Scans the slice once. A counter holds how many continuation bytes the last lead byte
        /// still needs. Example: C3 A4 sets the counter to 1 and then consumes it, so the result is
        /// true. A lone E4 at the end leaves the counter at 2, so the result is false and Latin-1
        /// is used. Plain ASCII is always accepted.
        /// </summary>
        private bool _IsValidUTF8(byte[] vbData, int nOffset, int nLength)
        {
            int nMoreBytes = 0;
            bool fIsUTF8 = true;
            for (int i = nOffset; i < (nOffset + nLength); i++) {
                byte chData = vbData[i];
                if (nMoreBytes > 0) {
                    // A continuation byte must be in 0x80–0xBF; anything else while one is pending
                    // fails the check.
                    if (chData >= 0x80 && chData < 0xC0) {
                        nMoreBytes--;
                        continue;
                    }
                    fIsUTF8 = false;
                    break;
                }
                if (chData >= 0x80) {
                    // Accepted lead bytes are 0xC2–0xF4. Below 0xE0 they need one continuation
                    // byte, below 0xF0 two, up to 0xF4 three. Stray continuation bytes, 0xC0, 0xC1
                    // and 0xF5–0xFF fail.
                    if (chData >= 0xC2 && chData <= 0xF4) {
                        if (chData < 0xE0) {
                            nMoreBytes = 1;
                        } else if (chData < 0xF0) {
                            nMoreBytes = 2;
                        } else {
                            nMoreBytes = 3;
                        }
                    } else {
                        fIsUTF8 = false;
                        break;
                    }
                }
            }
            // A sequence cut off at the end of the slice also counts as not UTF-8.
            if (nMoreBytes > 0)
                fIsUTF8 = false;
            return fIsUTF8;
        }
    }
}
