using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Galvira.Sepa;
using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.PayeeTypes

	[Flags]
	public enum PayeeTypes
	{
		None = 0,
		Payee = 0x0001,				// receives transfers
		Payer = 0x0002,				// pays by direct debit (with mandate)
		Both = Payee | Payer,
		Internal = 0x0004,			// one of the wallet's own accounts
		External = 0x0008,
		Own = Internal,
		Payment = Payee,			// the payees view's names: payees, and advices, a kind this model has not
		Advice = None,
		Other = External,
		// The payee and payer screens' names of the two kinds.
		Party = Payee, Debtor = Payer,
		All = 0x00FF,
		// The lists' and export's names: own accounts, payers, payees, both.
		Account_Self = Internal,
		Creditor = Payer,
		DebtorAndCreditor = Both
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.Payee

	/// <summary>
	/// An entry of the address book: a payee or payer with account, bank, address, a default
	/// purpose, amount and category, and for payers the SEPA mandate. It serves as template of
	/// new payments.
	/// </summary>
	public class Payee : ModelObject, IPaymtTemplate, ICategorizableObject
	{
		private PayeeTypes m_nPayeeType;
		private string m_sName;
		private string m_sNameSupplemental;
		private string m_sAddress;
		private string m_sCountryCode;
		private string m_sAcctNo;
		private string m_sBankCode;
		private string m_sIBAN;
		private string m_sBIC;
		private string m_sBankName;
		private string m_sBankAddress;
		private string m_sCurrencyCode;
		private decimal m_dAmount;
		private SwiftTextLines m_aPaymtPurpose;
		private string m_sUserCategory;
		private string m_sMandateId;
		private SwiftDate m_tMandateDateOfSignature;
		private SwiftDate m_tMandateDateOfRevocation;
		private string m_sLocalInstrumentCode;
		private string m_sCustomerNumber;
		private string m_sEMail;

		public Payee(Model aModel) : base(aModel)
		{
			m_nPayeeType = PayeeTypes.Payee;
			m_sCountryCode = "DE";
			m_sCurrencyCode = "EUR";
			m_aPaymtPurpose = new SwiftTextLines();
			m_tMandateDateOfSignature = SwiftDate.NullDate;
			m_tMandateDateOfRevocation = SwiftDate.NullDate;
		}

		/// <summary>
		/// A new payee of the given type (a payee, or a payer).
		/// </summary>
		public Payee(Model aModel, PayeeTypes nPayeeType) : this(aModel)
		{
			m_nPayeeType = nPayeeType;
		}

		/// <summary>
		/// A payee with the counterparty of a payment or statement entry.
		/// </summary>
		public Payee(IPaymtTemplate aTemplate) : this(aTemplate.Model)
		{
			m_sName = aTemplate.Name;
			m_sAddress = aTemplate.Address;
			m_sCountryCode = aTemplate.CountryCode ?? "DE";
			m_sAcctNo = aTemplate.DomesticAcctNo;
			m_sBankCode = aTemplate.DomesticBankCode;
			m_sIBAN = aTemplate.IBAN;
			m_sBIC = aTemplate.BIC;
			m_sBankName = aTemplate.BankName;
			m_sBankAddress = aTemplate.BankAddress;
			m_sCurrencyCode = aTemplate.CurrencyCode ?? "EUR";
			m_dAmount = aTemplate.Amount;
			if (aTemplate.PaymtPurpose != null)
				m_aPaymtPurpose = aTemplate.PaymtPurpose.Clone();
			m_sUserCategory = aTemplate.UserCategory;
			m_sMandateId = aTemplate.MandateId;
			m_tMandateDateOfSignature = aTemplate.MandateDateOfSignature;
			if (m_sMandateId != null)
				m_nPayeeType = PayeeTypes.Payer;
		}

		/// <summary>
		/// A payee of the given type with the counterparty of a payment or grabbed payment.
		/// </summary>
		public Payee(Model aModel, IPaymtTemplate aTemplate, PayeeTypes nPayeeType) : this(aTemplate)
		{
			m_nPayeeType = nPayeeType;
		}

		/// <summary>
		/// Fields are read in the order WriteBin writes them.
		/// </summary>
		internal Payee(Model aModel, PersistBinData aBinData) : base(aModel, aBinData)
		{
			m_nPayeeType = (PayeeTypes)aBinData.ReadInt32();
			m_sName = aBinData.ReadString();
			m_sNameSupplemental = aBinData.ReadString();
			m_sAddress = aBinData.ReadString();
			m_sCountryCode = aBinData.ReadCode(2);
			m_sAcctNo = aBinData.ReadString();
			m_sBankCode = aBinData.ReadString();
			m_sIBAN = aBinData.ReadString();
			m_sBIC = aBinData.ReadString();
			m_sBankName = aBinData.ReadString();
			m_sBankAddress = aBinData.ReadString();
			m_sCurrencyCode = aBinData.ReadCode(3);
			m_dAmount = aBinData.ReadDecimal();
			m_aPaymtPurpose = new SwiftTextLines(aBinData.ReadString(), "\n");
			m_sUserCategory = aBinData.ReadString();
			m_sMandateId = aBinData.ReadString();
			m_tMandateDateOfSignature = aBinData.ReadSwiftDate();
			m_tMandateDateOfRevocation = aBinData.ReadSwiftDate();
			m_sLocalInstrumentCode = aBinData.ReadString();
			m_sCustomerNumber = aBinData.ReadString();
			m_sEMail = aBinData.ReadString();
		}

		internal override void WriteBin(PersistBinData aBinData)
		{
			base.WriteBin(aBinData);
			aBinData.WriteInt32((int)m_nPayeeType);
			aBinData.WriteString(m_sName);
			aBinData.WriteString(m_sNameSupplemental);
			aBinData.WriteString(m_sAddress);
			aBinData.WriteCode(m_sCountryCode, 2);
			aBinData.WriteString(m_sAcctNo);
			aBinData.WriteString(m_sBankCode);
			aBinData.WriteString(m_sIBAN);
			aBinData.WriteString(m_sBIC);
			aBinData.WriteString(m_sBankName);
			aBinData.WriteString(m_sBankAddress);
			aBinData.WriteCode(m_sCurrencyCode, 3);
			aBinData.WriteDecimal(m_dAmount);
			aBinData.WriteString(m_aPaymtPurpose.Join("\n"));
			aBinData.WriteString(m_sUserCategory);
			aBinData.WriteString(m_sMandateId);
			aBinData.WriteSwiftDate(m_tMandateDateOfSignature);
			aBinData.WriteSwiftDate(m_tMandateDateOfRevocation);
			aBinData.WriteString(m_sLocalInstrumentCode);
			aBinData.WriteString(m_sCustomerNumber);
			aBinData.WriteString(m_sEMail);
		}

		#region Properties

		public PayeeTypes PayeeType
		{
			get { return m_nPayeeType; }
			set { if (value != m_nPayeeType) { m_nPayeeType = value; SetDirty(); } }
		}

		public string Name
		{
			get { return m_sName; }
			set { _Set(ref m_sName, Model.AutoTitleCaps(Model.Trim(value)), true); }
		}

		public string NameSupplemental
		{
			get { return m_sNameSupplemental; }
			set { _Set(ref m_sNameSupplemental, Model.Trim(value), false); }
		}

		public string Address
		{
			get { return m_sAddress; }
			set { _Set(ref m_sAddress, Model.Trim(value), false); }
		}

		public string CountryCode
		{
			get { return m_sCountryCode; }
			set { _Set(ref m_sCountryCode, Model.Trim(value)?.ToUpper(), false); }
		}

		public string AcctNo
		{
			get { return m_sAcctNo; }
			set { _Set(ref m_sAcctNo, Model.Squeeze(value), false); }
		}

		public string BankCode
		{
			get { return m_sBankCode; }
			set { _Set(ref m_sBankCode, Model.Squeeze(value), false); }
		}

		public string IBAN
		{
			get { return m_sIBAN; }
			set { _Set(ref m_sIBAN, SepaIBAN.Capture(value), false); }
		}

		public string BIC
		{
			get { return m_sBIC; }
			set { _Set(ref m_sBIC, Model.Squeeze(value)?.ToUpper(), false); }
		}

		public string BankName
		{
			get { return m_sBankName; }
			set { _Set(ref m_sBankName, Model.Trim(value), false); }
		}

		public string BankAddress
		{
			get { return m_sBankAddress; }
			set { _Set(ref m_sBankAddress, Model.Trim(value), false); }
		}

		public override string CurrencyCode
		{
			get { return m_sCurrencyCode; }
			set { _Set(ref m_sCurrencyCode, Model.Trim(value)?.ToUpper(), false); }
		}

		public decimal Amount
		{
			get { return m_dAmount; }
			set { if (value != m_dAmount) { m_dAmount = value; SetDirty(); } }
		}

		public SwiftTextLines PaymtPurpose
		{
			get { return m_aPaymtPurpose; }
			set { m_aPaymtPurpose = (value == null) ? new SwiftTextLines() : value.Clone(); SetDirty(); }
		}

		/// <summary>
		/// The purpose as one text, lines separated by new lines.
		/// </summary>
		public string PurposeText
		{
			get { return m_aPaymtPurpose.IsEmpty() ? null : m_aPaymtPurpose.Join(Model.NEWLINE); }
			set { PaymtPurpose = new SwiftTextLines(Model.Trim(value), Model.NEWLINE); }
		}

		public string UserCategory
		{
			get { return m_sUserCategory; }
			set {
				string sCategory = Model.Trim(value);
				if (sCategory != m_sUserCategory) {
					Model.Categories.AutoAddCategory(sCategory);
					m_sUserCategory = sCategory;
					SetDirty();
				}
			}
		}

		public string MandateId
		{
			get { return m_sMandateId; }
			set { _Set(ref m_sMandateId, Model.Trim(value), false); }
		}

		public SwiftDate MandateDateOfSignature
		{
			get { return m_tMandateDateOfSignature; }
			set { if (value != m_tMandateDateOfSignature) { m_tMandateDateOfSignature = value; SetDirty(); } }
		}

		public SwiftDate MandateDateOfRevocation
		{
			get { return m_tMandateDateOfRevocation; }
			set { if (value != m_tMandateDateOfRevocation) { m_tMandateDateOfRevocation = value; SetDirty(); } }
		}

		public string LocalInstrumentCode
		{
			get { return m_sLocalInstrumentCode; }
			set { _Set(ref m_sLocalInstrumentCode, Model.Trim(value), false); }
		}

		public string CustomerNumber
		{
			get { return m_sCustomerNumber; }
			set { _Set(ref m_sCustomerNumber, Model.Trim(value), false); }
		}

		public string EMail
		{
			get { return m_sEMail; }
			set { _Set(ref m_sEMail, Model.Trim(value), false); }
		}

		/// <summary>
		/// Removes the mandate data of a payer, which takes it out of the payers.
		/// </summary>
		public void DeleteMandate()
		{
			BeginUpdate();
			PayeeType &= ~PayeeTypes.Payer;
			MandateId = null;
			MandateDateOfSignature = SwiftDate.NullDate;
			MandateDateOfRevocation = SwiftDate.NullDate;
			EndUpdate();
		}

		/// <summary>
		/// The up to two initials of the name, e.g. "JD" for "John Doe".
		/// </summary>
		/// <summary>
		/// The wallet's own account of an Internal payee, found by its IBAN; null if none.
		/// </summary>
		public AcctChoice PayeeAcct
		{
			get { return (m_sIBAN == null) ? null : Model.Accts.FindAcct(m_sIBAN, null, null, AcctTypes.All); }
		}

		/// <summary>
		/// The platform's picture of the avatar, kept by the user interface; not stored.
		/// </summary>
		public object AvatarBitmapCache { get; set; }

		public string Initials
		{
			get { return GetInitals(m_sName); }
		}

		public static string GetInitals(string sName)
		{
			if (String.IsNullOrEmpty(sName))
				return String.Empty;
			StringBuilder sb = new StringBuilder(2);
			foreach (string sWord in sName.Split(new char[] { ' ', '-', '.', ',' }, StringSplitOptions.RemoveEmptyEntries)) {
				if (Char.IsLetterOrDigit(sWord[0]))
					sb.Append(Char.ToUpper(sWord[0]));
				if (sb.Length == 2)
					break;
			}
			return sb.ToString();
		}

		/// <summary>
		/// Fills in IBAN and BIC from a German account number and bank code, or the BIC from a
		/// German IBAN. Returns true when anything was added.
		/// </summary>
		public bool SepaConvert()
		{
			bool fChanged = false;
			BeginUpdate();
			if (m_sIBAN == null && (m_sCountryCode == null || m_sCountryCode == "DE")) {
				string sIBAN, sBIC;
				Model.DetermineIBAN("DE", m_sBankCode, m_sAcctNo, out sIBAN, out sBIC);
				if (sIBAN != null) {
					IBAN = sIBAN;
					fChanged = true;
				}
				if (sBIC != null && m_sBIC == null) {
					BIC = sBIC;
					fChanged = true;
				}
			} else if (m_sIBAN != null && m_sBIC == null) {
				string sBIC = Model.DetermineBIC(m_sIBAN);
				if (sBIC != null) {
					BIC = sBIC;
					fChanged = true;
				}
			}
			if (m_sBankName == null && (m_sIBAN != null || m_sBankCode != null)) {
				string sBankName = (m_sIBAN != null) ? Model.FindBankNameByIBAN(m_sIBAN, true) : Model.FindBankName(m_sBankCode, true);
				if (sBankName != null) {
					BankName = sBankName;
					fChanged = true;
				}
			}
			EndUpdate();
			return fChanged;
		}

		#endregion
		#region IPaymtTemplate

		Acct IPaymtTemplate.Acct
		{
			get { return null; }
		}

		public string DomesticAcctNo
		{
			get { return m_sAcctNo; }
		}

		public string DomesticBankCode
		{
			get { return m_sBankCode; }
		}

		#endregion
		#region List and model object

		public override string ListPrimaryText
		{
			get { return Caption; }
		}

		public override string ListSecondaryText
		{
			get { return SecondaryText; }
		}

		/// <summary>
		/// The account shown below the name: IBAN, else account number and bank code.
		/// </summary>
		public string SecondaryText
		{
			get {
				if (m_sIBAN != null)
					return SepaIBAN.Format(m_sIBAN);
				if (m_sAcctNo != null)
					return Acct.FormatAcctNo(m_sCountryCode, m_sBankCode, m_sAcctNo, null);
				return m_sNameSupplemental;
			}
		}

		/// <summary>
		/// A payer whose mandate was revoked is shown greyed.
		/// </summary>
		public override bool IsGhost
		{
			get { return !m_tMandateDateOfRevocation.IsNull; }
		}

		public override bool IsEmphasized
		{
			get { return false; }
		}

		public override PaymtIcon Icon
		{
			get { return ((m_nPayeeType & PayeeTypes.Payer) != 0) ? PaymtIcon.Paymt : PaymtIcon.Remitt; }
		}

		public override string Caption
		{
			get { return m_sName ?? m_sNameSupplemental ?? String.Empty; }
		}

		/// <summary>
		/// Payees are ordered by name, ignoring case, then by OID.
		/// </summary>
		public override int CompareTo(object aObject)
		{
			Payee aOther = (Payee)aObject;
			int nResult = String.Compare(Caption, aOther.Caption, StringComparison.CurrentCultureIgnoreCase);
			if (nResult == 0)
				nResult = OID.CompareTo(aOther.OID);
			return nResult;
		}

		public override object GetTableValue(string sColumnTag)
		{
			switch (sColumnTag) {
			case "Name":            return m_sName;
			case "IBAN":            return m_sIBAN;
			case "BIC":             return m_sBIC;
			case "AcctNo":          return m_sAcctNo;
			case "BankCode":        return m_sBankCode;
			case "BankName":        return m_sBankName;
			case "Amount":          return m_dAmount;
			case "UserCategory":    return m_sUserCategory;
			case "MandateId":       return m_sMandateId;
			}
			return base.GetTableValue(sColumnTag);
		}

		/// <summary>
		/// Whether this payee stands for the counterparty: same IBAN, or same account number and
		/// bank code, or (without account) the same name.
		/// </summary>
		internal bool IsSameParty(string sName, string sAcctNo, string sBankCode)
		{
			if (sAcctNo != null) {
				if (m_sIBAN != null && m_sIBAN == SepaIBAN.Capture(sAcctNo))
					return true;
				if (m_sAcctNo != null && Model.SameAcctNo(m_sAcctNo, sAcctNo) &&
					(sBankCode == null || m_sBankCode == sBankCode || m_sBIC == sBankCode))
					return true;
				return false;
			}
			return sName != null && String.Compare(m_sName, sName, true) == 0;
		}

		#endregion

		private void _Set(ref string sField, string sValue, bool fNeedSort)
		{
			if (sValue != sField) {
				sField = sValue;
				SetDirty(fNeedSort);
			}
		}
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.Payees

	/// <summary>
	/// The address book of the model.
	/// </summary>
	public sealed class Payees : ModelCollection
	{
		internal Payees(Model aModel) : base(aModel, 42, PersistFormat.Bin)
		{
		}

		public Payee this[int nIndex]
		{
			get { return (Payee)ObjectAt(nIndex); }
		}

		public Payee[] GetPayees(PayeeTypes nPayeeTypes)
		{
			return GetPayees(nPayeeTypes, null);
		}

		/// <summary>
		/// The payees of the given types whose name contains the filter text (null: all).
		/// </summary>
		public Payee[] GetPayees(PayeeTypes nPayeeTypes, string sNameFilter)
		{
			List<Payee> vPayees = new List<Payee>(Count);
			string sFilter = String.IsNullOrEmpty(sNameFilter) ? null : sNameFilter.ToLower();
			foreach (Payee aPayee in this) {
				if ((aPayee.PayeeType & nPayeeTypes) == 0)
					continue;
				if (sFilter != null && !aPayee.Caption.ToLower().Contains(sFilter))
					continue;
				vPayees.Add(aPayee);
			}
			return vPayees.ToArray();
		}

		public override int Add(ModelObject aObject)
		{
			Payee aPayee = (Payee)aObject;
			Model.Categories.AutoAddCategory(aPayee.UserCategory);
			return InsertObject(aPayee);
		}

		public void Remove(Payee aPayee)
		{
			base.Remove(aPayee);
		}

		public void RemoveList(IList vPayees)
		{
			RemoveObjects(vPayees);
		}

		/// <summary>
		/// Adds a payee made in the payee form, unless one for the same party exists.
		/// </summary>
		public void AddPayeeFromForm(Payee aPayee)
		{
			if (aPayee == null || aPayee.Parent != null)
				return;
			if (_Find(aPayee.Name, aPayee.IBAN ?? aPayee.AcctNo, aPayee.BIC ?? aPayee.BankCode) == null)
				Add(aPayee);
		}

		public void AddPayeeFromPaymt(Paymt aPaymt)
		{
			AddPayeeFromPaymt(aPaymt, aPaymt.Debit ? PayeeTypes.Payee : PayeeTypes.Payer, false);
		}

		/// <summary>
		/// Adds the counterparty of a payment to the address book, unless it is known already or
		/// automatic adding is off (fForce adds anyway).
		/// </summary>
		public void AddPayeeFromPaymt(Paymt aPaymt, PayeeTypes nPayeeType, bool fForce)
		{
			if (!fForce && Model.DoNotAutoAddPayees)
				return;
			if (aPaymt.PayeePayerName == null || aPaymt.PayeePayerAcctNo == null)
				return;
			if (_Find(aPaymt.PayeePayerName, aPaymt.PayeePayerAcctNo, aPaymt.PayeePayerBankCode) != null)
				return;
			Payee aPayee = new Payee(aPaymt);
			aPayee.PayeeType = nPayeeType;
			Add(aPayee);
		}

		/// <summary>
		/// Adds the counterparty of a newly downloaded debit entry (a transfer the user made).
		/// </summary>
		public void AddPayeeFromStmtEntry(AcctStmtEntry aEntry)
		{
			if (aEntry.Debit)
				AddPayeeFromPaymt(aEntry, PayeeTypes.Payee, false);
		}

		/// <summary>
		/// Finds the payee of a counterparty. The account decides; with nMinScore at or below 1 a
		/// payee of the same name also matches when no account is given.
		/// </summary>
		public Payee SearchPayee(string sName, string sAcctNo, string sBankCode, int nMinScore)
		{
			Payee aByName = null;
			foreach (Payee aPayee in this) {
				if (sAcctNo != null && aPayee.IsSameParty(sName, sAcctNo, sBankCode))
					return aPayee;
				if (aByName == null && sName != null && String.Compare(aPayee.Name, sName, true) == 0)
					aByName = aPayee;
			}
			return (sAcctNo == null || nMinScore <= 1) ? aByName : null;
		}

		/// <summary>
		/// Finds a payer by mandate reference; fActiveOnly skips revoked mandates.
		/// </summary>
		public Payee SearchPayer(string sMandateId, bool fActiveOnly)
		{
			if (sMandateId == null)
				return null;
			foreach (Payee aPayee in this) {
				if (aPayee.MandateId == sMandateId && (!fActiveOnly || aPayee.MandateDateOfRevocation.IsNull))
					return aPayee;
			}
			return null;
		}

		private Payee _Find(string sName, string sAcctNo, string sBankCode)
		{
			foreach (Payee aPayee in this)
				if (aPayee.IsSameParty(sName, sAcctNo, sBankCode))
					return aPayee;
			return null;
		}

		protected override bool OnReadBin(PersistBinData aBinData)
		{
			LoadObject(new Payee(Model, aBinData));
			return true;
		}
	}
}
