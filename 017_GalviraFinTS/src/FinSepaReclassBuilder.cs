/*
 * Single credit transfer builder over HKCUM/HICUMS. Purpose codes come from bank parameter 1 split
 * on ';'. Formats come from this builder's own parameters 2 to 11 when parameter 2 is present, and
 * otherwise from the base lookup. Before the segment is built, the requested execution date is set
 * to 1 January 1999.
 */
using Galvira.Sepa;
using System;

namespace Galvira.FinTS {
  /// <summary>FinOrderBuilder for HICUMS segment.</summary>
	public class FinSepaReclassBuilder : FinSepaOrderBuilder {
    //------------------------------------------------------------------------
    public FinSepaReclassBuilder(FinContact aContact)
      : base(aContact, Sepa.SepaMessageType.SingleCreditTransfer, false) {

      FinOrderSegmentInfo[] oInfos = new FinOrderSegmentInfo[] {
        new FinOrderSegmentInfo("HKCUM", "HICUMS", 1, 300, true),
      };
      Init(oInfos);
    }
    public override string[] SupportedPurposeCodes { get { return GetSupportedPurposeCodes(1); } }

    /// <summary>SupportedSepaFormats from HICUMS segment.</summary>
    public override string[] SupportedSepaFormats { get { return(GetStringParameter(2) != null) ? FinSepaAcctInfoBuilder.GetSepaFormats(this, 2, 11) : base.SupportedSepaFormats; } }

    protected override void OnPreparePaymentInformation(FinAcct aAcct, SepaPaymentInformation aPmtInf) {
      var oDate = new DateTime(1999, 1, 1);
      // The cast throws InvalidCastException when the payment information is not a credit transfer
      // one.
      var aSepaCreditTrasferPaymentInformation = (SepaCreditTransferPaymentInformation)aPmtInf;
      aSepaCreditTrasferPaymentInformation.RequestedExecutionDate = oDate;
    }

    //------------------------------------------------------------------------
	}
}
