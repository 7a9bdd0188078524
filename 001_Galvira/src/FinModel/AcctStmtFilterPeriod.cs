using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
    /////////////////////////////////////////////////////////////////////////
    // AcctStmtFilterPeriod

    public enum AcctStmtFilterPeriod
    {
        Null,
        Specified,
        CurrentMonth, PreviousMonth, CurrentYear, PreviousYear,
        CurrentQuarter, PreviousQuarter,
        LastMonth, LastYear, LastQuarter,
        /// <summary>
        /// _Count must stay last so it counts the periods.
        /// </summary>
        _Count
    }

}
