using System;
using System.Collections.Generic;
using Galvira.Json;
using Galvira.SubFileSystem;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.ModelDisclosureType

	public enum ModelDisclosureType
	{
		Unknown = 0,
		Alarm = 1			// an alarm the user set on a payment
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.ModelDisclosureActions

	[Flags]
	public enum ModelDisclosureActions
	{
		None = 0x0000,
		MarkAsRead = 0x0001			// the notification offers to mark its object as read
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.OnlineReplenishNewDisclosure

	/// <summary>
	/// Receives what a replenish run has to tell the user.
	/// </summary>
	public delegate void OnlineReplenishNewDisclosure(ModelDisclosure aDisclosure);


	/////////////////////////////////////////////////////////////////////////
	// FinModel.ModelDisclosure

	/// <summary>
	/// What the app tells the user outside the wallet, as a notification: it names the model
	/// object (OID) and wallet (WalletOID) it comes from and carries its texts, so it can be
	/// stored as JSON and shown while the wallet is closed.
	/// </summary>
	public sealed class ModelDisclosure
	{
		public ModelDisclosure(int nOID, int nWalletOID, ModelDisclosureType nDisclosureType, ModelDisclosureActions nActions,
			DateTime tDateStamp, string sTitle, string sText, string sAcctName, string sValueString)
		{
			OID = nOID;
			WalletOID = nWalletOID;
			DisclosureType = nDisclosureType;
			Actions = nActions;
			DateStamp = tDateStamp;
			Title = sTitle;
			Text = sText;
			AcctName = sAcctName;
			ValueString = sValueString;
		}

		public int OID { get; private set; }
		public int WalletOID { get; private set; }
		public ModelDisclosureType DisclosureType { get; private set; }
		public ModelDisclosureActions Actions { get; private set; }
		public DateTime DateStamp { get; private set; }
		public string Title { get; private set; }
		public string Text { get; private set; }
		public string AcctName { get; private set; }

		/// <summary>
		/// The amount or figure shown after the title, formatted; null if there is none.
		/// </summary>
		public string ValueString { get; private set; }

		public bool HasValue
		{
			get { return !String.IsNullOrEmpty(ValueString); }
		}

		public JsonObject ToJson()
		{
			JsonObject aJson = new JsonObject();
			aJson["OID"] = OID;
			aJson["WalletOID"] = WalletOID;
			aJson["DisclosureType"] = (int)DisclosureType;
			aJson["Actions"] = (int)Actions;
			aJson["DateStamp"] = JsonDate.GetTime(DateStamp);
			aJson.SetIfNotEmpty("Title", Title);
			aJson.SetIfNotEmpty("Text", Text);
			aJson.SetIfNotEmpty("AcctName", AcctName);
			aJson.SetIfNotEmpty("ValueString", ValueString);
			return aJson;
		}

		/// <summary>
		/// Null if the JSON holds no disclosure.
		/// </summary>
		public static ModelDisclosure FromJson(JsonObject aJson)
		{
			if (aJson == null || aJson["OID"] == null)
				return null;
			return new ModelDisclosure(
				aJson.GetIfNotNaN("OID", 0),
				aJson.GetIfNotNaN("WalletOID", 0),
				aJson.GetIfNotNaN("DisclosureType", ModelDisclosureType.Unknown),
				aJson.GetIfNotNaN("Actions", ModelDisclosureActions.None),
				JsonDate.SetTime(aJson.GetIfNotNaN("DateStamp", 0.0)),
				aJson.GetIfNotEmpty("Title"),
				aJson.GetIfNotEmpty("Text"),
				aJson.GetIfNotEmpty("AcctName"),
				aJson.GetIfNotEmpty("ValueString"));
		}
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.ModelDisclosures

	/// <summary>
	/// The disclosures' side of the closed wallets: a notification marks its object as read on
	/// this device, and the wallet applies the mark when it is opened next.
	/// </summary>
	public static class ModelDisclosures
	{
		private const string SETTING_MARKEDASREAD = "ModelDisclosures_MarkedAsRead_";

		/// <summary>
		/// The number that names a wallet in its disclosures: the time stamp of its creation.
		/// </summary>
		public static int GetWalletOID(SubFile aWalletFile)
		{
			return aWalletFile.CreateTimeStamp;
		}

		public static void MarkAsRead(int nWalletOID, int nObjectOID)
		{
			string sName = SETTING_MARKEDASREAD + nWalletOID.ToString();
			string sOIDs = LocalSettings.GetValue(sName);
			LocalSettings.SetValue(sName, String.IsNullOrEmpty(sOIDs) ? nObjectOID.ToString() : sOIDs + "," + nObjectOID.ToString());
			LocalSettings.Flush();
		}

		/// <summary>
		/// Marks the statement entries read that were marked while the wallet was closed: all of
		/// an account named, or the entries named.
		/// </summary>
		internal static void ApplyMarksAsRead(Model aModel)
		{
			string sName = SETTING_MARKEDASREAD + GetWalletOID(aModel.WalletFile).ToString();
			string sOIDs = LocalSettings.GetValue(sName);
			if (String.IsNullOrEmpty(sOIDs))
				return;
			HashSet<int> vOIDs = new HashSet<int>();
			foreach (string sOID in sOIDs.Split(','))
				vOIDs.Add(Model.ParseInt(sOID));
			foreach (Acct aAcct in aModel.Accts) {
				AcctStmt aStmt = aAcct.Stmt;
				if (aStmt == null)
					continue;
				bool fAcct = vOIDs.Contains(aAcct.OID);
				aStmt.BeginUpdate();
				foreach (AcctStmtEntry aEntry in aStmt) {
					if (fAcct || vOIDs.Contains(aEntry.OID))
						aEntry.ReadStatus = true;
				}
				aStmt.EndUpdate();
			}
			LocalSettings.DeleteValue(sName);
			LocalSettings.Flush();
		}
	}
}
