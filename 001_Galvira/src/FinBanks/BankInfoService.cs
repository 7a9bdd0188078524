using System;
using System.Collections.Generic;
using Galvira.FinModel;
using Galvira.Sepa;
using Galvira.Util;

namespace Galvira.FinBanks {
	/// <summary>
	/// The bank directory of the app: the banks of the FinBanks file (Germany) as SEPA bank
	/// infos, with the FinTS server of a bank as attributes ("FinCommAddressHTTP",
	/// "FinCommAddressTCP", "FinUserLabel", "FinCustLabel", "FinAdvice").
	/// </summary>
	public class BankInfoService {
		public BankInfoService(FinBanksFile aBanksFile) {
			m_aBanksFile = aBanksFile;
		}

		/// <summary>
		/// The countries whose banks the directory holds.
		/// </summary>
		public static IEnumerable<string> AllCountryCodes {
			get { return new string[] { "DE" }; }
		}

		public SepaBankInfo FindBankInfo(string sCountryCode, string sBankCode) {
			if (sCountryCode != "DE" || !Model.IsValidGermanBankCode(sBankCode))
				return null;
			return ToSepaBankInfo(m_aBanksFile.FindBank(sBankCode));
		}

		public SepaBankInfo FindBankInfo(SepaIBAN aIBAN) {
			if (aIBAN == null || aIBAN.IsNull)
				return null;
			return FindBankInfo(aIBAN.CountryCode, aIBAN.BankCode);
		}

		public string FindBankName(string sCountryCode, string sBankCode) {
			SepaBankInfo aInfo = FindBankInfo(sCountryCode, sBankCode);
			return (aInfo != null) ? aInfo.BankName : null;
		}

		/// <summary>
		/// The banks of the countries whose name contains the text, or whose bank code or BIC
		/// begins with it, that fnFilter accepts; at most nMaxCount.
		/// </summary>
		public SepaBankInfo[] FindBankInfos(string sSearchText, string[] vCountryCodes, int nMaxCount, Func<SepaBankInfo, bool> fnFilter) {
			List<SepaBankInfo> vInfos = new List<SepaBankInfo>();
			if (sSearchText == null || Array.IndexOf(vCountryCodes, "DE") < 0)
				return vInfos.ToArray();
			string sText = sSearchText.Trim();
			foreach (FinBanksInfo aBank in m_aBanksFile.GetAllBanks()) {
				if ((aBank.BankName != null && aBank.BankName.IndexOf(sText, StringComparison.CurrentCultureIgnoreCase) >= 0) ||
					aBank.BankCode.StartsWith(sText, StringComparison.Ordinal) ||
					(aBank.BIC != null && aBank.BIC.StartsWith(sText, StringComparison.OrdinalIgnoreCase))) {
					SepaBankInfo aInfo = ToSepaBankInfo(aBank);
					if (fnFilter == null || fnFilter(aInfo)) {
						vInfos.Add(aInfo);
						if (vInfos.Count >= nMaxCount)
							break;
					}
				}
			}
			return vInfos.ToArray();
		}

		/// <summary>
		/// A bank of the FinBanks file (or of a FinBanks request) as SEPA bank info; null for null.
		/// </summary>
		public static SepaBankInfo ToSepaBankInfo(FinBanksInfo aBank) {
			if (aBank == null)
				return null;
			Dictionary<string, string> vAttributes = new Dictionary<string, string>();
			FinBanksServer aServer = aBank.Server;
			if (aServer != null) {
				_AddAttribute(vAttributes, "FinCommAddressHTTP", aServer.HttpCommAddress);
				_AddAttribute(vAttributes, "FinCommAddressTCP", aServer.TcpCommAddress);
				_AddAttribute(vAttributes, "FinUserLabel", aServer.UserLabel);
				_AddAttribute(vAttributes, "FinCustLabel", aServer.CustLabel);
				_AddAttribute(vAttributes, "FinAdvice", aServer.Advice);
			}
			return new SepaBankInfo("DE", aBank.BankCode, aBank.BIC, aBank.BankName, vAttributes);
		}

		private static void _AddAttribute(Dictionary<string, string> vAttributes, string sName, string sValue) {
			if (!String.IsNullOrEmpty(sValue))
				vAttributes[sName] = sValue;
		}

		private FinBanksFile m_aBanksFile;
	}


	/// <summary>
	/// The answer of a BankInfoRequest: the bank code asked for and the bank found (or null).
	/// </summary>
	public class BankInfoRequestEventArgs : EventArgs {
		internal BankInfoRequestEventArgs(FinBanksRequestEventArgs e) {
			BankCode = e.BankCode;
			BankInfo = BankInfoService.ToSepaBankInfo(e.BanksInfo);
			Cancelled = e.Cancelled;
			ErrorMessage = e.ErrorMessage;
		}

		public string BankCode { get; }
		public SepaBankInfo BankInfo { get; }
		public bool Cancelled { get; }
		public string ErrorMessage { get; }
	}


	/// <summary>
	/// Asks the bank data server for a bank, as FinBanksRequest does, and answers with SEPA bank
	/// info.
	/// </summary>
	public class BankInfoRequest : FinBanksRequest {
		public BankInfoRequest() {
			base.RequestCompleted += _RequestCompleted;
		}

		public new event EventHandler<BankInfoRequestEventArgs> RequestCompleted;

		/// <summary>
		/// The product that asks (the app's product ID).
		/// </summary>
		public string ProductID { get; private set; }

		public void BeginRequest(string sBankCode, string sProductID) {
			ProductID = sProductID;
			BeginRequest(sBankCode);
		}

		private void _RequestCompleted(object aSender, FinBanksRequestEventArgs e) {
			if (RequestCompleted != null)
				RequestCompleted(this, new BankInfoRequestEventArgs(e));
		}
	}


	/// <summary>
	/// The names and descriptions of the banking methods.
	/// </summary>
	public static class BankingMethodsConverter {
		public static string GetName(BankingMethods nMethod) {
			return Txt.Get("BankingMethods_" + nMethod);
		}

		/// <summary>
		/// What choosing the method for a new account means.
		/// </summary>
		public static string GetNewDescription(BankingMethods nMethod) {
			return Txt.Get("BankingMethods_New" + nMethod);
		}
	}
}
