/*
 * Builds a request segment that carries a giro account, a list of SEPA formats and an existing
 * order ID, and wraps it in a FinSepaInstPaymt. The constructor registers one segment pair,
 * HKIPS/HIIPSS, through Init. SupportedSepaFormats first uses the formats in this builder's own
 * bank parameters. Otherwise it falls back to the contact's SEPA account info builder, filtered to
 * single credit transfer. Build uses that property only when the caller passes no format list.
 */
using Galvira.Sepa;
using Galvira.Swift;
using System;
using System.Collections.Generic;

namespace Galvira.FinTS {
  /// <summary>FinOrderBuilder for HIIPSS segment.</summary>
	public sealed class FinSepaInstPaymtStatusBuilder : FinOrderBuilder {
    //------------------------------------------------------------------------
    public FinSepaInstPaymtStatusBuilder(FinContact aContact)
      : base(aContact, FinAcctTypeClass.Giro) {
      FinOrderSegmentInfo[] oInfos = new FinOrderSegmentInfo[] {
        new FinOrderSegmentInfo("HKIPS", "HIIPSS", 1, 300, true),
      };
      Init(oInfos);
    }

    //------------------------------------------------------------------------
    public int MinWaitingTime {
      // Read from integer bank parameter 1 of this segment's parameter data.
      get { return GetIntegerParameter(1); }
    }

    /// <summary>
    /// List of supported SEPA Formats.
    /// </summary>
    public string[] SupportedSepaFormats {
      get {
        if(GetStringParameter(2) != null) {
          // When parameter 2 is present, the formats come from this builder's own parameters 2
          // through 11.
          return FinSepaAcctInfoBuilder.GetSepaFormats(this, 2, 11);
        }
        var oSepaAcctInfoBuilder = Contact.SepaAcctInfoBuilder;
        if(oSepaAcctInfoBuilder == null) {
          // No account info builder on the contact means no formats are known, and Build then
          // leaves DE3 empty.
          return null;
        }
        return FinSepaAcctInfoBuilder.FilterSepaFormats(oSepaAcctInfoBuilder.SupportedSepaFormats, Galvira.Sepa.SepaMessageType.SingleCreditTransfer);
      }
    }

    /// <summary>
    /// Builds an instant payment status Segment
    /// </summary>
    /// <param name="aOrderAcct">Order Account</param>
    /// <param name="sOrderID">The order identifier</param>
    /// <param name="vsSupportedSepaFormats">List of supported SEPA Formats (or null)</param>
    /// <returns>New FinSepaInstPaymt instance</returns>
    public FinSepaInstPaymt Build(FinAcct aOrderAcct, string sOrderID, string[] vsSupportedSepaFormats = null) {
      // A null argument raises ArgumentNullException; an empty order ID passes this check and
      // raises ArgumentException below.
      if(aOrderAcct == null || sOrderID == null)
        throw new ArgumentNullException();
      if(string.IsNullOrEmpty(sOrderID))
        throw new ArgumentException();

      FinSegment oSegment = BuildOrderSegment();
      oSegment.SetIntlAccount(2, 1, aOrderAcct, SepaDomesticAcctAllowed);
      // A caller-supplied list takes precedence over the bank's list, even when it is empty.
      if(vsSupportedSepaFormats == null)
        vsSupportedSepaFormats = SupportedSepaFormats;
      if(vsSupportedSepaFormats != null) {
        for(var i = 0;i < vsSupportedSepaFormats.Length;i++) {
          // Each format goes into the next position of DE3; two formats fill 3:1 and 3:2.
          oSegment.SetStringElement(3, 1 + i, vsSupportedSepaFormats[i]);
        }
      }

      oSegment.SetStringElement(4, 1, sOrderID);

      return new FinSepaInstPaymt(oSegment);
    }
    //------------------------------------------------------------------------

	}
}
