/*
 * Builds multiple CORE SEPA direct debits through segment HKDME, registered in versions 2 and 1.
 * As in the B2B variant, SegmentVersion picks each parameter position. Version 1 has fixed lead
 * times from position 1 and the count and flags at 5 to 7. Version 2 has coded lead-time lists,
 * the count and flags at 3 to 5, purpose codes at 6 and formats from 7.
 */
using System;
using Galvira.Swift;
using Galvira.Sepa;
using Galvira.Crypto;

namespace Galvira.FinTS
{
    public sealed class FinSepaSubmitPostdatedMultDirDebBuilder : FinSepaSubmitPostdatedDirDebBuilder
    {
        public FinSepaSubmitPostdatedMultDirDebBuilder(FinContact aContact) :
                    base(aContact, true)
        {
            FinOrderSegmentInfo[] vSegInfos = new FinOrderSegmentInfo[] {
                new FinOrderSegmentInfo("HKDME", "HIDMES", 2, 300, true),
                new FinOrderSegmentInfo("HKDME", "HIDMES", 1, 300, true)
            };
            Init(vSegInfos);
        }

        protected override FinSepaLocalInstrumentCode LocalInstrumentCode {
            get { return FinSepaLocalInstrumentCode.CORE; }
        }

        /// <summary>
        /// Selects fixed lead-time positions 1 to 4 for version 1 and the coded lists for version
        /// 2.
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
        
        public override String[] SupportedSepaFormats {
            get {
                if (SegmentVersion > 1 && GetStringParameter(7) != null)
                    return FinSepaAcctInfoBuilder.GetSepaFormats(this, 7, 16);
                return base.SupportedSepaFormats;
            }
        }

        /// <summary>
        /// Version 1 always forces CORE. Version 2 keeps CORE or COR1 as the caller set it and
        /// replaces anything else, null included, with CORE.
        /// </summary>
        protected override void OnPreparePaymentInformation(FinAcct aAcct, SepaPaymentInformation aPmtInf)
        {
            SepaDirectDebitPaymentInformation aDD_PmtInf = (SepaDirectDebitPaymentInformation)aPmtInf;

            if (SegmentVersion == 1) {
                aDD_PmtInf.LocalInstrumentCode = "CORE";
            } else if (aDD_PmtInf.LocalInstrumentCode != "CORE" && aDD_PmtInf.LocalInstrumentCode != "COR1" ) {
                aDD_PmtInf.LocalInstrumentCode = "CORE";
            }
        }
    }
}
