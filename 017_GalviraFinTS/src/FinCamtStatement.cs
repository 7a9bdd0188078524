/*
 * Order object for statements returned as binary documents: after execution it gathers the binary
 * entries of every response segment into a booked and a non-booked array, and it places a
 * continuation reference into the order segment.
 */
using System.Collections.Generic;

namespace Galvira.FinTS
{
  public class FinCamtStatement : FinOrder
  {
    FinByteBuffer[] m_vBookedTransBuffers;
    FinByteBuffer[] m_vNonbookedTransBuffers;

    public FinCamtStatement(FinSegment aOrderSegment)
      : base(aOrderSegment, "FinCamtStatement")
    {
    }

    public FinByteBuffer[] BookedTransBuffers { get { return m_vBookedTransBuffers; } }
    public FinByteBuffer[] NonbookedTransBuffers { get { return m_vNonbookedTransBuffers; } }

    /// <summary>
    /// Element 4 may repeat, so it is read until the first missing repetition; element 5 is read
    /// only once per segment. Results keep segment order, and the arrays are empty, not null, when
    /// nothing is found.
    /// </summary>
    protected override void OnExecuteComplete()
    {
      List<FinByteBuffer> aBookedTransactions = new List<FinByteBuffer>();
      List<FinByteBuffer> aNonbookedTransactions = new List<FinByteBuffer>();
      foreach (FinSegment aResponseSegment in ResponseSegments)
      {
        int nBookedBufferIndex = 1;
        while (true)
        {
          FinByteBuffer aBookedBuffer = aResponseSegment.GetBinaryElement(4, nBookedBufferIndex);
          if (aBookedBuffer == null)
            break;
          aBookedTransactions.Add(aBookedBuffer);
          nBookedBufferIndex++;
        }

        FinByteBuffer aNonbookedBuffer = aResponseSegment.GetBinaryElement(5, 1);
        if (aNonbookedBuffer != null)
          aNonbookedTransactions.Add(aNonbookedBuffer);
      }
      m_vBookedTransBuffers = aBookedTransactions.ToArray();
      m_vNonbookedTransBuffers = aNonbookedTransactions.ToArray();
    }

    protected override bool InsertScrollRef(string sScrollRef)
    {
      // Element 8 of the order segment carries the reference; returning true reports that it was
      // placed.
      OrderSegment.SetStringElement(8, 1, sScrollRef);
      return true;
    }
  }
}
