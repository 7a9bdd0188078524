/*
 * Defines the bank entry types and the server description they reference. FinBanksInfo holds the
 * validated bank code and BIC, takes its ValidFrom from its server, and orders entries by code and
 * then by that date. FinBanksInfoFromFile keeps its name, icon name and server only as 16-bit IDs
 * into the owning FinBanksFile's tables, so reads and writes go through that file; it also encodes
 * and decodes its binary bank record. FinBanksServer carries flags and an RdhVersionSet value and
 * defines the field-by-field comparison the owning file uses to store equal servers only once.
 */
using System;

namespace Galvira.FinTS.Banks
{
 #region FinBanksInfo
    public abstract class FinBanksInfo : IComparable
    {
        protected FinBanksInfo()
        {
        }

        /// <summary>
        /// ValidFrom of an entry without a server; such an entry sorts ahead of any same-code entry
        /// with a later server date.
        /// </summary>
        public static readonly DateTime BASEDATE = new DateTime(2000, 1, 1);

        public virtual string BankCode
        {
            get
            {
                return m_sBankCode;
            }
            set
            {
                // Must be exactly 8 characters that FinUtil.IsDigits accepts. Null gives
                // ArgumentNullException; any other rejected value gives ArgumentException.
                if (value == null)
                {
                    throw new ArgumentNullException();
                }
                if (value.Length != 8  ||  !FinUtil.IsDigits(value))
                {
                    throw new ArgumentException();
                }
                m_sBankCode = value;
            }
        }

        public abstract string BankName
        {
            get;
            set;
        }

        public string BIC
        {
            get
            {
                return m_sBIC;
            }
            set
            {
                // Null and empty are both accepted as no BIC; any other value must be 8 or 11
                // characters long.
                if (value != null)
                {
                    if (value != ""  &&  !(value.Length == 8  ||  value.Length == 11))
                    {
                        throw new ArgumentException();
                    }
                }
                m_sBIC = value;
            }
        }

        public DateTime ValidFrom
        {
            get
            {
                // Derived from the server on each read, so changing an entry's server changes its
                // sort key, while FinBanksFile sorts only when entries are added.
                if (Server == null)
                {
                    return BASEDATE;
                }
                return Server.ValidFrom;
            }
        }

        public abstract FinBanksServer Server
        {
            get;
            set;
        }

        public override string ToString()
        {
            string   sName;

            sName = BankName;
            // Formats as the name followed by the code in parentheses, or just the parenthesised
            // code when there is no name.
            if (sName == null)
            {
                return ("(" + m_sBankCode + ")");
            }
            else
            {
                return (sName + " (" + m_sBankCode + ")");
            }
        }

        public int CompareTo(object aObject)
        {
            FinBanksInfo aBank;

            // Another entry compares by code, then by ValidFrom. Any other object, such as the
            // plain code string that FinBanksFile searches with, compares by code against its
            // ToString, so such a search can match any entry of that code.
            aBank = aObject as FinBanksInfo;
            if (aBank != null)
            {
                int    nComparison;

                nComparison = m_sBankCode.CompareTo(aBank.m_sBankCode);
                if (nComparison == 0)
                {
                    nComparison = this.ValidFrom.CompareTo(aBank.ValidFrom);
                }
                return nComparison;
            }
            else
            {
                return m_sBankCode.CompareTo(aObject.ToString());
            }
        }

        /// <summary>
        /// Indicates, whether a bank name, a BIC or a banking server is present.
        /// </summary>
        public bool HasData
        {
            get
            {
                if (BankName != null  &&  BankName != string.Empty)
                {
                    return true;
                }
                if (BIC != null  &&  BIC != string.Empty)
                {
                    return true;
                }
                if (Server != null)
                {
                    return true;
                }
                return false;
            }
        }

        string                  m_sBankCode;
        string                  m_sBIC;
    }
 #endregion FinBanksInfo

 #region FinBanksInfoFromFile
    public class FinBanksInfoFromFile : FinBanksInfo
    {
        /// <summary>
        /// An entry stays tied to one FinBanksFile, since its IDs only have meaning in that file's
        /// tables.
        /// </summary>
        public FinBanksInfoFromFile(FinBanksFile aBanksFile)
        {
            if (aBanksFile == null)
            {
                throw new ArgumentNullException();
            }
            m_aBanksFile = aBanksFile;
        }

        public override string BankCode
        {
            set
            {
                // Locked once the entry is in the sorted list, because a new code would leave it
                // out of order. Only the setter is overridden; the getter is inherited.
                if (m_fWasAdded)
                {
                    throw new InvalidOperationException();
                }
                base.BankCode = value;
            }
        }

        public override string BankName
        {
            get
            {
                return m_aBanksFile.FindString(m_nBankNameID);
            }
            set
            {
                // Stores the ID of the string in the owning file's table, shared with equal names;
                // an empty name stores 0 and reads back as null.
                m_nBankNameID = m_aBanksFile.AddString(value);
            }
        }

        public string IconName
        {
            get
            {
                return m_aBanksFile.FindString(m_nIconNameID);
            }
            set
            {
                m_nIconNameID = m_aBanksFile.AddString(value);
            }
        }

        public override FinBanksServer Server
        {
            get
            {
                return m_aBanksFile.FindServer(m_nServerID);
            }
            set
            {
                // Null stores ID 0. A server equal to a stored one reuses that ID, so the getter
                // may return the stored instance instead. The cast requires a
                // FinBanksServerFromFile.
                m_nServerID = m_aBanksFile.AddServer((FinBanksServerFromFile) value);
            }
        }

        public FinBanksFile BanksFile
        {
            get
            {
                return m_aBanksFile;
            }
        }

        /// <summary>
        /// Set by FinBanksFile.AddBank and cleared only while the file re-sorts its entries.
        /// </summary>
        internal bool WasAdded
        {
            get
            {
                return m_fWasAdded;
            }
            set
            {
                m_fWasAdded = value;
            }
        }

        /// <summary>
        /// Writes the bank record and returns its length: header word, the code as a big-endian
        /// 32-bit number, name ID, server ID, then the BIC as ASCII if present. An 11-character BIC
        /// gives 2 + 4 + 2 + 2 + 11 = 21 bytes. Only the header's low byte is overwritten with the
        /// length, which fits because a record is at most 21 bytes.
        /// </summary>
        internal int Encode(byte[] vbBuffer, int nOffset)
        {
            int    nStartOffset;

            nStartOffset = nOffset;

            FinBanksFile.EncodeWord((UInt16) FinBanksRecordTag.Bank, vbBuffer, nOffset);
            nOffset += 2;

            UInt32    nBankCode;

            // Eight digits fit in 32 bits, since 99999999 is below 2^32.
            nBankCode = UInt32.Parse(BankCode);
            vbBuffer[nOffset++] = (byte) (nBankCode >> 24);
            vbBuffer[nOffset++] = (byte) ((nBankCode >> 16) & 0xff);
            vbBuffer[nOffset++] = (byte) ((nBankCode >>  8) & 0xff);
            vbBuffer[nOffset++] = (byte) ( nBankCode        & 0xff);
            FinBanksFile.EncodeWord(m_nBankNameID, vbBuffer, nOffset);
            nOffset += 2;
            FinBanksFile.EncodeWord(m_nServerID, vbBuffer, nOffset);
            nOffset += 2;

            if (BIC != null  &&  BIC != "")
            {
                nOffset += System.Text.Encoding.ASCII.GetBytes(BIC, 0, BIC.Length, vbBuffer, nOffset);
            }

            int    nRecordLength;

            nRecordLength = nOffset - nStartOffset;
            vbBuffer[nStartOffset + 1] = (byte) nRecordLength;
            return nRecordLength;
        }

        internal void Decode(byte[] vbBuffer, int nStartOffset, int nEndOffset)
        {
            nStartOffset += 2;      // Ignore record tag

            uint    nBankCode;

            nBankCode = ((UInt32) vbBuffer[nStartOffset] << 24)
                      | ((UInt32) vbBuffer[nStartOffset + 1] << 16)
                      | ((UInt32) vbBuffer[nStartOffset + 2] << 8)
                      |  (UInt32) vbBuffer[nStartOffset + 3];
            nStartOffset += 4;
            // D8 restores the leading zeros lost in the numeric form, so 1234567 becomes 01234567;
            // the BankCode setter then validates the result.
            BankCode = nBankCode.ToString("D8");

            // IDs are taken as stored, without going through AddString, so they refer to the
            // string and server IDs loaded from the same stream.
            m_nBankNameID = FinBanksFile.DecodeWord(vbBuffer, nStartOffset);
            nStartOffset += 2;
            m_nServerID = FinBanksFile.DecodeWord(vbBuffer, nStartOffset);
            nStartOffset += 2;

            // nEndOffset marks the end of the record in vbBuffer. A 10-byte record has no BIC; a
            // longer one carries the BIC as ASCII in the remaining bytes, and the BIC setter
            // checks its length.
            if (nStartOffset < nEndOffset)
            {
                BIC = System.Text.Encoding.ASCII.GetString(vbBuffer, nStartOffset, nEndOffset - nStartOffset);
            }
        }

        FinBanksFile                  m_aBanksFile;
        bool                          m_fWasAdded;
        UInt16                        m_nBankNameID;
        UInt16                        m_nServerID;
        UInt16                        m_nIconNameID;
    }
 #endregion FinBanksInfoFromFile

 #region FinBanksServer
    /// <summary>
    /// Flags and RdhVersionSet are stored here; the derived type supplies the other settings.
    /// </summary>
    public abstract class FinBanksServer
    {
        public FinBanksServerFlags Flags
        {
            get
            {
                return m_nFlags;
            }
            set
            {
                m_nFlags = value;
            }
        }

        public FinBanksRdhVersionSet RdhVersionSet
        {
            get
            {
                return m_nRdhVersionSet;
            }
            set
            {
                m_nRdhVersionSet = value;
            }
        }

        public abstract int Version
        {
            get;
            set;
        }

        public abstract string TcpCommAddress
        {
            get;
            set;
        }

        public abstract string HttpCommAddress
        {
            get;
            set;
        }

        public abstract string UserLabel
        {
            get;
            set;
        }

        public abstract string CustLabel
        {
            get;
            set;
        }

        public abstract string Advice
        {
            get;
            set;
        }

        public abstract string UseBankCode
        {
            get;
            set;
        }

        public abstract System.DateTime ValidFrom
        {
            get;
            set;
        }

        public  abstract int TanProcCount
        {
            get;
        }

        /// <summary>
        /// Two servers are equal when flags, RdhVersionSet, Version, both addresses, both labels,
        /// Advice, UseBankCode and ValidFrom all match; TanProcCount is not compared.
        /// FinBanksFile.AddServer uses this to reuse an existing ID.
        /// </summary>
        internal bool IsSameServerAs(FinBanksServer aServer)
        {
            return m_nFlags == aServer.m_nFlags
                    &&  m_nRdhVersionSet == aServer.m_nRdhVersionSet
                    &&  Version == aServer.Version
                    &&  TcpCommAddress == aServer.TcpCommAddress
                    &&  HttpCommAddress == aServer.HttpCommAddress
                    &&  UserLabel == aServer.UserLabel
                    &&  CustLabel == aServer.CustLabel
                    &&  Advice == aServer.Advice
                    &&  UseBankCode == aServer.UseBankCode
                    &&  ValidFrom == aServer.ValidFrom;
        }

        protected FinBanksServer()
        {
        }

        FinBanksServerFlags     m_nFlags;
        FinBanksRdhVersionSet   m_nRdhVersionSet;
    }
 #endregion FinBanksServer
}
