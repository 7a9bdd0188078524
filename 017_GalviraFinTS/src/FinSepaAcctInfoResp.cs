/*
 * Wraps one HISPA response segment and turns its repeated account-information groups into FinAcct
 * objects. The constructor accepts only HISPA segments of version 1 to 3. AllSepaAcctInfos and
 * FindSepaAcctInfo both walk the groups from FinSepaAcctInfoV1 up to the segment's MaxDEG and read
 * each one through _GetSepaAcctInfo, so an unreadable group is skipped instead of aborting the
 * walk.
 */
using System;
using System.Collections.Generic;
using Galvira.Swift;
using Galvira.Sepa;

namespace Galvira.FinTS
{
	/// <summary>
	/// German cash management SEPA account information HKSPA response
	/// </summary>
	public class FinSepaAcctInfoResp
	{
		#region Constructor / disposer

        public FinSepaAcctInfoResp(FinSegment aHISPA)
        {
			if (aHISPA == null)
				throw new ArgumentNullException();

			// A wrong segment type or a version outside 1..3 raises ArgumentException, so every
			// instance holds a HISPA segment of a known version.
			if (aHISPA.Type != FinSegName.HISPA || aHISPA.Version < 1 || aHISPA.Version > 3)
				throw new ArgumentException();

			m_aHISPA = aHISPA;
        }

		#endregion
		#region Properties

		public FinSegment HISPA
		{
			get { return m_aHISPA; }
		}
		#endregion
        #region Utility properties
        
        public FinAcct[] AllSepaAcctInfos
        {
            get
            {
                // account info repetitions start at DEG 2
                List<FinAcct> vs = new List<FinAcct>();
                int nAcctInfos = m_aHISPA.MaxDEG;
                // The bound is inclusive, so the group at MaxDEG is read too; groups that fail to
                // parse drop out rather than leaving null entries in the array.
                for (int nDEG = (int)FinSepaAcctInfoSegment.FinSepaAcctInfoV1; nDEG <= nAcctInfos; nDEG++)
                {
                    FinAcct aInfo = _GetSepaAcctInfo(nDEG);
                    if (aInfo != null)
                        vs.Add(aInfo);
                }
                return vs.ToArray();
            }
        }

        public FinAcct FindSepaAcctInfo(string sAcctNo, string sSubAcctCharacteristic,
            string sCountryCode, string sBankCode)
        {
            if (sAcctNo == null || sCountryCode == null)
                throw new ArgumentNullException();

            int nAcctInfos = m_aHISPA.MaxDEG;
            for (int nDEG = (int)FinSepaAcctInfoSegment.FinSepaAcctInfoV1; nDEG <= nAcctInfos; nDEG++)
            {
                FinAcct aAcct = _GetSepaAcctInfo(nDEG);
                // Account numbers go through FinUtil.CompareAcctNo, but sub-account, country and
                // bank code use plain string equality, so a null argument only matches a group
                // whose field is also null; the first matching group wins.
                if (aAcct != null && FinUtil.CompareAcctNo(sAcctNo, aAcct.AcctNo) == 0 &&
                    sSubAcctCharacteristic == aAcct.SubAcctCharacteristic && sCountryCode == aAcct.CountryCode &&
                    sBankCode == aAcct.BankCode)
                {
                    return aAcct;
                }
            }
            return null;
        }

        private FinAcct _GetSepaAcctInfo(int nDEG)
        {
            FinAcct aAcct = new FinAcct();
            // Any exception while reading the group's elements turns the whole result into null,
            // so a partly filled FinAcct is never returned.
            try
            {
                aAcct.SepaAcct = m_aHISPA.GetBoolElement(nDEG, (int)FinSepaAcctInfoSegment.SepaAccount);
                aAcct.IBAN = m_aHISPA.GetStringElement(nDEG, (int)FinSepaAcctInfoSegment.IBAN);
                aAcct.BIC = m_aHISPA.GetStringElement(nDEG, (int)FinSepaAcctInfoSegment.BIC);
                aAcct.AcctNo = m_aHISPA.GetStringElement(nDEG, (int)FinSepaAcctInfoSegment.AccountNumber);
                aAcct.SubAcctCharacteristic = m_aHISPA.GetStringElement(nDEG, (int)FinSepaAcctInfoSegment.SubAcctCharacteristic);
                aAcct.CountryCode = m_aHISPA.GetStringElement(nDEG, (int)FinSepaAcctInfoSegment.CountryCode);
                aAcct.BankCode = m_aHISPA.GetStringElement(nDEG, (int)FinSepaAcctInfoSegment.BankCode);
            }
            catch
            {
                // we intentionally return null so that callers can treat the object as missing
                aAcct = null;
            }
            return aAcct;
        }

		#endregion
		#region Data members
		
		// element data
		readonly private FinSegment m_aHISPA;				// cash management account information response (HKSPA)
		#endregion
	}
}
