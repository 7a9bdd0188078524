using System;
using System.Xml.Serialization;
using Galvira.Sepa;
using Galvira.SubFS;
using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
    /////////////////////////////////////////////////////////////////////////
    // FinModel.AcctStmtEntrySplit

    public enum AcctStmtEntrySplit
    {
        None = 0,
        SplitMaster, SplitSlave
    }


    /////////////////////////////////////////////////////////////////////////
    // FinModel.AcctStmtEntryStatus

    public enum AcctStmtEntryStatus
    {
        /// <summary>
        /// Zero is the default value of the enum, so an entry with no status counts as booked.
        /// </summary>
        Booked = 0,             // must be 0
        Pending, Information
    }


    /////////////////////////////////////////////////////////////////////////
    // FinModel.AcctStmtEntryTranCode

    public enum AcctStmtEntryTranCode
    {
        Other = 0,              // must be 0
        Remittance, Debit, WithdrawDeposit, Check, StandingOrder,
        Reversal, Charges, CashManagement,
        /// <summary>
        /// _Count must stay last.
        /// </summary>
        _Count
    }



    /////////////////////////////////////////////////////////////////////////
    // FinModel.AcctStmtEntryFlag

    public enum AcctStmtEntryFlag
    {
        _Undefined = -1,
        None = 0,               // must be 0
        OK, Red, Blue, Yellow, Green, Gray, Purple,
        _Count
    };


    /////////////////////////////////////////////////////////////////////////
    // FinModel.AcctStmtFilterAmount

    [Flags]
    public enum AcctStmtFilterAmount
    {
        IgnoreAmount = 0,
        /// <summary>
        /// IncludeBoth is IncludeCredit | IncludeDebit.
        /// </summary>
        IncludeCredit = 0x0001, IncludeDebit = 0x0002, IncludeBoth = 0x0003
    }


    /////////////////////////////////////////////////////////////////////////
    // FinModel.AcctCurrencyTypes

    [Flags]
    public enum AcctCurrencyTypes
    {
        Active = 0x0001, Historic = 0x0002, PreciousMetal = 0x0004,
        Virtual = 0x0008,
        All = 0xFFFF
    }


    /////////////////////////////////////////////////////////////////////////
    // FinModel.AcctFlags

    [Flags]
    public enum AcctFlags
    {
        None                        = 0x00000000,
        Hide                        = 0x00000001,
        ExcludeFromTotals           = 0x00000002,
        StatementAfterOrder         = 0x00000004,
        NaggingContact              = 0x00000010,
        NaggingOrderContact         = 0x00000020,
        ExcludeFromGeneralSendRecv  = 0x00000040,
        ExcludeFromCategoryTotals   = 0x00000080,
        /// <summary>
        /// The three bits under this mask hold one schedule; Always is zero, so test with the mask
        /// and not as a flag.
        /// </summary>
        StatementScheduleMask       = 0x00000700,
        StatementScheduleAlways     = 0x00000000,
        StatementScheduleWeekly     = 0x00000100,
        StatementScheduleMonthly    = 0x00000200,
        ShowSummaryItems            = 0x00000800,
        _QuatetecAlertActive        = 0x01000000
    }
}
