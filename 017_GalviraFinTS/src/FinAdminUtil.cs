/*
 * Narrows the set of RDH and RAH security profiles usable with a security medium. GetProfiles
 * starts from a requested bit set and intersects it with the bits of the profiles the medium
 * lists. It then applies limits from the length and certificate type of the medium's user
 * authentication key and from the medium's maximum key length. Finally it turns the remaining bits
 * into FinSecurityProfile objects in descending bit order.
 */
using System.Collections.Generic;
using System.Security.Cryptography;

using Galvira.Crypto;

namespace Galvira.FinTS
{
	/// <summary>
	/// Provides administration utility methods.
	/// </summary>

	public static class FinAdminUtil
	{
        /// <summary>
        /// Default filter string for the open dialog for opening key files.
        /// </summary>
        public const string KEYFILE_OPENDIALOGFILTER = "Schlüsseldateien (*.rdh2;*.rdh;*.key;*.siz;*.fst)|*.rdh2;*.rdh;*.key;*.siz;*.fst";

        /// <summary>
        /// Default filter string for the safe dialog for opening key files.
        /// </summary>
        public const string KEYFILE_SAFEDIALOGFILTER = "Schlüsseldatei (*.rdh2)|*.rdh2";

        /// <summary>
        /// Default extension for key files.
        /// </summary>
        public const string KEYFILE_DEFAULTEXT = "rdh2";


		/// <summary>
		/// With a null medium the requested set passes through unchanged; the key is only checked
		/// when a contact is given and the medium is authenticated.
		/// </summary>
		public static FinSecurityProfile[] GetProfiles(IFinSecurityMedia aSecMedia, FinContact aContact = null, FinBanksRdhVersionSet nRdhSet = FinBanksRdhVersionSet.All)
		{
			if (aSecMedia != null)
			{
				// Only profiles the medium itself lists remain candidates.
				FinBanksRdhVersionSet nMediaRdhSet = _GetRdhBits(aSecMedia.SecurityProfiles);
				nRdhSet &= nMediaRdhSet;

				if (aContact != null && aSecMedia.State == FinSecurityMediaState.Authenticated)
				{
					FinSecureKey tKeyAuth = aSecMedia.ObtainKey(aContact, FinSecureKeyType.UserAuthenticationKey, 999, 999);
					if (tKeyAuth != null)
					{
						// Key length picks the allowed profiles: up to 96 keeps only RDH1, 128–191
						// keeps RDH2–5, 192–256 keeps RDH2–10 plus the RAH bits, and 257–512 keeps
						// RDH6–10 plus the RAH bits; lengths 97–127 and above 512 add no limit.
						int n = tKeyAuth.KeyLength;
						if (n <= 96)
						{
							nRdhSet &= FinBanksRdhVersionSet.RDH1;
						}
						else if (n >= 128 && n < 192)
						{
							nRdhSet &= FinBanksRdhVersionSet.RDH2 | FinBanksRdhVersionSet.RDH3 | FinBanksRdhVersionSet.RDH4 | FinBanksRdhVersionSet.RDH5;
						}
						else if (n >= 192 && n <= 256)
						{
							nRdhSet &= FinBanksRdhVersionSet.RDH2 | FinBanksRdhVersionSet.RDH3 | FinBanksRdhVersionSet.RDH4 | FinBanksRdhVersionSet.RDH5 |
								FinBanksRdhVersionSet.RDH6 | FinBanksRdhVersionSet.RDH7 | FinBanksRdhVersionSet.RDH8 | FinBanksRdhVersionSet.RDH9 | FinBanksRdhVersionSet.RDH10 |
								FinBanksRdhVersionSet.RAH7 | FinBanksRdhVersionSet.RAH9 | FinBanksRdhVersionSet.RAH10;
						}
						else if (n > 256 && n <= 512)
						{
							nRdhSet &= FinBanksRdhVersionSet.RDH6 | FinBanksRdhVersionSet.RDH7 | FinBanksRdhVersionSet.RDH8 | FinBanksRdhVersionSet.RDH9 | FinBanksRdhVersionSet.RDH10 |
								FinBanksRdhVersionSet.RAH7 | FinBanksRdhVersionSet.RAH9 | FinBanksRdhVersionSet.RAH10;
						}

						if (tKeyAuth.CertificateType == 0)
						{
							// "Self"
							nRdhSet &= ~(FinBanksRdhVersionSet.RDH3 | FinBanksRdhVersionSet.RDH4 | FinBanksRdhVersionSet.RDH6 | FinBanksRdhVersionSet.RDH7 | FinBanksRdhVersionSet.RAH7);
						}

						// Type 3 restricts the set to RDH6, RDH7 and RAH7 only if one of them is
						// still present, so this step never empties the set.
						if (tKeyAuth.CertificateType == 3)
						{
							// "DFÜ"
							if ((nRdhSet & (FinBanksRdhVersionSet.RDH6 | FinBanksRdhVersionSet.RDH7 | FinBanksRdhVersionSet.RAH7)) != 0)
							{
								nRdhSet &= (FinBanksRdhVersionSet.RDH6 | FinBanksRdhVersionSet.RDH7 | FinBanksRdhVersionSet.RAH7);
							}
						}
					}
				}

				// A medium below 128 allows only RDH1, and one below 192 allows only RDH1–5; 192
				// or more adds no limit here. Example: MaxKeyLength 160 with the set RDH2|RDH6
				// leaves RDH2.
				int iMaxKeyLength = aSecMedia.MaxKeyLength;
				if (iMaxKeyLength < 128)
				{
					nRdhSet &= FinBanksRdhVersionSet.RDH1;
				}
				else if (iMaxKeyLength < 192)
				{
					nRdhSet &= FinBanksRdhVersionSet.RDH1 | FinBanksRdhVersionSet.RDH2 | FinBanksRdhVersionSet.RDH3 | FinBanksRdhVersionSet.RDH4 | FinBanksRdhVersionSet.RDH5;
				}
			}

			return _GetProfiles(nRdhSet);
		}


        private static FinSecurityProfile[] _GetProfiles(FinBanksRdhVersionSet nRdhSet)
            {
			List <FinSecurityProfile> vRet = new List<FinSecurityProfile>(16);
            // Scans 16 bits from 0x8000 down to 1, so profiles appear highest bit first; set bits
            // without a matching case add nothing.
            for (int n = 0x8000; n != 0; n >>= 1)
            {
                if ((nRdhSet & (FinBanksRdhVersionSet) n) != 0)
                {
					switch ((FinBanksRdhVersionSet)n)
                    {
                        case FinBanksRdhVersionSet.RDH1:
							vRet.Add(new FinSecurityProfile("RDH", 1));
							break;
                    	case FinBanksRdhVersionSet.RDH2:
							vRet.Add(new FinSecurityProfile("RDH", 2));
							break;
                    	case FinBanksRdhVersionSet.RDH3:
							vRet.Add(new FinSecurityProfile("RDH", 3));
							break;
                    	case FinBanksRdhVersionSet.RDH4:
							vRet.Add(new FinSecurityProfile("RDH", 4));
							break;
                    	case FinBanksRdhVersionSet.RDH5:
							vRet.Add(new FinSecurityProfile("RDH", 5));
							break;
                    	case FinBanksRdhVersionSet.RDH6:
							vRet.Add(new FinSecurityProfile("RDH", 6));
							break;
                    	case FinBanksRdhVersionSet.RDH7:
							vRet.Add(new FinSecurityProfile("RDH", 7));
							break;
                    	case FinBanksRdhVersionSet.RDH8:
							vRet.Add(new FinSecurityProfile("RDH", 8));
							break;
                    	case FinBanksRdhVersionSet.RDH9:
							vRet.Add(new FinSecurityProfile("RDH", 9));
							break;
                    	case FinBanksRdhVersionSet.RDH10:
							vRet.Add(new FinSecurityProfile("RDH", 10));
							break;
                    	case FinBanksRdhVersionSet.RAH7:
							vRet.Add(new FinSecurityProfile("RAH", 7));
							break;
                    	case FinBanksRdhVersionSet.RAH9:
							vRet.Add(new FinSecurityProfile("RAH", 9));
							break;
                    	case FinBanksRdhVersionSet.RAH10:
							vRet.Add(new FinSecurityProfile("RAH", 10));
							break;
                    	}
                }
            }
            return vRet.ToArray();
        }


        private static FinBanksRdhVersionSet _GetRdhBits(FinSecurityProfile[] vProfiles)
            {
            // An empty profile list yields None, which then clears the whole set in GetProfiles
            // and leads to an empty result.
            FinBanksRdhVersionSet nRdhSet = FinBanksRdhVersionSet.None;
            foreach (FinSecurityProfile aProfile in vProfiles)
                {
				nRdhSet |= _GetRdhBit(aProfile);
                }
            return nRdhSet;
            }


		private static FinBanksRdhVersionSet _GetRdhBit(FinSecurityProfile aProfile)
				{
			// RDH version v maps to bit v-1, e.g. version 5 to 1 << 4 = 16; other codes, and RAH
			// versions other than 7, 9 and 10, give None.
			if (aProfile.SecurityProcCode == "RDH")
					{
				return (FinBanksRdhVersionSet) (1 << (aProfile.SecurityProcVersion - 1));
					}
			if (aProfile.SecurityProcCode == "RAH")
					{
				switch(aProfile.SecurityProcVersion)
						{
				case 7: return FinBanksRdhVersionSet.RAH7;
				case 9: return FinBanksRdhVersionSet.RAH9;
				case 10: return FinBanksRdhVersionSet.RAH10;
						}
					}
			return FinBanksRdhVersionSet.None;
				}
		}
}
