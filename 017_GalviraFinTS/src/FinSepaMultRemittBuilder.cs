/*
 * Batch credit transfer builder over HKCCM/HICCMS. The true flag lets Build accept several TxInf
 * and adds the amount and booking elements to the segment. Its transaction limit and flags come
 * from bank parameters 1 to 3.
 */
using Galvira.Crypto;
using Galvira.Sepa;
using System;
namespace Galvira.FinTS {
  public sealed class FinSepaMultRemittBuilder : FinSepaOrderBuilder {
    //------------------------------------------------------------------------
    public FinSepaMultRemittBuilder(FinContact aContact)
      : base(aContact, SepaMessageType.SingleCreditTransfer, true) {

      FinOrderSegmentInfo[] oInfos = new FinOrderSegmentInfo[] {
        new FinOrderSegmentInfo("HKCCM", "HICCMS", 1, 300, true),
      };
      Init(oInfos);
    }
    public override int MaxNumberOfTransactions { get { return GetIntegerParameter(1); } }

    public override bool TotalAmountRequired { get { return GetBoolParameter(2); } }

    public override bool SingleBookgAllowed { get { return GetBoolParameter(3); } }

    protected override void OnPreparePaymentInformation(FinAcct aAcct, SepaPaymentInformation aPmtInf) {
      // Every payment information built here gets 1 January 1999 as its requested execution date.
      // The cast throws InvalidCastException when the payment information is not a credit transfer
      // one.
      var oDate = new DateTime(1999, 1, 1);

      var aSepaCreditTrasferPaymentInformation = (SepaCreditTransferPaymentInformation)aPmtInf;
      aSepaCreditTrasferPaymentInformation.RequestedExecutionDate = oDate;

    }
    //------------------------------------------------------------------------
  }
}
