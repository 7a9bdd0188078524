using System.Collections.Generic;

namespace Galvira.FinTS
{
    /// <summary>Position comparer.</summary>
    /// <threadsafety static="true" instance="false"/>
    internal sealed class FinPositionComparer : IComparer<FinDataElement>
    {
        /// <summary>
        /// The comparer holds no state, so one shared instance serves every sort.
        /// </summary>
        private static FinPositionComparer g_aPositionComparer = new FinPositionComparer();

        /// <summary>Singleton position comparer for ascending order.</summary>
        /// <value>singleton position comparer</value>
        public static FinPositionComparer Singleton
        {
            get
            {
                return g_aPositionComparer;
            }
        }

        /// <summary>Compares two objects and determines whether the 
        /// left object is less than, equal to, or greater than the right object.</summary>
        /// <param name="aLeftDE">left data element</param>
        /// <param name="aRightDE">right data element</param>
        /// <returns>Less than zero - the left object is less than the right object.<br/>
        /// Zero - the left object is equal to the right object.<br/>
        /// Greater than zero - the left object is greater than the right object.</returns>
        public int Compare(FinDataElement aLeftDE, FinDataElement aRightDE)
        {
            // Elements are ordered by DEG first and then by GD. For example (2,5) sorts before
            // (3,1), and (3,1) before (3,2).
            if (aLeftDE.DEG < aRightDE.DEG
                || (aLeftDE.DEG == aRightDE.DEG && aLeftDE.GD < aRightDE.GD))
            {
                return -1;
            }
            if (aLeftDE.DEG == aRightDE.DEG && aLeftDE.GD == aRightDE.GD)
            {
                return 0;
            }
            return 1;
        }
    }
}
