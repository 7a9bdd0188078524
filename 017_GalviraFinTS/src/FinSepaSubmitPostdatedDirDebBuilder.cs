/*
 * Common base for postdated SEPA direct debit builders. Each subclass names its local instrument
 * and a lead-time base position. A nonzero base means lead times are plain integers: FNAL/RCUR
 * minimum at base, maximum at base+1; FRST/OOFF minimum at base+2, maximum at base+3. A zero base
 * means they come from semicolon-separated lists in parameter 1 for minimums and parameter 2 for
 * maximums. An entry is picked by matching instrument and sequence type.
 */
using System;
using Galvira.Swift;
using Galvira.Sepa;
using Galvira.Crypto;

namespace Galvira.FinTS
{
    public abstract class FinSepaSubmitPostdatedDirDebBuilder : FinSepaOrderBuilder
    {
        /// <summary>
        /// Powers of two so one parsed list entry can stand for several instruments or sequence
        /// types combined with |.
        /// </summary>
        [Flags]
        protected enum FinSepaLocalInstrumentCode
        {
            CORE = 1,
            COR1 = 2,
            B2B = 4
        }

        [Flags]
        protected enum FinSepaSequenceType
        {
            FNAL = 1,
            RCUR = 2,
            FRST = 4,
            OOFF = 8
        }

        protected FinSepaSubmitPostdatedDirDebBuilder(FinContact aContact, bool fIsMultipleOrderSegmentType) :
                    base(aContact, SepaMessageType.DirectDebit, fIsMultipleOrderSegmentType)
        {
        }
    
        protected abstract FinSepaLocalInstrumentCode LocalInstrumentCode { get; }
        protected abstract int LeadTimesBaseGD { get; }

        /// <summary>
        /// In the fixed layout FNAL and RCUR share a position, so both always report the same
        /// value; the same holds for FRST and OOFF.
        /// </summary>
        public virtual int MinLeadTimeFNAL {
            get {
                int nPos = LeadTimesBaseGD;
                if (nPos != 0)
                    return GetIntegerParameter(nPos);
                return _GetLeadTime(FinSepaSequenceType.FNAL, false);
            }
        }

        public virtual int MinLeadTimeRCUR {
            get {
                int nPos = LeadTimesBaseGD;
                if (nPos != 0)
                    return GetIntegerParameter(nPos);
                return _GetLeadTime(FinSepaSequenceType.RCUR, false);
            }
        }

        public virtual int MaxLeadTimeFNAL {
            get {
                int nPos = LeadTimesBaseGD;
                if (nPos != 0)
                    return GetIntegerParameter(nPos + 1);
                return _GetLeadTime(FinSepaSequenceType.FNAL, true);
            }
        }

        public virtual int MaxLeadTimeRCUR {
            get {
                int nPos = LeadTimesBaseGD;
                if (nPos != 0)
                    return GetIntegerParameter(nPos + 1);
                return _GetLeadTime(FinSepaSequenceType.RCUR, true);
           }
        }

        public virtual int MinLeadTimeFRST {
            get {
                int nPos = LeadTimesBaseGD;
                if (nPos != 0)
                    return GetIntegerParameter(nPos + 2);
                return _GetLeadTime(FinSepaSequenceType.FRST, false);
            }
        }

        public virtual int MinLeadTimeOOFF {
            get {
                int nPos = LeadTimesBaseGD;
                if (nPos != 0)
                    return GetIntegerParameter(nPos + 2);
                return _GetLeadTime(FinSepaSequenceType.OOFF, false);
            }
        }

        public virtual int MaxLeadTimeFRST {
            get {
                int nPos = LeadTimesBaseGD;
                if (nPos != 0)
                    return GetIntegerParameter(nPos + 3);
                return _GetLeadTime(FinSepaSequenceType.FRST, true);
            }
        }

        public virtual int MaxLeadTimeOOFF {
            get {
                int nPos = LeadTimesBaseGD;
                if (nPos != 0)
                    return GetIntegerParameter(nPos + 3);
                return _GetLeadTime(FinSepaSequenceType.OOFF, true);
            }
        }

        /// <summary>
        /// Returns 0 when the list is missing, empty, truncated or unparsable, or when no record
        /// matches. Records are read in order, and the first one whose instrument and sequence sets
        /// overlap the requested ones gives the lead time. A non-B2B record starts with a
        /// debit-type field; B2B builders read no such field and assume B2B. For minimums, one
        /// further field after the lead time is skipped.
        /// </summary>
        private int _GetLeadTime(FinSepaSequenceType nSequenceType, bool fMax)
        {
            String sLT = GetStringParameter((fMax) ? 2 : 1);
            if (String.IsNullOrEmpty(sLT))
                return 0;
            
            FinSepaLocalInstrumentCode nCode = this.LocalInstrumentCode;
            bool fB2BCode = nCode == FinSepaLocalInstrumentCode.B2B;

            String[] vValues = sLT.Split(';');
            // Example for a CORE builder asking the RCUR minimum of "1;2;3;9;0;1;5;9". The first
            // record's type is COR1, which does not overlap CORE, so i jumps to 4. There "0" gives
            // CORE and "1" gives FNAL|RCUR, both overlap, and "5" is returned.
            for (int i = 0; i < vValues.Length; ) {
                FinSepaLocalInstrumentCode nLocalInstrdCode = fB2BCode ? 
                                    FinSepaLocalInstrumentCode.B2B : _ConvertDebitType(vValues[i++]);
                // A record cut off before its sequence type or lead time ends the search with 0.
                if (i >= vValues.Length)
                    return 0;
                FinSepaSequenceType nSeqType = _ConvertSequenceType(vValues[i++]);
                if (i >= vValues.Length)
                    return 0;
                if ((nCode & nLocalInstrdCode) != 0 && (nSequenceType & nSeqType) != 0) {
                    int nLeadTime = 0;
                    if (!Int32.TryParse(vValues[i], out nLeadTime))
                        return 0;
                    return nLeadTime;
                }
                i++;
                if (!fMax) i++;
            }
            return 0;
        }

        /// <summary>
        /// "2" covers both CORE and COR1; any other text yields 0, which never overlaps the
        /// builder's code, so that record is skipped.
        /// </summary>
        private static FinSepaLocalInstrumentCode _ConvertDebitType(String sParam)
        {
            switch (sParam)
            {
                case "0": return FinSepaLocalInstrumentCode.CORE;
                case "1": return FinSepaLocalInstrumentCode.COR1;
                case "2": return FinSepaLocalInstrumentCode.CORE | FinSepaLocalInstrumentCode.COR1;
                default: return 0;
            }
        }

        /// <summary>
        /// "0" covers all four sequence types, "1" FNAL and RCUR, "2" FRST and OOFF; unknown text
        /// yields 0 and never matches.
        /// </summary>
        private static FinSepaSequenceType _ConvertSequenceType(String sParam)
        {
            switch (sParam)
            {
                case "0": return FinSepaSequenceType.FNAL | FinSepaSequenceType.RCUR | FinSepaSequenceType.FRST | FinSepaSequenceType.OOFF;
                case "1": return FinSepaSequenceType.FNAL | FinSepaSequenceType.RCUR;
                case "2": return FinSepaSequenceType.FRST | FinSepaSequenceType.OOFF;
                default: return 0;
            }
        }
    }
}
