/*
 * Looks up banks for a picker, either by a text query across countries or as a list of default
 * banks for the model's country, and keeps the last result set in one field. Search or
 * ProduceDefaultBanks replaces that array. Count, TruncatedResults and CreateItems then read it,
 * so CreateItems shows nothing until one of the two has run. The search mode decides which
 * countries are queried, which hits are kept and how each item's second line is built. CreateItems
 * turns the stored results into selector items, drops rows that would look identical and finds a
 * preselected bank.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Galvira.FinBanks;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Sepa;

namespace Galvira.BankingForms
{
	public class BankSearch
	{
		#region Constants

		/// <summary>
		/// Queries shorter than this are not sent to the bank service; see Search.
		/// </summary>
		public const int MINSEARCHTEXTLENGTH = 3;
		/// <summary>
		/// Cap handed to FindBankInfos; TruncatedResults compares the result count against it.
		/// </summary>
		public const int MAXRESULTS = 100;

		/// <summary>
		/// Bank codes offered when no query is entered and the country is DE, and also for any
		/// country without its own list.
		/// </summary>
		private static readonly string[] GERMANDEFAULT = new string[]
		{
			"50070010",		// Deutsche Bank
			"10010010",		// Postbank
			"50040000",		// Commerzbank
			"70020270",		// HypoVereinsbank
			"30060601",		// Comdirect
			"12030000",		// Deutsche Kreditbank
			"28020050",		// Bremer Landesbank
		};

		private static readonly string[] SWISSDEFAULT = new string[]
		{
			"315",			// PostFinance
			"4866",
			"80005",		// cashgate ag
			"700",			// Zurcher Kantonalbank
			"9000",			// Banque Nationale Suisse (BNS)
			"767",			// UBS
			"8401",			// Crédit Suisse
			"770",			// Banque Cantonal Vaudoise,
			"778",			// Banque Cantonal de Genève,
		};

		private static readonly string[] AUSTRIADEFAULT = new string[]
		{
		};

		#endregion

		#region Private Fields

		private BankInfoService			m_aInfoService;
		private BankSearchMode			m_nSearchMode;
		/// <summary>
		/// Result of the most recent Search or ProduceDefaultBanks; null before either has run and
		/// after a query that is too short.
		/// </summary>
		private SepaBankInfo[]			m_vBankInfos;

		#endregion

		#region BankSearch implementation

		public BankSearch(	BankInfoService aInfoService,
							BankSearchMode nSearchMode)
		{
			m_aInfoService = aInfoService;
			m_nSearchMode = nSearchMode;
		}

		public BankSearchMode SearchMode
		{
			get
			{
				return m_nSearchMode;
			}
		}

		public SepaBankInfo[] BankInfos
		{
			get
			{
				return m_vBankInfos;
			}
		}

		public int Count
		{
			get
			{
				if (m_vBankInfos == null)
				{
					return 0;
				}

				return m_vBankInfos.Length;
			}
		}

		/// <summary>
		/// True once the stored result count reaches MAXRESULTS, for example exactly 100 hits, so
		/// the caller can say that more matches may exist.
		/// </summary>
		public bool TruncatedResults
		{
			get
			{
				return (m_vBankInfos != null) && (m_vBankInfos.Length >= MAXRESULTS);
			}
		}

		/// <summary>
		/// Three outcomes: a query of at least three characters runs the service search; a null or
		/// empty query with fProduceDefaultBanks set loads the defaults; anything else, such as a
		/// one or two character query, sets the results to null.
		/// </summary>
		public void Search(string sSearchText, bool fProduceDefaultBanks)
		{
			if (sSearchText != null && sSearchText.Length >= MINSEARCHTEXTLENGTH)
			{
				string[]	vCountries = _GetCountryList();

				m_vBankInfos = m_aInfoService.FindBankInfos(sSearchText, vCountries,
						MAXRESULTS, _FilterResult);
			}
			else if (String.IsNullOrEmpty(sSearchText) && fProduceDefaultBanks)
			{
				ProduceDefaultBanks();
			}
			else
			{
				m_vBankInfos = null;
			}
		}

		/// <summary>
		/// OEM-defined bank codes are tried first, then those default codes for the country that
		/// are not OEM codes, so a code on both lists is looked up only once. Codes the service
		/// cannot resolve for the country are skipped, so the result may be empty but is never
		/// null.
		/// </summary>
		public void ProduceDefaultBanks()
		{
			List<SepaBankInfo>		vBankInfos = new List<SepaBankInfo>();

			string					sCountryCode = ModelRegionInfo.DefaultCountryCode;

			// Try all banks defined by model OEM.
			void __AddBankInfo(string sBankCode)
			{
				SepaBankInfo	aBankInfo = m_aInfoService.FindBankInfo(sCountryCode, sBankCode);

				if (aBankInfo != null)
				{
					vBankInfos.Add(aBankInfo);
				}
			}

			if (ModelOEM.OEMBankCodes != null)
			{
				foreach (string sBankCode in ModelOEM.OEMBankCodes)
				{
					__AddBankInfo(sBankCode);
				}
			}

			string[]				vDefaults = null;

			// DE, CH and AT have their own lists; every other country code falls back to the
			// German list.
			switch (sCountryCode)
			{
			case "DE":
				vDefaults = GERMANDEFAULT;
				break;

			case "CH":
				vDefaults = SWISSDEFAULT;
				break;

			case "AT":
				vDefaults = AUSTRIADEFAULT;
				break;

			default:
				vDefaults = GERMANDEFAULT;
				break;
			}

			if (vDefaults != null)
			{
				foreach (string sBankCode in vDefaults)
				{
					if (!ModelOEM.HasOEMBankCode(sBankCode))
					{
						__AddBankInfo(sBankCode);
					}
				}
			}

			m_vBankInfos = vBankInfos.ToArray();
		}

		/// <summary>
		/// iSelect receives the index, in the returned array, of the item matching aSelectBankInfo
		/// by BIC and bank code, or -1 when nothing matches or aSelectBankInfo is null. With no
		/// stored results an empty array is returned.
		/// </summary>
		public FormSelectorItem[] CreateItems(SepaBankInfo aSelectBankInfo,
													out int iSelect)
		{
			List<FormSelectorItem>	vItems = new List<FormSelectorItem>();

			iSelect = -1;

			if (m_vBankInfos != null)
			{
				foreach (SepaBankInfo aBankInfo in m_vBankInfos)
				{
					// The bank's IconName attribute picks the icon, with BankAcct used when the
					// attribute is absent.
					string				sIconName = "AcctIcon_" + (aBankInfo.GetAttribute("IconName") ?? "BankAcct");

					string				sSecondaryText = null;

					// The second line depends on the mode; BIC and BLZ show the same two values in
					// opposite order.
					switch (m_nSearchMode)
					{
					case BankSearchMode.BIC:
						sSecondaryText = aBankInfo.BIC.ToString() + " " + aBankInfo.BankCode;
						break;

					case BankSearchMode.EBICS:
						sSecondaryText = _GetSecondaryTextEBICS(aBankInfo);
						break;

					case BankSearchMode.FinTS:
						sSecondaryText = _GetSecondaryTextFinTS(aBankInfo);
						break;

					case BankSearchMode.BLZ:
						sSecondaryText = aBankInfo.BankCode + " " + aBankInfo.BIC.ToString();
						break;
					}

					FormSelectorItem	aItem = new FormSelectorItem(
							aBankInfo,
							aBankInfo.BankName,
							sSecondaryText,
							sIconName,
							null,
							FormSelectorItemFlags.AccessoryNone | FormSelectorItemFlags.AcceptImmediately);

					// Prevent duplicates.
					bool				fDuplicate = false;

					// Rows are compared by icon, name and second line, not by bank identity, so
					// two banks that would look the same in the list appear once, and the first
					// one is kept.
					foreach (FormSelectorItem	aExisting in vItems)
					{
						if (	aExisting.IconName == aItem.IconName &&
								aExisting.PrimaryText == aItem.PrimaryText &&
								aExisting.SecondaryText == aItem.SecondaryText)
						{
							fDuplicate = true;
							break;
						}
					}

					if (fDuplicate)
					{
						continue;
					}

					// Checked only after the duplicate test, so the index always points into
					// vItems; if several kept items match, the last one wins. For example, results
					// A, a copy of A, and B with B selected give items A, B and iSelect 1.
					if (	aSelectBankInfo != null &&
							aSelectBankInfo.BIC == aBankInfo.BIC &&
							aSelectBankInfo.BankCode == aBankInfo.BankCode)
					{
						iSelect = vItems.Count;
					}

					vItems.Add(aItem);
				}
			}

			return vItems.ToArray();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// BLZ and FinTS searches cover Germany only; other modes query the default country first,
		/// then every other country from AllCountryCodes in the order listed there.
		/// </summary>
		private string[]			_GetCountryList()
		{
			List<string>			vCountries = new List<string>();

			if (m_nSearchMode == BankSearchMode.BLZ || m_nSearchMode == BankSearchMode.FinTS)
			{
				vCountries.Add("DE");
			}
			else
			{
				string					sCountryCode = ModelRegionInfo.DefaultCountryCode;

				vCountries.Add(sCountryCode);

				foreach (string sOtherCountryCode in Galvira.FinBanks.BankInfoService.AllCountryCodes)
				{
					if (sOtherCountryCode != sCountryCode)
					{
						vCountries.Add(sOtherCountryCode);
					}
				}
			}

			return vCountries.ToArray();
		}

		/// <summary>
		/// Passed to FindBankInfos as a per-hit filter. In FinTS mode a bank is kept only if it has
		/// an HTTP or a TCP communication address; all other modes keep every hit.
		/// </summary>
		private bool				_FilterResult(SepaBankInfo aBankInfo)
		{
			bool					fAccept = true;

			switch (m_nSearchMode)
			{
			case BankSearchMode.FinTS:
				fAccept =	!String.IsNullOrEmpty(aBankInfo.GetAttribute("FinCommAddressHTTP")) ||
							!String.IsNullOrEmpty(aBankInfo.GetAttribute("FinCommAddressTCP"));
				break;
			}

			return fAccept;
		}

		/// <summary>
		/// Builds "BIC: x EBICS: y", or either part alone when the other is missing, or null when
		/// the bank has neither.
		/// </summary>
		private static string		_GetSecondaryTextEBICS(SepaBankInfo aBankInfo)
		{
			string					sText = null;

			if (!aBankInfo.BIC.IsNull)
			{
				sText = "BIC: " + aBankInfo.BIC.ToString();
			}

			string					sHostID = aBankInfo.GetAttribute("EbicsHostID");

			if (!String.IsNullOrEmpty(sHostID))
			{
				sHostID = "EBICS: " + sHostID;

				if (sText == null)
				{
					sText = sHostID;
				}
				else
				{
					sText = sText + " " + sHostID;
				}
			}

			return sText;
		}

		/// <summary>
		/// Starts from the bank code and appends the host in parentheses: the host part of the HTTP
		/// address when it parses as an absolute URI, otherwise the raw TCP address attribute. With
		/// neither, only the bank code is returned.
		/// </summary>
		private static string		_GetSecondaryTextFinTS(SepaBankInfo aBankInfo)
		{
			string					sText = aBankInfo.BankCode;

			string					sHost = null;

			string					sHTTPAddress = aBankInfo.GetAttribute("FinCommAddressHTTP");

			if (!String.IsNullOrEmpty(sHTTPAddress) && Uri.TryCreate(sHTTPAddress, UriKind.Absolute, out Uri aHTTPAddress))
			{
				sHost = aHTTPAddress.Host;
			}

			if (String.IsNullOrEmpty(sHost))
			{
				sHost = aBankInfo.GetAttribute("FinCommAddressTCP");
			}

			if (!String.IsNullOrEmpty(sHost))
			{
				sText += " (" + sHost + ")";
			}

			return sText;
		}

		#endregion
	}
}
