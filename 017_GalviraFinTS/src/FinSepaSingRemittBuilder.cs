/*
 * Builds single SEPA credit transfers with segment HKCCS, registered in version 1. Before the
 * payment information is written, it replaces the requested execution date with a fixed constant
 * date, so a date set by the caller is not sent.
 */
using System;
using Galvira.Swift;
using Galvira.Sepa;
using Galvira.Crypto;

namespace Galvira.FinTS
{
    public sealed class FinSepaSingRemittBuilder : FinSepaOrderBuilder
    {
        public FinSepaSingRemittBuilder(FinContact aContact) :
                    base(aContact, SepaMessageType.CreditTransfer, false)
        {
            FinOrderSegmentInfo[] vSegInfos = new FinOrderSegmentInfo[] {
                new FinOrderSegmentInfo("HKCCS", "HICCSS", 1, 300, true)
            };
            Init(vSegInfos);
        }

        protected override void OnPreparePaymentInformation(FinAcct aAcct, SepaPaymentInformation aPmtInf)
        {
            DateTime tReqdExecDt = new DateTime(1999, 1, 1);
            SepaCreditTransferPaymentInformation aCtPmtInf = (SepaCreditTransferPaymentInformation)aPmtInf;
            aCtPmtInf.RequestedExecutionDate = tReqdExecDt;
        }
    }
}
