using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using Galvira.FinTS;
using Galvira.Sepa;

namespace Galvira.FinTS {
/// <summary>The FinUserParamData class wraps up the data from a
/// Financial Institution's user parameter data for a specific
/// user.</summary>
/// 
public sealed class FinUserParamData: IEnumerable {

	/// <summary>The FinUserParamData constructor creates an empty
	/// user parameter data structure.</summary>
	///
    public FinUserParamData() {}

	/// <summary>The FinUserParamData constructor assigns a HIUPA
	/// segment to the data.</summary>
	///
    public FinUserParamData(FinSegment aHIUPA) {
        // A null segment is accepted and leaves the structure without a HIUPA; any other segment
        // type is rejected.
        if (aHIUPA != null && aHIUPA.Type != "HIUPA") {
            throw new ArgumentException();
        }
        m_aHIUPA = aHIUPA;
    }

	/// <summary>Returns true if the user parameter data structure is empty.</summary>
	///
	public bool IsEmpty {
		get {
			// SEPA infos are not checked here, so an instance holding only HISPA segments still
			// counts as empty.
			return m_aHIUPA == null && m_vAcctInfos.Count == 0;
		}
	}

	/// <summary>Clears the user parameter data structure.</summary>
	///
	public void Clear() {
		m_aHIUPA = null;
		m_vAcctInfos.Clear();
		// All three parts are cleared together so that no SEPA info survives to augment accounts
		// added later.
		m_vSepaInfos.Clear();
	}

	/// <summary>Gets the HIUPA segment, or null.</summary>
	///
	public FinSegment HIUPA {
		get {
			return m_aHIUPA;
		}
	}

	/// <summary>Gets the user ID from the HIUPA segment.</summary>
	///
    public string UserID {
        get {
			if (m_aHIUPA != null) {
				// Returns null when there is no HIUPA, which is distinct from any value the
				// segment itself can hold.
				return m_aHIUPA.GetStringElement(2, 1);
			} else {
				return null;
			}
		}
	}

	/// <summary>Gets the HIUPA version number.</summary>
	///
	public int Version {
        get {
			if (m_aHIUPA != null) {
				// Zero marks a missing HIUPA, so callers can treat 0 as "no version known".
				return m_aHIUPA.GetIntegerElement(3, 1);
			} else {
				return 0;
			}
		}
	}

	/// <summary>Gets the user parameter data usage.</summary>
	///
	public int Usage {
        get {
            // Without a HIUPA the usage defaults to 1, not 0, unlike Version.
            int        nUsage = 1;
			if (m_aHIUPA != null) {
				nUsage = m_aHIUPA.GetIntegerElement(4, 1);
			}
			return nUsage;
		}
	}

	/// <summary>Gets the user name from the HIUPA segment, or null
	/// if the HIUPA segment does not exist or the server does not
	/// support this element. This element requires at least
	/// version 3.</summary>
	///
    public string UserName {
        get {
            // The segment's own version gates the element, since older HIUPA segments do not carry
            // element 5.
            if (m_aHIUPA != null && m_aHIUPA.Version >= 3) {
				return m_aHIUPA.GetStringElement(5, 1);
			} else {
				return null;
			}
		}
	}

	/// <summary>Gets the extension from the HIUPA segment, or null
	/// if the HIUPA segment does not exist or the server does not
	/// support this element. This element requires at least
	/// version 4.</summary>
	///
    public string Extension {
        get {
            // Element 6 only exists from segment version 4 on; older segments yield null rather
            // than a wrong element.
            if (m_aHIUPA != null && m_aHIUPA.Version >= 4) {
				return m_aHIUPA.GetStringElement(6, 1);
			} else {
				return null;
			}
		}
	}

	/// <summary>Finds a matching account in the user parameter data
	/// structure. The search is a simple wildcardless text
	/// comparison.</summary>
	///
    public FinAcctInfo FindAccount(string sAcctNo) {
        // Only the account number is compared, so the first account whose number matches wins
        // regardless of bank code, currency or type.
        if (sAcctNo == null) {
            throw new ArgumentNullException();
        }
        foreach (FinAcctInfo aAcctInfo in m_vAcctInfos) {
            if (aAcctInfo.AcctNo != null &&
                FinUtil.CompareAcctNo(sAcctNo, aAcctInfo.AcctNo) == 0) {
                return aAcctInfo;
            }
        }
        return null;
    }

    /// <summary>Finds the account with the given IBAN and, where both
    /// name one, the given currency.</summary>
    ///
    public FinAcctInfo FindAccount(SepaIBAN aIBAN, string sCurrency) {
        foreach (FinAcctInfo aAcctInfo in m_vAcctInfos) {
            if (aAcctInfo.IBAN == aIBAN.IBAN &&
                (sCurrency == null || aAcctInfo.AcctCcy == null || aAcctInfo.AcctCcy == sCurrency)) {
                return aAcctInfo;
            }
        }
        return null;
    }

    /// <summary>Finds a matching portfolio or giro account in the user parameter data
    /// structure. The search is a simple wildcardless text
    /// comparison.</summary>
    ///
    public FinAcctInfo FindAccount(string sBankCode, string sAcctNo, string sCurrency, bool fPortfolio) {
        FinAcctInfo aAcctInfo = null;
        // Portfolios are searched without a currency, because a currency given for a portfolio
        // would reject otherwise valid matches.
        if (fPortfolio) {
            aAcctInfo = FindAccount(sBankCode, sAcctNo, null, FinAcctTypeClass.Portfolio);
        }
        else {
            aAcctInfo = FindAccount(sBankCode, sAcctNo, sCurrency, FinAcctTypeClass.Giro);
        }
        return aAcctInfo;
    }

	/// <summary>Finds a matching account in the user parameter data
	/// structure. The search is a simple wildcardless text
	/// comparison.</summary>
	///
    public FinAcctInfo FindAccount(string sBankCode, string sAcctNo, string sCurrency,
        FinAcctTypeClass nAcctTypeClass) {
        return FindAccount(sBankCode, sAcctNo, sCurrency, null, nAcctTypeClass);
    }

    /// <summary>Finds a matching account in the user parameter data
    /// structure. The search is a simple wildcardless text
    /// comparison.</summary>
    ///
    public FinAcctInfo FindAccount(string sBankCode, string sAcctNo, string sCurrency,
        string sSubAcctCharacteristic, FinAcctTypeClass nAcctTypeClass)
    {
        // A null bank code, currency or sub-account characteristic acts as a wildcard, but the
        // account number is required.
        if (sAcctNo == null) {
            throw new ArgumentNullException();
        }
        FinAcctInfo aAcctInfo = null;
        foreach (FinAcctInfo aCandidate in m_vAcctInfos) {
            // Candidates without a bank code are skipped entirely, even when the caller passes no
            // bank code.
            if (aCandidate.AcctNo != null &&
                aCandidate.BankCode != null &&
                FinUtil.CompareAcctNo(sAcctNo, aCandidate.AcctNo) == 0)
            {
                if (sBankCode == null || aCandidate.BankCode == sBankCode) {
                    // A candidate with no sub-account characteristic matches any requested one, so
                    // it may be chosen over no match at all.
                    if (sSubAcctCharacteristic == null ||
                        aCandidate.SubAcctCharacteristic == null ||
                        aCandidate.SubAcctCharacteristic == sSubAcctCharacteristic)
                    {
                        switch (nAcctTypeClass) {
                            case FinAcctTypeClass.Portfolio:
                            case FinAcctTypeClass.FondsPortfolio:
                                // don't care about currency
                                break;
                            default:
                                // This continue skips to the next candidate, not out of the
                                // switch, so a currency mismatch discards the candidate.
                                if (sCurrency != null && aCandidate.AcctCcy != sCurrency) {
                                    continue;
                                }
                                break;
                        }
                        // match!
                        if (aAcctInfo == null) {
                            aAcctInfo = aCandidate;
                        }
                        // Account types are grouped in tens, so type 31 belongs to class 3. A
                        // later candidate of the right class replaces an earlier one; the last
                        // such candidate wins.
                        if ((int)nAcctTypeClass == aCandidate.AcctType / 10) {
                            aAcctInfo = aCandidate;
                        }
                    }
                }
            }
        }
        return aAcctInfo;
    }

    /// <summary>Returns the number of account info items.</summary>
    ///
    public int Count {
        get {
            return m_vAcctInfos.Count;
        }
    }

    /// <summary>Gets the account info item for the specified index.</summary>
    ///
    public FinAcctInfo this[int i] {
        get {
            // The check guards the list index explicitly so the caller sees the argument error
            // even for an empty list.
            if (i < 0 || i >= m_vAcctInfos.Count) {
                throw new ArgumentOutOfRangeException();
            }
            return m_vAcctInfos[i];
        }
    }

    /// <summary>Gets an enumerator for the account info items.</summary>
    ///
    public IEnumerator GetEnumerator() {
        // Enumerates the live list, so adding segments while enumerating throws from the list
        // enumerator.
        return m_vAcctInfos.GetEnumerator();
    }

    /// <summary>Gets the account infos in an IList.</summary>
    ///
    public IList AcctInfos {
        get {
            // The live list is returned, so callers that modify it bypass the SEPA augmentation
            // done in Add.
            return m_vAcctInfos;
        }
    }

    /// <summary>Gets the SEPA account infos in an IList.</summary>
    ///
    public IList SepaInfos {
        get {
            return m_vSepaInfos;
        }
    }

    /// <summary>Returns true if all savings and giro accounts are
    /// augmented with their SEPA tags, or if there are no savings or
    /// giro accounts.</summary>
    ///
    public bool HaveAllSepaInfos {
        get {
            bool          fAllSepa = true;
            foreach (FinAcctInfo aAcctInfo in m_vAcctInfos) {
                if (aAcctInfo.AcctTypeClass == FinAcctTypeClass.Giro || aAcctInfo.AcctTypeClass == FinAcctTypeClass.Savings) {
                    // Accounts without an attached FinAcct are ignored and cannot make the result
                    // false.
                    if (aAcctInfo.Acct != null && !aAcctInfo.Acct.SepaAugmented) {
                        fAllSepa = false;
                        break;
                    }
                }
            }
            return fAllSepa;
        }
    }

    /// <summary>The Write method writes the user parameter data to
    /// the passed-in stream. Useful for saving the user parameter
    /// data.</summary>
    ///
    public void Write(Stream aStream) {
        if (aStream == null) {
            throw new ArgumentNullException();
        }
        // HIUPA
        if (m_aHIUPA != null) {
            m_aHIUPA.Write(aStream);
        }
        // HIUPD
        foreach (FinAcctInfo aAcctInfo in m_vAcctInfos) {
            aAcctInfo.HIUPD.Write(aStream);
        }
        // HISPA
        foreach (FinSepaAcctInfoResp aSepaInfo in m_vSepaInfos) {
            aSepaInfo.HISPA.Write(aStream);
        }
    }

    /// <summary>The Read method reads and returns the user
    /// parameter data from the passed-in stream. Useful for
    /// restoring previously read user parameter data.</summary>
    ///
    public static FinUserParamData Read(Stream aStream) {
        if (aStream == null) {
            throw new ArgumentNullException();
        }
        // create new UPD data structure
        FinUserParamData aUserParamData = new FinUserParamData();
        for(;;) {
            // A null segment ends the stream. Any segment type other than HIUPA, HIUPD or HISPA
            // makes Add throw and aborts the whole read.
            FinSegment aSegment = FinSegment.Read(aStream, Int32.MaxValue, true);
            if (aSegment == null) {
                break;
            }
            // A second HIUPA in the stream silently replaces the first.
            aUserParamData.Add(aSegment);
        }
        return aUserParamData;
    }

	/// <summary>This Add method adds a HIUPD result, a
	/// server-provided HISPA result, or a server-provided HIUPA.</summary>
	///
    internal void Add(FinSegment aSegment) {
        string sType = aSegment.Type;
        switch (sType) {
            case "HIUPA":
                m_aHIUPA = aSegment;
                break;
            case "HIUPD":
                FinAcctInfo aAcctInfo = new FinAcctInfo(aSegment);
                m_vAcctInfos.Add(aAcctInfo);
                // Matches the new account against the SEPA infos already present; a HISPA arriving
                // later covers the accounts added before it.
                _AugmentSepaInfo(aAcctInfo);
                break;
            case "HISPA":
                FinSepaAcctInfoResp aSepaInfo = new FinSepaAcctInfoResp(aSegment);
                m_vSepaInfos.Add(aSepaInfo);
                // A new HISPA re-scans every account, so accounts already augmented are augmented
                // again.
                _AugmentSepaInfo();
                break;
            default:
                throw new ArgumentException();
        }
    }

    internal void SetSepaAcctInfos(FinSepaAcctInfoResp[] vSepaInfos) {
        m_vSepaInfos.Clear();
        // A null array makes AddRange throw after the old SEPA infos have already been cleared.
        m_vSepaInfos.AddRange(vSepaInfos);
        _AugmentSepaInfo();
    }

    private void _AugmentSepaInfo() {
        foreach (FinAcctInfo aAcctInfo in m_vAcctInfos) {
            _AugmentSepaInfo(aAcctInfo);
        }
    }

    private void _AugmentSepaInfo(FinAcctInfo aAcctInfo) {
        // Matching needs the account number and country code, so accounts missing either are left
        // unaugmented.
        if (aAcctInfo.Acct == null || aAcctInfo.AcctNo == null || aAcctInfo.CountryCode == null) {
            return;
        }
        foreach (FinSepaAcctInfoResp aSepaInfo in m_vSepaInfos) {
            FinAcct          aSepaAcctInfo = aSepaInfo.FindSepaAcctInfo(aAcctInfo.AcctNo, aAcctInfo.SubAcctCharacteristic, aAcctInfo.CountryCode, aAcctInfo.BankCode);
            if (aSepaAcctInfo != null) {
                aAcctInfo.Acct.AugmentSepaInfo(aSepaAcctInfo);
                // Only the first SEPA info that has a match is applied, so the order of the HISPA
                // segments decides which one wins.
                break;
            }
        }
    }

    private FinSegment      m_aHIUPA;
    private List<FinAcctInfo> m_vAcctInfos = new List<FinAcctInfo>();
    private List<FinSepaAcctInfoResp> m_vSepaInfos = new List<FinSepaAcctInfoResp>();

} // class FinUserParamData

} // namespace Galvira.FinTS
