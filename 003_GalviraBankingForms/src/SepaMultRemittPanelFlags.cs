/*
 * Flags for which fields a SEPA multiple-remittance panel makes editable; Default sets both,
 * 0x0003.
 */
using System;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    [Flags]
    public enum SepaMultRemittPanelFlags
    {
        None = 0,

        EditLocalInstrument = 0x0001,
        EditSequenceType = 0x0002,

        Default = EditLocalInstrument + EditSequenceType
    }
}
