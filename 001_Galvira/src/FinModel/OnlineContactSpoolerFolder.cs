using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Galvira.Sepa;
using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.OnlineContactSpoolerFolder

	/// <summary>
	/// A contact whose EBICS traffic an EBICS spooler of its own does, through the folder of the
	/// partner in the spooler's folder (SpoolerFolderPath/HostID/PartnerID): orders are put there
	/// as pain documents named after their EBICS order type, and the statements the spooler
	/// fetched are read from there (MT940 files "STA*", camt.053 files "C53*").
	/// </summary>
	public class OnlineContactSpoolerFolder : OnlineContact
	{
		public OnlineContactSpoolerFolder(Model aModel) : this(aModel, new OnlineContactData(aModel))
		{
			m_aContactData.Protocol = OnlineContactProtocol.SpoolerFolder;
		}

		internal OnlineContactSpoolerFolder(Model aModel, OnlineContactData aContactData) : base(aModel)
		{
			m_aContactData = aContactData;
		}

		public new void Save()
		{
			if (String.IsNullOrEmpty(m_aContactData.Filename))
				m_aContactData.SaveAs(OnlineContactEbics.CONTACTSFOLDERNAME + Path.DirectorySeparatorChar + Util.GenerateGuid().ToString());
			else
				m_aContactData.Save();
		}

		#region Identity and settings

		public override string ContactName		{ get { return m_aContactData.ContactName; } set { m_aContactData.ContactName = value; } }
		public override string BankCode			{ get { return m_aContactData.BankCode; } set { m_aContactData.BankCode = value; } }
		public override string UserID			{ get { return m_aContactData.UserID; } set { m_aContactData.UserID = value; } }
		public override string CustomerID		{ get { return m_aContactData.CustomerID; } set { m_aContactData.CustomerID = value; } }
		public override string Internet			{ get { return m_aContactData.Internet; } set { m_aContactData.Internet = value; } }
		public override int Version				{ get { return m_aContactData.Version; } set { m_aContactData.Version = value; } }
		public override string TanProcedure		{ get { return null; } set { } }
		public override string SecurityMediaID	{ get { return null; } set { } }
		protected override string Pin			{ get { return null; } set { } }
		protected override OnlineContactPinState PinState	{ get { return OnlineContactPinState.Null; } set { } }
		public override OnlineContactProtocol Protocol		{ get { return OnlineContactProtocol.SpoolerFolder; } }
		public override OnlineContact ParentContact			{ get { return null; } }
		public override OnlineContactSecurityMediaType SecurityMediaType	{ get { return OnlineContactSecurityMediaType.None; } }

		public string HostID
		{
			get { return m_aContactData.GetAttribute("HostID"); }
			set { m_aContactData.SetAttribute("HostID", value); }
		}

		public string SpoolerFolderPath
		{
			get { return m_aContactData.GetAttribute("SpoolerFolderPath"); }
			set { m_aContactData.SetAttribute("SpoolerFolderPath", value); }
		}

		/// <summary>
		/// Whether the spooler is to run after orders were put into its folder; the spooler is a
		/// program of its own, started by the user's system.
		/// </summary>
		public bool ExecuteSpooler
		{
			get { return m_aContactData.GetAttribute("ExecuteSpooler") == "1"; }
			set { m_aContactData.SetAttribute("ExecuteSpooler", value ? "1" : "0"); }
		}

		/// <summary>
		/// The folder of the partner, where orders and statements are.
		/// </summary>
		public string OrderFolderPath
		{
			get { return Path.Combine(SpoolerFolderPath ?? "", HostID ?? "", CustomerID ?? ""); }
		}

		#endregion
		#region Operations

		public override bool SupportsStatement(Acct aAcct)
		{
			return aAcct != null && aAcct.ContactName == ContactName;
		}

		public override bool SupportsOrder(Acct aAcct, OutboxOrderType nOrderType)
		{
			return SupportsStatement(aAcct) && _GetOrderType(nOrderType) != null;
		}

		/// <summary>
		/// A contact whose folder is there is added to the wallet.
		/// </summary>
		protected override bool OnSynchronise(IList<Acct> vAcctList, IList<string> vTanMediaList)
		{
			if (!OnConnect(vAcctList))
				return false;
			if (Model.Contacts.FindContact(ContactName) == null)
				Model.Contacts.AddContact(this);
			Save();
			return true;
		}

		protected override bool OnConnect(IList<Acct> vAcctList)
		{
			if (Directory.Exists(OrderFolderPath))
				return true;
			Docket.Append(OnlineDocketIcon.Error, Txt.Format("OnlineContactSpoolerFolder_NoFolder", OrderFolderPath));
			return false;
		}

		protected override void OnDisconnect(bool fAbort)
		{
		}

		protected override void OnSave()
		{
			Save();
		}

		protected override void OnDelete()
		{
			m_aContactData.Delete();
		}

		protected override OnlineContactResult OnDownloadEntries(Acct aAcct, SwiftDate tFromDate, IList vBookedEntries, IList vInterimEntries, out SwiftBalance aBookedBalance)
		{
			aBookedBalance = null;
			foreach (string sFile in Directory.GetFiles(OrderFolderPath, "STA*")) {
				using (FileStream aFile = File.OpenRead(sFile)) {
					SwiftStatementReader aReader = new SwiftStatementReader(new SwiftReader(aFile), 940);
					for (SwiftStatement aStmt = SwiftStatement.ReadMT940(aReader, false); aStmt != null; aStmt = SwiftStatement.ReadMT940(aReader, false)) {
						SwiftBalance aClosing = aStmt.ClosingBalance;
						if (aAcct.MatchSwiftField25(aStmt.AccountIdentification, aClosing != null ? aClosing.Currency : null))
							aBookedBalance = Model.ConvertSwiftStmt(aAcct, aStmt, vBookedEntries) ?? aBookedBalance;
					}
				}
			}
			foreach (string sFile in Directory.GetFiles(OrderFolderPath, "C53*")) {
				SepaStatement aStmt = ((SepaBankToCustomerMessage)SepaDocument.NewDocument(sFile).Message).Statement;
				if (aStmt != null && aAcct.IBAN != null && aStmt.Account.IBAN == aAcct.IBAN)
					aBookedBalance = Model.ConvertCamtStmt(aAcct, aStmt, vBookedEntries) ?? aBookedBalance;
			}
			return OnlineContactResult.Success;
		}

		/// <summary>
		/// Puts the pain document of the order into the folder, for the spooler to send.
		/// </summary>
		protected override OnlineContactResult OnSendOrder(OnlineScript aScript, Acct aAcct, OutboxOrder aOrder)
		{
			string sOrderType = _GetOrderType(aOrder.OrderType);
			if (sOrderType == null) {
				Docket.Append(OnlineDocketIcon.Fatal, Txt.Get("OnlineContactEbics_OrderNotSupported"));
				return OnlineContactResult.Error;
			}
			XmlNodeReader aOrderDataReader = new XmlNodeReader(aOrder.OrderData);
			aOrderDataReader.ReadStartElement(aOrder.OrderTag);
			SepaDocument aSepaDoc = SepaDocument.NewDocumentXml(aOrderDataReader);
			aOrderDataReader.Close();
			string sFile = Path.Combine(OrderFolderPath, sOrderType + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + "_" + aOrder.OID + ".xml");
			using (FileStream aFile = File.Create(sFile))
				aSepaDoc.WriteDocument(aFile);
			Docket.Append(OnlineDocketIcon.Success, Txt.Format("OnlineContactSpoolerFolder_OrderPut", Path.GetFileName(sFile)));
			aScript.LockModel();
			aOrder.SetState(OutboxOrderState.Succeeded);
			aScript.UnlockModel();
			return OnlineContactResult.Success;
		}

		private static string _GetOrderType(OutboxOrderType nOrderType)
		{
			switch (nOrderType) {
				case OutboxOrderType.SepaSingRemitt:
				case OutboxOrderType.SepaMultRemitt:
				case OutboxOrderType.SepaReclassification:
					return "CCT";
				case OutboxOrderType.SepaSingDirDeb:
				case OutboxOrderType.SepaMultDirDeb:
					return "CDD";
			}
			return null;
		}

		#endregion

		private OnlineContactData m_aContactData;
	}
}
