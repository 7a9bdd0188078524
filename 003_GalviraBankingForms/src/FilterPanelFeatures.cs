/*
 * Bit flags choosing optional filter panel features; Default, zero, enables none.
 */
#region FilterPanelFeatures

using System;

namespace Galvira.BankingForms
{
    [Flags]
    public enum FilterPanelFeatures
    {
        Default = 0,
        FilterName = 0x0001,
        Search = 0x0002
    }
}

#endregion // FilterPanelFeatures
