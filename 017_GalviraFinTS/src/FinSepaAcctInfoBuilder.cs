using System;
using System.Collections.Generic;
using Galvira.Sepa;

namespace Galvira.FinTS
{
	/// <summary>
	/// German cash management SEPA account information HKSPA
	/// </summary>
	public class FinSepaAcctInfoBuilder : FinOrderBuilder
	{
        private FinContact m_aContact;

        internal FinSepaAcctInfoBuilder(FinContact aContact)
            : base(aContact, FinAcctTypeClass.Giro)
        {
            m_aContact = aContact;

            // Segment versions are listed newest first; Init receives versions 3, 2 and 1 of HKSPA
            // with HISPAS as the parameter segment, and each is given the value 300.
            FinOrderSegmentInfo[] vaInfos = new FinOrderSegmentInfo[] {
				new FinOrderSegmentInfo("HKSPA", "HISPAS", 3, 300),
				new FinOrderSegmentInfo("HKSPA", "HISPAS", 2, 300),
				new FinOrderSegmentInfo("HKSPA", "HISPAS", 1, 300) };

            // m_aContact is set before Init, so the contact is already stored when the segment
            // versions are registered.
            Init(vaInfos);
        }

        public bool SingleAcctInfoAllowed
        {
            get { return GetBoolParameter(1); }
        }

        public bool DomesticAcctAllowed
        {
            get { return GetBoolParameter(2); }
        }

        public bool StructRemittInfoAllowed
        {
            get { return GetBoolParameter(3); }
        }

        /// <summary>
        /// Version 1 has no maximum-entries parameter, so this reports false there no matter what
        /// parameter 4 would return.
        /// </summary>
        public bool MaxEntriesAllowed
        {
            get { return (SegmentVersion >= 2 && GetBoolParameter(4)); }
        }

        public int NumResrvdPurposeChars
        {
            // Reserved purpose characters only exist from version 3 on; older versions report
            // zero.
            get { return (SegmentVersion >= 3) ? GetIntegerParameter(5) : 0; }
        }

        public string[] SupportedSepaFormats
        {
            get
            {
                // The format list starts at a different parameter index for each segment version,
                // and versions other than 1 to 3 throw NotSupportedException.
                int nBeginSepaFormat = _GetSepaFormatBaseIndex();
                // The scan covers at most 99 parameters, because GetSepaFormats excludes the end
                // index.
                int nEndSepaFormat = nBeginSepaFormat + 99;
                return GetSepaFormats(this, nBeginSepaFormat, nEndSepaFormat);
            }
        }

        public string[] SupportedPainFormats
        {
            get { return GetPainFormats(SupportedSepaFormats); }
        }
		#region New order method

        /// <summary>
        /// Marks the order as executable and returns a FinSepaAcctInfo order object.
        /// After the FinSepaAcctInfo order has been executed, the caller should dispose of the
        /// FinSepaAcctInfoBuilder for better performance as the BPDs are no longer needed. A new
        /// FinSepaAcctInfoBuilder should be created when new parameters are to be used.
        /// </summary>
        /// <param name="aOrderAcct">a valid FinAcct object that identifies the order account and a corresponding
        /// account for this service in the UPD; this parameter can be NULL in which case certain additional account
        /// information of all accounts can be retrieved using FinSepaAcctInfoResp.AllSepaAcctInfos after execution;
        /// if the order account parameter is null then bank usually imposes certain restrictions (only domestic
        /// accounts are supported, only structured remittance information is supported, scroll request is not
        /// supported).</param>
        /// <param name="nMaxNoEntries">specifies the maximum number of entries the client can accept for the result information (
        /// set to zero to specify that the client does not want to submit the maximum entries); only submitted
        /// from segment version 2 on.</param>
        /// <param name="sScrollRef">a scroll reference from a previous call, or null; only submitted
        /// from segment version 2 on.</param>
        /// <returns></returns>
        public FinSepaAcctInfo Build(FinAcct aOrderAcct, int nMaxNoEntries, string sScrollRef)
        {
            // BuildOrderSegment is given the order account here, which may be null, as the
            // documentation above describes.
            FinSegment aSegment = BuildOrderSegment(aOrderAcct);

            // The maximum-entries and scroll-reference elements are only written from version 2
            // on; on version 1 both arguments are silently dropped.
            if (aSegment.Version > 1)
            {
                if (nMaxNoEntries > 0)
                    aSegment.SetIntegerElement((int)FinSepaAcctInfoSegment.MaximumNumberOfEntries, 1, nMaxNoEntries);

                if (sScrollRef != null)
                    aSegment.SetStringElement((int)FinSepaAcctInfoSegment.SupportBreakPoint, 1, sScrollRef);
            }

            return new FinSepaAcctInfo(m_aContact, aSegment, aOrderAcct);
        }
		#endregion
		#region Static methods

        /// <summary>
        /// Reads consecutive string parameters from the begin index up to, but not including, the
        /// end index. It stops at the first parameter that is null after trimming, so a gap ends
        /// the list.
        /// </summary>
        internal static string[] GetSepaFormats(FinOrderBuilder aBuilder, int nBeginSepaFormatParameter,
            int nEndSepaFormatParameter)
        {
            List<string> vsFormats = new List<string>();
            for (int i = nBeginSepaFormatParameter; i < nEndSepaFormatParameter; i++)
            {
                string sFormat = FinUtil.Trim(aBuilder.GetStringParameter(i));
                if (sFormat == null)
                    break;
                vsFormats.Add(sFormat);
            }
            return vsFormats.ToArray();
        }

        /// <summary>
        /// Reduces full SEPA format strings to their distinct pain identifiers, for example
        /// "pain.001.003.03". Formats without such an identifier are skipped, and a null input
        /// gives an empty array.
        /// </summary>
        internal static string[] GetPainFormats(string[] vsSepaFormats)
        {
            List<string> vs = new List<string>();

            if (vsSepaFormats != null)
            {
                for (int i = 0; i < vsSepaFormats.Length; i++)
                {
                    string sPain = _ExtractPainIdentifier(vsSepaFormats[i]);
                    if (sPain != null && !vs.Contains(sPain))
                        vs.Add(sPain);
                }

                // sort them in an ordering that prefers the newest standard:
                vs.Sort(new FinSepaZkaPainComparer());
            }

            return vs.ToArray();
        }

        /// <summary>
        /// Keeps only the formats for the given message type whose pain identifier is a well-known
        /// one for that type. It returns null, not an empty array, when the type has no well-known
        /// infos, and a null format array throws NullReferenceException.
        /// </summary>
        internal static string[] FilterSepaFormats(string[] vsSepaFormats, SepaMessageType nMsgType)
        {
            SepaMessageInfo[] vaMsgInfos = SepaMessageInfo.GetAllWellKnownMessageInfos(nMsgType);
            if (vaMsgInfos == null || vaMsgInfos.Length == 0)
                return null;

            List<string> vs = new List<string>();

            // For example, type 1 gives "pain.001."; the D3 format pads the number to three
            // digits.
            string sMsgTypeIdent = string.Format("pain.{0:D3}.", (int)nMsgType); // for example, "pain.001."

            for (int i = 0; i < vsSepaFormats.Length; i++)
            {
                string sSepaFormat = vsSepaFormats[i];
                // The cheap substring test comes first, so the regex only runs on formats of the
                // right message type.
                if (sSepaFormat.Contains(sMsgTypeIdent))
                {
                    string sPain = _ExtractPainIdentifier(sSepaFormat);

                    foreach (SepaMessageInfo aInfo in vaMsgInfos)
                    {
                        if (sPain == aInfo.PainIdentifier)
                        {
                            vs.Add(sSepaFormat);
                            break;
                        }
                    }
                }
            }

            return vs.ToArray();
        }

        /// <summary>
        /// Returns the first supported format that contains the same pain identifier as the given
        /// one, or null. An argument with no recognisable identifier throws, even when the format
        /// list is null.
        /// </summary>
        internal static string FindSepaFormat(string[] vsSepaFormats, string sSepaFormat)
        {
            if (sSepaFormat == null)
                throw new ArgumentNullException();

            if (sSepaFormat == "")
                throw new ArgumentException();

            if (vsSepaFormats == null)
                return null;

            string sPain = _ExtractPainIdentifier(sSepaFormat);
            if (sPain == null)
                throw new ArgumentException();

            for (int i = 0; i < vsSepaFormats.Length; i++)
            {
                string sFormat = vsSepaFormats[i];
                // This is an ordinal-culture IndexOf on the identifier only, so a format that
                // differs only in its schema namespace or suffix still matches.
                if (sFormat.IndexOf(sPain) >= 0)
                    return sFormat;
            }

            return null;
        }

        /// <summary>
        /// Sorts pain identifiers by their well-known message info value, with the higher enum
        /// values first.
        /// </summary>
        private class FinSepaZkaPainComparer : IComparer<string>
        {
            public int Compare(string x, string y)
            {
                SepaWellKnownMessageInfos xType = SepaMessageInfo.GetZkaWellKnownMessageInfo(x);
                SepaWellKnownMessageInfos yType = SepaMessageInfo.GetZkaWellKnownMessageInfo(y);

                // to create a descending sort, we intentionally reverse the order of the args here:
                return (int)yType - (int)xType;
            }
        }

        private static string _ExtractPainIdentifier(string sSepaFormat)
        {
            string sPain = null;
            // Matches the first "pain.NNN.NNN.NN" substring anywhere in the string, for example
            // "pain.008.003.02" inside a full schema URN.
            System.Text.RegularExpressions.Regex other = new System.Text.RegularExpressions.Regex(@"(pain\.\d{3}\.\d{3}\.\d{2})");
            System.Text.RegularExpressions.Match match = other.Match(sSepaFormat);
            if (match.Success) sPain = match.Groups[1].Value;
            return sPain;
        }

        private int _GetSepaFormatBaseIndex()
        {
            switch (SegmentVersion)
            {
                case 1: return (int)FinSepaAcctInfoSegment.SepaFormatsV1;
                case 2: return (int)FinSepaAcctInfoSegment.SepaFormatsV2;
                case 3: return (int)FinSepaAcctInfoSegment.SepaFormatsV3;
            }

            throw new NotSupportedException();
        }
        #endregion
    }
}
