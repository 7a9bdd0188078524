using System;
using System.Collections.Generic;
using Galvira.AppBase;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.ModelOEM

	/// <summary>
	/// The switches of the app's edition. This build is the standard edition: no OEM bank, no
	/// OEM options, every feature on. An edition made for a bank names its switches in the
	/// parameters of Manifest.xml: "OEM_Name", "OEM_Product", "OEM_BankCode" (several separated
	/// by ';') and "OEM_Options" (a ';'-separated list of the No* switches it turns on).
	/// </summary>
	public static class ModelOEM
	{
		#region Edition

		public static string OEMName			{ get { return _GetParameter("OEM_Name"); } }
		public static string OEMProduct			{ get { return _GetParameter("OEM_Product"); } }

		/// <summary>
		/// The bank codes the edition is made for; none in the standard edition.
		/// </summary>
		public static IEnumerable<string> OEMBankCodes
		{
			get {
				string s = _GetParameter("OEM_BankCode");
				return (s == null) ? new string[0] : s.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			}
		}

		public static string OEMBankCode
		{
			get {
				foreach (string s in OEMBankCodes)
					return s;
				return null;
			}
		}

		/// <summary>
		/// The bank code when the edition is made for exactly one bank.
		/// </summary>
		public static string OEMSingleBankCode
		{
			get {
				List<string> vsCodes = new List<string>(OEMBankCodes);
				return (vsCodes.Count == 1) ? vsCodes[0] : null;
			}
		}

		public static bool HasOEMBankCode(string sBankCode)
		{
			foreach (string s in OEMBankCodes)
				if (s == sBankCode)
					return true;
			return false;
		}

		public static bool HasOEMOption(string sOption)
		{
			string s = _GetParameter("OEM_Options");
			if (s == null || sOption == null)
				return false;
			foreach (string sPart in s.Split(';'))
				if (String.Compare(sPart.Trim(), sOption, true) == 0)
					return true;
			return false;
		}

		public static bool HasOEMEbicsOption(string sOption)
		{
			return HasOEMOption("Ebics" + sOption);
		}

		/// <summary>
		/// The bank object of an OEM edition; none here.
		/// </summary>
		public static object OEMProxy			{ get { return null; } }

		#endregion
		#region Switches

		public static bool NoOrders				{ get { return HasOEMOption("NoOrders"); } }
		public static bool NoCategories			{ get { return HasOEMOption("NoCategories"); } }
		public static bool NoGroups				{ get { return HasOEMOption("NoGroups"); } }
		public static bool NoPayees				{ get { return HasOEMOption("NoPayees"); } }
		public static bool NoPayers				{ get { return HasOEMOption("NoPayers"); } }
		public static bool NoAcctPaymts			{ get { return HasOEMOption("NoAcctPaymts"); } }
		public static bool NoAcctStos			{ get { return HasOEMOption("NoAcctStos"); } }
		public static bool NoAcctFiles			{ get { return HasOEMOption("NoAcctFiles"); } }
		public static bool NoAcctAlarms			{ get { return HasOEMOption("NoAcctAlarms"); } }
		public static bool NoAcctFlags			{ get { return HasOEMOption("NoAcctFlags"); } }
		public static bool NoAcctPayChecks		{ get { return HasOEMOption("NoAcctPayChecks"); } }
		public static bool NoDirDeb				{ get { return HasOEMOption("NoDirDeb"); } }
		public static bool NoEBICS				{ get { return HasOEMOption("NoEBICS"); } }
		public static bool NoFinTS				{ get { return HasOEMOption("NoFinTS"); } }
		public static bool NoRDH				{ get { return HasOEMOption("NoRDH"); } }
		public static bool NoAvatar				{ get { return HasOEMOption("NoAvatar"); } }
		public static bool NoBatch				{ get { return HasOEMOption("NoBatch"); } }
		public static bool NoInvoices			{ get { return HasOEMOption("NoInvoices"); } }
		public static bool NoMandates			{ get { return HasOEMOption("NoMandates"); } }
		public static bool NoReplenish			{ get { return HasOEMOption("NoReplenish"); } }
		public static bool NoCmd				{ get { return HasOEMOption("NoCmd"); } }
		public static bool NoFinBanksQuery		{ get { return HasOEMOption("NoFinBanksQuery"); } }
		public static bool NoOffline			{ get { return HasOEMOption("NoOffline"); } }
		public static bool NoAI					{ get { return HasOEMOption("NoAI"); } }
		public static bool PayCheck				{ get { return HasOEMOption("PayCheck"); } }
		public static bool Shiny				{ get { return HasOEMOption("Shiny"); } }
		public static bool Business				{ get { return HasOEMOption("Business"); } }

		/// <summary>
		/// The account types a new account may have.
		/// </summary>
		public static AcctTypes NewAcctAcctTypes
		{
			get { return NoOffline ? AcctTypes.OnlineBanking : AcctTypes.All; }
		}

		/// <summary>
		/// The banking methods a new account may use.
		/// </summary>
		public static BankingMethods NewAcctBankingMethods
		{
			get {
				return BankingMethods.Local | BankingMethods.Scraper | BankingMethods.PayPalAPI | BankingMethods.RDHDigiKeys |
					BankingMethods.FinKeyDB | BankingMethods.FinKeyFile | BankingMethods.FinSmartCard |
					BankingMethods.EBICSKeyDB | BankingMethods.EBICSKeyFile | BankingMethods.EBICSSmartCard |
					BankingMethods.FinTSV3 | BankingMethods.EbicsV3 | BankingMethods.OutOfBand | BankingMethods.Manual |
					BankingMethods.Print | BankingMethods.Disabled;
			}
		}

		public static OnlineSendReceiveFlags SupportedSendReceiveFlags
		{
			get { return OnlineSendReceiveFlags.All; }
		}

		/// <summary>
		/// Whether the edition offers orders of this type.
		/// </summary>
		public static bool SupportsOrder(OutboxOrderType nOrderType)
		{
			if (NoOrders)
				return false;
			if (NoDirDeb && OutboxOrder.GetOrderPaymtClass(nOrderType) == PaymtClass.SEPA &&
				(nOrderType == OutboxOrderType.SepaSingDirDeb || nOrderType == OutboxOrderType.SepaMultDirDeb))
				return false;
			return true;
		}

		/// <summary>
		/// The transfer tools the edition offers, in the menus' order: those the parameter
		/// "OEM_RemittTools" names (separated by ';'), else all.
		/// </summary>
		public static RemittTool[] RemittTools
		{
			get {
				List<RemittTool> vTools = new List<RemittTool>();
				string s = _GetParameter("OEM_RemittTools");
				if (String.IsNullOrEmpty(s)) {
					foreach (RemittTool nTool in Enum.GetValues(typeof(RemittTool)))
						if (nTool != RemittTool.None)
							vTools.Add(nTool);
				}
				else {
					foreach (string sTool in s.Split(';')) {
						RemittTool nTool;
						if (Enum.TryParse(sTool.Trim(), out nTool) && nTool != RemittTool.None)
							vTools.Add(nTool);
					}
				}
				return vTools.ToArray();
			}
		}

		public static string DefaultToolbarHiddenTools	{ get { return _GetParameter("OEM_ToolbarHiddenTools") ?? String.Empty; } }
		public static string DefaultToolbarHiddenViews	{ get { return _GetParameter("OEM_ToolbarHiddenViews") ?? String.Empty; } }

		#endregion

		private static string _GetParameter(string sName)
		{
			App aApp = App.Singleton;
			if (aApp == null || aApp.Manifest == null)
				return null;
			string sValue;
			if (!aApp.Manifest.AppParameters.TryGetValue(sName, out sValue) || String.IsNullOrEmpty(sValue))
				return null;
			return sValue;
		}
	}
}
