/*
 * Builder for HKIPZ instant credit transfers on top of FinSepaOrderBuilder with the credit
 * transfer message type. It registers HKIPZ version 1 with HIIPZS parameters and reads supported
 * formats and purpose codes from that segment's own parameters where present. It also overrides
 * OnPreparePaymentInformation to force a fixed requested execution date.
 */
using System;
using Galvira.Sepa;
using Galvira.Swift;

namespace Galvira.FinTS
{
    /// <summary>
    /// Builder class for instant payment order transactions (HKIPZ).
    /// </summary>
    public sealed class FinSepaInstPaymtBuilder : FinSepaOrderBuilder
    {
        #region Constructor

        /// <summary>
        /// Creates a new instance of FinSepaInstPaymtBuilder.
        /// </summary>
        public FinSepaInstPaymtBuilder(FinContact aContact)
            : base(aContact, SepaMessageType.CustomerCreditTransferInitiation, false)
        {
            FinOrderSegmentInfo[] vaInfos = new FinOrderSegmentInfo[] {
				new FinOrderSegmentInfo(FinSegName.HKIPZ, FinSegName.HIIPZS, 1, 300, true) };

            Init(vaInfos);
        }
        #endregion
        #region Builder-specific properties

        public override string[] SupportedSepaFormats
        {
            get
            {
                // If the first format slot at SEPA_PMT_FORMAT_BASE is filled, up to
                // SEPA_PMT_FORMAT_COUNT slots are read, trimmed and cut off at the first missing
                // one; otherwise the base class list is used.
                return (GetStringParameter(
                    (int)FinSepaInstPaymtParms.SEPA_PMT_FORMAT_BASE) != null) ?
                    FinSepaAcctInfoBuilder.GetSepaFormats(this, (int)FinSepaInstPaymtParms.SEPA_PMT_FORMAT_BASE,
                    ((int)FinSepaInstPaymtParms.SEPA_PMT_FORMAT_BASE +
                    (int)FinSepaInstPaymtParms.SEPA_PMT_FORMAT_COUNT)) :
                    base.SupportedSepaFormats;
            }
        }

        public override string[] SupportedPurposeCodes
        {
            get { return GetSupportedPurposeCodes((int)FinSepaInstPaymtParms.SEPA_PMT_PURPOSE); }
        }
        #endregion
        #region Base class overrides

        protected override void OnPreparePaymentInformation(FinAcct aAcct, SepaPaymentInformation aPmtInf)
        {
            // Whatever date the caller set is overwritten with this fixed past date; the cast
            // throws InvalidCastException for payment information that is not a credit transfer.
            DateTime aInstPaymntAllowedDate = new DateTime(1999, 1, 1); // 1 January 1999
            SepaCreditTransferPaymentInformation aCreditTransferInf =
                (SepaCreditTransferPaymentInformation)aPmtInf;
            aCreditTransferInf.RequestedExecutionDate = aInstPaymntAllowedDate;
        }
        #endregion
    }
}
