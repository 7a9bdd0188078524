/*
 * Turns a FinRemitt into a single-remittance order for a giro account. BuildRemittSegment fills an
 * order segment from the remittance, and CreateOrder wraps that segment in an order. Build then
 * attaches the ordering account, the amount, the challenge data, and a visualization class with
 * parameters chosen by segment type. Two GD indexes, which subclasses can change through
 * SetParamsGD, tell the parameter lookups where the maximum purpose-line count and the list of
 * supported text keys sit in the parameter data.
 */
using System;

using Galvira.Swift;

namespace Galvira.FinTS
{
    /// <summary>
    /// Base class of the builders for single remittance orders.
    /// </summary>
    public abstract class FinSingOrderBuilder : FinOrderBuilder
    {
        /// <summary>
        /// Parameter index read by MaxNoPaymtPurposeLines; it stays 1 unless SetParamsGD changes
        /// it.
        /// </summary>
        private int m_nMaxNoPaymtPurposeLinesGD = 1;
        /// <summary>
        /// Parameter index where the supported text keys start; every parameter from here through
        /// ParameterCount counts as a text key.
        /// </summary>
        private int m_nSupportedTextKeysGD = 2;

        protected FinSingOrderBuilder(FinContact aContact) :
            base(aContact, FinAcctTypeClass.Giro)
        { }

        /// <summary>
        /// Lets a subclass move both lookups to other parameter positions; until it is called, the
        /// properties below read the default indexes.
        /// </summary>
        protected void SetParamsGD(int nMaxNoPaymtPurposeLinesGD, int nSupportedTextKeysGD)
        {
            m_nMaxNoPaymtPurposeLinesGD = nMaxNoPaymtPurposeLinesGD;
            m_nSupportedTextKeysGD = nSupportedTextKeysGD;
        }

        public int MaxNoPaymtPurposeLines
        {
            get
            {
                return GetIntegerParameter(m_nMaxNoPaymtPurposeLinesGD);
            }
        }

        public string[] SupportedTextKeys
        {
            get
            {
                // Keys run from index m_nSupportedTextKeysGD up to ParameterCount inclusive; for
                // example, ParameterCount 5 and start 2 give 5 - 2 + 1 = 4 keys, read from
                // parameters 2, 3, 4 and 5.
                int nCount = ParameterCount - m_nSupportedTextKeysGD + 1;
                string[] vsTextKeys = new string[nCount];

                for (int nTextKey = 0; nTextKey < nCount; nTextKey++)
                {
                    vsTextKeys[nTextKey] = GetStringParameter(nTextKey + m_nSupportedTextKeysGD);
                }
                return vsTextKeys;
            }
        }

        /// <summary>
        /// Scans the same parameter range as SupportedTextKeys with an ordinal string comparison
        /// and returns at the first match; a null key throws ArgumentNullException.
        /// </summary>
        public bool IsSupportedTextKey(string sTextKey)
        {
            if (sTextKey == null) throw new ArgumentNullException();

            int nCount = ParameterCount - m_nSupportedTextKeysGD + 1;

            for (int nTextKey = 0; nTextKey < nCount; nTextKey++)
            {
                string sSupportedTextKey = GetStringParameter(nTextKey + m_nSupportedTextKeysGD);

                if (sTextKey == sSupportedTextKey) return true;
            }
            return false;
        }

        public virtual FinOrder Build(FinRemitt aRemitt)
        {
            if (aRemitt == null) throw new ArgumentNullException();

            // The segment is built first because CreateOrder needs it, and its type later decides
            // the visualization data.
            FinSegment aOrderSegment = BuildRemittSegment(aRemitt);

            FinOrder aOrder = CreateOrder(aOrderSegment);

            aOrder.OrderAcct = aRemitt.OrderingCustAcct;
            aOrder.OrderAmount = aRemitt.Amount;
            // The challenge class is fixed at 10 for every single remittance, with the payee or
            // payer account number as its parameter.
            aOrder.OrderChallengeClass = 10;
            aOrder.OrderChallengeParameter = aRemitt.PayeePayerAcct.AcctNo;

			// Each segment type gets its own visualization class number and ordered parameter
			// list; any other type leaves the visualization unset.
			switch (aOrderSegment.Type)
			{
				case "HKUEB":
					aOrder.OrderVisualizationClass = 4; 
					aOrder.AddOrderVisualizationParameter(new FinDataElement(aRemitt.Amount.Value));
					aOrder.AddOrderVisualizationParameter(new FinDataElement(aRemitt.PayeePayerAcct.BankCode));
					aOrder.AddOrderVisualizationParameter(new FinDataElement(aRemitt.PayeePayerAcct.AcctNo));
					break;
				case "HKUMB":
					aOrder.OrderVisualizationClass = 5;
					aOrder.AddOrderVisualizationParameter(new FinDataElement(aRemitt.Amount.Value));
					aOrder.AddOrderVisualizationParameter(new FinDataElement(aRemitt.PayeePayerAcct.AcctNo));
					break;
				case "HKLAS":
					aOrder.OrderVisualizationClass = 15;
					aOrder.AddOrderVisualizationParameter(new FinDataElement(aRemitt.Amount.Value));
					aOrder.AddOrderVisualizationParameter(new FinDataElement(aRemitt.PayeePayerAcct.BankCode));
					aOrder.AddOrderVisualizationParameter(new FinDataElement(aRemitt.PayeePayerAcct.AcctNo));
					break;
				case "HKTUE":
					aOrder.OrderVisualizationClass = 22;
					aOrder.AddOrderVisualizationParameter(new FinDataElement(aRemitt.Amount.Value));
					aOrder.AddOrderVisualizationParameter(new FinDataElement(aRemitt.PayeePayerAcct.BankCode));
					aOrder.AddOrderVisualizationParameter(new FinDataElement(aRemitt.PayeePayerAcct.AcctNo));
					aOrder.AddOrderVisualizationParameter(new FinDataElement(aRemitt.ScheduledDate));
					break;
				case "HKTUL":
					aOrder.OrderVisualizationClass = 40;
					// This type puts null entries at the first and fifth parameter positions, so
					// the order ID, amount and account numbers land at positions two, three, four
					// and six.
					aOrder.AddOrderVisualizationParameter(null);
					aOrder.AddOrderVisualizationParameter(new FinDataElement(aRemitt.OrderID));
					aOrder.AddOrderVisualizationParameter(new FinDataElement(aRemitt.Amount.Value));
					aOrder.AddOrderVisualizationParameter(new FinDataElement(aRemitt.OrderingCustAcct.AcctNo));
					aOrder.AddOrderVisualizationParameter(null);
					aOrder.AddOrderVisualizationParameter(new FinDataElement(aRemitt.PayeePayerAcct.AcctNo));
					break;
			}

            return aOrder;
        }

        /// <summary>
        /// Fills the order segment element by element: 3 the payee or payer account, 4 and 5 the
        /// name lines, 6 the amount, 7 the text key, 8 the text key extension and 9 the purpose
        /// lines. For some segment types it also writes 10, the scheduled date, and 11, the order
        /// ID.
        /// </summary>
        protected FinSegment BuildRemittSegment(FinRemitt aRemitt)
        {
            FinSegment aSegment = BuildOrderSegment(aRemitt.OrderingCustAcct);

            string sData;

            // Name and purpose text goes through FinConvert.ToDta with this flag; the flag stays
            // true except for HKTUL segments whose contact communication address contains a
            // particular substring.
            bool fPreferEbcdic = true;
            string sCommAddress = this.Contact.CommAddress;
            if (aSegment.Type == "HKTUL" && sCommAddress != null && sCommAddress.IndexOf("fiducia") >= 0)
            {
                fPreferEbcdic = false;
            }

            // The second argument is true only from FinTS version 220 on, which changes how
            // SetAccount writes the account.
            aSegment.SetAccount(3, (FinTSVersion >= 220), aRemitt.PayeePayerAcct);

            sData = FinConvert.ToDta(aRemitt.PayeePayerName1, fPreferEbcdic).Trim();
            aSegment.SetStringElement(4, 1, sData);

            // Optional elements 5 and 8 are written only when the remittance provides them.
            if (aRemitt.PayeePayerName2 != null)
            {
                sData = FinConvert.ToDta(aRemitt.PayeePayerName2, fPreferEbcdic).Trim();
                aSegment.SetStringElement(5, 1, sData);
            }

            aSegment.SetAmount(6, 1, aRemitt.Amount);

            aSegment.SetStringElement(7, 1, aRemitt.TextKey);

            if (aRemitt.TextKeyExt != null)
            {
                aSegment.SetStringElement(8, 1, aRemitt.TextKeyExt);
            }

            string[] vsPaymtPurpose = aRemitt.PaymtPurpose;
            if (vsPaymtPurpose != null)
            {
                for (int nPaymtPurposeLine = 0; nPaymtPurposeLine < vsPaymtPurpose.Length; nPaymtPurposeLine++)
                {
                    sData = FinConvert.ToDta(vsPaymtPurpose[nPaymtPurposeLine], fPreferEbcdic).Trim();
                    aSegment.SetStringElement(9, 1 + nPaymtPurposeLine, sData);
                }
            }

            // Only HKTUE and HKTUL carry a scheduled date, and only HKTUL also carries the order
            // ID in element 11.
            switch (aSegment.Type)
            {
                case "HKTUE":
                    aSegment.SetDateElement(10, 1, aRemitt.ScheduledDate);
                    break;
                case "HKTUL":
                    aSegment.SetDateElement(10, 1, aRemitt.ScheduledDate);
                    aSegment.SetStringElement(11, 1, aRemitt.OrderID);
                   break;
            }

            return aSegment;
        }

        /// <summary>
        /// Subclasses can override this to return a specialised order; the base wraps the segment
        /// in a plain FinOrder named "FinOrder".
        /// </summary>
        protected virtual FinOrder CreateOrder(FinSegment aSegment)
        {
            return new FinOrder(aSegment, "FinOrder");
        }
    }
}
