/*
 * Keeps a register of bank entries sorted by bank code and then by validity start date, together
 * with a string table and a server table that entries reference by 16-bit IDs, where ID 0 means
 * none. Entries come from a binary file through Read, which parses length-tagged records and then
 * re-inserts every entry once all servers are known, or from a fixed-width text file through
 * LoadBundesbankFile. AddBank keeps the order with a binary search on the code followed by a walk
 * among same-code neighbours by date. FindBank uses a similar neighbour walk to return the entry
 * valid now. SaveAs writes the string, bank and server records back using big-endian words.
 */
using System;
using System.Text;
using System.IO;
using System.Collections;
using System.Collections.Generic;

namespace Galvira.FinTS.Banks
{
    public sealed class FinBanksFile : ICollection
    {
        /// <summary>
        /// Bank entries, kept sorted by bank code and, within one code, by ValidFrom ascending;
        /// several entries may share a code. Elements are FinBanksInfoFromFile instances and are
        /// cast back wherever they are read.
        /// </summary>
        List<Object>               m_vBanks;
        /// <summary>
        /// String table shared by all entries, so each distinct name is stored once and referenced
        /// by ID; IDs start at 1 and 0 stands for no string.
        /// </summary>
        Dictionary<UInt16, string > m_vStrings;
        /// <summary>
        /// Server table keyed by ServerID; AddServer reuses an existing ID when an equal server is
        /// already present.
        /// </summary>
        Dictionary<UInt16, FinBanksServer> m_vServers;
        const int                     DEFAULTBANKSCAPACITY = 5000;
        /// <summary>
        /// Highest string and server IDs issued or loaded so far; AddString and AddServer issue the
        /// next value, so Read raises them to keep new IDs from colliding with loaded ones.
        /// </summary>
        UInt16                        m_nMaxStringID;
        UInt16                        m_nMaxServerID;

        const string                 FILEPREAMBLE = "Galvira.FinBanks.dat\r\n";
        const string                 FILEPREAMBLE_VERSION_2 = "Galvira.FinBanks.002\r\n";
        /// <summary>
        /// Length in bytes of either preamble, 20 visible characters plus CR LF; Read compares
        /// exactly this many ASCII bytes.
        /// </summary>
        const int                    FILEPREAMBLELENGTH = 22;
        const int                    NEWESTFILEVERSION = 2;

        /// <summary>
        /// Size of the single buffer Read fills with all records after the preamble; a file that
        /// fills it completely is rejected.
        /// </summary>
        const int                    CONTENTSIZE = 2560000;
        /// <summary>
        /// Each record starts with a big-endian word whose upper 4 bits hold the record tag and
        /// lower 12 bits the record length in bytes, header included, so a record is at most 4095
        /// bytes and fits the 4096-byte scratch buffers. Example: header bytes 0x20 0x15 give the
        /// word 0x2015, tag bits 0x2000 and length 0x015 = 21.
        /// </summary>
        const int                    TAGMASK = 0xF000;
        const int                    LENGTHMASK = 0x0FFF;

        public FinBanksFile()
        {
            m_vBanks = new List<Object>(DEFAULTBANKSCAPACITY);
            m_vStrings = new Dictionary<UInt16, string>();
            m_vServers = new Dictionary<UInt16, FinBanksServer>();
        }

 #region ICollection
        public int Count
        {
            get
            {
                // Counts every entry, so a code with several dated entries is counted several
                // times.
                return m_vBanks.Count;
            }
        }

        public void Clear()
        {
            m_vBanks.Clear();
            m_vStrings.Clear();
            m_vServers.Clear();

            // Resetting the counters makes the next AddString or AddServer issue ID 1 again.
            m_nMaxStringID = 0;
            m_nMaxServerID = 0;
        }

        /// <summary>
        /// Copies the entries of the banks register to a pre-allocated one-dimensional instance of the 
        /// <see cref="FinBanksInfo"/> type.
        /// </summary>
        /// <param name="vArray">The one-dimensional target <see cref="Array"/> instance.</param>
        /// <param name="nIndex">The starting index in the target array.</param>
        public void CopyTo(Array vArray, int nIndex)
        {
            ((ICollection)m_vBanks).CopyTo(vArray, nIndex);
        }

        public IEnumerator GetEnumerator()
        {
            // Enumerates the entries in sort order: by code, then by ValidFrom.
            return m_vBanks.GetEnumerator();
        }

        bool ICollection.IsSynchronized
        {
            get
            {
                return ((ICollection)m_vBanks).IsSynchronized;
            }
        }

        object ICollection.SyncRoot
        {
            get
            {
                return ((ICollection)m_vBanks).SyncRoot;
            }
        }
 #endregion ICollection

        public int NewestFileVersion
        {
            get
            {
                return NEWESTFILEVERSION;
            }
        }

        /// <summary>
        /// Inserts an entry at its sorted position. The entry must have a code, belong to this file
        /// and not have been added yet. Setting WasAdded afterwards locks its BankCode setter, so
        /// the code cannot change and break the order.
        /// </summary>
        public void AddBank(FinBanksInfoFromFile aBank)
        {
            if (aBank == null)
            {
                throw new ArgumentException();
            }
            if (aBank.BankCode == null  ||  aBank.BanksFile != this)
            {
                throw new ArgumentException();
            }
            if (aBank.WasAdded)
            {
                throw new InvalidOperationException();
            }
            int    nIndex;

            // Searching with the code string makes FinBanksInfo.CompareTo compare codes only, so a
            // hit may land on any entry of that code, and the neighbour walk then places the new
            // entry by date. On a miss, the bitwise complement of the result is the insertion
            // point.
            nIndex = m_vBanks.BinarySearch(0, m_vBanks.Count, aBank.BankCode, null);
            if (nIndex >= 0)
            {
                nIndex = _FindProperSortInsertIndex(aBank, nIndex);
                m_vBanks.Insert(nIndex, aBank);
            }
            else
            {
                m_vBanks.Insert(~ nIndex, aBank);
            }
            aBank.WasAdded = true;
        }

        /// <summary>
        /// Find the sort index of the new bank with the preceding or the succeeding bank of the same 
        /// bank code (depending on whether the new bank is valid since after or before the date of the 
        /// preceding bank), and return a valid sort index for a Insert method.
        /// </summary>
        int _FindProperSortInsertIndex(FinBanksInfoFromFile aNewBank, int nStartingIndex)
        {
            FinBanksInfoFromFile    aBank;
            bool     fRight;
            DateTime tValidFrom;

            aBank = m_vBanks[nStartingIndex] as FinBanksInfoFromFile;
            tValidFrom = aBank.ValidFrom;
            // An equal date counts as not later, so the new entry ends up before the hit and
            // before any same-date entries to its left.
            fRight = (aNewBank.ValidFrom > tValidFrom);

            // A lone entry of this code only needs the new entry placed before or after it; with
            // neighbours, the walk continues through the run of same-code entries in the chosen
            // direction.
            if (_HasNeighbors(nStartingIndex))
            {
                if (fRight)
                {
                    if (_HasSuccessor(nStartingIndex))
                    {
                        // Example with one code at indices 5, 6, 7 valid from times 10, 30, 50 and
                        // the search hitting 6: a new entry at time 40 is later, so the successor
                        // walk stops at index 7 and inserts there, giving 10, 30, 40, 50.
                        return _FindInsertIndexInSuccessors(aNewBank, nStartingIndex);
                    }
                    else
                    {
                        return nStartingIndex + 1;
                    }
                }
                else
                {
                    if (_HasPredecessor(nStartingIndex))
                    {
                        return _FindInsertIndexInPredecessors(aNewBank, nStartingIndex);
                    }
                    else
                    {
                        return nStartingIndex;
                    }
                }
            }
            else
            {
                if (fRight)
                {
                    return nStartingIndex + 1;
                }
                else
                {
                    return nStartingIndex;
                }
            }
        }

        /// <summary>
        /// Find the proper insert index among banks of the same bank code which it starts a date which 
        /// comes after the date of the starting index bank.
        /// </summary>
        int _FindInsertIndexInSuccessors(FinBanksInfoFromFile aNewBank, int nStartingIndex)
        {
            int    nMaxCount;
            int    j;
            int    nIndex;
            int    nInsertIndex;
            DateTime tValidFrom;
            FinBanksInfoFromFile aBank;

            // Bounds the walk to the end of the list. The loop stops earlier at the first
            // later-dated entry, where the new one goes in front, or after the last entry of the
            // code.
            nMaxCount = m_vBanks.Count - nStartingIndex - 1;
            nInsertIndex = nStartingIndex + 1;
            for (j = 1;  j <= nMaxCount;  j++)
            {
                nIndex = nStartingIndex + j;
                aBank = m_vBanks[nIndex] as FinBanksInfoFromFile;
                tValidFrom = aBank.ValidFrom;

                if (aNewBank.ValidFrom < tValidFrom)
                {
                    nInsertIndex = nIndex;
                    break;
                }
                else
                {
                    if ( ! _HasSuccessor(nIndex))
                    {
                        nInsertIndex = nIndex + 1;
                        break;
                    }
                }
            }
            return nInsertIndex;
        }

        int _FindInsertIndexInPredecessors(FinBanksInfoFromFile aNewBank, int nStartingIndex)
        {
            int    nMaxCount;
            int    j;
            int    nIndex;
            int    nInsertIndex;
            DateTime tValidFrom;
            FinBanksInfoFromFile aBank;

            // Walks left, at most down to index 0. The new entry goes right after the first
            // predecessor with an earlier date, or before the first entry of the code when none is
            // earlier. Example with times 10, 30, 50 at 5, 6, 7 and the hit at 6: a new time 20 is
            // not later than 30, and the predecessor at 5 with time 10 is earlier, so it is
            // inserted at 6.
            nMaxCount = nStartingIndex;
            nInsertIndex = nStartingIndex;
            for (j = 1;  j <= nMaxCount;  j++)
            {
                nIndex = nStartingIndex - j;
                aBank = m_vBanks[nIndex] as FinBanksInfoFromFile;
                tValidFrom = aBank.ValidFrom;

                if (aNewBank.ValidFrom > tValidFrom)
                {
                    nInsertIndex = nIndex + 1;
                    break;
                }
                else
                {
                    if ( ! _HasPredecessor(nIndex))
                    {
                        nInsertIndex = nIndex;
                        break;
                    }
                }
            }
            return nInsertIndex;
        }

        /// <summary>
        /// Returns the entry for a code that is valid now, or null for a null, empty or unknown
        /// code.
        /// </summary>
        public FinBanksInfo FindBank(string sBankCode)
        {
            if (sBankCode == null  ||  sBankCode == "")
            {
                return null;
            }
            int    nBankIndex;

            nBankIndex = m_vBanks.BinarySearch(0, m_vBanks.Count, sBankCode, null);
            if (nBankIndex >= 0)
            {
                DateTime tToday;
                int nSingleBankIndex;

                // Uses the local current time. With several entries for the code, the date walk
                // picks the one with the latest ValidFrom not after now.
                tToday = DateTime.Now;
                if (_HasNeighbors(nBankIndex))
                {
                    nSingleBankIndex = _GetDateAppropriateBank(nBankIndex, tToday);
                }
                else
                {
                    nSingleBankIndex = nBankIndex;
                }
                return (FinBanksInfo) m_vBanks[nSingleBankIndex];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// True when the entry directly before or after the index has the same code, meaning the
        /// code has more than one entry.
        /// </summary>
        bool _HasNeighbors(int nBankIndex)
        {
            FinBanksInfo aBank;
            FinBanksInfo aBank2;

            aBank = (FinBanksInfo) m_vBanks[nBankIndex];
            if (nBankIndex > 0)
            {
                aBank2 = (FinBanksInfo) m_vBanks[nBankIndex - 1];
                if (aBank2.BankCode == aBank.BankCode)
                {
                    return true;
                }
                if (nBankIndex < (m_vBanks.Count - 1))
                {
                    aBank2 = (FinBanksInfo) m_vBanks[nBankIndex + 1];
                    if (aBank2.BankCode == aBank.BankCode)
                    {
                        return true;
                    }
                }
            }
            else if (m_vBanks.Count > 1)
            {
                aBank2 = (FinBanksInfo) m_vBanks[1];
                if (aBank2.BankCode == aBank.BankCode)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Find the bank index whose validity date range covers the currrent date.
        /// </summary>
        int _GetDateAppropriateBank(int nBankIndex, DateTime tToday)
        {
            FinBanksInfo aBank;
            int    nSearchedBankIndex;
            int    nBankCount;

            aBank = (FinBanksInfo) m_vBanks[nBankIndex];
            nBankCount = m_vBanks.Count;

            // From the hit, the walk goes right when its date has already started and left
            // otherwise. Index 0 has no predecessor, so it only walks right, which returns index 0
            // itself when the later entries have not started either.
            if (nBankIndex > 0)
            {
                if (tToday >= aBank.ValidFrom)
                {
                    nSearchedBankIndex = _GetAppropriateSuccessor(nBankIndex, tToday);
                }
                else
                {
                    nSearchedBankIndex = _GetAppropriatePredecessor(nBankIndex, tToday);
                }
            }
            else
            {
                nSearchedBankIndex = _GetAppropriateSuccessor(nBankIndex, tToday);
            }
            return nSearchedBankIndex;
        }

        /// <summary>
        /// Find the bank with the most recent valid date, and a valid date not after today.
        /// If no suitable candidate is found, return the earliest bank index of that bank code.
        /// </summary>
        int _GetAppropriatePredecessor(int nBankBeginIndex, DateTime tToday)
        {
            int    j;
            int    nSearchedBankIndex;
            int    nBankCount;
            FinBanksInfo aBank;
            FinBanksInfo aBegin;

            // Example with times 10, 30, 50 at 5, 6, 7, the hit at 7 and now at 40: the
            // predecessor at 6 has started, so 6 is returned. With now at 5, no predecessor has
            // started, and the result is the earliest index, 5.
            nSearchedBankIndex = nBankBeginIndex;
            nBankCount = m_vBanks.Count;

            for (j = nBankBeginIndex;  j >= 0; j--)
            {
                if (_HasPredecessor(j))
                {
                    aBank = (FinBanksInfo) m_vBanks[j - 1];
                    if (tToday >= aBank.ValidFrom)
                    {
                        nSearchedBankIndex = j - 1;
                        break;
                    }
                    else
                    {
                        // Only reached from the left walk, where now precedes the hit's date, so
                        // this sets the fallback to the first entry of the code.
                        aBegin = m_vBanks[nBankBeginIndex] as FinBanksInfoFromFile;
                        if (tToday < aBegin.ValidFrom)
                        {
                            nSearchedBankIndex = _GetEarliestBankIndex(nBankBeginIndex);
                        }
                        continue;
                    }
                }
                else
                {
                    break;
                }
            }
            return nSearchedBankIndex;
        }

        int _GetEarliestBankIndex(int nBankBeginIndex)
        {
            int    j;
            int    nEarliestIndex;

            // Steps left while the previous entry shares the code and returns the first index of
            // that run.
            nEarliestIndex = nBankBeginIndex;
            for (j = nBankBeginIndex;  j >= 0;  j--)
            {
                if (_HasPredecessor(j))
                {
                    continue;
                }
                else
                {
                    nEarliestIndex = j;
                    break;
                }
            }
            return nEarliestIndex;
        }

        int _GetAppropriateSuccessor(int nBankIndex, DateTime tToday)
        {
            int    j;
            int    nSearchedBankIndex;
            int    nBankCount;
            FinBanksInfo aBank;

            // Moves right while the next entry of the same code has already started, keeping the
            // last such index. Example: times 10, 30, 50 at 5, 6, 7, hit 5, now 40: index 6 has
            // started and 7 has not, so 6 is returned.
            nSearchedBankIndex = nBankIndex;
            nBankCount = m_vBanks.Count;

            for (j = nBankIndex;  j < nBankCount; j++)
            {
                if (_HasSuccessor(j))
                {
                    aBank = (FinBanksInfo) m_vBanks[j + 1];
                    if (tToday >= aBank.ValidFrom)
                    {
                        nSearchedBankIndex = j + 1;
                        continue;
                    }
                    else
                    {
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
            return nSearchedBankIndex;
        }

        bool _HasPredecessor(int nBankIndex)
        {
            FinBanksInfo aBank;
            FinBanksInfo aBank2;

            aBank = (FinBanksInfo) m_vBanks[nBankIndex];
            if (nBankIndex > 0)
            {
                aBank2 = (FinBanksInfo) m_vBanks[nBankIndex - 1];
                if (aBank2.BankCode == aBank.BankCode)
                {
                    return true;
                }
            }
            return false;
        }

        bool _HasSuccessor(int nBankIndex)
        {
            FinBanksInfo aBank;
            FinBanksInfo aBank2;

            aBank = (FinBanksInfo) m_vBanks[nBankIndex];
            if (nBankIndex < (m_vBanks.Count - 1))
            {
                aBank2 = (FinBanksInfo) m_vBanks[nBankIndex + 1];
                if (aBank2.BankCode == aBank.BankCode)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Server of the entry that FindBank returns for now, or null when the code is unknown or
        /// that entry has no server.
        /// </summary>
        public FinBanksServer FindServer(string sBankCode)
        {
            FinBanksInfo aBank;

            aBank = FindBank(sBankCode);
            if (aBank != null)
            {
                return aBank.Server;
            }
            return null;
        }

        /// <summary>
        /// Merges a fixed-width text file, read as ISO-8859-1, into the register; every line must
        /// be exactly 168 characters. Returns false when the file is absent, a line has another
        /// length, or any exception occurs, such as a code or BIC that the property setters reject.
        /// Lines handled before that point stay applied.
        /// </summary>
        public bool LoadBundesbankFile(string sFilename)
        {
            if (sFilename == null)
            {
                throw new ArgumentNullException();
            }
            if (sFilename == "")
            {
                throw new ArgumentException();
            }
            if ( ! File.Exists(sFilename))
            {
                return false;
            }

            try
            {
            FinBanksInfoFromFile     aBank;
            string                   sBankCode;
            int          nBankIndex;

            using (Stream aFile = File.OpenRead(sFilename))
            {
            TextReader aReader = new StreamReader(aFile, g_aEncoding);

            while (true)
            {
                string sLine = aReader.ReadLine();
                if (sLine == null)
                {
                    break;
                }

                if (sLine.Length != 168)
                {
                    return false;
                }

                // Only lines with '1' at index 8 are used; the first 8 characters are the bank
                // code.
                if (sLine[8] == '1')
                {
                    aBank = null;
                    sBankCode = sLine.Substring(0, 8);

                    // For an existing code, the name and BIC are overwritten on whichever
                    // same-code entry the search lands on. An unknown code gets a new entry,
                    // inserted before its name is set.
                    nBankIndex = m_vBanks.BinarySearch(0, m_vBanks.Count, sBankCode, null);
                    if (nBankIndex >= 0)
                    {
                        aBank = (FinBanksInfoFromFile) m_vBanks[nBankIndex];
                    }
                    else
                    {
                        aBank = new FinBanksInfoFromFile(this);
                        aBank.BankCode = sBankCode;
                        AddBank(aBank);
                    }

                    // The name is characters 107 to 133 and the BIC characters 139 to 149
                    // (0-based), with trailing spaces removed. An all-blank BIC becomes empty,
                    // which the BIC setter accepts, and the name goes through the string table.
                    aBank.BankName = sLine.Substring(107, 27).TrimEnd();
                    aBank.BIC = sLine.Substring(139, 11).TrimEnd();
                }
            } // while
            } // using
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// ID 0 means no string, and an unknown ID also gives null.
        /// </summary>
        internal string FindString(UInt16 nStringID) 
        {
            if (nStringID == 0)
            {
                return null;
            }
            String sString = null;
            m_vStrings.TryGetValue(nStringID, out sString);
            return sString;
        }

        /// <summary>
        /// Returns the ID of an equal string already in the table, found by a linear scan, or
        /// stores the string under the next ID. Null and empty strings are not stored and map to 0,
        /// so they read back as null.
        /// </summary>
        internal UInt16 AddString(string sString)
        {
            if (sString == null  ||  sString == "")
            {
                return 0;
            }
            UInt16    aStringID;

            foreach (KeyValuePair<UInt16, String> aPair in m_vStrings)
            {
                if (aPair.Value == sString)
                {
                    return aPair.Key;
                }
            }
            aStringID = ++m_nMaxStringID;
            m_vStrings.Add(aStringID, sString);

            return aStringID;
        }

        internal FinBanksServer FindServer(UInt16 nServerID)
        {
            if (nServerID == 0)
            {
                return null;
            }
            FinBanksServer aValue = null;
            m_vServers.TryGetValue(nServerID, out aValue);
            return aValue;
        }

        /// <summary>
        /// Reuses the ID of a stored server that IsSameServerAs reports equal. Otherwise gives the
        /// server the next ID, writes it into its ServerID and stores it. Null maps to 0.
        /// </summary>
        internal UInt16 AddServer(FinBanksServerFromFile aServer)
        {
            if (aServer == null)
            {
                return 0;
            }
            UInt16    aServerID;

            foreach (KeyValuePair<UInt16, FinBanksServer> aPair in m_vServers)
            {
                if (aServer.IsSameServerAs(aPair.Value))
                {
                    return aPair.Key;
                }
            }
            aServerID = ++m_nMaxServerID;
            aServer.ServerID = aServerID;
            m_vServers.Add(aServerID, aServer);

            return aServerID;
        }

 #region Loading, Saving and Decoding
        /// <summary>
        /// Opens the file and parses it with Read; exceptions from Read propagate to the caller.
        /// </summary>
        public void Load(string sFilename)
        {
            if (sFilename == null)
            {
                throw new ArgumentNullException();
            }
            if (sFilename == "")
            {
                throw new ArgumentException();
            }
            using (FileStream aFile = File.OpenRead(sFilename))
            {
                Read(aFile);
            }
        }

        /// <summary>
        /// Adds records from the stream to the current tables without clearing them, so a string or
        /// server ID already present makes Dictionary.Add throw; Clear empties the tables
        /// beforehand.
        /// </summary>
        public void Read(Stream aStream)
        {
            if (aStream == null)
            {
                throw new ArgumentNullException();
            }
            byte[]    vbContent;
            int    nFileVersion;
            
            vbContent = new byte[4096];

            // The preamble selects the file version, which only server records use when decoding;
            // a short or unknown preamble throws.
            if (aStream.Read(vbContent, 0, FILEPREAMBLELENGTH) != FILEPREAMBLELENGTH)
            {
                throw new Exception();
            }
            string sFileStart = Encoding.ASCII.GetString(vbContent, 0, FILEPREAMBLELENGTH);
            if (sFileStart == FILEPREAMBLE)
            {
                nFileVersion = 1;
            }
            else if (sFileStart == FILEPREAMBLE_VERSION_2)
            {
                nFileVersion = 2;
            }
            else
            {
                throw new Exception();
            }

            byte[]    vbRecords;
            int     nContentRead;
            int     nContentSize;
            
            vbRecords = new byte[CONTENTSIZE];
            // The rest of the stream is taken in one Read call. Filling the whole buffer is
            // treated as possibly truncated content and throws.
            nContentRead = aStream.Read(vbRecords, 0, vbRecords.Length);
            if (nContentRead >= vbRecords.Length)
            {
                throw new Exception("CONTENTSIZE is not sufficient for FinBanks.dat");
            }

            UInt16    nValue;
            UInt16    nStringID;
            string    aString;

            nContentSize = 0;
            // Each pass copies one record into vbContent, with its header word at 0 and its body
            // from 2, then advances nContentSize by the record length. Tags not handled in the
            // switch are skipped along with their length.
            while (nContentSize + 2 <= nContentRead)
            {
                Buffer.BlockCopy(vbRecords, nContentSize, vbContent, 0, 2);
                nContentSize += 2;

                nValue = DecodeWord(vbContent, 0);
                FinBanksRecordTag aRecordTag = (FinBanksRecordTag) (UInt16) (nValue & TAGMASK);
                int    nRecordLen = nValue & LENGTHMASK;
                int    nContentLeft = nRecordLen - 2;

                Buffer.BlockCopy(vbRecords, nContentSize, vbContent, 2, nContentLeft);
                nContentSize += nContentLeft;

                switch (aRecordTag)
                {
                case FinBanksRecordTag.String:
                    nStringID = DecodeWord(vbContent, 2);
                    // String record: an ID word at offset 2, then ISO-8859-1 text filling the rest
                    // of the record, one byte per character.
                    aString = g_aEncoding.GetString(vbContent, 4, nRecordLen - 4);
                    m_vStrings.Add(nStringID, aString);
                    // Raising the maximum keeps AddString from later issuing an ID the file
                    // already uses.
                    if (nStringID > m_nMaxStringID)
                    {
                        m_nMaxStringID = nStringID;
                    }
                    break;

                case FinBanksRecordTag.Bank:
                    FinBanksInfoFromFile    aBank;
                    aBank = new FinBanksInfoFromFile(this);
                    aBank.Decode(vbContent, 0, nRecordLen);
                    // SaveAs writes servers after banks, so the entry's server may still be
                    // missing here and its ValidFrom falls back to BASEDATE; the final re-sort
                    // restores the correct order.
                    AddBank(aBank);
                    break;

                case FinBanksRecordTag.Server:
                    FinBanksServerFromFile aServer;
                    aServer = new FinBanksServerFromFile(this);
                    aServer.Decode(vbContent, 0, nRecordLen, nFileVersion);
                    m_vServers.Add(aServer.ServerID, aServer);
                    if (aServer.ServerID > m_nMaxServerID)
                    {
                        m_nMaxServerID = aServer.ServerID;
                    }
                    break;
                } // switch
            }

            // Re-inserting every entry after all servers are loaded sorts same-code entries by
            // their real ValidFrom.
            _SortBanksByAddingThem();
        }

        void _SortBanksByAddingThem()
        {
            List<object> vUnsortedList;

            vUnsortedList = m_vBanks;
            m_vBanks = new List<Object>(DEFAULTBANKSCAPACITY);
            foreach (FinBanksInfoFromFile aBank in vUnsortedList)
            {
                // AddBank rejects entries already marked as added, so the flag is reset first.
                aBank.WasAdded = false;
                AddBank(aBank);
            }
        }

        public void SaveAs(string sFilename)
        {
            SaveAs(sFilename, NewestFileVersion);
        }

        /// <summary>
        /// Writes the preamble of the requested version (1 or 2, otherwise ArgumentException), then
        /// all string, bank and server records in that order. Only server records depend on the
        /// version, and File.Create overwrites an existing file.
        /// </summary>
        public void SaveAs(string sFilename, int nFileVersion)
        {
            if (sFilename == null)
            {
                throw new ArgumentNullException();
            }
            if (sFilename == "")
            {
                throw new ArgumentException();
            }
            if (nFileVersion < 1)
            {
                throw new ArgumentException();
            }
            if (nFileVersion > NEWESTFILEVERSION)
            {
                throw new ArgumentException();
            }
            using (FileStream aStream = File.Create(sFilename))
            {
                byte[]    vb;
                int    n;

                vb = new byte[4096];

                string   sPreamble;

                if (nFileVersion == 1)
                {
                    sPreamble = FILEPREAMBLE;
                }
                else
                {
                    sPreamble = FILEPREAMBLE_VERSION_2;
                }

                byte[]   vbPreamble;

                vbPreamble = Encoding.ASCII.GetBytes(sPreamble);
                aStream.Write(vbPreamble, 0, vbPreamble.Length);

                string    sValue;
                byte[]    vbValue;
                int    nValueLen;
                UInt16    nValueID;

                foreach (KeyValuePair<UInt16, String> aPair in m_vStrings)
                {
                    nValueID = aPair.Key;
                    sValue = aPair.Value;
                    vbValue = g_aEncoding.GetBytes(sValue);
                    nValueLen = vbValue.Length;

                    // The string record header holds only the length n, which is the value's byte
                    // count plus 4, with the tag bits left zero. The ID word and the text follow.
                    n = nValueLen + 4;
                    EncodeWord((UInt16) n, vb, 0);
                    EncodeWord(nValueID, vb, 2);
                    Buffer.BlockCopy(vbValue, 0, vb, 4, nValueLen);
                    aStream.Write(vb, 0, n);
                }

                // Banks are written in sort order, each encoding its own record into the scratch
                // buffer.
                foreach (FinBanksInfoFromFile aBank in m_vBanks)
                {
                    n = aBank.Encode(vb, 0);
                    aStream.Write(vb, 0, n);
                }

                foreach (FinBanksServerFromFile aServer in m_vServers.Values)
                {
                    n = aServer.Encode(vb, 0, nFileVersion);
                    aStream.Write(vb, 0, n);
                }
            }
        }

        /// <summary>
        /// Reads a big-endian 16-bit word: the byte at nOffset is the high byte, so bytes 0x12 0x34
        /// give 0x1234.
        /// </summary>
        internal static UInt16 DecodeWord(byte[] vb, int nOffset)
        {
            return (UInt16) ((vb[nOffset] << 8) + vb[nOffset + 1]);
        }

        /// <summary>
        /// Inverse of DecodeWord: 0x1234 becomes the bytes 0x12 then 0x34.
        /// </summary>
        internal static void EncodeWord(UInt16 n, byte[] vb, int nOffset) 
        {
            vb[nOffset] = (byte) (n >> 8);
            vb[nOffset + 1] = (byte) (n & 0xff);
        }

        /// <summary>
        /// ISO-8859-1 maps each character to one byte, so text byte counts equal character counts.
        /// </summary>
        static Encoding     g_aEncoding = Encoding.GetEncoding("iso-8859-1");
 #endregion Loading, Saving and Decoding
    }
}
