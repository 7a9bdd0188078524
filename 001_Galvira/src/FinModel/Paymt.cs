using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Xml;
using Galvira.Printing;
using Galvira.Swift;
using Galvira.FinTS;
using Galvira.Sepa;
using Galvira.Util;

namespace Galvira.FinModel {
	/// <summary>
	/// Base class of objects representing payments, that is credit transfers and direct debits.
	/// Payments are of class SEPA, DTAUS or DTAZV; they can be loaded from statement lines, CAMT entries
	/// and imported orders, and can be converted into outbox orders.
	/// \ingroup FinDataObject
	/// </summary>
	public abstract class Paymt : ModelObject, ICategorizableObject, IPaymtTemplate {

		/// <summary>
		/// Separator placed between street and city inside a single PADR or BADR tagged purpose
		/// line, so a two-part address fits on one purpose line; _GetSepaPaymtPurpose joins with it
		/// and _SetSepaPaymtPurpose splits on it, so both sides must keep using this same value.
		/// </summary>
		private const string MULTILINEFIELDSEPARATOR = "\x0001";
      /// <summary>
      /// Limits used below: SEPA remittance text is packed to one line of MAXPAYMTPURPOSECHARS on
      /// conversion to SEPA and cut to that length when the SEPA transaction is built, while
      /// address parts are limited to MAXADDRESSCHARS each and name blocks take MAXADDRESSLINES
      /// lines before street and city.
      /// </summary>
      public const int MAXPAYMTPURPOSECHARS = 140;
		public const int MAXPAYMTPURPOSELINES = 14;
		public const int MAXPAYMTPURPOSELENGTH = 378;
		public const int MAXADDRESSCHARS = 35;
		public const int MAXADDRESSLINES = 2;
		public const int MINSCHEDULEDAYS = 0;
		public const int MAXSCHEDULEDAYS = 365;
		public const int MAXENDTOENDIDLENGTH = 35;
		public const int MAXORIGINATORIDLENGTH = 35;
		public const int MAXMANDATEIDLENGTH = 35;


		// Persistent members

		// Payment class and type
		private Acct m_aAcct;
		private PaymtClass m_nPaymtClass;
		/// <summary>
		/// Direction flag: true for money leaving the account (SEPA credit transfer imports set
		/// it), false for incoming payments, which for SEPA are treated as direct debits needing
		/// mandate, creditor ID, local instrument and sequence type.
		/// </summary>
		private bool m_fDebit;

		// Amount
		private decimal m_dAmount;
		private string m_sCurrencyCode;

		// Payee / payer
		private string m_sPayeeName;
		private string m_sPayeeAddressStreet;
		private string m_sPayeeAddressCity;
		private string m_sPayeeCountryCode;
		private string m_sPayeeAcctNo;
		private string m_sPayeeBankCode;   // bankcode or BIC

		// Payment details
		private SwiftTextLines m_aPaymtPurpose;
		private SwiftDate m_tScheduledDate;        // execution date
		private string m_sOrderID;
		private string m_sUserCategory;		// user assigned category

		// SEPA payment extensions
		//  http://www.europeanpaymentscouncil.eu/knowledge_bank_detail.cfm?documents_id=412
		private string m_sEndToEndId;					// debit and credit, end-to-end transaction identifier
		private string m_sPmtInfId;					// debit and credit, SEPA PaymentInformationIdentification, aka. originator id or original bank operation code (obc)
		private string m_sPurpCd;						// debit and credit, SEPA category purpose code or ZKA supplementary payment method
    	private string m_sMandateId;					// debit only, transaction mandate identifier, SEPA signed agreement to debit recurringly
    	private SwiftDate m_tMandateDateOfSignature;	// debit  only, date of signature on the mandate
    	private string m_sCreditorId;					// debit and credit, SEPA Creditor Identifier
		private string m_sLclInstrmCd;				// debit only, Local instrument code
		private string m_sSqTp;						// debit only, Sequence type of SEPA direct debit
		private string m_sUltimateName;				// the ultimate creditor of a debit, the ultimate debtor of a credit

		// DTAZV extensions
		private IntRemittCostBearer m_nCostBearer;
		private string m_sPaymtMethod;
		private string m_sIntRemittInstruction;

		// File import
		private string m_sPayeeBankName;
		private string m_sPayeeBankAddressStreet;
		private string m_sPayeeBankAddressCity;

		// Transient member variables
		private string m_sSuggestedCategory;
		/// <summary>
		/// Categorizer version that m_sSuggestedCategory was computed for; -1 marks the cache as
		/// empty so the next SuggestedCategory read recomputes. Neither field is persisted or
		/// copied by the copy constructor, so every copy starts with an empty cache.
		/// </summary>
		private int m_nCategorizerVersion = -1;


		/// <summary>
		/// Initialize an empty \ref Paymt instance with EUR currency and German country code.
		/// </summary>
		public Paymt(Model aModel) :
			// model, new data store
			base(aModel)
		{
			// payment purpose object
			m_aPaymtPurpose = new SwiftTextLines();

			// constants
			m_sCurrencyCode = "EUR";
			m_sPayeeCountryCode = "DE";
			// New payments start as outgoing; the EUR and DE defaults match the 3- and 2-character
			// codes that WriteBin stores for currency and country.
			m_fDebit = true;
		}

		/// <summary>
		/// Copy constructor.
		/// </summary>
		public Paymt(Paymt aPaymt) :
			// model, new data store
			base(aPaymt.Model)
		{
			// Copies every persistent field of the source and shares the same Acct reference; the
			// transient suggested-category cache is not copied and starts empty.
			m_aAcct = aPaymt.m_aAcct;
			m_nPaymtClass = aPaymt.m_nPaymtClass;
			m_fDebit = aPaymt.m_fDebit;
			m_dAmount = aPaymt.m_dAmount;
			m_sCurrencyCode = aPaymt.m_sCurrencyCode;
			m_sPayeeName = aPaymt.m_sPayeeName;
			m_sPayeeAddressStreet = aPaymt.m_sPayeeAddressStreet;
			m_sPayeeAddressCity = aPaymt.m_sPayeeAddressCity;
			m_sPayeeAcctNo = aPaymt.m_sPayeeAcctNo;
			m_sPayeeBankCode = aPaymt.m_sPayeeBankCode;
			m_sPayeeCountryCode = aPaymt.m_sPayeeCountryCode;
			// The purpose lines are cloned so that editing one payment's purpose cannot change the
			// other's; the remaining members are plain value or string assignments.
			m_aPaymtPurpose = aPaymt.m_aPaymtPurpose.Clone();
			m_tScheduledDate = aPaymt.m_tScheduledDate;
			m_sOrderID = aPaymt.m_sOrderID;
			m_sUserCategory = aPaymt.m_sUserCategory;
			m_sEndToEndId = aPaymt.m_sEndToEndId;
			m_sPmtInfId = aPaymt.m_sPmtInfId;
			m_sMandateId = aPaymt.m_sMandateId;
			m_sCreditorId = aPaymt.m_sCreditorId;
			m_sPurpCd = aPaymt.m_sPurpCd;
			m_sLclInstrmCd = aPaymt.m_sLclInstrmCd;
			m_sSqTp = aPaymt.m_sSqTp;
			m_tMandateDateOfSignature = aPaymt.m_tMandateDateOfSignature;
			m_nCostBearer = aPaymt.m_nCostBearer;
			m_sPaymtMethod = aPaymt.m_sPaymtMethod;
			m_sIntRemittInstruction = aPaymt.m_sIntRemittInstruction;
			m_sUltimateName = aPaymt.m_sUltimateName;
			m_sPayeeBankName = aPaymt.m_sPayeeBankName;
			m_sPayeeBankAddressStreet = aPaymt.m_sPayeeBankAddressStreet;
			m_sPayeeBankAddressCity = aPaymt.m_sPayeeBankAddressCity;
		}

        // used to receive payment objects through PaymtTemplate interface
		public Paymt(IPaymtTemplate aPaymtTemplate, PaymtClass nClass, bool fDebit) :
			// model, new data store
			base(aPaymtTemplate.Model)
		{
			// Builds a payment of the requested class and direction from any template, taking
			// account and bank identifiers in the form that class needs: IBAN and BIC for SEPA,
			// domestic numbers for DTAUS, domestic numbers with IBAN/BIC fallback otherwise. Extra
			// SEPA and DTAZV fields are copied further down only when the template is itself a
			// Paymt.
			m_aAcct = aPaymtTemplate.Acct;
			m_nPaymtClass = nClass;
			m_fDebit = fDebit;

			// Amount
			m_dAmount = aPaymtTemplate.Amount;
			// A template without currency yields EUR rather than null.
			m_sCurrencyCode = aPaymtTemplate.CurrencyCode ?? "EUR";

			// payment purpose
			m_aPaymtPurpose = aPaymtTemplate.PaymtPurpose.Clone();


			// PaymtPurpose is repacked with the target class's width and line count: 140
			// characters on one line for SEPA, 14 lines of 27 for DTAUS, 4 lines of 35 for DTAZV;
			// an unlisted class keeps the lines as they are.
			switch (nClass) {
				case PaymtClass.SEPA:
					m_sPayeeAcctNo = aPaymtTemplate.IBAN;
					m_sPayeeBankCode = aPaymtTemplate.BIC;
					m_aPaymtPurpose.PackLines(MAXPAYMTPURPOSECHARS, 1);
					break;
				case PaymtClass.DTAUS:
					m_sPayeeAcctNo = aPaymtTemplate.DomesticAcctNo;
					m_sPayeeBankCode = aPaymtTemplate.DomesticBankCode;
					m_aPaymtPurpose.PackLines(27, MAXPAYMTPURPOSELINES);
					break;
				case PaymtClass.DTAZV:
					// DTAZV prefers the domestic account number and bank code and falls back to
					// IBAN and BIC only where the template yields null for the domestic form,
					// which for a Paymt template happens with a valid foreign IBAN (see
					// IPaymtTemplate.DomesticAcctNo).
					m_sPayeeAcctNo = aPaymtTemplate.DomesticAcctNo ?? aPaymtTemplate.IBAN;
					m_sPayeeBankCode = aPaymtTemplate.DomesticBankCode ?? aPaymtTemplate.BIC;
					m_aPaymtPurpose.PackLines(35, 4);
					break;
				default:
					m_sPayeeAcctNo = aPaymtTemplate.DomesticAcctNo ?? aPaymtTemplate.IBAN;
					m_sPayeeBankCode = aPaymtTemplate.DomesticBankCode ?? aPaymtTemplate.BIC;
					break;
			}

			m_sUserCategory = aPaymtTemplate.UserCategory;

			// payee/payer
			m_sPayeeName = aPaymtTemplate.Name;
			m_sPayeeCountryCode = aPaymtTemplate.CountryCode;
			// The template address is one string; _SplitAddress breaks it into street and city
			// limited to MAXADDRESSCHARS each, and the bank address just below goes through the
			// same split.
			_SplitAddress(aPaymtTemplate.Address, out m_sPayeeAddressStreet, out m_sPayeeAddressCity);

			m_sPayeeBankName = aPaymtTemplate.BankName;
			_SplitAddress(aPaymtTemplate.BankAddress, out m_sPayeeBankAddressStreet, out m_sPayeeBankAddressCity);

			m_sMandateId = aPaymtTemplate.MandateId;
			m_tMandateDateOfSignature = aPaymtTemplate.MandateDateOfSignature;

			// when the template is a \ref Paymt instance, further properties are copied:
			//	method parameter is of a general type but to avoid changes in the \ref IPaymtTemplate interface it gets checked here
			Paymt aPaymt = aPaymtTemplate as Paymt;
			// Scheduled date, end-to-end ID, originator ID and purpose code are not part of
			// IPaymtTemplate, so they are only copied when the template is a Paymt; other
			// templates leave them null.
			if (aPaymt != null) {
				m_tScheduledDate = aPaymt.m_tScheduledDate;
				m_sEndToEndId = aPaymt.m_sEndToEndId;
				m_sPmtInfId = aPaymt.m_sPmtInfId;
				m_sPurpCd = aPaymt.m_sPurpCd;


				// Properties to copy, if this is a SEPA direct debit object
				if (nClass == PaymtClass.SEPA && !fDebit) {
					// Only an incoming SEPA payment (a direct debit) takes creditor ID, local
					// instrument and sequence type; a missing creditor ID falls back to the one
					// configured on the account when an account is set.
					m_sCreditorId = aPaymt.m_sCreditorId;
					if (m_sCreditorId == null && m_aAcct != null) {
						m_sCreditorId = m_aAcct.CreditorID;
					}
					m_sLclInstrmCd = aPaymt.m_sLclInstrmCd;
					m_sSqTp = aPaymt.m_sSqTp;
				}

				// paymt class specific properties copied here:
				if (nClass == PaymtClass.DTAZV) {
					// The DTAZV details (cost bearer, payment method and bank instruction) are
					// copied only when the target class is DTAZV.
					m_nCostBearer = aPaymt.m_nCostBearer;
					m_sPaymtMethod = aPaymt.m_sPaymtMethod;
					m_sIntRemittInstruction = aPaymt.m_sIntRemittInstruction;
				}
			}
		}

		/// <summary>
		/// Loads a payment from the binary store in exactly the field order WriteBin writes, so the
		/// two must be changed together. Only core fields have their own slots; everything else is
		/// recovered from tagged lines inside the stored purpose text.
		/// </summary>
		internal Paymt(Model aModel, Acct aAcct, PersistBinData aBinData)
			: base(aModel, aBinData) {

			m_aAcct = aAcct;

			byte nChar0 = aBinData.ReadByte();
			// The first byte packs the class into the high four bits and the direction into bit 0:
			// a class with enum value 2 and Debit true is written as (2<<4)|1 = 33, and reading
			// gives 33>>4 = 2 and 33&1 = 1.
			m_nPaymtClass = (PaymtClass)(nChar0 >> 4);
			m_fDebit = (nChar0 & 1) != 0;

			m_dAmount = aBinData.ReadDecimal();
			m_sCurrencyCode = aBinData.ReadCode(3);

			m_sPayeeName = aBinData.ReadString();
			m_sPayeeAcctNo = aBinData.ReadString();
			m_sPayeeBankCode = aBinData.ReadString();
			m_sPayeeCountryCode = aBinData.ReadCode(2);

			SwiftTextLines vPaymtPurpose = new SwiftTextLines(aBinData.ReadString(), "\n");
			// Purpose lines were stored joined with newline; parsing them through
			// _SetSepaPaymtPurpose fills end-to-end ID, mandate data, addresses, DTAZV details and
			// more from their tags. Class and direction are already read at this point, which TXTS
			// lines depend on.
			_SetSepaPaymtPurpose(vPaymtPurpose);

			m_tScheduledDate = aBinData.ReadSwiftDate();
			m_sOrderID = aBinData.ReadString();

			string sUserCategory = aBinData.ReadString();
			// A single space on disk stands for the empty user category, which UserCategory uses
			// for the omit category; this reverses the substitution made in WriteBin.
			m_sUserCategory = (sUserCategory == " ") ? "" : sUserCategory;
		}

		/// <summary>
		/// Writes the fields after the base object's data, in the same order the binary constructor
		/// reads them back.
		/// </summary>
		internal override void WriteBin(PersistBinData aBinData) {
			try {
				base.WriteBin(aBinData);

				int nFlags = 0;
				nFlags |= ((int)m_nPaymtClass) << 4;
				nFlags |= (m_fDebit ? 1 : 0);
				aBinData.WriteByte((byte)nFlags);

				aBinData.WriteDecimal(m_dAmount);
				aBinData.WriteCode(m_sCurrencyCode, 3);

				aBinData.WriteString(PayeePayerName);
				aBinData.WriteString(m_sPayeeAcctNo);
				aBinData.WriteString(m_sPayeeBankCode);
				aBinData.WriteCode(m_sPayeeCountryCode, 2);

				// The purpose is written with all set extended fields appended as tagged lines
				// (EREF+, MREF+, PADR+ and so on), so those fields survive a save and load without
				// their own slots in the binary layout.
				SwiftTextLines vPaymtPurpose = _GetSepaPaymtPurpose();
				aBinData.WriteString(vPaymtPurpose.Join("\n"));

				aBinData.WriteSwiftDate(m_tScheduledDate);

				aBinData.WriteString(m_sOrderID);
				// An empty user category is written as a single space, which the binary
				// constructor turns back into an empty string on load.
				aBinData.WriteString((m_sUserCategory == "") ? " " : m_sUserCategory);
			} catch (Exception) {
				throw;
			}
		}


		// *** OBJECT CLASS / TYPE ***

		/// <summary>
		/// Read/write the \ref Acct associated with the object.
		/// </summary>
		public Acct Acct {
			get {
				return m_aAcct;
			}
			set {
				m_aAcct = value;
			}
		}

		/// <summary>
		/// Determines if a particular payment object is for domestic or international execution. This depends on the state of the object.
		/// </summary>
		public virtual bool IsLocal {
			get {
				return false;
			}
		}

		/// <summary>
		/// Read/write the \ref PaymtClass of the object. See also \ref ConvertDtausToSepa.
		/// </summary>
		public PaymtClass Class {
			get {
				return m_nPaymtClass;
			}
			set {
				// Changing the class here only switches the value and marks dirty; it converts no
				// identifiers and does not repack the purpose, which ConvertDtausToSepa does.
				if (value != m_nPaymtClass) {
					m_nPaymtClass = value;
					SetDirty();
				}
			}
		}

		/// <summary>
		/// Convert the object class from DTAUS remittance to SEPA, determining IBAN and BIC where possible.
		/// </summary>
		public void ConvertDtausToSepa() {
			// Only DTAUS payments are converted; any other class returns before BeginUpdate, so no
			// update bracket is opened for them.
			if (m_nPaymtClass != PaymtClass.DTAUS)
				return;

			BeginUpdate();

			// note that this assignment will be done within an update,
			//	so GUI will be updated later
			Class = PaymtClass.SEPA;
			CurrencyCode = "EUR";

			// convert to SEPA for GUI presentation
			string sPayeeAccountId = m_sPayeeAcctNo;
			string sPayeeBankId = m_sPayeeBankCode;

			// IBAN and BIC are derived only when both the account number and bank code pass the
			// German checks; when the lookup yields no IBAN or no BIC, that field keeps its
			// domestic value.
			if (Model.IsValidGermanAcctNo(sPayeeAccountId) && Model.IsValidGermanBankCode(sPayeeBankId)) {
				string sBIC = null;
				string sIBAN = null;

				Model.DetermineIBAN("DE", sPayeeBankId, sPayeeAccountId, out sIBAN, out sBIC);

				if (sIBAN != null)
					PayeePayerAcctNo = sIBAN;

				if (sBIC != null)
					PayeePayerBankCode = sBIC;
			}

			// trunc the purpose text to length limitation, if thats too long
			m_aPaymtPurpose.PackLines(MAXPAYMTPURPOSECHARS, 1);

			// category may be changed with payment paper change
			OnCategoryTokenChanged();

			// refresh UI
			SetDirty();

			// Incoming payments become SEPA direct debits and get defaults for the creditor ID,
			// local instrument and sequence type that CanCreateSepa requires: CORE and OOFF are
			// the standard SEPA codes for the core scheme and a one-off collection. Mandate ID and
			// signature date are not filled in and still have to be set.
			if (!m_fDebit) {
				// provide default information for direct debits
				if (m_sCreditorId == null && m_aAcct != null) {
					CreditorId = m_aAcct.CreditorID;
				}

				LocalInstrumentCode = "CORE";
				SequenceType = "OOFF";
			}

			// signal completed update
			EndUpdate();
		}

		/// <summary>
		/// Read/write the \ref Debit direction flag
		/// </summary>
		public bool Debit {
			get {
				return m_fDebit;
			}
			set {
				if (value != m_fDebit) {
					// The old signed value is captured before the flag flips so OnDecValueChanged
					// receives the value from before the change; flipping Debit on an amount of 10
					// moves DecValue from -10 to 10 or back.
					decimal dOldDecValue = DecValue;
					m_fDebit = value;
					OnDecValueChanged(dOldDecValue);
					SetDirty();
				}
			}
		}

		/// <summary>
		/// A shorthand for not \ref Debit
		/// </summary>
		public bool IsIncome {
			get {
				return !m_fDebit;
			}
		}

		/// <summary>
		/// A shorthand for \ref Debit
		/// </summary>
		public bool IsExpense {
			get {
				return m_fDebit;
			}
		}


		// Amount

		/// <summary>
		/// Read/write the amount, which is unsigned while \ref Debit determine direction.
		/// </summary>
		public decimal Amount {
			get {
				return m_dAmount;
			}
			set {
				if (value != m_dAmount) {
					// Same order as in Debit: old DecValue first, then the new amount, then the
					// notification and dirty mark.
					decimal dOldDecValue = DecValue;
					m_dAmount = value;
					OnDecValueChanged(dOldDecValue);
					SetDirty();
				}
			}
		}

		/// <summary>
		/// Read/write the amount as a signed decimal using the \ref Debit flag component to determnine sign.
		/// </summary>
		public decimal DecValue {
			get {
				// Debits are negative: Amount 12.50 with Debit true reads as -12.50.
				return m_fDebit ? -m_dAmount : m_dAmount;
			}
			set {
				// Splits a signed value into direction and magnitude: -3 gives Debit true and
				// Amount 3, while zero is not negative and gives Debit false and Amount 0. Nothing
				// is notified when both parts are unchanged.
				bool fDebit = value < 0;
				decimal dAmount = fDebit ? -value : value;

				if (fDebit != m_fDebit || dAmount != m_dAmount) {
					decimal dOldDecValue = DecValue;
					m_fDebit = fDebit;
					m_dAmount = dAmount;
					OnDecValueChanged(dOldDecValue);
					SetDirty();
				}
			}
		}

		/// <summary>
		/// Read/write the ISO 4217 currency code.
		/// </summary>
		public override string CurrencyCode {
			get {
				return m_sCurrencyCode;
			}
			set {
				string sCurrencyCode = Model.Trim(value);
				if (sCurrencyCode != m_sCurrencyCode) {
					m_sCurrencyCode = sCurrencyCode;
					SetDirty();
				}
			}
		}

		/// <summary>
		/// Provides a display value of the amount in the \ref CurrencyCode currency.
		/// </summary>
		public string AmountDisplayString {
			get {
				return Model.FormatCurrency(DecValue, m_sCurrencyCode);
			}
		}


		/// <summary>
		/// Returns a signed amount in a particular currency.
		/// </summary>
		public decimal DecValueInCurrency(string sCurrencyCode) {
			if (sCurrencyCode == m_sCurrencyCode) {
				return DecValue;
			} else {
				// The model's exchange rates are consulted only when the currencies differ; an
				// equal code returns DecValue directly without a lookup.
				return Model.ExchangeRates.Convert(m_sCurrencyCode, sCurrencyCode, DecValue);
			}
		}

		/// <summary>
		/// Provides the signed amount in the currency of the \ref Acct.
		/// </summary>
		public decimal DecValueInAcctCurrency() {
			// Same as DecValueInCurrency with the target currency taken from the account, so an
			// account must be assigned before calling.
			if (m_aAcct.Currency == m_sCurrencyCode) {
				return DecValue;
			} else {
				return Model.ExchangeRates.Convert(m_sCurrencyCode, m_aAcct.Currency, DecValue);
			}
		}


		// Payee

		/// <summary>
		/// Read/write the payee/payer name
		/// </summary>
		public string PayeePayerName {
			get {
				return m_sPayeeName;
			}
			set {
				// Like most string setters here, the value is passed through Model.Trim, compared
				// with the stored value, and only on change is it stored and the object marked
				// dirty. The name also feeds the payee search behind the suggested category, so
				// the cache is invalidated through OnPayeeSearchAttributeChanged.
				string sPayeeName = Model.Trim(value);
				if (sPayeeName != m_sPayeeName) {
					m_sPayeeName = sPayeeName;
					OnPayeeSearchAttributeChanged();
					SetDirty();
				}
			}
		}

		/// <summary>
		/// Read/write the street line of the payee/payer address
		/// </summary>
		public string PayeePayerAddressStreet {
			get {
				return m_sPayeeAddressStreet;
			}
			set {
				string sPayeeAddressStreet = Model.Trim(value);
				if (sPayeeAddressStreet != m_sPayeeAddressStreet) {
					m_sPayeeAddressStreet = sPayeeAddressStreet;
					SetDirty();
				}
			}
		}

		/// <summary>
		/// Read/write the city line of the payee/payer address
		/// </summary>
		public string PayeePayerAddressCity {
			get {
				return m_sPayeeAddressCity;
			}
			set {
				string sPayeeAddressCity = Model.Trim(value);
				if (sPayeeAddressCity != m_sPayeeAddressCity) {
					m_sPayeeAddressCity = sPayeeAddressCity;
					SetDirty();
				}
			}
		}

		/// <summary>
		/// Read/write the complete payee/payer address as a single string
		/// </summary>
		public string PayeePayerAddress {
			get {
				// Joins street and city with the platform newline; with no city only the street is
				// returned, and with a city but no street the result starts with the newline,
				// since concatenating a null street adds nothing.
				return m_sPayeeAddressCity == null ?
						m_sPayeeAddressStreet :
						m_sPayeeAddressStreet + Environment.NewLine + m_sPayeeAddressCity;
			}
			set {
				string sPayeeAddressStreet;
				string sPayeeAddressCity;
				// The combined value is split again by _SplitAddress and both parts are assigned
				// through their own setters, so each part is stored and marks dirty only when it
				// actually changed.
				_SplitAddress(Model.Trim(value), out sPayeeAddressStreet, out sPayeeAddressCity);
				PayeePayerAddressStreet = sPayeeAddressStreet;
				PayeePayerAddressCity = sPayeeAddressCity;
			}
		}

		/// <summary>
		/// Read/write the payee/payer account number
		/// </summary>
		public string PayeePayerAcctNo {
			get {
				return m_sPayeeAcctNo;
			}
			set {
				// Account numbers and bank codes are normalised through Model.Squeeze rather than
				// Model.Trim, and changing either invalidates the suggested category because both
				// take part in the payee search.
				string sPayeeAcctNo = Model.Squeeze(value);
				if (sPayeeAcctNo != m_sPayeeAcctNo) {
					m_sPayeeAcctNo = sPayeeAcctNo;
					OnPayeeSearchAttributeChanged();
					SetDirty();
				}
			}
		}

		/// <summary>
		/// Read/write the payee/payer bank code
		/// </summary>
		public string PayeePayerBankCode {
			get {
				return m_sPayeeBankCode;
			}
			set {
				string sPayeeBankCode = Model.Squeeze(value);
				if (sPayeeBankCode != m_sPayeeBankCode) {
					m_sPayeeBankCode = sPayeeBankCode;
					OnPayeeSearchAttributeChanged();
					SetDirty();
				}
			}
		}

		/// <summary>
		/// Read/write the payee/payer country code
		/// </summary>
		public string PayeePayerCountryCode {
			get {
				return m_sPayeeCountryCode;
			}
			set {
				string sPayeeCountryCode = Model.Trim(value);
				if (sPayeeCountryCode != m_sPayeeCountryCode) {
					m_sPayeeCountryCode = sPayeeCountryCode;
					SetDirty();
				}
			}
		}


		// Paymt purpose


		/// <summary>
		/// Read/write the payment purpose
		/// </summary>
		public SwiftTextLines PaymtPurpose {
			get {
				return m_aPaymtPurpose;
			}
			set {
				// A null purpose is replaced by an empty list, so this setter never leaves
				// m_aPaymtPurpose null and readers such as PaymtPurposeDisplayString can use it
				// directly.
				if (value == null) {
					m_aPaymtPurpose = new SwiftTextLines();
				} else {
					value.TrimLines();
					// Lines are trimmed and then parsed by _SetSepaPaymtPurpose into a fresh list:
					// a line shaped like a tag (four characters, '+', value), such as EREF+ABC,
					// leaves the text and is stored in its field instead. The list passed in is
					// modified by TrimLines but not kept.
					_SetSepaPaymtPurpose(value);
				}
				OnCategoryTokenChanged();
				SetDirty();
			}
		}

		// creates purpose lines to use as a replacement for batch payments, shows the number of transactions
		public SwiftTextLines CreateBatchPaymtPurpose(int nCount) {

			// Builds a replacement purpose for a batch booking: a localised batch debit or batch
			// credit line, the originator ID when set, and a count line only for a positive count,
			// so 3 transactions add a count line and 0 adds none.
			SwiftTextLines vPaymtPurpose = new SwiftTextLines();

			vPaymtPurpose.AddLine(Txt.Get(m_fDebit ? "Paymt_BatchDebit" : "Paymt_BatchCredit"));
			if (m_sPmtInfId != null) {
				vPaymtPurpose.AddLine(m_sPmtInfId);
			}
			if (nCount > 0) {
				vPaymtPurpose.AddLine(Txt.Format("Paymt_BatchCount", nCount));
			}

			return vPaymtPurpose;
		}

		/// <summary>
		/// Appends a line to the payment purpose.
		/// </summary>
		public void AppendPaymtPurpose(string sPaymtPurposeLine) {
			if (m_aPaymtPurpose == null) {
				m_aPaymtPurpose = new SwiftTextLines();
			}

			// Appends without repacking or tag parsing, so a tag-like line added here stays plain
			// text until the purpose is next parsed, for example after a save and load.
			m_aPaymtPurpose.AddLine(sPaymtPurposeLine);

			OnCategoryTokenChanged();
			SetDirty();
		}

		/// <summary>
		/// Provides a default display value of the payment purpose as a single string.
		/// </summary>
		public string PaymtPurposeDisplayString {
			get {
				return m_aPaymtPurpose.Pack();
			}
		}

		/// <summary>
		/// Replaces the month placeholders in the payment purpose with the current,
		/// previous or next month.
		/// </summary>
		public void PaymtPurposeReplacePlaceholders() {
			// Placeholders are replaced per line: AM/JJJJ by the current month, VM/JJJJ by the
			// previous and FM/JJJJ by the next, each as MM/yyyy. AddMonths handles the year
			// change, so in January VM gives December of the previous year.
			DateTime tNow = DateTime.Today;
			DateTime tPreviousMonth = tNow.AddMonths(-1);
			DateTime tNextMonth = tNow.AddMonths(1);

			// The slash is escaped so it appears literally instead of being replaced by the
			// culture's date separator.
			string sNowReference = tNow.ToString(@"MM\/yyyy");
			string sLastReference = tPreviousMonth.ToString(@"MM\/yyyy");
			string sNextReference = tNextMonth.ToString(@"MM\/yyyy");

			bool fTransformed = false;
			for (int nLine = 0; nLine < m_aPaymtPurpose.Count; nLine++) {
				string sText = m_aPaymtPurpose[nLine];
				bool fTranslationFound = false;

				if (sText.Contains("AM/JJJJ")) {
					sText = sText.Replace("AM/JJJJ", sNowReference);
					fTranslationFound = true;
				}
				if (sText.Contains("VM/JJJJ")) {
					sText = sText.Replace("VM/JJJJ", sLastReference);
					fTranslationFound = true;
				}
				if (sText.Contains("FM/JJJJ")) {
					sText = sText.Replace("FM/JJJJ", sNextReference);
					fTranslationFound = true;
				}

				if (fTranslationFound) {
					m_aPaymtPurpose[nLine] = sText;
					fTransformed = true;
				}
			}

			// Only when some line actually changed is the suggested category invalidated.
			if (fTransformed) {
				OnCategoryTokenChanged();
			}
		}


		/// <summary>
		/// Read/write the execution date
		/// </summary>
		public SwiftDate ScheduledDate {
			get {
				return m_tScheduledDate;
			}
			set {
				if (value != m_tScheduledDate) {
					m_tScheduledDate = value;
					SetDirty(true);
				}
			}
		}

		/// <summary>
		/// Read the execution date
		/// </summary>
		public virtual SwiftDate Date {
			get {
				return m_tScheduledDate;
			}
		}


		/// <summary>
		/// Read/write the order ID assigned by the bank.
		/// </summary>
		public string OrderID {
			get {
				return m_sOrderID;
			}
			set {
				string sOrderID = Model.Trim(value);
				if (sOrderID != m_sOrderID) {
					m_sOrderID = sOrderID;
					SetDirty();
				}
			}
		}

		// SEPA
		// http://www.europeanpaymentscouncil.eu/knowledge_bank_detail.cfm?documents_id=232

		/// <summary>
		/// Read/write the unique end-to-end-transaction identifier if supported by the payment class.
		/// </summary>
		public string EndToEndId {
			get {
				return m_sEndToEndId;
			}
			set {
				string sEndToEndId = Model.Trim(value);

				if (sEndToEndId != m_sEndToEndId) {
					m_sEndToEndId = sEndToEndId;
					SetDirty();
				}
			}
		}

		/// <summary>
		/// Read/write the identifier of the group of payments (DTAUS originator ID) if supported by the payment class.
		/// </summary>
		public string PmtInfId {
			get {
				return m_sPmtInfId;
			}
			set {
				string sPmtInfId = Model.Trim(value);
				// NONREF is taken as no reference, the same mapping the statement loaders and the
				// KREF parsing apply, so the field holds null rather than that marker.
				if (sPmtInfId == "NONREF")
					sPmtInfId = null;

				if (sPmtInfId != m_sPmtInfId) {
					m_sPmtInfId = sPmtInfId;
					SetDirty();
				}
			}
		}

		/// <summary>
		/// Read/write the unique SEPA mandate Identification if supported by the payment class.
		/// </summary>
		public string MandateId {
			get {
				return m_sMandateId;
			}
			set {
				// Mandate and creditor IDs are normalised with Model.Squeeze like account numbers;
				// unlike those, they play no part in the suggested category.
				string sMandateId = Model.Squeeze(value);
				if (sMandateId != m_sMandateId) {
					m_sMandateId = sMandateId;
					SetDirty();
				}
			}
		}

		/// <summary>
		/// Read/write the mandate date of signature if supported by the payment class.
		/// </summary>
		public SwiftDate MandateDateOfSignature {
			get {
				return m_tMandateDateOfSignature;
			}
			set {
				if (value != m_tMandateDateOfSignature) {
					m_tMandateDateOfSignature = value;
					SetDirty();
				}
			}
		}

		/// <summary>
		/// Read/write the SEPA creditor id.
		/// </summary>
		public string CreditorId {
			get {
				return m_sCreditorId;
			}
			set {
				string sCreditorId = Model.Squeeze(value);
				if (sCreditorId != m_sCreditorId) {
					m_sCreditorId = sCreditorId;
					SetDirty();
				}
			}
		}

		/// <summary>
		/// Read/write the SEPA category purpose code
		/// </summary>
		public string PurposeCode {
			get {
				return m_sPurpCd;
			}
			set {
				if (value != m_sPurpCd) {
					m_sPurpCd = value;
					SetDirty();
				}
			}
		}

		/// <summary>
		/// Read/write the SEPA direct debit local instrument code
		/// </summary>
		public string LocalInstrumentCode {
			get {
				return m_sLclInstrmCd;
			}
			set {
				if (value != m_sLclInstrmCd) {
					m_sLclInstrmCd = value;
					SetDirty();
				}
			}
		}

		/// <summary>
		/// Read/write the SEPA direct debit sequence type
		/// </summary>
		public string SequenceType {
			get {
				return m_sSqTp;
			}
			set {
				if (value != m_sSqTp) {
					m_sSqTp = value;
					SetDirty();
				}
			}
		}


		/// <summary>
		/// Read/write the ZKA payment method
		/// </summary>
		public string IntRemittMethod {
			get {
				// An unset method reads as "00" while the field itself stays null, so
				// _GetSepaPaymtPurpose writes no PTMT line for it.
				return m_sPaymtMethod ?? "00";
			}
			set {
				if (value != m_sPaymtMethod) {
					m_sPaymtMethod = value;
					SetDirty();
				}
			}
		}


		/// <summary>
		/// Read/write the DTAZV instruction to the bank, as text
		/// </summary>
		public string IntRemittInstruction {
			get {
				return m_sIntRemittInstruction;
			}
			set {
				string sInstruction = Model.Trim(value);
				if (sInstruction != m_sIntRemittInstruction) {
					m_sIntRemittInstruction = sInstruction;
					SetDirty();
				}
			}
		}

		/// <summary>
		/// Read/write the party the payment is finally for (a debit) or from (a credit), when it
		/// is another than the payee or payer (SEPA ultimate creditor or debtor)
		/// </summary>
		public string UltimatePayeePayerName {
			get {
				return m_sUltimateName;
			}
			set {
				string sName = Model.Trim(value);
				if (sName != m_sUltimateName) {
					m_sUltimateName = sName;
					SetDirty();
				}
			}
		}


		/// <summary>
		/// Read/write the DTAZV cost bearer
		/// </summary>
		public IntRemittCostBearer CostBearer {
			get {
				// The cost bearer only applies to outgoing DTAZV payments; for any other class or
				// direction the getter reports IntRemittCostBearer.Null whatever is stored, and
				// the setter ignores the value.
				if (m_nPaymtClass != PaymtClass.DTAZV || !m_fDebit) {
					return IntRemittCostBearer.Null;
				} else {
					return m_nCostBearer;
				}
			}
			set {
				if (m_nPaymtClass != PaymtClass.DTAZV || !m_fDebit) {
					return;
				} else if (value != m_nCostBearer) {
					m_nCostBearer = value;
					SetDirty();
				}
			}
		}

		/// <summary>
		/// Read/write the DTAZV cost bearer code
		/// </summary>
		public string CostBearerCode {
			get {
				// Goes through the CostBearer property, so its class and direction rules hold for
				// the code as well.
				return IntRemittCostBearerConverter.ToCode(CostBearer);
			}
			set {
				CostBearer = IntRemittCostBearerConverter.FromCode(value);
			}
		}

		/// <summary>
		/// Read/write the payee/payer bank name, if available
		/// </summary>
		public string PayeePayerBankName {
			get {
				string sBankName = m_sPayeeBankName;
				// An explicitly stored bank name wins; otherwise the name is looked up by bank
				// code when that is a valid German one, and as a last resort by treating the
				// account number as an IBAN. Lookups are not cached, so each read repeats them.
				if (sBankName == null && Model.IsValidGermanBankCode(m_sPayeeBankCode)) {
					sBankName = Model.FindBankName(m_sPayeeBankCode, false);
				}
				if (sBankName == null) {
					sBankName = Model.FindBankNameByIBAN(m_sPayeeAcctNo, false);
				}
				return sBankName;
			}
			set {
				string sPayeeBankName = Model.Trim(value);
				if (sPayeeBankName != m_sPayeeBankName) {
					m_sPayeeBankName = sPayeeBankName;
					SetDirty();
				}
			}
		}

		/// <summary>
		/// Read/write the street line of the payee/payer bank address
		/// </summary>
		public string PayeePayerBankAddressStreet {
			get {
				return m_sPayeeBankAddressStreet;
			}
			set {
				string sPayeeBankAddressStreet = Model.Trim(value);
				if (sPayeeBankAddressStreet != m_sPayeeBankAddressStreet) {
					m_sPayeeBankAddressStreet = sPayeeBankAddressStreet;
					SetDirty();
				}
			}
		}

		/// <summary>
		/// Read/write the city line of the payee/payer bank address
		/// </summary>
		public string PayeePayerBankAddressCity {
			get {
				return m_sPayeeBankAddressCity;
			}
			set {
				string sPayeeBankAddressCity = Model.Trim(value);
				if (sPayeeBankAddressCity != m_sPayeeBankAddressCity) {
					m_sPayeeBankAddressCity = sPayeeBankAddressCity;
					SetDirty();
				}
			}
		}

        /// <summary>
        /// Read/write the complete payee/payer bank address as a multiline string
        /// </summary>
		public string PayeePayerBankAddress {
			get {
				return m_sPayeeBankAddressCity == null ?
						m_sPayeeBankAddressStreet :
						m_sPayeeBankAddressStreet + Environment.NewLine + m_sPayeeBankAddressCity;
			}
			set {
				string sPayeeBankAddressStreet;
				string sPayeeBankAddressCity;
				_SplitAddress(Model.Trim(value), out sPayeeBankAddressStreet, out sPayeeBankAddressCity);
				PayeePayerBankAddressStreet = sPayeeBankAddressStreet;
				PayeePayerBankAddressCity = sPayeeBankAddressCity;
			}
		}


		// Category

		/// <summary>
		/// Read/write the category assigned by the user and overriding the category autoassignment.
		/// </summary>
		public string UserCategory {
			get {
				return m_sUserCategory;
			}
			set {
				// Special names are mapped to storage values: the auto, need and root category
				// names clear the user category to null so the suggestion applies, and the omit
				// name becomes an empty string, which AutoCategory returns as is and GetPaymtText
				// shows as the omit name.
				string sUserCategory = value;
				if (sUserCategory != null)
					sUserCategory = sUserCategory.Trim();
				if (sUserCategory == Categories.AutoCategoryFullName ||
						sUserCategory == Categories.NeedCategoryFullName ||
						sUserCategory == Categories.RootCategoryFullName)
					sUserCategory = null;
				else if (sUserCategory == Categories.OmitCategoryFullName)
					sUserCategory = "";

				// set category
				if (sUserCategory != m_sUserCategory) {
					// create category tree if it doesn't exist
					Model.Categories.AutoAddCategory(sUserCategory);

					// AutoAddCategory runs before the value is stored, so the named category
					// exists in the tree once the payment refers to it; an unchanged value skips
					// both steps.
					m_sUserCategory = sUserCategory;
					SetDirty();
				}
			}
		}

		/// <summary>
		/// Returns the user assigned category, or else the suggested category. This is a read-only value.
		/// </summary>
		public string AutoCategory {
			get {
				// An empty user category (omit) is not null, so it blocks the suggestion and is
				// returned unchanged.
				return m_sUserCategory ?? SuggestedCategory;
			}
		}

		/// <summary>
		/// The icons of the category the payment counts for and of its user category; null
		/// without category or icon.
		/// </summary>
		public string AutoCategoryIconName {
			get { return _GetCategoryIconName(AutoCategory); }
		}

		/// <summary>
		/// The colour of that icon; categories keep none, so the theme's colour applies (null).
		/// </summary>
		public string AutoCategoryIconColor {
			get { return null; }
		}

		public string UserCategoryIconName {
			get { return _GetCategoryIconName(m_sUserCategory); }
		}

		private string _GetCategoryIconName(string sCategory) {
			// Null or empty names have no icon, and a name not found among the categories yields
			// null through the null-conditional access.
			return String.IsNullOrEmpty(sCategory) ? null : Model.Categories.FindCategory(sCategory)?.EffectiveIconName;
		}

		/// <summary>
		/// The colour of the user category's icon: null, as the categories give their icons no
		/// colour of their own.
		/// </summary>
		public string UserCategoryIconColor {
			get { return null; }
		}

		public string SuggestedCategory {
			get {
				// The cache is valid only while its stamp equals the static
				// Categories.CategorizerVersion; when the categorizer version changes, each
				// payment recomputes on its next read, and a null suggestion is cached just like a
				// found one.
				if (m_nCategorizerVersion != Categories.CategorizerVersion) {
					string sCategory = _SuggestCategory();
					_CacheSuggestedCategory(sCategory);
				}
				return m_sSuggestedCategory;
			}
		}

		private string _SuggestCategory() {
			// A known payee with its own user category wins over keyword rules; only without one
			// are tokens from name and purpose matched against the categories.
			Payee aPayee = Model.Payees.SearchPayee(m_sPayeeName, m_sPayeeAcctNo, m_sPayeeBankCode, 3);
			if (aPayee != null && aPayee.UserCategory != null) {
				return aPayee.UserCategory;
			}

			List<string> vTokens = new List<string>();
			AddCategoryTokens(vTokens);

			Category aCategory = Model.Categories.FindMatch(vTokens);
			if (aCategory != null) {
				return aCategory.FullName;
			}

			return null;
		}

		private void _CacheSuggestedCategory(string sCategory) {
			m_nCategorizerVersion = Categories.CategorizerVersion;
			m_sSuggestedCategory = sCategory;
		}

		private void _InvalidateSuggestedCategoryCache() {
			// Clears the suggestion and resets the stamp to the same -1 the field starts with, so
			// the next SuggestedCategory read recomputes.
			m_nCategorizerVersion = -1;
			m_sSuggestedCategory = null;
		}

		protected virtual void OnPayeeSearchAttributeChanged() {
			// Both hooks only invalidate the cache here; overrides need to call the base
			// implementation, or the suggestion can go stale after name, account, bank code or
			// purpose changes.
			_InvalidateSuggestedCategoryCache();
		}

		protected virtual void OnCategoryTokenChanged() {
			_InvalidateSuggestedCategoryCache();
		}

		/// <summary>
		/// Tokens come from the payee name when set and always from the packed purpose text;
		/// subclasses can override to contribute more.
		/// </summary>
		internal virtual void AddCategoryTokens(List<string> vsTokens) {
			// from payee name
			if (m_sPayeeName != null)
				CategoryRule.ExtractKeywords(m_sPayeeName, vsTokens);

			// from payment purpose
			CategoryRule.ExtractKeywords(PaymtPurposeDisplayString, vsTokens);
		}


		// *** GUI PRESENTATION ***

		public override string Caption {
			get {
				string sHeadline;
				string sSubline;
				// Caption and ListSecondaryText each call GetPaymtText and keep one of its two
				// outputs, so every read computes both.
				GetPaymtText(out sHeadline, out sSubline);
				return sHeadline;
			}
		}

		/// <summary>
		/// The list shows the headline of GetPaymtText (the caption) above its subline.
		/// </summary>
		public override string ListSecondaryText {
			get {
				string sHeadline;
				string sSubline;
				GetPaymtText(out sHeadline, out sSubline);
				return sSubline;
			}
		}

		/// <summary>
		/// Get the default text describing the object.
		/// </summary>
		public string PaymtText {
			get {
				return OnGetDefaultPaymtText();
			}
		}


		public abstract PaymtType Type { get; }
		public abstract override PaymtIcon Icon { get; }
		public abstract string TypeCaption { get; }

		protected abstract string OnGetDefaultPaymtText();

		/// <summary>
		/// Gets a display value for this payment. Caller supplies strings to fill in.
		/// </summary>
		public virtual void GetPaymtText(out string sHeadline, out string sSubline) {
			// Works on a clone, so taking the first purpose line as headline and removing it
			// leaves the stored purpose untouched.
			SwiftTextLines vSubline = m_aPaymtPurpose.Clone();
			string sFailover = OnGetDefaultPaymtText();

			string sPayer = PayeePayerName;
			if (sPayer != null) {
				sHeadline = Model.AutoTitleCaps(sPayer);
			} else if (vSubline.Count > 0) {
				sHeadline = Model.AutoTitleCaps(vSubline[0]);
				vSubline.RemoveAt(0);
			} else {
				sHeadline = sFailover;
				sFailover = null;
			}

			string sCategory = AutoCategory;
			if (sCategory != null) {
				// Subline: the auto category (an empty one shown as the omit name), else the
				// remaining purpose lines packed, else the default text, else an empty string. A
				// payment with a name, no category and purpose lines A and B shows the name over
				// the packed A and B.
				sSubline = sCategory == "" ? Categories.OmitCategoryFullName : sCategory;
			} else if (vSubline.Count > 0) {
				sSubline = Model.AutoSentenceCaps(vSubline.Pack());
			} else if (sFailover != null) {
				sSubline = sFailover;
			} else {
				sSubline = "";
			}
		}

		/// <summary>
		/// Read only value for whether to display the payment in italics.
		/// </summary>
		public override bool IsEmphasized {
			get {
				return false;
			}
		}

		/// <summary>
		/// Read only value for whether to display the payment in ghost style.
		/// </summary>
		public override bool IsGhost {
			get {
				return false;
			}
		}


		// *** STATEMENT PROCESSING ***

		/// <summary>
		/// Load the payment with data from a statement line.
		/// </summary>
		public void LoadStmtLine(Acct aAcct, SwiftStatementLine aStmtLine) {
			// Importers capture the old signed value first, assign fields directly without
			// per-field dirty marking or cache hooks, and then invalidate the category cache,
			// notify OnDecValueChanged and mark dirty once at the end.
			decimal dOldDecValue = DecValue;

			m_fDebit = aStmtLine.IsDebit;
			m_dAmount = aStmtLine.Amount.Value;
			m_sCurrencyCode = aAcct.Currency;
			// Name and purpose from the statement may be DTA-encoded; _ConvertDtaEncoding decodes
			// them only when FinConvert recognises that encoding and leaves other text unchanged.
			m_sPayeeName = _ConvertDtaEncoding(Model.Trim(aStmtLine.PayeePayerName));
			m_sPayeeAcctNo = Model.Trim(aStmtLine.PayeePayerAcctNo);
			m_sPayeeBankCode = Model.Trim(aStmtLine.PayeePayerBankCode);
			string sPaymtPurpose = aStmtLine.SepaPaymtPurpose;
			sPaymtPurpose = _ConvertDtaEncoding(sPaymtPurpose);

			// The purpose is split on the platform newline and taken as plain lines without tag
			// parsing; class, country, scheduled date and order ID keep their previous values.
			m_aPaymtPurpose = new SwiftTextLines(sPaymtPurpose, Environment.NewLine);

			string sEndToEndId = Model.Trim(aStmtLine.EndToEndId);
			// NOTPROVIDED and NONREF are the SEPA markers for a missing end-to-end or originator
			// reference and are stored as null.
			if (sEndToEndId == "NOTPROVIDED")
				sEndToEndId = null;
			m_sEndToEndId = sEndToEndId;

			string sPmtInfId = Model.Trim(aStmtLine.OwnerRef);
			if (sPmtInfId == "NONREF")
				sPmtInfId = null;
			m_sPmtInfId = sPmtInfId;

			m_sMandateId = Model.Trim(aStmtLine.MandateId);
			m_sCreditorId = Model.Trim(aStmtLine.CreditorId);

			_InvalidateSuggestedCategoryCache();

			OnDecValueChanged(dOldDecValue);
			SetDirty();
		}

		/// <summary>
		/// Converts DTA encoded text, if it is DTA encoded
		/// </summary>
		private string _ConvertDtaEncoding(string sText) {
			if (sText != null && FinConvert.IsDta(sText)) {
				sText = FinConvert.FromDta(sText);
			}
			return sText;
		}

		/// <summary>
		/// Similar to \ref LoadStmtLine given a SEPA entry.
		/// </summary>
		public void LoadCamtEntry(SepaStatementEntry aCamtNtry, SepaTransactionDetails aCamtTx, bool fSplit) {
			decimal dOldDecValue = DecValue;

			// With fSplit the single transaction's amount is used, otherwise the entry's total: a
			// batch entry of 300 made of three transactions of 100 gives 300 unsplit and 100 per
			// transaction when split.
			SepaAmount aAmount = fSplit ? aCamtTx.TransactionAmount : aCamtNtry.Amount;
			m_fDebit = (aAmount.CreditDebitIndicator == SepaCreditDebitIndicator.DBIT);
			m_dAmount = aAmount.Amount;
			m_sCurrencyCode = aAmount.Currency;

			string sPmtInfId = aCamtNtry.BatchPaymentInformationIdentification;
			if (sPmtInfId == "NONREF")
				sPmtInfId = null;
			m_sPmtInfId = sPmtInfId;

			m_sMandateId = aCamtTx.MandateIdentification;
			m_sCreditorId = aCamtTx.Creditor.CreditorSchemeIdentification;

			string sEndToEndId = Model.Trim(aCamtTx.EndToEndId);
			if (sEndToEndId == "NOTPROVIDED")
				sEndToEndId = null;
			m_sEndToEndId = sEndToEndId;

			SepaAccount aPayeeAccount;
			SepaFinancialInstitutionIdentification aPayeeAgent;
			// A reversal, or a transaction with a return reason code, counts as returned and swaps
			// whose data describes the counterparty.
			bool fReturned = aCamtNtry.ReversalIndicator || !String.IsNullOrEmpty(aCamtTx.ReturnInformationReasonCode);

			// XOR picks the counterparty: an unreturned debit takes the creditor (whom this
			// account paid), an unreturned credit the debtor (who paid in), a returned debit the
			// debtor and a returned credit the creditor, since the money moved the other way.
			if (m_fDebit ^ fReturned) {
				m_sPayeeName = Model.Trim(aCamtTx.Creditor.Name);
				aPayeeAccount = aCamtTx.CreditorAccount;
				aPayeeAgent = aCamtTx.CreditorAgent;
			} else {
				m_sPayeeName = Model.Trim(aCamtTx.Debtor.Name);
				aPayeeAccount = aCamtTx.DebtorAccount;
				aPayeeAgent = aCamtTx.DebtorAgent;
			}

			if (m_sPayeeName == "NONREF")
				m_sPayeeName = null;

			m_sPayeeAcctNo = aPayeeAccount.IBAN.IBAN;
			if (m_sPayeeAcctNo == null) {
				string sAcctIdOther = Model.Trim(aPayeeAccount.OtherId);
				if (sAcctIdOther != null) {
					// Without an IBAN the other account ID is used as is, except an 18-digit
					// numeric BBAN, of which only the part from index 8 on is kept, so 18 digits
					// leave the last 10.
					if (sAcctIdOther.Length == 18 && SepaUtil.IsNumeric(sAcctIdOther) && aPayeeAccount.OtherSchemeNameCode == "BBAN") {
						// 18 numeric chars: bank code followed by account number
						m_sPayeeAcctNo = sAcctIdOther.Substring(8);
					} else {
						m_sPayeeAcctNo = sAcctIdOther;
					}
				}
			}

			// The bank code falls back from BIC to clearing system member ID to the agent's other
			// ID, keeping the first non-null value.
			m_sPayeeBankCode = aPayeeAgent.BIC.BIC;
			if (m_sPayeeBankCode == null) {
				m_sPayeeBankCode = Model.Trim(aPayeeAgent.ClearingSystemMemberIdentification);
			}
			if (m_sPayeeBankCode == null) {
				m_sPayeeBankCode = Model.Trim(aPayeeAgent.OtherId);
			}

			// The purpose code goes through its setter and only when present, so an entry without
			// one keeps any code already set.
			string sPurpCd = Model.Trim(aCamtTx.PurposeCode);
			if (sPurpCd != null)
				PurposeCode = sPurpCd;

			string sPmtPurp = Model.Trim(aCamtTx.CreditorReferenceInformation);
			if (sPmtPurp == null) {
				sPmtPurp = Model.Trim(aCamtTx.RemittanceInformation);
			}

			// Purpose text is the creditor reference first, else the remittance text; a batch
			// entry with neither gets the generated batch purpose, while a non-batch entry with
			// neither keeps its existing purpose lines.
			if (sPmtPurp == null && aCamtNtry.Batch) {
				m_aPaymtPurpose = CreateBatchPaymtPurpose(aCamtNtry.BatchNumberOfTransactions);
			} else if (sPmtPurp != null) {
				m_aPaymtPurpose = new SwiftTextLines(sPmtPurp, Environment.NewLine);
			}

			_InvalidateSuggestedCategoryCache();

			OnDecValueChanged(dOldDecValue);
			SetDirty();
		}

		/// <summary>
		/// Fill in payment data from an \ref FinRemitt object.
		/// </summary>
		public void ImportFinRemitt(FinRemitt aRemitt) {
			decimal dOldDecValue = DecValue;

			// An imported remittance always becomes DTAUS with German payee country; its IsDebit
			// flag is inverted, so a remittance flagged as debit becomes an incoming payment
			// (Debit false) here.
			m_nPaymtClass = PaymtClass.DTAUS;
			m_fDebit = !aRemitt.IsDebit;
			m_dAmount = aRemitt.Amount.Value;
			m_sCurrencyCode = aRemitt.Amount.Currency;
			m_sPayeeName = aRemitt.PayeePayerName;
			m_sPayeeAcctNo = aRemitt.PayeePayerAcct.AcctNo;
			m_sPayeeBankCode = aRemitt.PayeePayerAcct.BankCode;
			m_sPayeeCountryCode = "DE";
			m_aPaymtPurpose = new SwiftTextLines(aRemitt.PaymtPurpose);
			m_tScheduledDate = aRemitt.ScheduledDate;
			m_sOrderID = aRemitt.OrderID;

			_InvalidateSuggestedCategoryCache();

			OnDecValueChanged(dOldDecValue);
			SetDirty();
		}

		/// <summary>
		/// Write the XML of a DTAUS remittance order.
		/// </summary>
		private bool _CreateRemittXml(XmlWriter aXmlWriter, OutboxOrderType nOrderType) {
			// Writes the DTAUS order body: ordering account, counterparty account and name,
			// amount, purpose lines, optional scheduled date and, for cancellations, the order ID.
			// It always reports success.
			aXmlWriter.WriteStartElement("OrderingCustAcct");
			aXmlWriter.WriteElementString("AcctNo", m_aAcct.AcctNo);
			aXmlWriter.WriteStartElement("BankID");
			aXmlWriter.WriteElementString("CountryCode", m_aAcct.CountryCode);
			if (m_aAcct.BankCode != null) {
				aXmlWriter.WriteElementString("BankCode", m_aAcct.BankCode);
			}
			aXmlWriter.WriteEndElement();
			aXmlWriter.WriteEndElement();

			// Element names follow the direction: Debit true writes PayerAcct and PayerName, false
			// writes PayeeAcct and PayeeName, each holding this payment's counterparty data.
			aXmlWriter.WriteStartElement(m_fDebit ? "PayerAcct" : "PayeeAcct");
			aXmlWriter.WriteElementString("AcctNo", m_sPayeeAcctNo);
			aXmlWriter.WriteStartElement("BankID");
			aXmlWriter.WriteElementString("CountryCode", m_sPayeeCountryCode);
			if (m_sPayeeBankCode != null) {
				aXmlWriter.WriteElementString("BankCode", m_sPayeeBankCode);
			}
			aXmlWriter.WriteEndElement();
			aXmlWriter.WriteEndElement();

			aXmlWriter.WriteElementString(m_fDebit ? "PayerName" : "PayeeName", m_sPayeeName);

			aXmlWriter.WriteStartElement("Amount");
			// The amount is formatted with '.' as decimal separator regardless of culture.
			aXmlWriter.WriteElementString("Value", SwiftAmt.Format(m_dAmount, '.', -1));
			aXmlWriter.WriteElementString("Currency", m_sCurrencyCode);
			aXmlWriter.WriteEndElement();

			if (m_aPaymtPurpose.Count > 0) {
				aXmlWriter.WriteStartElement("PaymtPurpose");
				for (int i = 0; i < m_aPaymtPurpose.Count; i++) {
					string sPaymtPurposeLine = m_aPaymtPurpose[i];
					aXmlWriter.WriteElementString("PaymtPurposeLine", sPaymtPurposeLine);
				}
				aXmlWriter.WriteEndElement(); // PaymtPurpose
			}

			if (!m_tScheduledDate.IsNull) {
				aXmlWriter.WriteElementString("ScheduledDate", m_tScheduledDate.ToString(SwiftDateFormat.YYYYMMDD_DASH));
			}
			// Only the two cancellation order types carry the order ID; other types omit it even
			// when one is set.
			if (nOrderType == OutboxOrderType.CancelPostdatedSingRemitt ||
					nOrderType == OutboxOrderType.CancelStandingOrder) {
				if (m_sOrderID != null) {
					aXmlWriter.WriteElementString("OrderID", m_sOrderID);
				}
			}

			return true;
		}

		internal SepaWellKnownMessageInfos ChooseSepaZkaFormat(OutboxOrderType nOrderType) {
			// 0 means no format chosen; the fallback switch below tests for it, and it is what
			// gets returned for order types that switch does not list.
			SepaWellKnownMessageInfos nZkaFormat = 0;

			// see if host determined the file format for us
			OnlineContact aOrderContact = m_aAcct.OrderContact;
			if (aOrderContact != null) {
				string sSupFormats = "Supported_PainFormats";

				string sLocalInstr;
				// For direct debits the parameter name is extended by the local instrument, for
				// example Supported_PainFormats_CORE, so the host can name a format per
				// instrument.
				if (nOrderType == OutboxOrderType.SepaSingDirDeb || nOrderType == OutboxOrderType.SepaMultDirDeb) {
					sLocalInstr = LocalInstrumentCode;
					if (sLocalInstr != null) {
						sSupFormats += '_' + sLocalInstr;
					}
				}

				string sFmt = aOrderContact.GetOrderParameter(nOrderType, sSupFormats);
				if (sFmt != null && sFmt != "") {
					// Only the part before the first colon names the format: a value a:b yields a,
					// and a value without colon is used whole.
					int nSepar = sFmt.IndexOf(':');
					if (nSepar >= 0)
						sFmt = sFmt.Substring(0, nSepar);

					nZkaFormat = SepaMessageInfo.GetZkaWellKnownMessageInfo(sFmt);
				}
			}

			// if host is still unknown, provide some sensible presetting
			if (nZkaFormat == 0) {
				// Fallback when the host gives no usable format: transfer and standing-order types
				// use pain.001.002.03, direct-debit types pain.008.002.02.
				switch (nOrderType) {
					case OutboxOrderType.SepaSingRemitt:
					case OutboxOrderType.SepaMultRemitt:
					case OutboxOrderType.SepaSetupStandingOrder:
					case OutboxOrderType.SepaModifyStandingOrder:
					case OutboxOrderType.SepaCancelStandingOrder:
					case OutboxOrderType.SepaCancelPostdatedSingRemitt:
					case OutboxOrderType.SepaReclassification:
						nZkaFormat = SepaWellKnownMessageInfos.Pain_001_002_03;
						break;
					case OutboxOrderType.SepaSingDirDeb:
					case OutboxOrderType.SepaMultDirDeb:
					case OutboxOrderType.SepaCancelPostdatedSingDirDeb:
					case OutboxOrderType.SepaSetupStandingDirDeb:
					case OutboxOrderType.SepaModifyStandingDirDeb:
					case OutboxOrderType.SepaCancelStandingDirDeb:
						nZkaFormat = SepaWellKnownMessageInfos.Pain_008_002_02;
						break;
				}
			}

			return nZkaFormat;
		}

		/// <summary>
		/// Checks whether this payment can become a SEPA message, collecting a localised message
		/// for each failed rule instead of stopping at the first; without an account it returns
		/// false with no messages.
		/// </summary>
		public bool CanCreateSepa(bool fValidateScheduleDate = false, ICollection<string> vsErrors = null) {
			if (m_aAcct == null)
				return false;

			// Callers that only need the verdict may pass null; a throwaway list keeps the Add
			// calls below unconditional.
			if (vsErrors == null)
				vsErrors = new List<string>();

			bool fCanCreate = true;

			// DEBTOR (Payer, Originator)
			if (!SepaIBAN.IsValid(m_aAcct.IBAN)) {
				// required to be SEPA conform and valid
				vsErrors.Add(Txt.Get("Paymt_ErrorOwnerIBAN"));
				fCanCreate = false;
			}

			// required to be SEPA conform and valid
			if (!SepaBIC.IsValid(m_aAcct.BIC)) {
				vsErrors.Add(Txt.Get("Paymt_ErrorOwnerBIC"));
				fCanCreate = false;
			}

			if (String.IsNullOrEmpty(m_aAcct.Currency)) {
				vsErrors.Add(Txt.Get("Paymt_ErrorOwnerAcctCurrency"));
				fCanCreate = false;
			}

			// The amount must be positive and at most 999999999.99: 0 or a negative value fails,
			// and 999999999.99 is the largest value that passes.
			if (m_dAmount <= 0 ||
					  m_dAmount > 999999999.99m) {
				vsErrors.Add(Txt.Get("Paymt_ErrorAmount"));
				fCanCreate = false;
			}


			// SEPA here accepts only EUR payments.
			if (m_sCurrencyCode != "EUR") {
				vsErrors.Add(Txt.Get("Paymt_ErrorCurrency"));
				fCanCreate = false;
			}

			if (String.IsNullOrEmpty(m_sPayeeName)) {
				// CreditorName / DebtorName required
				vsErrors.Add(Txt.Get("Paymt_ErrorPayeePayerName"));
				fCanCreate = false;
			}

			if (!SepaIBAN.IsValid(m_sPayeeAcctNo)) {
				// CreditorAccountIBAN / DebtorAccountIBAN
				// required to be SEPA conform and valid
				vsErrors.Add(Txt.Get("Paymt_ErrorPayeePayerIBAN"));
				fCanCreate = false;
			}

			if (!SepaBIC.IsValid(m_sPayeeBankCode)) {
				// CreditorAgentBIC / DebtorAgentBIC
				// required to be SEPA conform and valid
				vsErrors.Add(Txt.Get("Paymt_ErrorPayeePayerBIC"));
				fCanCreate = false;
			}

			// Incoming SEPA payments are direct debits and additionally need mandate ID, signature
			// date, a valid creditor ID, local instrument and sequence type.
			if (!m_fDebit) {
				if (String.IsNullOrEmpty(m_sMandateId)) {
					// MandateIdentification
					vsErrors.Add(Txt.Get("Paymt_ErrorMandateID"));
					fCanCreate = false;
				}

				if (m_tMandateDateOfSignature.IsNull) {
					// DateOfSignature
					vsErrors.Add(Txt.Get("Paymt_ErrorMandateDate"));
					fCanCreate = false;
				}

				if (!SepaCreditorID.IsValid(m_sCreditorId)) {
					// CreditorSchemeIdentification
					vsErrors.Add(Txt.Get("Paymt_ErrorCreditorID"));
					fCanCreate = false;
				}

				if (m_sLclInstrmCd == null) {
					// LocalInstrument
					vsErrors.Add(Txt.Get("Paymt_ErrorLocalInstrumentCode"));
					fCanCreate = false;
				}

				if (m_sSqTp == null) {
					// Sequence Type
					vsErrors.Add(Txt.Get("Paymt_ErrorSequenceType"));
					fCanCreate = false;
				}
			}


			// check payment schedule date against the limitations
			if (fValidateScheduleDate) {
				// Only with fValidateScheduleDate is Date checked against PaymtLimits for this
				// Type and class; local instrument and sequence type are passed only for direct
				// debits and are null for transfers.
				PaymtLimits aPaymtLimits = new PaymtLimits(Type, m_nPaymtClass);


				string sScheduleError = aPaymtLimits.ValidateSepaScheduleDate(
					Date.ToDateTime(),
					m_fDebit ? null : LocalInstrumentCode,
					m_fDebit ? null : SequenceType
				);


				if (sScheduleError != null) {
					vsErrors.Add(sScheduleError);
					fCanCreate = false;
				}
			}

			return fCanCreate;
		}

		/// <summary>
		/// Create a SEPA payment initiation containing this payment, or null if that is not possible.
		/// </summary>
		public SepaPaymentInitiation CreateSepa(SepaMessageInfo aMessageInfo) {
			// Validation runs first without collecting messages; building then goes top-down,
			// payment information created from the initiation and the transaction from the payment
			// information, each added to its parent, and any exception turns the whole result into
			// null.
			if (!CanCreateSepa())
				return null;

			try {
				SepaPaymentInitiation aPain = CreateSepaPaymentInitiation(aMessageInfo);
				SepaPaymentInformation aPmtInf = CreateSepaPaymentInformation(aPain);
				aPain.PaymentInformations.Add(aPmtInf);
				SepaTransactionInformation aTxInf = CreateSepaTransactionInformation(aPmtInf);
				aPmtInf.TransactionInformations.Add(aTxInf);

				return aPain;
			} catch {
				return null;
			}
		}

		public SepaPaymentInitiation CreateSepaPaymentInitiation(SepaMessageInfo aMessageInfo, string sInitiatorName = null) {
			SepaPaymentInitiation aPain = (SepaPaymentInitiation)aMessageInfo.NewMessage();
			// The originator ID, when present, also becomes the message identification after
			// passing through SepaUtil.EnforceIdentification.
			if (!String.IsNullOrEmpty(m_sPmtInfId))
				aPain.MessageIdentification = SepaUtil.EnforceIdentification(m_sPmtInfId);

			if (String.IsNullOrEmpty(sInitiatorName)) {
				sInitiatorName = m_aAcct.AcctHolderName;
			}
			aPain.InitiatingParty.Name = SepaUtil.EnforceName(sInitiatorName);

			return aPain;
		}

		public SepaPaymentInformation CreateSepaPaymentInformation(SepaPaymentInitiation aPain, SepaTriState nBatchBookg = 0) {
			SepaPaymentInformation aPaymtInf = aPain.NewPaymentInformation();

			// Batch booking stays at the default value 0 unless the caller passes another
			// tri-state value.
			aPaymtInf.BatchBooking = nBatchBookg;

			if (!String.IsNullOrEmpty(m_sPmtInfId))
				aPaymtInf.PaymentInformationIdentification = SepaUtil.EnforceIdentification(m_sPmtInfId);

			// DEBTOR/ORGINATOR PARTY
			string sAcctHolder = SepaUtil.EnforceName(m_aAcct.AcctHolderName);

			SwiftDate tSchedDate = Date;
			// The concrete class follows the message type: for a credit transfer the own account
			// is the debtor side, for a direct debit the creditor side, with local instrument and
			// sequence type added only when set. A null scheduled date leaves the requested date
			// unset.
			if (aPaymtInf is SepaCreditTransferPaymentInformation) {
				SepaCreditTransferPaymentInformation aCTPaymtInf = (SepaCreditTransferPaymentInformation)aPaymtInf;
				if (!tSchedDate.IsNull)
					aCTPaymtInf.RequestedExecutionDate = tSchedDate.ToDateTime();
				aCTPaymtInf.Debtor.Name = sAcctHolder;
				aCTPaymtInf.DebtorAccountIBAN = new SepaIBAN(m_aAcct.IBAN);
				aCTPaymtInf.DebtorAccountCurrency = m_aAcct.Currency;
				aCTPaymtInf.DebtorAgentBIC = new SepaBIC(m_aAcct.BIC);
			} else {
				SepaDirectDebitPaymentInformation aDDPaymtInf = (SepaDirectDebitPaymentInformation)aPaymtInf;
				if (!tSchedDate.IsNull)
					aDDPaymtInf.RequestedCollectionDate = tSchedDate.ToDateTime();
				aDDPaymtInf.Creditor.Name = sAcctHolder;
				aDDPaymtInf.CreditorAccountIBAN = new SepaIBAN(m_aAcct.IBAN);
				aDDPaymtInf.CreditorAccountCurrency = m_aAcct.Currency;
				aDDPaymtInf.CreditorAgentBIC = new SepaBIC(m_aAcct.BIC);

				if (m_sLclInstrmCd != null)
					aDDPaymtInf.LocalInstrumentCode = m_sLclInstrmCd;

				if (m_sSqTp != null)
					aDDPaymtInf.SequenceType = m_sSqTp;
			}

			return aPaymtInf;
		}

		public SepaTransactionInformation CreateSepaTransactionInformation(SepaPaymentInformation aPmtInf) {
			SepaTransactionInformation aTxInfo = aPmtInf.NewTransactionInformation();

			// Standard SEPA fields
			aTxInfo.Amount = m_dAmount;
			aTxInfo.AmountCurrency = m_sCurrencyCode;

			// settle purpose
			if (m_aPaymtPurpose != null && m_aPaymtPurpose.Count > 0) {
				// The purpose is packed into one string, passed through SepaUtil.EnforceCharset
				// with '.' as replacement, and text over 140 characters is cut to 140 and trimmed,
				// so 150 characters end up as at most 140.
				string sRemittanceInformation = SepaUtil.EnforceCharset(m_aPaymtPurpose.Pack(), '.');
				if (sRemittanceInformation.Length > MAXPAYMTPURPOSECHARS) {
					sRemittanceInformation = sRemittanceInformation.Substring(0, MAXPAYMTPURPOSECHARS).Trim();
				}
				aTxInfo.RemittanceInformation = sRemittanceInformation;
			}

			aTxInfo.EndToEndId = SepaUtil.EnforceIdentification(m_sEndToEndId);

			// DEBTOR/CREDITOR PARTY
			string sPartyName = SepaUtil.EnforceName(m_sPayeeName);
			string sFinInstBIC = m_sPayeeBankCode;

			// The purpose code is set only on credit transfers; for direct debits the counterparty
			// is the debtor, the creditor ID goes on transaction level when set, and the mandate
			// is always filled from the stored ID and signature date.
			if (aTxInfo is SepaCreditTransferTransactionInformation) {
				aTxInfo.PurposeCode = m_sPurpCd;
				SepaCreditTransferTransactionInformation aCTTxInfo = (SepaCreditTransferTransactionInformation)aTxInfo;
				aCTTxInfo.Creditor.Name = sPartyName;
				aCTTxInfo.CreditorAccountIBAN = new SepaIBAN(m_sPayeeAcctNo);
				aCTTxInfo.CreditorAgentBIC = new SepaBIC(sFinInstBIC);
			} else {
				SepaDirectDebitTransactionInformation aDDTxInfo = (SepaDirectDebitTransactionInformation)aTxInfo;
				aDDTxInfo.Debtor.Name = sPartyName;
				aDDTxInfo.DebtorAccountIBAN = new SepaIBAN(m_sPayeeAcctNo);
				aDDTxInfo.DebtorAgentBIC = new SepaBIC(sFinInstBIC);

				string sCidTxOrPaymtInf = m_sCreditorId;
				if (sCidTxOrPaymtInf != null) {
					aDDTxInfo.CreditorSchemeIdentification = SepaUtil.EnforceIdentification(sCidTxOrPaymtInf);
				}

				// The mandate ID is squeezed before enforcement, the same normalisation the
				// MandateId setter applies.
				string sMandateId = SepaUtil.EnforceIdentification(Model.Squeeze(m_sMandateId));
				aDDTxInfo.MandateIdentification = sMandateId;
				aDDTxInfo.MandateDateOfSignature = m_tMandateDateOfSignature.ToDateTime();
			}

			return aTxInfo;
		}

		public void ImportSepa(SepaPaymentInformation aPmtInf, SepaTransactionInformation aTxInfo) {
			decimal dOldDecValue = DecValue;

			// The message type fixes the direction: credit transfers import as outgoing (Debit
			// true), direct debits as incoming (Debit false). Fields the message does not carry,
			// such as address or order ID, keep their previous values.
			m_nPaymtClass = PaymtClass.SEPA;
			if (aPmtInf.MessageType == SepaMessageType.CreditTransfer) {
				_ImportSepaCreditTransfer((SepaCreditTransferPaymentInformation)aPmtInf, (SepaCreditTransferTransactionInformation)aTxInfo);
			} else {
				_ImportSepaDirectDebit((SepaDirectDebitPaymentInformation)aPmtInf, (SepaDirectDebitTransactionInformation)aTxInfo);
			}

			_InvalidateSuggestedCategoryCache();

			OnDecValueChanged(dOldDecValue);
			SetDirty();
		}

		/// <summary>
		/// Copies counterparty, amount, purpose and purpose code from the transaction and the
		/// execution date from the payment information; the country comes from the counterparty
		/// IBAN and a missing currency becomes EUR.
		/// </summary>
		private void _ImportSepaCreditTransfer(SepaCreditTransferPaymentInformation aPaymtInfo, SepaCreditTransferTransactionInformation aTxInfo) {
			// transaction level
			m_fDebit = true;
			m_dAmount = aTxInfo.Amount;
			m_sCurrencyCode = aTxInfo.AmountCurrency ?? "EUR";
			m_sPayeeName = Model.Trim(aTxInfo.Creditor.Name);
			m_sPayeeAcctNo = aTxInfo.CreditorAccountIBAN.IBAN;
			m_sPayeeBankCode = aTxInfo.CreditorAgentBIC.BIC;
			m_sPayeeCountryCode = aTxInfo.CreditorAccountIBAN.CountryCode;
			m_aPaymtPurpose = new SwiftTextLines(aTxInfo.RemittanceInformation);
			m_sPurpCd = aTxInfo.PurposeCode;

			// payment level
			m_tScheduledDate = new SwiftDate(aPaymtInfo.RequestedExecutionDate);

			m_sEndToEndId = Model.Trim(aTxInfo.EndToEndId);
		}

		/// <summary>
		/// Mirror of the credit transfer import with the debtor as counterparty, plus mandate data,
		/// creditor ID, local instrument and sequence type.
		/// </summary>
		private void _ImportSepaDirectDebit(SepaDirectDebitPaymentInformation aPaymtInfo, SepaDirectDebitTransactionInformation aTxInfo) {
			// transaction level
			m_fDebit = false;
			m_dAmount = aTxInfo.Amount;
			m_sCurrencyCode = aTxInfo.AmountCurrency ?? "EUR";
			m_sPayeeName = Model.Trim(aTxInfo.Debtor.Name);
			m_sPayeeAcctNo = aTxInfo.DebtorAccountIBAN.IBAN;
			m_sPayeeBankCode = aTxInfo.DebtorAgentBIC.BIC;
			m_sPayeeCountryCode = aTxInfo.DebtorAccountIBAN.CountryCode;
			m_aPaymtPurpose = new SwiftTextLines(aTxInfo.RemittanceInformation);

			// payment level
			m_tScheduledDate = new SwiftDate(aPaymtInfo.RequestedCollectionDate);

			m_sEndToEndId = Model.Trim(aTxInfo.EndToEndId);

			m_sMandateId = Model.Trim(aTxInfo.MandateIdentification);
			m_tMandateDateOfSignature = new SwiftDate(aTxInfo.MandateDateOfSignature);

			// CID can be either located in payment or transaction element, we'll save it at the same place here
			m_sCreditorId = Model.Trim(aTxInfo.CreditorSchemeIdentification);
			// A creditor ID on the transaction wins; only an empty or missing one is taken from
			// the payment information.
			if (String.IsNullOrEmpty(m_sCreditorId)) {
				m_sCreditorId = aPaymtInfo.CreditorSchemeIdentification;
			}

			m_sLclInstrmCd = aPaymtInfo.LocalInstrumentCode;
			m_sSqTp = aPaymtInfo.SequenceType;
		}

		private bool _CreateSepaXml(XmlWriter aXmlWriter, OutboxOrderType nOrderType) {
			// The format is chosen per order type and account host; if CreateSepa fails validation
			// or building, no document is written and false is returned.
			SepaWellKnownMessageInfos nZkaFormat = ChooseSepaZkaFormat(nOrderType);
			SepaMessageInfo aMessageInfo = SepaMessageInfo.Create(nZkaFormat);
			SepaPaymentInitiation aPain = CreateSepa(aMessageInfo);
			if (aPain == null)
				return false;

			SepaDocument aPaindoc = new SepaDocument(aMessageInfo, aPain);
			aPaindoc.WriteXml(aXmlWriter);

			// After the SEPA document, these cancellation and modification order types also carry
			// the order ID when one is known.
			if (nOrderType == OutboxOrderType.SepaCancelPostdatedSingRemitt ||
					nOrderType == OutboxOrderType.SepaCancelPostdatedSingDirDeb ||
					nOrderType == OutboxOrderType.SepaModifyStandingOrder ||
					nOrderType == OutboxOrderType.SepaCancelStandingOrder) {
				if (m_sOrderID != null) {
					aXmlWriter.WriteElementString("OrderID", m_sOrderID);
				}
			}

			return true;
		}


		/// <summary>
		/// Fill in payment data from an \ref FinIntRemitt object.
		/// </summary>
		public void ImportFinIntRemitt(FinIntRemitt aRemitt) {
			decimal dOldDecValue = DecValue;

			// Imported foreign transfers always become outgoing DTAZV payments; name and address
			// come from up to four lines, the first two forming the name.
			m_nPaymtClass = PaymtClass.DTAZV;
			m_fDebit = true;
			m_dAmount = aRemitt.Amount.Value;
			m_sCurrencyCode = aRemitt.Amount.Currency;
			_SplitNameAndAddress(aRemitt.PayeeName, out m_sPayeeName, out m_sPayeeAddressStreet, out m_sPayeeAddressCity);

			FinAcct aAcct = aRemitt.PayeeAcct;
			// IBAN and BIC are taken only when both are valid; otherwise both domestic fields are
			// used, so a valid IBAN with an invalid BIC is dropped in favour of the domestic
			// account number.
			if (SepaIBAN.IsValid(aAcct.IBAN) && SepaBIC.IsValid(aAcct.BIC)) {
				m_sPayeeAcctNo = aAcct.IBAN;
				m_sPayeeBankCode = aAcct.BIC;
			} else {
				m_sPayeeAcctNo = aAcct.AcctNo;
				m_sPayeeBankCode = aAcct.BankCode;
			}

			m_sPayeeCountryCode = aRemitt.PayeeCountry;
			m_aPaymtPurpose = aRemitt.PaymtPurpose.Clone();
			_SplitNameAndAddress(aRemitt.PayeeInstName, out m_sPayeeBankName, out m_sPayeeBankAddressStreet, out m_sPayeeBankAddressCity);
			m_nCostBearer = (IntRemittCostBearer) aRemitt.CostBearer;
			m_sPaymtMethod = aRemitt.PaymtType;

			_InvalidateSuggestedCategoryCache();

			OnDecValueChanged(dOldDecValue);
			SetDirty();
		}

		public bool CanCreateFinIntRemitt() {
			// Validity is decided by building the complete record and discarding it, so this costs
			// as much as CreateFinIntRemitt and also needs an account.
			FinIntRemitt aRemitt = CreateFinIntRemitt();
			return aRemitt != null;
		}

		public FinIntRemitt CreateFinIntRemitt() {
			FinIntRemitt aRemitt = new FinIntRemitt();

			aRemitt.OrderingCustAcct = new FinAcct();
			aRemitt.PayeeAcct = new FinAcct();

			// The ordering side comes from the account; its holder address is split and recombined
			// into a name block the same way as the payee's.
			aRemitt.OrderingCustAcct.AcctNo = m_aAcct.AcctNo;
			aRemitt.OrderingCustAcct.BankCode = m_aAcct.BankCode;
			aRemitt.OrderingCustAcct.Currency = m_aAcct.Currency;

			string sAcctHolderAddressStreet;
			string sAcctHolderAddressCity;
			_SplitAddress(m_aAcct.AcctHolderAddress, out sAcctHolderAddressStreet, out sAcctHolderAddressCity);

			aRemitt.OrderingCustName = _CombineNameAndAddress(m_aAcct.AcctHolderName, sAcctHolderAddressStreet, sAcctHolderAddressCity);
			aRemitt.PayeeName = _CombineNameAndAddress(m_sPayeeName, m_sPayeeAddressStreet, m_sPayeeAddressCity);
			aRemitt.PayeeCountry = m_sPayeeCountryCode;

			// Each identifier goes to the IBAN or BIC slot only when it validates as such and to
			// the domestic slot otherwise, so mixed cases such as an IBAN with a domestic bank
			// code are possible.
			if (SepaIBAN.IsValid(m_sPayeeAcctNo)) {
				aRemitt.PayeeAcct.IBAN = m_sPayeeAcctNo;
			} else {
				aRemitt.PayeeAcct.AcctNo = m_sPayeeAcctNo;
			}

			if (SepaBIC.IsValid(m_sPayeeBankCode)) {
				aRemitt.PayeeAcct.BIC = m_sPayeeBankCode;
			} else {
				aRemitt.PayeeAcct.BankCode = m_sPayeeBankCode;
			}

			aRemitt.PayeeInstName = _CombineNameAndAddress(m_sPayeeBankName, m_sPayeeBankAddressStreet, m_sPayeeBankAddressCity);
			aRemitt.PayeeInstCountry = m_sPayeeCountryCode;

			if (Model.IsCommerzbankBankCode(m_aAcct.BankCode) && m_sPayeeCountryCode == "US") {
				// US payee bank is identified by its routing number in the institution name lines
				aRemitt.PayeeAcct.BankCode = null;

				// The institution block is rebuilt: first a line of //FW followed by the stored
				// bank code, then the bank name cut to 35 characters if present, brought to two
				// lines, then street and city or the fixed fallback text for each.
				SwiftTextLines vPayeeInstName = new SwiftTextLines();

				vPayeeInstName.AddLine(@"//FW" + m_sPayeeBankCode);
				if (!string.IsNullOrEmpty(m_sPayeeBankName))
					vPayeeInstName.AddLine(m_sPayeeBankName.Length <= 35 ? m_sPayeeBankName : m_sPayeeBankName.Substring(0, 35));

				vPayeeInstName.SetLineCount(2);
				vPayeeInstName.AddLine(m_sPayeeBankAddressStreet ?? "UNBEKANNT");
				vPayeeInstName.AddLine(m_sPayeeBankAddressCity ?? "UNBEKANNT");

				aRemitt.PayeeInstName = vPayeeInstName;
			}

			// The purpose copy is repacked to at most 4 lines of 35 characters for the record,
			// leaving the stored purpose untouched.
			SwiftTextLines vPaymtPurpose = null;
			if (m_aPaymtPurpose != null) {
				vPaymtPurpose = m_aPaymtPurpose.Clone();
				vPaymtPurpose.PackLines(35, 4);
			} else {
				vPaymtPurpose = new SwiftTextLines();
			}

			aRemitt.PaymtPurpose = vPaymtPurpose;
			aRemitt.Amount = new SwiftAmt(m_dAmount, m_sCurrencyCode);
			aRemitt.CostBearer = (FinIntRemittCostBearer) m_nCostBearer;
			aRemitt.PaymtType = m_sPaymtMethod;

			// The record's own IsValid decides; an invalid record is discarded and null returned,
			// which CanCreateFinIntRemitt and _CreateIntRemittXml rely on.
			bool fIsValid = aRemitt.IsValid;
			if (!fIsValid) {
				return null;
			}

			return aRemitt;
		}

		private bool _CreateIntRemittXml(XmlWriter aXmlWriter, OutboxOrderType nOrderType) {
			// Ordering account and payee account ID are written before the record is built, so on
			// failure these elements are already in the writer; CreateOrderXml then discards the
			// whole document because false is returned.
			aXmlWriter.WriteStartElement("OrderingCustAcct");
			aXmlWriter.WriteElementString("AcctNo", m_aAcct.AcctNo);
			aXmlWriter.WriteStartElement("BankID");
			aXmlWriter.WriteElementString("CountryCode", m_aAcct.CountryCode);
			if (m_aAcct.BankCode != null) {
				aXmlWriter.WriteElementString("BankCode", m_aAcct.BankCode);
			}
			aXmlWriter.WriteEndElement();
			aXmlWriter.WriteEndElement();

			aXmlWriter.WriteElementString("PayeeAcctID", m_sPayeeAcctNo);

			FinIntRemitt aRemitt = CreateFinIntRemitt();
			if (aRemitt == null)
				return false;
			FinDtaBuilder aDtaBuilder = FinDtaBuilder.GenerateDTAZV(aRemitt, 2007);

			byte[] vDataRec = aDtaBuilder.ToBytes();

			// The DTAZV record is embedded as the Base64 form of its bytes.
			aXmlWriter.WriteElementString("DTAZV_DataRec", Convert.ToBase64String(vDataRec, 0, vDataRec.Length));

			return true;
		}

		/// <summary>
		/// Splits at every CR and LF: the first part becomes the street, and the first later part
		/// for which Model.Trim gives non-null becomes the city, each with MAXADDRESSCHARS passed
		/// as limit. Parts after the city are dropped, so street, city and country on three lines
		/// keep only street and city.
		/// </summary>
		private static void _SplitAddress(string sAddress, out string sAddressStreet, out string sAddressCity) {
			sAddressStreet = null;
			sAddressCity = null;

			if (sAddress != null) {
				string[] vsAddressParts = sAddress.Split(new char[] { '\r', '\n' });

				sAddressStreet = Model.Trim(vsAddressParts[0], MAXADDRESSCHARS);
				for (int i = 1; i < vsAddressParts.Length; i++) {
					sAddressCity = Model.Trim(vsAddressParts[i], MAXADDRESSCHARS);
					if (sAddressCity != null)
						break;
				}
			}
		}

		private static void _SplitNameAndAddress(SwiftTextLines vNameAddress, out string sName, out string sAddressStreet, out string sAddressCity) {
			sName = null;
			sAddressStreet = null;
			sAddressCity = null;

			if (vNameAddress != null) {
				if (vNameAddress.Count >= 1) {
					sName = vNameAddress[0];
				}

				if (vNameAddress.Count >= 2) {
					if (sName.Length == MAXADDRESSCHARS)
						sName += vNameAddress[1];
					else
						sName += " " + vNameAddress[1];
				}

				sAddressStreet = vNameAddress[2];
				sAddressCity = vNameAddress[3];
			}
		}

		private static SwiftTextLines _CombineNameAndAddress(string sName, string sAddressStreet, string sAddressCity) {
			SwiftTextLines vAddress = new SwiftTextLines();
			if (!String.IsNullOrEmpty(sName)) {
				vAddress.AddLine(sName, MAXADDRESSCHARS, false);
			} else {
				vAddress.AddLine("UNBEKANNT");
			}
			vAddress.SetLineCount(MAXADDRESSLINES);
			vAddress.AddLine(sAddressStreet ?? "UNBEKANNT");
			vAddress.AddLine(sAddressCity ?? "UNBEKANNT");

			return vAddress;
		}


		// *** CREATE ORDER DATA ***

		/// <summary>
		/// Encode the payment as an order XML document. Returns null if the order type is not supported.
		/// </summary>
		public virtual XmlDocument CreateOrderXml(OutboxOrderType nOrderType) {
			string sOrderTag = OutboxOrder.GetOrderTag(nOrderType);

			// Builds the order in memory: the root element is the order type's tag, the body comes
			// from the writer overload, and the text is parsed into an XmlDocument only when the
			// body reported success.
			StringWriter aStringWriter = new StringWriter(new StringBuilder(2048));
			XmlTextWriter aXmlWriter = new XmlTextWriter(aStringWriter);

			aXmlWriter.WriteStartDocument();

			aXmlWriter.WriteStartElement(sOrderTag);
				bool fSuccess = CreateOrderXml(aXmlWriter, nOrderType);
			aXmlWriter.WriteEndElement();

			aXmlWriter.WriteEndDocument();
			// The writer is closed before the StringWriter is read so all buffered output is in
			// the string.
			aXmlWriter.Close();

			if (fSuccess) {
				XmlDocument aXmlDoc = new XmlDocument();
				aXmlDoc.LoadXml(aStringWriter.ToString());
				return aXmlDoc;
			} else {
				return null;
			}
		}

		public virtual bool CreateOrderXml(XmlWriter aXmlWriter, OutboxOrderType nOrderType) {
			bool fIsSupported = false;

			// Dispatch follows the class of the order type, not the payment's own Class, so the
			// format written is the one the order type asks for.
			switch (OutboxOrder.GetOrderPaymtClass(nOrderType)) {
				case PaymtClass.SEPA:
					fIsSupported = _CreateSepaXml(aXmlWriter, nOrderType);
					break;
				case PaymtClass.DTAUS:
					fIsSupported = _CreateRemittXml(aXmlWriter, nOrderType);
					break;
				case PaymtClass.DTAZV:
					fIsSupported = _CreateIntRemittXml(aXmlWriter, nOrderType);
					break;
				default:
					fIsSupported = false;
					break;
			}

			return fIsSupported;
		}

		/// <summary>
		/// Only SEPA and DTAZV have creation checks here; DTAUS and any other class report false.
		/// </summary>
		public bool CanCreateOrder(PaymtClass nPaymtClass) {
			switch (nPaymtClass) {
				case PaymtClass.SEPA:
					return CanCreateSepa();
				case PaymtClass.DTAZV:
					return CanCreateFinIntRemitt();
			}
			return false;
		}

		public OutboxOrder CreateOrder(OutboxOrderType nOrderType) {
			XmlDocument aXmlDoc = CreateOrderXml(nOrderType);
			if (aXmlDoc == null)
				return null;

			// build description string
			StringBuilder aOrderText = new StringBuilder(80);

			// The order text lists name, account number, bank code, a future execution date and
			// the purpose, each on its own CRLF-separated line, leaving out those that are
			// missing.
			string sPayerName = PayeePayerName;
			if (sPayerName != null)
				aOrderText.Append(Model.ToTitleCaps(sPayerName));
			if (m_sPayeeAcctNo != null) {
				if (aOrderText.Length > 0)
					aOrderText.Append(Model.CRLF);
				aOrderText.Append(Txt.Format("Paymt_KTO", m_sPayeeAcctNo));
			}
			if (m_sPayeeBankCode != null) {
				if (aOrderText.Length > 0)
					aOrderText.Append(Model.CRLF);
				aOrderText.Append(Txt.Format("Paymt_BLZ", m_sPayeeBankCode));
			}
			// Only a date after SwiftDate.Now gets a line, so same-day or past dates are left out.
			if (m_tScheduledDate > SwiftDate.Now) {
				if (aOrderText.Length > 0)
					aOrderText.Append(Model.CRLF);
				aOrderText.Append(Txt.Format("Paymt_Date", m_tScheduledDate.ToDateTime().ToShortDateString()));
			}
			// The purpose comes from _GetSepaPaymtPurpose, so tagged lines such as EREF+ or MREF+
			// for set fields appear in the order text as well.
			SwiftTextLines vPaymtPurpose = _GetSepaPaymtPurpose();
			if (vPaymtPurpose != null && vPaymtPurpose.Count > 0) {
				if (aOrderText.Length > 0)
					aOrderText.Append(Model.CRLF);
				aOrderText.Append(vPaymtPurpose.Pack());
			}

			// construct order
			OutboxOrder aOrder = new OutboxOrder(Model);
			aOrder.OrderAcctOID = m_aAcct.OID;
			aOrder.OrderCurrency = m_sCurrencyCode;
			aOrder.OrderAmount = m_dAmount;
			aOrder.OrderType = nOrderType;
			aOrder.OrderText = aOrderText.ToString();
			aOrder.OrderData = aXmlDoc.DocumentElement;
			return aOrder;
		}

		/// <summary>
		/// Determine whether two \ref Paymt are duplicates
		/// </summary>
		public bool IsDuplicate(Paymt aPaymt) {
			// fields of higher relevance
			if (aPaymt.m_fDebit != m_fDebit || aPaymt.m_dAmount != m_dAmount)
				return false;
			// Duplicates need the same direction and exact amount; account number, bank code and
			// all reference IDs must then match under Util.PrettyMuchTheSame. Name, purpose,
			// currency and dates are not compared.
			if (!Util.PrettyMuchTheSame(aPaymt.m_sPayeeAcctNo, m_sPayeeAcctNo, true))
				return false;
			if (!Util.PrettyMuchTheSame(aPaymt.m_sPayeeBankCode, m_sPayeeBankCode, true))
				return false;

			// reference fields
			if (!Util.PrettyMuchTheSame(aPaymt.m_sOrderID, m_sOrderID, true))
				return false;
			if (!Util.PrettyMuchTheSame(aPaymt.m_sPmtInfId, m_sPmtInfId, true))
				return false;
			if (!Util.PrettyMuchTheSame(aPaymt.m_sEndToEndId, m_sEndToEndId, true))
				return false;
			if (!Util.PrettyMuchTheSame(aPaymt.m_sMandateId, m_sMandateId, true))
				return false;
			if (!Util.PrettyMuchTheSame(aPaymt.m_sCreditorId, m_sCreditorId, true))
				return false;

			return true;
		}



		public virtual bool MatchSearchTerm(string sSearch) {
			// Case-insensitive substring search over name, packed purpose, reference IDs, account
			// number and bank code, returning true on the first hit.
			sSearch = sSearch.ToLower();
			string sComparee;

			if (m_sPayeeName != null) {
				sComparee = m_sPayeeName.ToLower();
				if (sComparee.IndexOf(sSearch) >= 0)
					return true;
			}

			sComparee = m_aPaymtPurpose.Pack().ToLower();
			if (sComparee.IndexOf(sSearch) >= 0)
				return true;

			if (m_sEndToEndId != null) {
				sComparee = m_sEndToEndId.ToLower();
				if (sComparee.IndexOf(sSearch) >= 0)
					return true;
			}

			if (m_sPmtInfId != null) {
				sComparee = m_sPmtInfId.ToLower();
				if (sComparee.IndexOf(sSearch) >= 0)
					return true;
			}

			if (m_sMandateId != null) {
				sComparee = m_sMandateId.ToLower();
				if (sComparee.IndexOf(sSearch) >= 0)
					return true;
			}

			if (m_sCreditorId != null) {
				sComparee = m_sCreditorId.ToLower();
				if (sComparee.IndexOf(sSearch) >= 0)
					return true;
			}

			if (m_sPayeeAcctNo != null) {
				sComparee = m_sPayeeAcctNo.ToLower();
				if (sComparee.IndexOf(sSearch) >= 0)
					return true;
			}

			if (m_sPayeeBankCode != null) {
				sComparee = m_sPayeeBankCode.ToLower();
				if (sComparee.IndexOf(sSearch) >= 0)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Scores how well another payment matches: 0 means no match (different signed value, or
		/// both currencies set and different), otherwise 1 plus bonuses. Same account +100, same
		/// bank code +1, same digested name +20, name found in the other purpose +10 each way, each
		/// purpose line found in the other purpose +5, end-to-end ID found in the other purpose +10
		/// each way, same date +1, equal end-to-end IDs +100.
		/// </summary>
		public virtual int Match(Paymt aPaymt) {
			if (DecValue != aPaymt.DecValue)
				return 0;

			if (m_sCurrencyCode != null && aPaymt.m_sCurrencyCode != null && m_sCurrencyCode != aPaymt.m_sCurrencyCode)
				return 0;

			// Example: equal value, same account number and same name with nothing else shared
			// gives 1 + 100 + 20 = 121; bonuses are summed without a cap.
			int nScore = 1;
			if (m_sPayeeAcctNo != null && aPaymt.m_sPayeeAcctNo != null && Model.SameAcctNo(m_sPayeeAcctNo, aPaymt.m_sPayeeAcctNo)) {
				nScore += 100;
			}
			if (m_sPayeeBankCode != null && aPaymt.m_sPayeeBankCode != null && m_sPayeeBankCode == aPaymt.m_sPayeeBankCode) {
				nScore += 1;
			}

			string sName = Model.TextDigest(PayeePayerName);
			string sCandidate = Model.TextDigest(aPaymt.PayeePayerName);
			string sPurpose = Model.TextDigest(m_aPaymtPurpose.Join(""));
			string sCandidatePurpose = Model.TextDigest(aPaymt.m_aPaymtPurpose.Join(""));
			if (sName != null && sCandidate != null && sName == sCandidate) {
				nScore += 20;
			}
			if (sCandidatePurpose != null && sName != null && sCandidatePurpose.IndexOf(sName) >= 0) {
				nScore += 10;
			}
			if (sPurpose != null && sCandidate != null && sPurpose.IndexOf(sCandidate) >= 0) {
				nScore += 10;
			}
			// Line bonuses count per line, so three purpose lines all found in the other purpose
			// add 15.
			if (sCandidatePurpose != null) {
				string sLine;
				foreach (string sSubPurpose in m_aPaymtPurpose) {
					sLine = Model.TextDigest(sSubPurpose);
					if (sLine != null && sCandidatePurpose.IndexOf(sLine) >= 0) {
						nScore += 5;
					}
				}

				if (m_sEndToEndId != null) {
					string sListedEndToEndId = Model.TextDigest(m_sEndToEndId);
					if (sListedEndToEndId != null && sCandidatePurpose.IndexOf(sListedEndToEndId) >= 0) {
						nScore += 10;
					}
				}
			}
			if (sPurpose != null) {
				string sLine;
				foreach (string sSubPurpose in aPaymt.m_aPaymtPurpose) {
					sLine = Model.TextDigest(sSubPurpose);
					if (sLine != null && sPurpose.IndexOf(sLine) >= 0) {
						nScore += 5;
					}
				}
				if (aPaymt.m_sEndToEndId != null) {
					string sListedEndToEndId = Model.TextDigest(aPaymt.m_sEndToEndId);
					if (sListedEndToEndId != null && sPurpose.IndexOf(sListedEndToEndId) >= 0) {
						nScore += 10;
					}
				}
			}

			SwiftDate tDate = Date;
			if (!tDate.IsNull) {
				// key components to match against
				if (!aPaymt.Date.IsNull && Date == aPaymt.Date) {
					nScore += 1;
				}
			}

			// Equal end-to-end IDs weigh as much as the same account number.
			if (m_sEndToEndId != null && aPaymt.m_sEndToEndId != null && m_sEndToEndId == aPaymt.m_sEndToEndId) {
				nScore += 100;
			}

			return nScore;
		}

		/// <summary>
		/// Orders by Date and, for equal dates, by OID: OIDs 7 and 4 on the same date give 3, so
		/// the higher OID sorts later.
		/// </summary>
		public override int CompareTo(object aObject) {
			if (this == aObject)
				return 0;
			if (this == null)
				return -1;
			if (aObject == null)
				return 1;

			Paymt aPaymt = (Paymt)aObject;

			int nCompare = OID;

			SwiftDate tTempDate = Date;
			int nCompare2 = aPaymt.OID;
			SwiftDate tCandidateDate = aPaymt.Date;
			int nDateSort = tTempDate.CompareTo(tCandidateDate);
			if (nDateSort == 0) {
				nDateSort = nCompare - nCompare2;
			}
			return nDateSort;
		}

		/// <summary>
		/// Maps a column tag to a value for list tables and hands unknown tags to the base class.
		/// Missing dates map to null, and the IBAN and BIC columns show the account number or bank
		/// code only when they validate as such.
		/// </summary>
		public override object GetTableValue(string sColumnTag) {
			object oValue = null;
			switch (sColumnTag) {
				case "Icon":
					oValue = Icon;
					break;
				case "TypeIcon":
					oValue = Type;
					break;
				case "AcctName":
					oValue = Acct.AcctName;
					break;
				case "ScheduledDate":
					SwiftDate tScheduledDate = ScheduledDate;
					DateTime tSchedDate = tScheduledDate.ToDateTime();
					// A scheduled date that converts to DateTime.MinValue is shown as empty.
					oValue = tSchedDate == DateTime.MinValue ? null : (object)tSchedDate;
					break;
				case "PayeePayerName":
					oValue = Model.AutoTitleCaps(PayeePayerName);
					break;
				case "PayeePayerCountryCode":
					oValue = PayeePayerCountryCode;
					break;
				case "PayeePayerBankCode":
					oValue = PayeePayerBankCode;
					break;
				case "PayeePayerAcctNo":
					oValue = PayeePayerAcctNo;
					break;
				case "EndToEndId":
					oValue = EndToEndId;
					break;
				case "OriginatorId":
					oValue = PmtInfId;
					break;
				case "MandateId":
					oValue = MandateId;
					break;
				case "CreditorId":
					oValue = CreditorId;
					break;
				case "Purpose":
					oValue = Model.AutoSentenceCaps(PaymtPurpose.Pack());
					break;
				case "OrderID":
					oValue = OrderID;
					break;
				case "Category":
					oValue = AutoCategory;
					break;
				case "LclInstrmCd":
					oValue = LocalInstrumentCode;
					break;
				case "SeqTp":
					oValue = SequenceType;
					break;
				case "CurrencyCode":
					oValue = CurrencyCode;
					break;
				case "CreditAmount":
					oValue = IsIncome ? Amount : (object)null;
					break;
				case "DebitAmount":
					oValue = IsExpense ? Amount : (object)null;
					break;
				case "SvcLvl":
					oValue = PaymtClassConverter.PaymtClassToDisplayString(Class);
					break;
				case "FutureBalance":
					oValue = Acct.ExpectedBalance(Date.ToDateTime());
					break;
				case "Date":
					oValue = (Date.IsNull ? null : (object)Date.ToDateTime());
					break;
				case "PurposeCode":
					oValue = PurposeCode;
					break;
				case "Amount":
					oValue = Amount;
					break;
				case "Value":
					oValue = DecValue;
					break;
				case "IntRemittMethod":
					oValue = IntRemittMethod;
					break;
				case "CostBearer":
					oValue = CostBearer;
					break;
				case "PayeePayerIBAN":
					string sIBAN = PayeePayerAcctNo;
					oValue = SepaIBAN.IsValid(sIBAN) ? sIBAN : null;
					break;
				case "PayeePayerBIC":
					string sBIC = PayeePayerBankCode;
					oValue = SepaBIC.IsValid(sBIC) ? sBIC : null;
					break;
				case "PayeePayerBankName":
					oValue = PayeePayerBankName;
					break;
				case "MandateDateOfSignature":
					SwiftDate tMandateDateOfSignature = MandateDateOfSignature;
					oValue = tMandateDateOfSignature.IsNull ? null : (object)tMandateDateOfSignature.ToDateTime();
					break;
				// Combines account display name, IBAN, account number with bank code, and holder
				// name into one multi-line cell, skipping missing parts; without an account the
				// cell is null.
				case "Acct":
					string opt = null;

					Acct aAcct = Acct;
					if (aAcct != null) {
						opt = aAcct.AcctDisplayName;

						string sIBAN2 = aAcct.IBAN;
						if (sIBAN2 != null) {
							opt += Model.NEWLINE;
							opt += sIBAN2;
						}

						string sAcctNo = aAcct.AcctNo;
						string sBankCode = aAcct.BankCode;
						if (sAcctNo != null && sBankCode != null) {
							opt += Model.NEWLINE;
							opt += Txt.Format("Paymt_AcctDetails", sAcctNo, sBankCode);
						}

						string sAcctHolderName = aAcct.AcctHolderName;
						if (sAcctHolderName != null) {
							opt += Model.NEWLINE;
							opt += sAcctHolderName;
						}
					}
					oValue = opt;
					break;
				case "PaymtPurpose":
					// Concatenating with an empty string turns the purpose into its string form.
					oValue = PaymtPurpose + "";
					break;
				default:
					oValue = base.GetTableValue(sColumnTag);
					break;
			}
			return oValue;
		}


		// *** REPORTS ***

		protected override PaymtSchema GetReportSchema() {
			// The report layout is chosen per class and direction.
			return Model.PaymtSchemas.GetPaymtSchema(Class, Debit);
		}

		protected override string FormatValue(PaymtSchemaField aSchemaField, object aValue) {
			// Code-valued fields are shown through their converters' descriptions and amounts in
			// this payment's currency; null values print as empty text.
			if (aValue == null) {
				return string.Empty;
			}

			string sText;
            switch (aSchemaField.Tag) {
            	case "IntRemittMethod": {
					string sPaymtMethod = (string)aValue;
					sText = IntRemittPaymtMethodConverter.GetDescription(sPaymtMethod);
					break;
				}
            	case "CostBearer": {
					IntRemittCostBearer nCostBearer = (IntRemittCostBearer)aValue;
					sText = IntRemittCostBearerConverter.GetDescription(nCostBearer);
					break;
				}
            	case "PurposeCode": {
					string sSepaPurposeCode = (string)aValue;
					sText = SepaPurposeCodeConverter.GetDescription(sSepaPurposeCode);
					break;
				}
            	case "LclInstrmCd": {
					string nLocalInstrumentCode = (string)aValue;
					sText = SepaLocalInstrumentCodeConverter.GetDescription(nLocalInstrumentCode);
					break;
				}
            	case "SeqTp": {
					string nSequenceType = (string)aValue;
					sText = SepaSequenceTypeConverter.GetDescription(nSequenceType);
					break;
				}
            	case "Amount":
            	case "Value": {
					sText = Model.FormatCurrency((decimal)aValue, CurrencyCode);
					break;
				}
            	default: {
					sText = base.FormatValue(aSchemaField, aValue);
					break;
				}
            }
            return sText;
		}


		/// <summary>
		/// Read the number of decimals in the subunit of the currency associated with this object.
		/// </summary>
		public override int CurrencyDecimals {
			get {
				// Decimal places come from the region info for the payment's own currency, not the
				// account's.
				return Model.RegionInfo.GetCurrencyDecimals(m_sCurrencyCode);
			}
		}


		/// <summary>
		/// Adds a table of all payments in the list, with the column layout taken from the first
		/// payment's class: SEPA gets one IBAN column (widths 20+24+40+15), other classes account
		/// and bank code columns (20+10+10+40+15).
		/// </summary>
		internal static void AppendPaymtListReport(ModelDocument aReport, ModelObjectList vPaymtList) {
			if (vPaymtList == null || vPaymtList.Count == 0)
				return;

			PaymtClass nClass = ((Paymt)vPaymtList[0]).Class;

			aReport.AddSubHeader(Txt.Get("Paymt_ReportSplitsHeader"));

			ReportTable aTable = new ReportTable();
			aTable.TopMargin = 20;

			ReportTableColumn aColumn;
			aColumn = new ReportTableColumn();
			aColumn.HeaderText = Txt.Get("Paymt_ReportPayeeName");
			aColumn.Width = 20;
			aTable.Columns.Add(aColumn);

			if (nClass == PaymtClass.SEPA) {
				aColumn = new ReportTableColumn();
				aColumn.HeaderText = Txt.Get("Paymt_ReportPayeeIBAN");
				aColumn.Width = 24;
				aTable.Columns.Add(aColumn);
			} else {
				aColumn = new ReportTableColumn();
				aColumn.HeaderText = Txt.Get("Paymt_ReportPayeeAcctNo");
				aColumn.Width = 10;
				aTable.Columns.Add(aColumn);

				aColumn = new ReportTableColumn();
				aColumn.HeaderText = Txt.Get("Paymt_ReportPayeeBankCode");
				aColumn.Width = 10;
				aTable.Columns.Add(aColumn);
			}

			aColumn = new ReportTableColumn();
			aColumn.HeaderText = Txt.Get("Paymt_ReportPurpose");
			aColumn.Width = 40;
			aTable.Columns.Add(aColumn);

			aColumn = new ReportTableColumn();
			aColumn.HeaderText = Txt.Get("Paymt_ReportAmount");
			aColumn.Width = 15;
			aColumn.Alignment = ReportTextAlignment.TopRight;
			aTable.Columns.Add(aColumn);

			// Every row follows the first payment's layout; in the SEPA layout the account number
			// column holds whatever PayeePayerAcctNo stores.
			foreach (Paymt aPaymt in vPaymtList) {
				ReportTableRow aRow = new ReportTableRow(aTable);
				aRow.AddCell(aPaymt.PayeePayerName);
				if (nClass == PaymtClass.SEPA) {
					aRow.AddCell(aPaymt.PayeePayerAcctNo);
				} else {
					aRow.AddCell(aPaymt.PayeePayerAcctNo);
					aRow.AddCell(aPaymt.PayeePayerBankCode);
				}
				aRow.AddCell(aPaymt.PaymtPurpose + "");
				aRow.AddCell(Model.FormatAmount(aPaymt.Amount, aPaymt.CurrencyDecimals));
				aTable.Rows.Add(aRow);
			}

			aReport.AddSnippet(aTable);
		}




		/// <summary>
		/// Called when the value of \ref DecValue changes (due to a change in \ref Amount or \ref Debit). The base implementation does nothing.
		/// </summary>
		protected virtual void OnDecValueChanged(decimal dOldDecValue) {
		}






		/// <summary>
		/// Rebuilds m_aPaymtPurpose from lines, moving tagged lines into fields. A line counts as
		/// tagged when it has at least 6 characters and '+' at index 4: "SVWZ+Rent" gives tag SVWZ
		/// and value Rent, while "EREF+" with 5 characters stays plain text. Null lines are skipped
		/// and unknown tags are kept as full lines.
		/// </summary>
		private void _SetSepaPaymtPurpose(SwiftTextLines vPaymtPurpose) {
			m_aPaymtPurpose = new SwiftTextLines();
			for (int i = 0; i < vPaymtPurpose.Count; i++) {
				string sLine = vPaymtPurpose[i];
				if (sLine == null) continue;

				if (sLine.Length < 6 || sLine[4] != '+') {
					m_aPaymtPurpose.AddLine(sLine);
				} else {
					// read tagged line
					string sTag = sLine.Substring(0, 4);
					string sValue = sLine.Substring(5);

					switch (sTag) {
						case "SVWZ":
							m_aPaymtPurpose.AddLine(sValue);
							break;
						// End-to-end and originator references reuse the SEPA markers, so EREF
						// NOTPROVIDED and KREF NONREF are stored as null.
						case "EREF":
							if (sValue == "NOTPROVIDED")
								sValue = null;
							m_sEndToEndId = sValue;
							break;
						case "KREF":
							if (sValue == "NONREF")
								sValue = null;
							m_sPmtInfId = sValue;
							break;
						case "MREF":
							m_sMandateId = sValue;
							break;

						case "CRED":
						case "DEBT":
							m_sCreditorId = sValue;
							break;
						// Both date tags go through SwiftDate.Parse; a value that fails to parse
						// is ignored and the previous date kept.
						case "MDOS":
						case "MDAT":
							try {
								m_tMandateDateOfSignature = SwiftDate.Parse(sValue);
							} catch { }
							break;

						// PADR and BADR hold street and city in one value separated by
						// MULTILINEFIELDSEPARATOR, as written by _GetSepaPaymtPurpose.
						case "PADR":
							SwiftTextLines vPayeeAddress = new SwiftTextLines(sValue, MULTILINEFIELDSEPARATOR);
							m_sPayeeAddressStreet = vPayeeAddress[0];
							m_sPayeeAddressCity = vPayeeAddress[1];
							break;
						case "BNAM":
							m_sPayeeBankName = sValue;
							break;
						case "BADR":
							SwiftTextLines vPayeeBankAddress = new SwiftTextLines(sValue, MULTILINEFIELDSEPARATOR);
							m_sPayeeBankAddressStreet = vPayeeBankAddress[0];
							m_sPayeeBankAddressCity = vPayeeBankAddress[1];
							break;
						case "PTCB":
							m_nCostBearer = IntRemittCostBearerConverter.FromCode(sValue);
							break;
						case "PTMT":
							m_sPaymtMethod = sValue;
							break;
						case "PTIN":
							m_sIntRemittInstruction = sValue;
							break;
						case "ABWA":
						case "ABWE":
							m_sUltimateName = sValue;
							break;
						// "PURP+ABCDtext" sets code ABCD and appends text as a purpose line, while
						// a value of four characters or fewer becomes the code alone.
						case "PURP":
							// the first four chars are the purpose code
							if (sValue.Length > 4) {
								m_sPurpCd = sValue.Substring(0, 4);
								m_aPaymtPurpose.AddLine(sValue.Substring(4));
							} else {
								m_sPurpCd = sValue;
							}
							break;
						// "TXTS+05999" gives key 05 and extension 999; with fewer than five
						// characters the extension stays null, and with fewer than two the line is
						// dropped. Its meaning depends on class and direction, which must be set
						// before parsing.
						case "TXTS":
							// text key and optional text key extension
							if (sValue.Length >= 2) {
								string sPurpose = sValue.Substring(0, 2);
								string sSubPurpose = null;

								if (sValue.Length >= 5) {
									sSubPurpose = sValue.Substring(2, 3);
								}

								// SEPA outgoing: the key maps to a purpose code; SEPA incoming:
								// key and extension map to local instrument and sequence type;
								// DTAZV: the key is the payment method. Other classes ignore the
								// line.
								if (m_nPaymtClass == PaymtClass.SEPA) {
									if (m_fDebit) {
										m_sPurpCd = SepaPurposeCodeConverter.FromTextKey(sPurpose);
									} else {
										m_sLclInstrmCd = SepaLocalInstrumentCodeConverter.FromTextKey(sPurpose);
										m_sSqTp = SepaSequenceTypeConverter.FromTextKeyExt(sSubPurpose);
									}
								} else if (m_nPaymtClass == PaymtClass.DTAZV) {
									m_sPaymtMethod = sPurpose;
								}
							}
							break;
						case "LCIC":
							m_sLclInstrmCd = sValue;
							break;
						case "SQTP":
							m_sSqTp = sValue;
							break;
						default:
							m_aPaymtPurpose.AddLine(sLine);
							break;
					}
				}
			}
		}

		/// <summary>
		/// Returns a copy of the purpose with every set extended field appended as a tagged line in
		/// the form _SetSepaPaymtPurpose reads back; used for persistence and the order text, so a
		/// new field must be added to both methods.
		/// </summary>
		private SwiftTextLines _GetSepaPaymtPurpose() {
			SwiftTextLines vPaymtPurpose = m_aPaymtPurpose.Clone();

			if (m_sEndToEndId != null) {
				vPaymtPurpose.AddLine("EREF+" + m_sEndToEndId);
			}
			if (m_sPmtInfId != null) {
				vPaymtPurpose.AddLine("KREF+" + m_sPmtInfId);
			}
			if (m_sMandateId != null) {
				vPaymtPurpose.AddLine("MREF+" + m_sMandateId);
			}
			if (m_sCreditorId != null) {
				vPaymtPurpose.AddLine("CRED+" + m_sCreditorId);
			}
			if (m_sPurpCd != null) {
				vPaymtPurpose.AddLine("PURP+" + m_sPurpCd);
			}

			// The date is written through the SwiftDate's string form, which must stay parseable
			// by SwiftDate.Parse in the MDOS branch of _SetSepaPaymtPurpose.
			if (!m_tMandateDateOfSignature.IsNull) {
				vPaymtPurpose.AddLine("MDOS+" + m_tMandateDateOfSignature);
			}

			if (m_sLclInstrmCd != null) {
				vPaymtPurpose.AddLine("LCIC+" + m_sLclInstrmCd);
			}
			if (m_sSqTp != null) {
				vPaymtPurpose.AddLine("SQTP+" + m_sSqTp);
			}
			// The ultimate party is tagged ABWE for outgoing and ABWA for incoming payments;
			// parsing accepts either tag for the same field.
			if (m_sUltimateName != null) {
				vPaymtPurpose.AddLine((m_fDebit ? "ABWE+" : "ABWA+") + m_sUltimateName);
			}

			// Street and city share one line; with only a city the value after the tag starts with
			// the separator, keeping the city in second position.
			if (!String.IsNullOrEmpty(m_sPayeeAddressStreet) || !String.IsNullOrEmpty(m_sPayeeAddressCity)) {
				string sAddressInfo = "PADR+";
				if (!String.IsNullOrEmpty(m_sPayeeAddressStreet))
					sAddressInfo += m_sPayeeAddressStreet;
				if (!String.IsNullOrEmpty(m_sPayeeAddressCity))
					sAddressInfo += MULTILINEFIELDSEPARATOR + m_sPayeeAddressCity;
				vPaymtPurpose.AddLine(sAddressInfo);
			}

			if (m_sPayeeBankName != null) {
				vPaymtPurpose.AddLine("BNAM+" + m_sPayeeBankName);
			}

			if (!String.IsNullOrEmpty(m_sPayeeBankAddressStreet) || !String.IsNullOrEmpty(m_sPayeeBankAddressCity)) {
				string sAddressInfo = "BADR+";
				if (!String.IsNullOrEmpty(m_sPayeeBankAddressStreet))
					sAddressInfo += m_sPayeeBankAddressStreet;
				if (!String.IsNullOrEmpty(m_sPayeeBankAddressCity))
					sAddressInfo += MULTILINEFIELDSEPARATOR + m_sPayeeBankAddressCity;
				vPaymtPurpose.AddLine(sAddressInfo);
			}

			// DTAZV details are written only for the DTAZV class, and the cost bearer only when it
			// is not 0.
			if (m_nPaymtClass == PaymtClass.DTAZV) {
				if (m_nCostBearer != 0) {
					vPaymtPurpose.AddLine("PTCB+" + IntRemittCostBearerConverter.ToCode(m_nCostBearer));
				}
				if (m_sPaymtMethod != null) {
					vPaymtPurpose.AddLine("PTMT+" + m_sPaymtMethod);
				}
				if (m_sIntRemittInstruction != null) {
					vPaymtPurpose.AddLine("PTIN+" + m_sIntRemittInstruction);
				}
			}

			return vPaymtPurpose;
		}

		Model IPaymtTemplate.Model {
			get {
				return Model;
			}
		}

		string IPaymtTemplate.Name {
			get {
				return PayeePayerName;
			}
		}

		/// <summary>
		/// For a valid German IBAN the domestic account number is extracted from it, a valid
		/// foreign IBAN yields null, and anything that is not a valid IBAN is returned unchanged.
		/// </summary>
		string IPaymtTemplate.DomesticAcctNo {
			get {
				if (SepaIBAN.IsValid(m_sPayeeAcctNo)) {
					if (SepaIBAN.GetCountryCode(m_sPayeeAcctNo) == "DE") {
						return SepaGermanIBAN.GetAcctNo(m_sPayeeAcctNo);
					} else {
						return null;
					}
				} else {
					return m_sPayeeAcctNo;
				}
			}
		}

		/// <summary>
		/// A stored valid IBAN is returned directly; for a German payee with valid domestic account
		/// number and bank code the IBAN is derived through Model.DetermineIBAN; otherwise null.
		/// </summary>
		string IPaymtTemplate.IBAN {
			get {
				if (SepaIBAN.IsValid(m_sPayeeAcctNo)) {
					return m_sPayeeAcctNo;
				}

				if (m_sPayeeCountryCode == "DE" && Model.IsValidGermanAcctNo(m_sPayeeAcctNo) && Model.IsValidGermanBankCode(m_sPayeeBankCode)) {

					string sBIC = null;
					string sIBAN = null;
					Model.DetermineIBAN("DE", m_sPayeeBankCode, m_sPayeeAcctNo, out sIBAN, out sBIC);
					if (sIBAN != null) {
						return sIBAN;
					}
				}

				return null;
			}
		}

		/// <summary>
		/// If the stored bank code is a valid BIC, a domestic bank code can only come from a German
		/// IBAN in the account number, else null; a stored code that is not a BIC is returned
		/// unchanged.
		/// </summary>
		string IPaymtTemplate.DomesticBankCode {
			get {
				if (SepaBIC.IsValid(m_sPayeeBankCode)) {
					if (SepaIBAN.IsValid(m_sPayeeAcctNo) && SepaIBAN.GetCountryCode(m_sPayeeAcctNo) == "DE") {
						return SepaGermanIBAN.GetBankCode(m_sPayeeAcctNo);
					} else {
						return null;
					}
				} else {
					return m_sPayeeBankCode;
				}
			}
		}

		/// <summary>
		/// Mirror of the IBAN getter: a stored valid BIC directly, else a BIC derived for a German
		/// payee with valid account number and bank code, else null. Each call repeats the
		/// derivation.
		/// </summary>
		string IPaymtTemplate.BIC {
			get {
				if (SepaBIC.IsValid(m_sPayeeBankCode)) {
					return m_sPayeeBankCode;
				}

				if (m_sPayeeCountryCode == "DE" && Model.IsValidGermanAcctNo(m_sPayeeAcctNo) && Model.IsValidGermanBankCode(m_sPayeeBankCode)) {

					string sBIC = null;
					string sIBAN = null;

					Model.DetermineIBAN("DE", m_sPayeeBankCode, m_sPayeeAcctNo, out sIBAN, out sBIC);
					if (sBIC != null) {
						return sBIC;
					}
				}

				return null;
			}
		}

		string IPaymtTemplate.CountryCode {
			get {
				return PayeePayerCountryCode;
			}
		}

		string IPaymtTemplate.Address {
			get {
				return PayeePayerAddress;
			}
		}

		string IPaymtTemplate.BankName {
			get {
				return PayeePayerBankName;
			}
		}

		string IPaymtTemplate.BankAddress {
			get {
				return PayeePayerBankAddress;
			}
		}
	}
}
