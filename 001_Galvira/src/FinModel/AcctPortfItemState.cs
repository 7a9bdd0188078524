/*
 * Declares the state bits of a portfolio item: Local and Bank lie in the low 16 bits that All
 * covers, and Delete lies above them.
 */
using System;
using System.Xml.Serialization;
using Galvira.Util;

namespace Galvira.FinModel
{
    /////////////////////////////////////////////////////////////////////////
    // FinModel.AcctPortfItemState

    [Flags]
    public enum AcctPortfItemState
    {
        Null =      0x0000,
        Local =     0x0001,
        Bank =      0x0002,
        All =       0x0000FFFF,
        Delete    = 0x00010000
    }
}
