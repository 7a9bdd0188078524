/*
 * Declares the enums and the request event delegate of the bank directory: sets of RDH versions,
 * record tags, where bank information came from, and server flags.
 */
using System;
using System.Xml.Serialization;
using Galvira.Util;
using Galvira.FinModel;

namespace Galvira.FinBanks
{
    ////////////////////////////////////////////////////////////////////////
    // FinBanks.FinBanksRdhVersionSet

    [Flags]
    public enum FinBanksRdhVersionSet
    {
        None = 0,
        RDH1 = 0x1,
        RDH2 = 0x2,
        RDH3 = 0x4,
        RDH4 = 0x8,
        RDH5 = 0x10,
        RDH6 = 0x20,
        RDH7 = 0x40,
        RDH8 = 0x80,
        RDH9 = 0x100,
        RDH10 = 0x200,
        /// <summary>
        /// All sets the ten bits 0x1 to 0x200. AllSoft is RDH1 | RDH2 | RDH10, since 0x1 + 0x2 +
        /// 0x200 = 0x203.
        /// </summary>
        All = 0x3FF,
        AllSoft = 0x203,
    }


    ////////////////////////////////////////////////////////////////////////
    // FinBanks.FinBanksRecordTag

    internal enum FinBanksRecordTag
    {
        String = 0x0000, Bank = 0x8000, Server = 0x9000,
        /// <summary>
        /// A tag splits into a type in the top four bits and a length in the low twelve: 0x8005
        /// &amp; TypeMask gives Bank and 0x8005 &amp; LengthMask gives 5.
        /// </summary>
        TypeMask = 0xF000, LengthMask = 0x0FFF
    };


    ////////////////////////////////////////////////////////////////////////
    // FinBanks.FinBanksInfoSource

    public enum FinBanksInfoSource {
        None = 0,
        FinBanksFile,
        FinBanksRequest
    }


    ////////////////////////////////////////////////////////////////////////
    // FinBanks.FinBanksServerFlags

    [Flags]
    public enum FinBanksServerFlags
    {
        None = 0,
        /// <summary>
        /// AllPIN is PIN1 | PIN2 (0x3) and AllDDV is DDV1 | DDV2 (0x300); TanBankSignature is a bit
        /// of its own.
        /// </summary>
        PIN1 = 0x1, PIN2 = 0x2, AllPIN = 0x3,
        TanBankSignature = 0x4000,
        DDV1 = 0x100, DDV2 = 0x200, AllDDV = 0x300
    }

    ////////////////////////////////////////////////////////////////////////
    // FinBanks.FinBanksRequestEventHandler

    public delegate void FinBanksRequestEventHandler(object aSender,
                                            FinBanksRequestEventArgs e);
}
