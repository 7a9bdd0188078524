/*
 * Builds single COR1 SEPA direct debits through segment HKDSC, registered in version 1. Lead times
 * sit at fixed positions 1 to 4, purpose codes at 5, and formats from 6 when that position holds a
 * value. Each payment information is labelled COR1.
 */
using System;
using Galvira.Crypto;
using Galvira.Swift;
using Galvira.Sepa;

namespace Galvira.FinTS
{
    public sealed class FinSepaSubmitPostdatedCor1SingDirDebBuilder : FinSepaSubmitPostdatedDirDebBuilder
    {
        public FinSepaSubmitPostdatedCor1SingDirDebBuilder(FinContact aContact) :
                    base(aContact, false)
        {
            FinOrderSegmentInfo[] vSegInfos = new FinOrderSegmentInfo[] {
                new FinOrderSegmentInfo("HKDSC", "HIDSCS", 1, 300, true)
            };
            Init(vSegInfos);
        }

        protected override FinSepaLocalInstrumentCode LocalInstrumentCode {
            get { return FinSepaLocalInstrumentCode.COR1; }
        }

        /// <summary>
        /// Base 1 maps FNAL/RCUR min and max to positions 1 and 2, FRST/OOFF min and max to 3 and
        /// 4.
        /// </summary>
        protected override int LeadTimesBaseGD {
            get { return 1; }
        }
        
        public override String[] SupportedSepaFormats {
            get {
                if (GetStringParameter(6) != null)
                    return FinSepaAcctInfoBuilder.GetSepaFormats(this, 6, 15);
                return base.SupportedSepaFormats;
            }
        }

        public override String[] SupportedPurposeCodes {
            get { return GetSupportedPurposeCodes(5); }
        }

        protected override void OnPreparePaymentInformation(FinAcct aAcct, SepaPaymentInformation aPmtInf)
        {
            SepaDirectDebitPaymentInformation aDD_PmtInf = (SepaDirectDebitPaymentInformation)aPmtInf;
            aDD_PmtInf.LocalInstrumentCode = "COR1";
        }
    }
}
