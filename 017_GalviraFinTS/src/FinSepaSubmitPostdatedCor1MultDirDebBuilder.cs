/*
 * Builds multiple COR1 SEPA direct debits through segment HKDMC, registered in version 1. All
 * parameters sit at fixed positions. Maximum transaction count is at 1, total-amount and
 * single-booking flags at 2 and 3, lead times at 4 to 7, purpose codes at 8, and formats from 9
 * when present. Each payment information is labelled COR1.
 */
using System;
using Galvira.Crypto;
using Galvira.Swift;
using Galvira.Sepa;

namespace Galvira.FinTS
{
    public sealed class FinSepaSubmitPostdatedCor1MultDirDebBuilder : FinSepaSubmitPostdatedDirDebBuilder
    {
        public FinSepaSubmitPostdatedCor1MultDirDebBuilder(FinContact aContact) :
                    base(aContact, true)
        {
            FinOrderSegmentInfo[] vSegInfos = new FinOrderSegmentInfo[] {
                new FinOrderSegmentInfo("HKDMC", "HIDMCS", 1, 300, true)
            };
            Init(vSegInfos);
        }

        protected override FinSepaLocalInstrumentCode LocalInstrumentCode {
            get { return FinSepaLocalInstrumentCode.COR1; }
        }

        /// <summary>
        /// Base 4 means FNAL and RCUR minimums read position 4 and their maximums 5; FRST and OOFF
        /// read 6 and 7.
        /// </summary>
        protected override int LeadTimesBaseGD {
            get { return 4; }
        }
        
        public override int MaxNumberOfTransactions {
            get { return GetIntegerParameter(1); }
        }
        
        public override bool TotalAmountRequired {
            get { return GetBoolParameter(2); }
        }
        
        public override bool SingleBookgAllowed {
            get { return GetBoolParameter(3); }
        }
        
        /// <summary>
        /// Falls back to the base class list when position 9 is empty.
        /// </summary>
        public override String[] SupportedSepaFormats {
            get {
                if (GetStringParameter(9) != null)
                    return FinSepaAcctInfoBuilder.GetSepaFormats(this, 9, 18);
                return base.SupportedSepaFormats;
            }
        }

        public override String[] SupportedPurposeCodes {
            get { return GetSupportedPurposeCodes(8); }
        }

        protected override void OnPreparePaymentInformation(FinAcct aAcct, SepaPaymentInformation aPmtInf)
        {
            SepaDirectDebitPaymentInformation aDD_PmtInf = (SepaDirectDebitPaymentInformation)aPmtInf;
            aDD_PmtInf.LocalInstrumentCode = "COR1";
        }
    }
}
