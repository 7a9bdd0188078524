/*
 * Represents one TAN list as a model object; the entries, the list metadata and the file handling
 * all live in a TanInfos collection that this class wraps. Metadata setters bracket their change
 * in an update on that collection. TANs are added one at a time or imported by scanning a text
 * file with a regular expression built from digit lengths. They are looked up by text or by
 * sequence number, and ProcureTan hands them out, marking the chosen entry used. New entries get
 * their sequence number from NextSeqNo, which reads the last entry in the collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

using Galvira.AppBase;

namespace Galvira.FinModel
{
    //-------------------------------------------------------------------------
    /// <summary>
    /// A TAN list contains TANs.  There can be several TAN lists and they are
    /// typically stored in different files.
    /// </summary>
    //-------------------------------------------------------------------------
    public class TanList : ModelObject
    {
        //---------------------------------------------------------------------

        public const int DEFAULTSEQNOLENGTH = 3;
        /// <summary>
        /// Import defaults: a TAN has exactly this many digits, and a sequence number has up to
        /// DEFAULTSEQNOLENGTH digits.
        /// </summary>
        public const int DEFAULTTANLENGTH = 6;
        /// <summary>
        /// An import adds nothing unless it finds at least this many new TANs.
        /// </summary>
        public const int DEFAULTTHRESHOLD = 4;

        //---------------------------------------------------------------------

        private TanInfos m_vTanInfos;

        //---------------------------------------------------------------------
        internal TanList(Model aModel)
            : base(aModel)
        {
            m_vTanInfos = new TanInfos(aModel, this);
        }

        //---------------------------------------------------------------------
        public bool Load(string sFilename)
        {
            return m_vTanInfos.Load(sFilename);
        }

        //---------------------------------------------------------------------
        public bool SaveAs(string sFilename)
        {
            return m_vTanInfos.SaveAs(sFilename);
        }

        public bool Delete()
        {
            return m_vTanInfos.Delete();
        }

        //---------------------------------------------------------------------
        public string Number
        {
            get { return m_vTanInfos.Number; }
            set
            {
                m_vTanInfos.BeginUpdate();
                m_vTanInfos.Number = value;
                m_vTanInfos.EndUpdate();
            }
        }

        //---------------------------------------------------------------------
        public string ContactName
        {
            get { return m_vTanInfos.ContactName; }
            set
            {
                m_vTanInfos.BeginUpdate();
                m_vTanInfos.ContactName = value;
                m_vTanInfos.EndUpdate();
            }
        }

        //---------------------------------------------------------------------
        public TanListStatus Status
        {
            get { return m_vTanInfos.Status; }
            set
            {
                m_vTanInfos.BeginUpdate();
                m_vTanInfos.Status = value;
                m_vTanInfos.EndUpdate();
            }
        }

        //---------------------------------------------------------------------
        public int Available
        {
            get
            {
                // Counts the entries whose status is Available by scanning the whole list.
                int n = 0;
                foreach (TanInfo tan in m_vTanInfos)
                {
                    if (tan.Status == TanStatus.Available)
                    {
                        n++;
                    }
                }
                return n;
            }
        }

        //---------------------------------------------------------------------
        public int Count
        {
            get { return m_vTanInfos.Count; }
        }

        //---------------------------------------------------------------------
        public TanInfos Tans
        {
            get { return m_vTanInfos; }
        }

        //---------------------------------------------------------------------
        /// <summary>
        /// Access to TANs in the list.
        /// </summary>
        //---------------------------------------------------------------------
        public TanInfo this[int nIndex]
        {
            get { return m_vTanInfos.TanAt(nIndex); }
        }

        //---------------------------------------------------------------------
        public int AddTan(int nSeqNo, string sTan)
        {
            TanInfo info = new TanInfo(this.Model);

            // A negative nSeqNo leaves the numbering to TanInfos.Add.
            info.SeqNo = nSeqNo;
            info.Tan = sTan;

            return m_vTanInfos.Add(info);
        }

        //---------------------------------------------------------------------

        public int FindTan(string sTan)
        {
            // Exact, case-sensitive match against the stored trimmed text; returns the first index
            // found, or -1.
            for (int i = 0; i < m_vTanInfos.Count; i++)
            {
                TanInfo info = m_vTanInfos.TanAt(i);
                if (info.Tan == sTan)
                {
                    return i;
                }
            }

            return -1;
        }

        //---------------------------------------------------------------------

        public int FindTan(int nSeqNo)
        {
            for (int i = 0; i < m_vTanInfos.Count; i++)
            {
                TanInfo info = m_vTanInfos.TanAt(i);
                if (info.SeqNo == nSeqNo)
                {
                    return i;
                }
            }

            return -1;
        }

        //---------------------------------------------------------------------
        public void DeleteTan(int nIndex)
        {
            TanInfo info = m_vTanInfos.TanAt(nIndex);
            if (info != null)
            {
                m_vTanInfos.Remove(info);
            }
        }

        //---------------------------------------------------------------------

        public int NextSeqNo()
        {
            // The next number is the last entry's SeqNo plus one, not the highest number in the
            // list, so it depends on the collection's order. Example: a last entry numbered 41
            // gives 42; an empty list gives 1.
            int nCount = m_vTanInfos.Count;
            if (nCount == 0)
            {
                return 1;
            }
            else
            {
                TanInfo ti = m_vTanInfos.TanAt(nCount-1);
                return ti.SeqNo + 1;
            }
        }

        //---------------------------------------------------------------------
        public TanInfo ProcureTan()
        {
            // Takes the first available entry in enumeration order, marks it used with the current
            // time and returns it; returns null when none is left.
            foreach (TanInfo tan in m_vTanInfos)
            {
                if (tan.Status == TanStatus.Available)
                {
                    tan.Use();

                    return tan;
                }
            }

            return null;
        }

        //---------------------------------------------------------------------
        public TanInfo ProcureTan(int nSeqNo)
        {
            foreach (TanInfo tan in m_vTanInfos)
            {
                // Only an available entry with exactly this number is handed out; a used or
                // missing number gives null.
                if (tan.SeqNo == nSeqNo && tan.Status == TanStatus.Available)
                {
                    tan.Use();

                    return tan;
                }
            }

            return null;
        }

        //---------------------------------------------------------------------

        public int ImportTanList(string sFilename)
        {
            // First looks for pairs of sequence number and TAN; if that adds nothing, it scans
            // again for bare TANs without numbers.
            int nTanCount = ImportTanList(sFilename, DEFAULTSEQNOLENGTH, 
                                           DEFAULTTANLENGTH, DEFAULTTHRESHOLD);
            // If this fails, try again with SeqNo's disabled
            if (nTanCount == 0)
            {
                nTanCount = ImportTanList(sFilename, 0, DEFAULTTANLENGTH, DEFAULTTHRESHOLD);
            }

            return nTanCount;
        }

        public int ImportTanList(string sFilename, int nSeqNoLength, int nTanLength, int nThreshold)
        {
            List<TanInfo> tanlistimport = new List<TanInfo>(100);
            string s = null;
            // The file is read as ASCII in one piece, and the pattern is then run over the whole
            // text.
            using (StreamReader sr = new StreamReader(sFilename, Encoding.ASCII))
            {
                s = sr.ReadToEnd();
            }
            s = ' ' + s + ' ';
            // Example with the defaults 3 and 6: the pattern is
            // \b(?<seqno>\d{1,3})\W+(?<tan>\d{6})\b, so '12: 345678' yields number 12 and TAN
            // 345678.
            string regExpr = _BuildRegex(nSeqNoLength, nTanLength);
            Regex regObj = new Regex(regExpr);
            foreach (Match matchObj in regObj.Matches(s))
            {
                int nSeqNo = -1;
                string sTan = null;
                Group groupObj;

                groupObj = matchObj.Groups["tan"];
                if (groupObj == null)
                {
                    throw new InvalidOperationException("ImportTanList: Invalid Regex!");
                }
                sTan = groupObj.Value;

                // A TAN that is already in the list is skipped, and so is a pair whose number is
                // already taken in the list.
                if (FindTan(sTan) < 0)
                {
                    groupObj = matchObj.Groups["seqno"];
                    // With sequence numbers disabled, or when the group did not match, the entry
                    // keeps -1 and Add numbers it.
                    if (groupObj != null && groupObj.Success)
                    {
                        nSeqNo = int.Parse(groupObj.Value);
                        if (FindTan(nSeqNo) >= 0)
                        {
                            continue;
                        }
                    }
                    TanInfo info = new TanInfo(this.Model);
                    info.SeqNo = nSeqNo;
                    info.Tan = sTan;
                    tanlistimport.Add(info);
                }
            }

            // If fewer than nThreshold new TANs are found, the whole import is discarded and 0 is
            // returned, which also triggers the retry in the one-argument overload.
            if (tanlistimport.Count >= nThreshold)
            {
                // All the additions form one update on the collection.
                m_vTanInfos.BeginUpdate();
                for (int i = 0; i < tanlistimport.Count; i++)
                {
                    m_vTanInfos.Add(tanlistimport[i]);
                }
                m_vTanInfos.EndUpdate();

                return tanlistimport.Count;
            }

            return 0;
        }

        //---------------------------------------------------------------------

        public override string Caption { get { return this.Number; } }

        public override int CompareTo(object aObject)
        {
            TanList list = (TanList)aObject;

            // Orders lists by number using the culture-aware string comparison, then by OID.
            int nResult = Number.CompareTo(list.Number);

            if (nResult == 0)
            {
                nResult = OID.CompareTo(list.OID);
            }

            return nResult;
        }

        private static string _BuildRegex(int nSeqNoLen, int nTanLen)
        {
            StringBuilder sbRegEx = new StringBuilder(80);

            // match word boundary at start
            sbRegEx.Append(@"\b");

            // find sequence number, if supported
            if (nSeqNoLen > 0)
            {
                // The number has from one up to nSeqNoLen digits and must be separated from the
                // TAN by at least one non-word character.
                sbRegEx.Append(@"(?<seqno>\d{1,");
                sbRegEx.Append(nSeqNoLen);
                sbRegEx.Append(@"})\W+"); // separator
            }

            // find tan
            sbRegEx.Append(@"(?<tan>\d{");
            // The TAN must have exactly nTanLen digits, and the closing word boundary keeps longer
            // digit runs from matching.
            sbRegEx.Append(nTanLen);
            sbRegEx.Append(@"})");

            // match end of word
            sbRegEx.Append(@"\b");

            return sbRegEx.ToString();
        }

    }
}
