/*
 * Builder for reclassification orders that uses FinSingOrderBuilder for order creation and here
 * only registers the supported segment versions.
 */
using System;

namespace Galvira.FinTS
{
    /// <summary>Reclassification.</summary>
    /// <threadsafety static="true" instance="false"/>
    public class FinReclassificationBuilder : FinSingOrderBuilder
    {
        /// <summary>Constructor.</summary>
        /// <param name="aContact">contact</param>
        /// <exception cref="ArgumentNullException">When <paramref name="aContact"/> is null.</exception>
        public FinReclassificationBuilder(FinContact aContact)
            : base(aContact)
        {
            // Segment versions 2 and 1 of the same order, newest first, are handed to Init.
            FinOrderSegmentInfo[] vOrderSegmentInfo =
            {
                new FinOrderSegmentInfo("HKUMB", "HIUMBS", 2, 300),
                new FinOrderSegmentInfo("HKUMB", "HIUMBS", 1, 220)
            };
            Init(vOrderSegmentInfo);
        }
    }
}
