using Galvira.Swift;

namespace Galvira.FinTS
{
    /// <summary>
    /// Instantiates 'HKTUL' (Cancellation of postdated Remittances)
    /// for a supported FIN contact.
    /// </summary>
    public class FinCancelPostdatedSingRemittBuilder : FinSingOrderBuilder
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the class using the specified
        /// <see cref="FinContact"/> <paramref name="aContact"/>.
        /// </summary>
        /// <param name="aContact">Contact associated with the order.</param>
        public FinCancelPostdatedSingRemittBuilder(FinContact aContact)
            : base(aContact)
        {
            // Versions 1 appear twice, paired with 210 and with 201, so both of those map to the
            // same segment version.
            FinOrderSegmentInfo[] vaSegmentInfos =
            {
                new FinOrderSegmentInfo("HKTUL", "HITULS", 3, 300),
                new FinOrderSegmentInfo("HKTUL", "HITULS", 2, 220),
                new FinOrderSegmentInfo("HKTUL", "HITULS", 1, 210),
                new FinOrderSegmentInfo("HKTUL", "HITULS", 1, 201)
            };

            this.Init(vaSegmentInfos);
        }
        #endregion Constructor
    }
}
