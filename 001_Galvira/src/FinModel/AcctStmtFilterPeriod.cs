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
        /// The filter form's names: no period, or the dates given.
        /// </summary>
        All = Null, CustomDate = Specified,
        /// <summary>
        /// _Count must stay last so it counts the periods.
        /// </summary>
        _Count
    }

}
