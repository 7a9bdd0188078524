/*
 * Builds multiple B2B SEPA direct debits through segment HKBME, registered in versions 2 and 1.
 * Every parameter getter picks its position from SegmentVersion. Version 1 keeps lead times at
 * fixed positions from 1 and the count and flags at 5 to 7. Version 2 has coded lead-time lists
 * handled by the base class, the count and flags at 3 to 5, purpose codes at 6 and formats from 7.
 * Each payment information is labelled B2B.
 */
using System;
using Galvira.Swift;
using Galvira.Sepa;
using Galvira.Crypto;

namespace Galvira.FinTS
{
    public sealed class FinSepaSubmitPostdatedBusinessMultDirDebBuilder : FinSepaSubmitPostdatedDirDebBuilder
    {
        public FinSepaSubmitPostdatedBusinessMultDirDebBuilder(FinContact aContact) :
                    base(aContact, true)
        {
            FinOrderSegmentInfo[] vSegInfos = new FinOrderSegmentInfo[] {
                new FinOrderSegmentInfo("HKBME", "HIBMES", 2, 300, true),
                new FinOrderSegmentInfo("HKBME", "HIBMES", 1, 300, true)
            };
            Init(vSegInfos);
        }

        protected override FinSepaLocalInstrumentCode LocalInstrumentCode {
            get { return FinSepaLocalInstrumentCode.B2B; }
        }

        /// <summary>
        /// A nonzero base makes the base class read the lead times from positions 1 to 4. Zero, for
        /// version 2, routes them through _GetLeadTime.
        /// </summary>
        protected override int LeadTimesBaseGD {
            get {
                return (SegmentVersion <= 1) ? 1 : 0;
            }
        }
        
        public override int MaxNumberOfTransactions {
            get {
                return GetIntegerParameter((SegmentVersion == 1) ? 5 : 3);
            }
        }
        
        public override bool TotalAmountRequired {
            get {
                return GetBoolParameter((SegmentVersion == 1) ? 6 : 4);
            }
        }
        
        public override bool SingleBookgAllowed {
            get {
                return GetBoolParameter((SegmentVersion == 1) ? 7 : 5);
            }
        }

        public override String[] SupportedPurposeCodes {
            get {
                return (SegmentVersion == 1) ? base.SupportedPurposeCodes : 
                        GetSupportedPurposeCodes(6);
            }
        }
        
        /// <summary>
        /// In version 2, when position 7 holds a value, formats are read through GetSepaFormats
        /// with positions 7 and 16; otherwise the base class list is used.
        /// </summary>
        public override String[] SupportedSepaFormats {
            get {
                if (SegmentVersion > 1 && GetStringParameter(7) != null)
                    return FinSepaAcctInfoBuilder.GetSepaFormats(this, 7, 16);
                return base.SupportedSepaFormats;
            }
        }

        /// <summary>
        /// Overwrites whatever instrument the caller set.
        /// </summary>
        protected override void OnPreparePaymentInformation(FinAcct aAcct, SepaPaymentInformation aPmtInf)
        {
            SepaDirectDebitPaymentInformation aDD_PmtInf = (SepaDirectDebitPaymentInformation)aPmtInf;
            aDD_PmtInf.LocalInstrumentCode = "B2B";
        }
    }
}
