/*
 * Builds statement orders for giro accounts from the bank's parameters for the HKCAZ segment; each
 * order lists every format the bank declares as supported and can be limited by start and end
 * dates.
 */
using System.Collections.Generic;
using Galvira.Swift;

namespace Galvira.FinTS
{
  public class FinCamtStatementBuilder : FinOrderBuilder
  {
    public FinCamtStatementBuilder(FinContact aContact)
      : base(aContact, FinAcctTypeClass.Giro)
    {
      FinOrderSegmentInfo[] vSearchSegments = new FinOrderSegmentInfo[] {
        new FinOrderSegmentInfo("HKCAZ", "HICAZS", 1, 300, true),
      };
      Init(vSearchSegments);
    }
    public int AcctMvmtDataCutoff { get { return GetIntegerParameter(1); } }
    public string[] SupportedCamtFormats
    {
      get
      {
        List<string> aStringList = new List<string>();
        // Parameters 4 to 102 hold the formats and are read until the first missing one, so at
        // most 99 are returned.
        for (int nElementOffset = 4; nElementOffset < 103; nElementOffset++)
        {
          string s = GetStringParameter(nElementOffset);
          if (s == null)
            break;
          aStringList.Add(s);
        }
        return aStringList.ToArray();
      }
    }
    public FinCamtStatement Build(FinAcct aOrderAcct, SwiftDate aStartDate, SwiftDate aEndDate)
    {
      FinSegment aSegment;

      aSegment = BuildOrderSegment(aOrderAcct);
      string[] vSupportedCamtFormats = SupportedCamtFormats;
      // Each supported format fills one repetition of element 3, starting at repetition 1.
      for (int n = 0; n < vSupportedCamtFormats.Length; n++)
        aSegment.SetStringElement(3, 1 + n, vSupportedCamtFormats[n]);
      // Element 4 is always sent as false.
      aSegment.SetBoolElement(4, 1, false);
      // A null start or end date leaves element 5 or 6 out of the segment.
      if (!aStartDate.IsNull)
        aSegment.SetDateElement(5, 1, aStartDate);
      if (!aEndDate.IsNull)
        aSegment.SetDateElement(6, 1, aEndDate);

      return new FinCamtStatement(aSegment);
    }
  }
}
