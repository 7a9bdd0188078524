using System;

namespace Galvira.Qif
{
    /// <summary>
    /// Date formats that may be used by .qif file reader / writer.
    /// </summary>
    public enum QifDateFormat
    {
        /// <summary>
        /// Unknown date format. We'll deduce a reasonable format when we are writing the file.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// "mm/dd'yy" 
        /// </summary>
        OriginalQuicken = 1,

        /// <summary>
        /// "dd/mm'yy" 
        /// </summary>
        EuropeanQuicken = 2,

        /// <summary>
        /// "dd.mm.yyyy" 
        /// </summary>
        WisoMeinGeld = 3,
    }

    /// <summary>
    /// Flags scanner behaviour.
    /// </summary>
    public enum QifReaderFlags
    {
        /// <summary>
        /// This flag turns on reading of the WisoMeinGeld dialect that goes with the WisoMeinGeld
        /// date format.
        /// </summary>
        None = 0,
        WisoMeinGeld = 0x1,
    }

    /// <summary>
    /// Data type at beginning of file.
    /// </summary>
    public enum QifDataType
    {
        /// <summary>
        /// Unknown is used when the header type is missing or not recognised.
        /// </summary>
        Unknown = 0,
        Bank = 1,
        Cash = 2,
        CCard = 3,
        Invst = 4,
        OthA = 5,
        OthD = 6,
        OthL = 7,
        OthT = 8,
        Cat = 9,
        Class = 10,
        Memorized = 11,
    }

    /// <summary>
    /// The states of the reader as it works through the header, options and items until EndOfText
    /// or Error.
    /// </summary>
    public enum QifReaderState
    {
        Start = 0,
        Type,
        Account,
        Option,
        Clear,
        UnknownHeader,
        TransactionItem,
        CategoryItem,
        UnknownItem,
        /// <summary>
        /// EndOfText and Error end reading; no more items follow either one.
        /// </summary>
        EndOfText,
        Error,
    }
}
