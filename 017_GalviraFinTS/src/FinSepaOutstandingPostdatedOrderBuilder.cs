/*
 * Builds a listing request for postdated orders on a giro account. The account goes into DE2, the
 * formats into DE3, an optional start and end date into DE4 and DE5, an optional entry limit into
 * DE6 and an optional scroll reference into DE7. The message type, fixed at construction, is used
 * only to filter the contact's formats when the caller passes none. Two boolean bank parameters
 * are exposed as properties.
 */
using Galvira.Sepa;
using Galvira.Swift;
using System;
using System.Collections.Generic;

namespace Galvira.FinTS {
  public class FinSepaOutstandingPostdatedOrderBuilder : FinOrderBuilder {
    //------------------------------------------------------------------------
    private SepaMessageType m_nMessageType;

    protected FinSepaOutstandingPostdatedOrderBuilder(FinContact aContact, SepaMessageType nMessageType)
      : base(aContact, FinAcctTypeClass.Giro) {
      // Only single direct debit and single credit transfer are accepted; any other message type
      // throws ArgumentException.
      switch(nMessageType) {
        case SepaMessageType.SingleDirectDebit:
        case SepaMessageType.SingleCreditTransfer:
        m_nMessageType = nMessageType;
        break;
        default:
        throw new ArgumentException();
      }
    }

    //------------------------------------------------------------------------
    public bool MaxEntriesAllowed {
      // Boolean bank parameter 1 of this segment.
      get { return GetBoolParameter(1); }
    }

    //------------------------------------------------------------------------
    public bool TimePeriodPossible {
      // Boolean bank parameter 2 of this segment.
      get { return GetBoolParameter(2); }
    }

    /// <summary>
    /// Build a FinSepaOutstandingPostdatedOrder
    /// </summary>
    /// <param name="aOrderAcct">Order Account</param>
    /// <param name="vsSupportedSepaFormats">List of supported SEPA Formats (or null)</param>
    /// <param name="aStartDate">Start of the period (or null date)</param>
    /// <param name="aEndDate">End of the period (or null date)</param>
    /// <param name="nMaxNoEntries">Maximum number of entries (0 for none)</param>
    /// <param name="sScrollRef">Scroll reference (or null)</param>
    /// <returns>New FinSepaOutstandingPostdatedOrder instance</returns>
    public FinSepaOutstandingPostdatedOrder Build(FinAcct aOrderAcct, string[] vsSupportedSepaFormats, SwiftDate aStartDate, SwiftDate aEndDate, int nMaxNoEntries, string sScrollRef) {
      FinSegment oSegment = BuildOrderSegment();
      oSegment.SetIntlAccount(2, 1, aOrderAcct, SepaDomesticAcctAllowed);
      if(vsSupportedSepaFormats == null) {
        // The fallback reads the contact's SEPA account info builder and keeps only the formats
        // for this builder's message type.
        vsSupportedSepaFormats = FinSepaAcctInfoBuilder.FilterSepaFormats(Contact.SepaAcctInfoBuilder.SupportedSepaFormats, m_nMessageType);
      }
      // Each format fills the next DE3 position, starting at 3:1.
      for(var i = 0;i < vsSupportedSepaFormats.Length;i++) {
        oSegment.SetStringElement(3, 1 + i, vsSupportedSepaFormats[i]);
      }
      // A null date leaves its element empty, so either end of the period can stay open.
      if(!aStartDate.IsNull)
        oSegment.SetDateElement(4, 1, aStartDate);
      if(!aEndDate.IsNull)
        oSegment.SetDateElement(5, 1, aEndDate);
      // Zero or a negative number leaves DE6 empty.
      if(nMaxNoEntries > 0)
        oSegment.SetIntegerElement(6, 1, nMaxNoEntries);
      // Written as given; the 1 to 35 character check applies only in InsertScrollRef.
      if(sScrollRef != null)
        oSegment.SetStringElement(7, 1, sScrollRef);

      return new FinSepaOutstandingPostdatedOrder(oSegment);
    }
    //------------------------------------------------------------------------
	}
}
