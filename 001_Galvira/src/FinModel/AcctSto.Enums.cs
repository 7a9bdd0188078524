using System;
using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
    /////////////////////////////////////////////////////////////////////////
    // FinModel.AcctStoTimeUnit

    public enum AcctStoTimeUnit
    {
        /// <summary>
        /// Values are the character codes of the units.
        /// </summary>
        Null = '\0',
        Month = 'M', Week = 'W'
    }


    /////////////////////////////////////////////////////////////////////////
    // FinModel.AcctStoState

    [Flags]
    public enum AcctStoState
    {
        Null            = 0x0000,
        Local           = 0x0001,
        OutboxSetupSto  = 0x0002,   OutboxModifySto = 0x0004,
        OutboxCancelSto = 0x0008,
        Bank            = 0x0010,   _QuatetecFuzzy  = 0x0020,
        /// <summary>
        /// Found in the statement (Ai), not set up by the person or the bank.
        /// </summary>
        Incomplete      = _QuatetecFuzzy,
        /// <summary>
        /// The main screen's names: found in the statement, and no state.
        /// </summary>
        AutoCreated     = _QuatetecFuzzy,
        None            = Null,
        Warning         = 0x10000,
        /// <summary>
        /// The low 16 bits hold states; Warning is a flag above them.
        /// </summary>
        All             = 0x0000FFFF
    }
}
