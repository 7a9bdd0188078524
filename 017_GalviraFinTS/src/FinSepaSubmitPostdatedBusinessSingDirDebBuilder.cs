/*
 * Builds single B2B SEPA direct debits through segment HKBSE, registered in versions 2 and 1.
 * Count and booking flags are not overridden, so the base class values apply. Version 1 reads lead
 * times at positions 1 to 4 and takes the inherited purpose codes and formats. Version 2 uses the
 * coded lead-time lists, purpose codes at 3 and formats from 4.
 */
using System;
using Galvira.Crypto;
using Galvira.Swift;
using Galvira.Sepa;

namespace Galvira.FinTS
{
    public sealed class FinSepaSubmitPostdatedBusinessSingDirDebBuilder : FinSepaSubmitPostdatedDirDebBuilder
    {
        public FinSepaSubmitPostdatedBusinessSingDirDebBuilder(FinContact aContact) :
                    base(aContact, false)
        {
            FinOrderSegmentInfo[] vSegInfos = new FinOrderSegmentInfo[] {
                new FinOrderSegmentInfo("HKBSE", "HIBSES", 2, 300, true),
                new FinOrderSegmentInfo("HKBSE", "HIBSES", 1, 300, true)
            };
            Init(vSegInfos);
        }

        protected override FinSepaLocalInstrumentCode LocalInstrumentCode {
            get { return FinSepaLocalInstrumentCode.B2B; }
        }

        /// <summary>
        /// Nonzero only in version 1, which selects the fixed lead-time positions 1 to 4.
        /// </summary>
        protected override int LeadTimesBaseGD {
            get {
                return (SegmentVersion <= 1) ? 1 : 0;
            }
        }

        public override String[] SupportedPurposeCodes {
            get {
                return (SegmentVersion == 1) ? base.SupportedPurposeCodes : 
                        GetSupportedPurposeCodes(3);
            }
        }
        
        public override String[] SupportedSepaFormats {
            get {
                if (SegmentVersion > 1 && GetStringParameter(4) != null)
                    return FinSepaAcctInfoBuilder.GetSepaFormats(this, 4, 13);
                return base.SupportedSepaFormats;
            }
        }

        /// <summary>
        /// Every payment information is labelled B2B, replacing any value set by the caller.
        /// </summary>
        protected override void OnPreparePaymentInformation(FinAcct aAcct, SepaPaymentInformation aPmtInf)
        {
            SepaDirectDebitPaymentInformation aDD_PmtInf = (SepaDirectDebitPaymentInformation)aPmtInf;
            aDD_PmtInf.LocalInstrumentCode = "B2B";
        }
    }
}
