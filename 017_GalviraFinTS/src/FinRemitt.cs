/*
 * Holds a single remittance: accounts, payee or payer name, amount, text keys, purpose lines, due
 * date and order IDs. FromSegment fills it from a FinTS segment by fixed element positions.
 * WriteXml and ReadXml, driven by the FinPersist document methods, store it as XML under the root
 * tag "Remitt". The XML element names switch between payee and payer forms according to IsDebit.
 * ReadXml expects elements in the same fixed order that WriteXml produces.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using Galvira.Swift;

namespace Galvira.FinTS
{
    /// <summary>Remittance information.</summary>
    /// <threadsafety static="true" instance="false"/>
    public class FinRemitt : FinPersist
    {
        /// <summary>Maximum length of a remittance line (27).</summary>
        public const int MaxLineLength = 27;

        /// <summary>Maximum number of remittance lines (14).</summary>
        public const int MaxPaymtPurposeLines = 14;

        /// <summary>
        /// Plain fields read and written directly by the XML methods. The setters trim some string
        /// values, and TextKey and TextKeyExt are also validated through their setters.
        /// </summary>
        private FinAcct m_aOrderingCustAcct;
        private FinAcct m_aPayeePayerAcct;
        /// <summary>
        /// Name split into two lines of at most MaxLineLength characters each. PayeePayerName joins
        /// and splits them.
        /// </summary>
        private string m_sPayeePayerName1;
        private string m_sPayeePayerName2;
        private SwiftAmt m_tAmount;
        private string m_sTextKey;
        private string m_sTextKeyExt;
        /// <summary>
        /// Purpose lines are stored as given. Their count and length are not checked against
        /// MaxPaymtPurposeLines or MaxLineLength.
        /// </summary>
        private string[] m_vsPaymtPurpose;
        private SwiftDate m_tScheduledDate;
        private string m_sOrderID;
        private string m_sDtausReferenceNumber;
        private string m_sDtausCustNumber;

        /// <summary>Ordering customer account</summary>
        public FinAcct OrderingCustAcct
        {
            get
            {
                return m_aOrderingCustAcct;
            }
            set
            {
                m_aOrderingCustAcct = value;
            }
        }

        /// <summary>Payee or payer account.</summary>
        public FinAcct PayeePayerAcct
        {
            get
            {
                return m_aPayeePayerAcct;
            }
            set
            {
                m_aPayeePayerAcct = value;
            }
        }

        /// <summary>Payee or payer name parameters.<p/>
        /// If the string is longer than <see cref="FinRemitt.MaxLineLength"/>,
        /// then <see cref="FinRemitt.PayeePayerName1"/> contains the first 27 characters
        /// and <see cref="FinRemitt.PayeePayerName2"/> contains the rest.
        /// If the string has no more than <see cref="FinRemitt.MaxLineLength"/> characters,
        /// then <see cref="FinRemitt.PayeePayerName1"/> contains the string
        /// and <see cref="FinRemitt.PayeePayerName2"/> is <b>null</b>.</summary>
        public string PayeePayerName
        {
            get
            {
                string sFullName;
                // A first line of exactly 27 characters means the setter cut inside the text, so
                // the lines are joined without a space. A shorter first line means the cut fell at
                // a space that trimming removed, so a space is put back.
                if (m_sPayeePayerName1 != null && m_sPayeePayerName1.Length == MaxLineLength)
                {
                    sFullName = m_sPayeePayerName1 + m_sPayeePayerName2;
                }
                else
                {
                    sFullName = m_sPayeePayerName1 + " " + m_sPayeePayerName2;
                }
                // Trim removes the spare space when either line is null, because null concatenates
                // as empty; with both lines null the result is "".
                return sFullName.Trim();
            }
            set
            {
                if (value != null)
                {
                    string sFullName = value.Trim();
                    if (sFullName.Length <= MaxLineLength)
                    {
                        m_sPayeePayerName1 = sFullName;
                        m_sPayeePayerName2 = null;
                    }
                    else
                    {
                        m_sPayeePayerName1 = sFullName.Substring(0, MaxLineLength).Trim();
                        m_sPayeePayerName2 = sFullName.Substring(MaxLineLength).Trim();
                    }
                }
                else
                {
                    m_sPayeePayerName1 = null;
                    m_sPayeePayerName2 = null;
                }
            }
        }

        /// <summary>Payee or payer name line 1.</summary>
        public string PayeePayerName1
        {
            get
            {
                return m_sPayeePayerName1;
            }
            set
            {
                m_sPayeePayerName1 = FinUtil.Trim(value);
            }
        }

        /// <summary>Payee or payer name line 2.</summary>
        public string PayeePayerName2
        {
            get
            {
                return m_sPayeePayerName2;
            }
            set
            {
                m_sPayeePayerName2 = FinUtil.Trim(value);
            }
        }

        /// <summary>Amount.</summary>
        public SwiftAmt Amount
        {
            get
            {
                return m_tAmount;
            }
            set
            {
                m_tAmount = value;
            }
        }

        /// <summary>Text key (2 digits, or <b>null</b>).<br/>
        /// Examples:<br/>
        /// 51: transfer<br/>
        /// 54: collective debits/credits (Sammellastschrift/Sammelgutschrift)<br/>
        /// 04: collection (Inkasso)<br/>
        /// 05: direct debit (Lastschrift)<br/>
        /// 69: SEPA direct debit (SEPA-Lastschrift)<br/>
        /// 51: SEPA credit transfer (SEPA Überweisung)<br/>
        /// 53: collective credit transfer (SEPA Sammelüberweisung)</summary>
        /// <exception cref="System.ArgumentException">When <paramref name="value"/> is invalid.</exception>
        public string TextKey
        {
            get
            {
                return m_sTextKey;
            }
            set
            {
                if (value != null)
                {
                    // Accepts only null or exactly two characters that pass FinUtil.IsDigits;
                    // anything else throws, including from the constructor, FromSegment and
                    // ReadXml.
                    if (value.Length != 2 || !FinUtil.IsDigits(value))
                    {
                        throw new ArgumentException();
                    }
                }
                m_sTextKey = value;
            }
        }

        /// <summary>Text key extension (3 digits, or <b>null</b>).<br/>
        /// Examples:<br/>
        /// 000: ignore<br/>
        /// 105: rejected direct debit (Rückrechnung)<br/>
        /// 115: undisputed direct debit (Einzug vorbehaltlos)<br/>
        /// 117: direct debit objection (Einzugswiderspruch)<br/>
        /// 125: returned direct debit (Rückgabe)<br/>
        /// 151: SEPA incoming payment (SEPA Gutschrift Eingang)<br/>
        /// 156: SEPA chargeback (SEPA Rückgabe)<br/>
        /// 159: SEPA return debit (SEPA Retoure)</summary>
        /// <exception cref="System.ArgumentException">When <paramref name="value"/> is invalid.</exception>
        public string TextKeyExt
        {
            get
            {
                return m_sTextKeyExt;
            }
            set
            {
                if (value != null)
                {
                    // Same rule as TextKey but with exactly three characters.
                    if (value.Length != 3 || !FinUtil.IsDigits(value))
                    {
                        throw new ArgumentException();
                    }
                }
                m_sTextKeyExt = value;
            }
        }

        /// <summary>Indicates whether this remittance is a debit.</summary>
        public bool IsDebit
        {
            get
            {
                // String comparison with "50": "05" gives true, while "50", "51" and null give
                // false. It decides whether WriteXml writes the Payer or the Payee element names.
                return (m_sTextKey != null) && (m_sTextKey.CompareTo("50") < 0);
            }
        }

        /// <summary>Payment purpose lines.</summary>
        public string[] PaymtPurpose
        {
            get
            {
                return m_vsPaymtPurpose;
            }
            set
            {
                m_vsPaymtPurpose = value;
            }
        }

        /// <summary>Scheduled due date.</summary>
        public SwiftDate ScheduledDate
        {
            get
            {
                return m_tScheduledDate;
            }
            set
            {
                m_tScheduledDate = value;
            }
        }

        /// <summary>DTAUS order ID.</summary>
        public string OrderID
        {
            get
            {
                return m_sOrderID;
            }
            set
            {
                m_sOrderID = FinUtil.Trim(value);
            }
        }

        /// <summary>DTAUS reference number of originating account.</summary>
        public string DtausReferenceNumber
        {
            get
            {
                return m_sDtausReferenceNumber;
            }
            set
            {
                m_sDtausReferenceNumber = FinUtil.Trim(value);
            }
        }

        /// <summary>DTAUS customer number.</summary>
        public string DtausCustNumber
        {
            get
            {
                return m_sDtausCustNumber;
            }
            set
            {
                m_sDtausCustNumber = FinUtil.Trim(value);
            }
        }

        /// <summary>Constructor with element values.</summary>
        /// <param name="aOrderingCustAcct">ordering customer account</param>
        /// <param name="aPayeePayerAcct">payee or payer account</param>
        /// <param name="sPayeePayerName">payee or payer name</param>
        /// <param name="aAmount">amount</param>
        /// <param name="sTextKey">text key</param>
        /// <exception cref="System.ArgumentException">When <paramref name="sTextKey"/> is invalid.</exception>
        public FinRemitt(FinAcct aOrderingCustAcct, FinAcct aPayeePayerAcct,
            string sPayeePayerName, SwiftAmt aAmount, string sTextKey)
            : base("Remitt")
        {
            OrderingCustAcct = aOrderingCustAcct;
            PayeePayerAcct = aPayeePayerAcct;
            // Uses the PayeePayerName1 setter, not PayeePayerName, so a name longer than 27
            // characters is trimmed but not split into two lines.
            PayeePayerName1 = sPayeePayerName;
            Amount = aAmount;
            TextKey = sTextKey;
        }

        /// <summary>Constructor for serialization.</summary>
        public FinRemitt()
            : base("Remitt")
        {
        }

        /// <summary>Read from a FinTS segment.</summary>
        /// <param name="aSegment">FinTS segment</param>
        /// <param name="fWithSubAcct">accounts are read with subaccount if <b>true</b>,
        /// and without subaccount if <b>false</b></param>
        /// <exception cref="System.ArgumentNullException">When <paramref name="aSegment"/>is <b>null</b>.</exception>
        public void FromSegment(FinSegment aSegment, bool fWithSubAcct)
        {
            if (aSegment == null)
            {
                throw new System.ArgumentNullException();
            }
            // Element layout: 2 ordering account, 3 payee or payer account, 4 and 5 name lines, 6
            // amount, 7 text key, 8 text key extension, 9 purpose lines, 10 due date, 11 order ID.
            OrderingCustAcct = aSegment.GetAccount(2, fWithSubAcct);
            PayeePayerAcct = aSegment.GetAccount(3, fWithSubAcct);
            // Name and purpose texts are converted with FinConvert.FromDta and then trimmed.
            // Amount, keys, date and order ID are taken as they are.
            PayeePayerName1 = FinUtil.Trim(FinConvert.FromDta(aSegment.GetStringElement(4, 1)));
            PayeePayerName2 = FinUtil.Trim(FinConvert.FromDta(aSegment.GetStringElement(5, 1)));
            Amount = aSegment.GetAmount(6, 1);
            TextKey = aSegment.GetStringElement(7, 1);
            TextKeyExt = aSegment.GetStringElement(8, 1);
            // Group numbers under element 9 are 1-based, so MaxGD(9) = 3 reads groups 1 to 3. When
            // no lines are present, PaymtPurpose is not touched and keeps any earlier value.
            int nNoOfPaymtPurposeLines = aSegment.MaxGD(9);
            if (nNoOfPaymtPurposeLines > 0)
            {
                string[] vsLines = new string[nNoOfPaymtPurposeLines];
                for (int j = 0; j < nNoOfPaymtPurposeLines; j++)
                {
                    vsLines[j] = FinUtil.Trim(FinConvert.FromDta(aSegment.GetStringElement(9, 1 + j)));
                }
                PaymtPurpose = vsLines;
            }
            ScheduledDate = aSegment.GetDateElement(10, 1);
            OrderID = aSegment.GetStringElement(11, 1);
        }

        /// <summary>Writes out to an XML writer.</summary>
        /// <param name="aXmlWriter">XML writer</param>
        /// <exception cref="System.ArgumentNullException">When <paramref name="aXmlWriter"/> is null.</exception>
        public override void WriteXml(XmlWriter aXmlWriter)
        {
            if (aXmlWriter == null)
            {
                throw new ArgumentNullException();
            }

            // Evaluated once, so all account and name elements use the same payer or payee form.
            bool fDebit = IsDebit;

            if (m_aOrderingCustAcct != null)
            {
                aXmlWriter.WriteStartElement("OrderingCustAcct");
                m_aOrderingCustAcct.WriteXml(aXmlWriter);
                aXmlWriter.WriteEndElement();
            }
            if (m_aPayeePayerAcct != null)
            {
                aXmlWriter.WriteStartElement(fDebit ? "PayerAcct" : "PayeeAcct");
                m_aPayeePayerAcct.WriteXml(aXmlWriter);
                aXmlWriter.WriteEndElement();
            }
            if (m_sPayeePayerName1 != null)
            {
                // Each name line is written as its own element. ReadXml also accepts a combined
                // PayeeName or PayerName element, which this method never writes.
                aXmlWriter.WriteElementString(fDebit ? "PayerName_1" : "PayeeName_1", m_sPayeePayerName1);
            }
            if (m_sPayeePayerName2 != null)
            {
                aXmlWriter.WriteElementString(fDebit ? "PayerName_2" : "PayeeName_2", m_sPayeePayerName2);
            }
            if (!m_tAmount.IsNull)
            {
                aXmlWriter.WriteStartElement("Amount");
                // The value is written with '.' as decimal separator, separate from the currency,
                // and ReadXml rebuilds the SwiftAmt from these two strings.
                aXmlWriter.WriteElementString("Value", SwiftAmt.Format(m_tAmount.Value, '.', -1));
                aXmlWriter.WriteElementString("Currency", m_tAmount.Currency);
                aXmlWriter.WriteEndElement();
            }
            if (m_sTextKey != null)
            {
                aXmlWriter.WriteElementString("TextKey", m_sTextKey);
            }
            if (m_sTextKeyExt != null)
            {
                aXmlWriter.WriteElementString("TextKeyExt", m_sTextKeyExt);
            }
            if (m_vsPaymtPurpose != null)
            {
                aXmlWriter.WriteStartElement("PaymtPurpose");
                for (int i = 0; i < m_vsPaymtPurpose.Length; i++)
                {
                    // Null lines are skipped, so a null line in the middle moves the following
                    // lines up by one on reload.
                    if (m_vsPaymtPurpose[i] != null)
                    {
                        aXmlWriter.WriteElementString("PaymtPurposeLine", m_vsPaymtPurpose[i]);
                    }
                }
                aXmlWriter.WriteEndElement();
            }
            if (!m_tScheduledDate.IsNull)
            {
                // ISO format is used so that ReadXml can parse the date back with the same
                // SwiftDateFormat.
                aXmlWriter.WriteElementString("ScheduledDate", m_tScheduledDate.ToString(SwiftDateFormat.ISO));
            }
            if (m_sOrderID != null)
            {
                aXmlWriter.WriteElementString("OrderID", m_sOrderID);
            }
        }

        /// <summary>Read from an XML reader.</summary>
        /// <param name="aXmlReader">XML reader</param>
        /// <exception cref="System.ArgumentNullException">When <paramref name="aXmlReader"/> is null.</exception>
        public override void ReadXml(XmlReader aXmlReader)
        {
            if (aXmlReader == null)
            {
                throw new ArgumentNullException();
            }
            // Each element is optional and is checked only at the current reader position, so an
            // element out of WriteXml's order is not consumed. Fields whose element is absent keep
            // their previous values.
            if (aXmlReader.IsStartElement("OrderingCustAcct"))
            {
                // ReadStartElement consumes an empty element completely, so the content and end
                // tag are read only when it had content. An empty element still leaves a new,
                // unfilled FinAcct.
                bool fIsEmpty = aXmlReader.IsEmptyElement;
                aXmlReader.ReadStartElement();
                m_aOrderingCustAcct = new FinAcct();
                if (!fIsEmpty)
                {
                    m_aOrderingCustAcct.ReadXml(aXmlReader);
                    aXmlReader.ReadEndElement();
                }
            }
            if (aXmlReader.IsStartElement("PayeeAcct") || aXmlReader.IsStartElement("PayerAcct"))
            {
                bool fIsEmpty = aXmlReader.IsEmptyElement;
                aXmlReader.ReadStartElement();
                m_aPayeePayerAcct = new FinAcct();
                if (!fIsEmpty)
                {
                    m_aPayeePayerAcct.ReadXml(aXmlReader);
                    aXmlReader.ReadEndElement();
                }
            }
            if (aXmlReader.IsStartElement("PayeeName") || aXmlReader.IsStartElement("PayerName"))
            {
                // The combined name goes through the splitting setter. A PayeeName_1 or
                // PayeeName_2 element that follows can overwrite one of the lines.
                PayeePayerName = aXmlReader.ReadElementContentAsString();
            }
            if (aXmlReader.IsStartElement("PayeeName_1") || aXmlReader.IsStartElement("PayerName_1"))
            {
                PayeePayerName1 = aXmlReader.ReadElementContentAsString();
            }
            if (aXmlReader.IsStartElement("PayeeName_2") || aXmlReader.IsStartElement("PayerName_2"))
            {
                PayeePayerName2 = aXmlReader.ReadElementContentAsString();
            }
            if (aXmlReader.IsStartElement("Amount"))
            {
                aXmlReader.ReadStartElement();
                // Requires Value followed by Currency with no namespace. Any other order makes
                // ReadElementContentAsString throw.
                string sValue = aXmlReader.ReadElementContentAsString("Value", "");
                string sCurrency = aXmlReader.ReadElementContentAsString("Currency", "");
                m_tAmount = new SwiftAmt(sValue, sCurrency);
                aXmlReader.ReadEndElement();
            }
            if (aXmlReader.IsStartElement("TextKey"))
            {
                TextKey = aXmlReader.ReadElementContentAsString();
            }
            if (aXmlReader.IsStartElement("TextKeyExt"))
            {
                TextKeyExt = aXmlReader.ReadElementContentAsString();
            }
            if (aXmlReader.IsStartElement("PaymtPurpose"))
            {
                List<string> vsPaymtPurpose = new List<string>();
                bool fIsEmpty = aXmlReader.IsEmptyElement;
                // An empty PaymtPurpose element gives an empty array, not null.
                aXmlReader.ReadStartElement();
                if (!fIsEmpty)
                {
                    // Reads consecutive PaymtPurposeLine elements and stops at the first element
                    // with another name.
                    while (aXmlReader.IsStartElement("PaymtPurposeLine"))
                    {
                        vsPaymtPurpose.Add(aXmlReader.ReadElementContentAsString());
                    }
                    aXmlReader.ReadEndElement();
                }
                PaymtPurpose = vsPaymtPurpose.ToArray();
            }
            if (aXmlReader.IsStartElement("ScheduledDate"))
            {
                // Parses the ISO text written by WriteXml.
                ScheduledDate = SwiftDate.Parse(aXmlReader.ReadElementContentAsString(), SwiftDateFormat.ISO);
            }
            if (aXmlReader.IsStartElement("OrderID"))
            {
                OrderID = aXmlReader.ReadElementContentAsString();
            }
        }
    }
}
