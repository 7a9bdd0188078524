using System;

namespace Galvira.FinTS
{
    /// <summary>Revoke PIN/TAN block requirement.</summary>
    /// <threadsafety static="true" instance="false"/>
    public class FinRevokePinBlockBuilder : FinOrderBuilder
    {
        /// <summary>Constructor.</summary>
        /// <param name="aContact">contact for FinTS bank</param>
        /// <exception cref="ArgumentNullException">When <paramref name="aContact"/> is <b>null</b>.</exception>
        /// <exception cref="InvalidOperationException">When <paramref name="aContact"/> does not use PIN/TAN.</exception>
        public FinRevokePinBlockBuilder(FinContact aContact)
            : base(aContact, FinAcctTypeClass.Giro)
        {
            // The check runs after the base constructor, so a null contact fails in the base
            // constructor before this test is reached.
            if (!aContact.IsPinTan)
            {
                throw new InvalidOperationException();
            }
            FinOrderSegmentInfo[] vOrderSegmentInfo =
            {
                new FinOrderSegmentInfo("HKPSA", "HIPSAS", 1, 300),
                new FinOrderSegmentInfo("DKPSA", "DIPSAS", 1, 220)
            };
            Init(vOrderSegmentInfo);
        }

        /// <summary>Builds a FinTS order.</summary>
        /// <returns>newly allocated FinTS order</returns>
        public FinOrder Build()
        {
            FinSegment aOrderSegment = BuildOrderSegment();
            FinOrder aFinOrder = new FinOrder(aOrderSegment, "FinOrder");
            // No challenge class or parameters are set. Only visualization class 63 is attached.
            aFinOrder.OrderVisualizationClass = 63;
            return aFinOrder;
        }
    }
}
