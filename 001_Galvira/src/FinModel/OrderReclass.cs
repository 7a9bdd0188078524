using System;
using System.Collections.Generic;

using Galvira.Util;
using Galvira.Swift;
using Galvira.Sepa;

namespace Galvira.FinModel
{
	/// <summary>Reclass order that moves an amount between two of the user's own bank accounts.</summary>
	public class OrderReclass : ISubmitOrder
	{
		#region Public constructor

		/// <summary>Construct new reclass order.</summary>
		public OrderReclass()
		{
			m_sCurrencyCode = "EUR"; // For now, always EUR
			m_aPurpose = new SwiftTextLines(Txt.Get("Reclass_DefaultPurpose"));
		}
		#endregion

		#region Public static functions

		/// <summary>Return true if bank supports reclass, either with SEPA or a reclass order.</summary>
		/// <param name="aAcct">Account to check for supported reclass transactions.</param>
		/// <returns>True if account supports order reclass.</returns>
		public static bool SupportsReclass(Acct aAcct)
		{
			// At least one of the three order types must be supported, and at least one
			// destination must exist.
			if (! aAcct.SupportsOrder(OutboxOrderType.SepaSingRemitt) &&
				! aAcct.SupportsOrder(OutboxOrderType.SepaReclassification) &&
				! aAcct.SupportsOrder(OutboxOrderType.Reclassification))
				return false;

			Acct[] vDestinationAccts = GetDestinationAccts(aAcct);
			if (vDestinationAccts == null || vDestinationAccts.Length == 0)
				return false;

			return true;
		}

		/// <summary>You can perform a reclass with either a real reclass order or a SEPA transfer.</summary>
		/// <param name="aSourceAcct">Source account for reclass order.</param>
		/// <param name="aDestAcct">Destination account for reclass order.</param>
		/// <returns>Reclass order type that is to be used.</returns>
		public static OutboxOrderType GetRealOrderType(Acct aSourceAcct, Acct aDestAcct)
		{
			// Without a contact name on the source the owner cannot be matched, so no type is
			// chosen.
			if (aSourceAcct == null || aDestAcct == null || aSourceAcct.ContactName == null)
				return OutboxOrderType.None;

			// Prefer semantically correct reclass order if possible
			if (aSourceAcct.RefAcctIBAN != null && aSourceAcct.RefAcctIBAN == aDestAcct.IBAN)
			{
				if (aSourceAcct.SupportsOrder(OutboxOrderType.SepaReclassification))
					return OutboxOrderType.SepaReclassification;
			}
			if (aSourceAcct.ContactName == aDestAcct.ContactName)
			{
				if (aSourceAcct.SupportsOrder(OutboxOrderType.Reclassification))
					return OutboxOrderType.Reclassification;
			}

			// Otherwise prefer a SEPA credit transfer, then any supported reclass order
			if (aSourceAcct.SupportsOrder(OutboxOrderType.SepaSingRemitt))
				return OutboxOrderType.SepaSingRemitt;
			if (aSourceAcct.SupportsOrder(OutboxOrderType.SepaReclassification))
				return OutboxOrderType.SepaReclassification;
			if (aSourceAcct.SupportsOrder(OutboxOrderType.Reclassification))
				return OutboxOrderType.Reclassification;
			return OutboxOrderType.None;
		}

		/// <summary>Return array of accts that can perform reclass orders.</summary>
		/// <param name="vModelAccts">Collection of accounts to scan.</param>
		/// <returns>Array of source accounts that support reclass orders.</returns>
		public static Acct[] GetReclassAccts(Accts vModelAccts)
		{
			List<Acct> vReclassAccts = new List<Acct>(vModelAccts.Count);
			foreach (Acct aAcct in vModelAccts)
				if ((aAcct.Flags & AcctFlags.Hide) == 0 && aAcct.IsOnlineAccount &&
					SupportsReclass(aAcct))
					vReclassAccts.Add(aAcct);
			return vReclassAccts.ToArray();
		}

		/// <summary>Return current acct if it supports reclass orders, or choose some other account.</summary>
		/// <param name="vModelAccts">Collection of accounts in model.</param>
		/// <param name="aCurrentAcct">Account to evaluate.</param>
		/// <returns>Valid source account for reclass order.</returns>
		public static Acct ChooseDefaultReclassAcct(Accts vModelAccts, Acct aCurrentAcct)
		{
			Acct[] vReclassAccts = GetReclassAccts(vModelAccts);
			if (Array.IndexOf(vReclassAccts, aCurrentAcct) < 0)
			{
				// Current source account does not support the
				// appropriate order types, so pick the first one that does
				if (vReclassAccts.Length <= 0)
					return null;
				else
					return vReclassAccts[0];
			}
			else
				return aCurrentAcct;
		}

		/// <summary>Return array of accts that can perform send order to SEPA accounts of same user.</summary>
		/// <param name="aSourceAcct">Account that is checked for valid destinations.</param>
		/// <returns>Array of valid accts for reclass destinations.</returns>
		public static Acct[] GetDestinationAccts(Acct aSourceAcct)
		{
			List<Acct> vDestAccts = new List<Acct>();
			foreach (Acct aAcct in aSourceAcct.Model.Accts)
			{
				if (Object.ReferenceEquals(aAcct, aSourceAcct))
					continue; // Source account may not simultaneously be destination
				// Destinations must be visible bank accounts with valid German bank code and
				// account number and valid BIC and IBAN.
				if ((aAcct.Flags & AcctFlags.Hide) == 0 && aAcct.AcctType == AcctTypes.Bank &&
					Model.IsValidBankCode(aAcct.BankCode) && Model.IsValidGermanAcctNo(aAcct.AcctNo) &&
					SepaBIC.IsValid(aAcct.BIC) && SepaIBAN.IsValid(aAcct.IBAN))
					vDestAccts.Add(aAcct);
			}
			return vDestAccts.ToArray();
		}

		/// <summary>Choose the default destination account.</summary>
		/// <param name="aSourceAcct">Reclass source account.</param>
		/// <param name="aCurrentDestinationAcct">Other destination account to evaluate.</param>
		/// <returns>Valid destination account for reclass order.</returns>
		public static Acct ChooseDefaultDestinationAcct(Acct aSourceAcct, Acct aCurrentDestinationAcct)
		{
			Acct[] vDestAccts = GetDestinationAccts(aSourceAcct);
			// The reference account wins over the current choice, then the current one, then the
			// first valid one.
			if (aSourceAcct.RefAcctIBAN != null)
			{
				// Prefer semantically correct destination account if possible
				foreach (Acct aDestAcct in vDestAccts)
					if (aSourceAcct.RefAcctIBAN == aDestAcct.IBAN)
						return aDestAcct;
			}
			foreach (Acct aDestAcct in vDestAccts)
				if (Object.ReferenceEquals(aCurrentDestinationAcct, aDestAcct))
					return aDestAcct;
			if (vDestAccts.Length > 0)
				return vDestAccts[0];
			return null;
		}
		#endregion

		#region Public properties

		/// <summary>Source account for reclass order (read-write).</summary>
		public Acct SourceAcct
		{
			get { return m_aSourceAcct; }
			set { m_aSourceAcct = value; }
		}

		/// <summary>Destination account for reclass order (read-write).</summary>
		public Acct DestinationAcct
		{
			get { return m_aDestinationAcct; }
			set { m_aDestinationAcct = value; }
		}

		/// <summary>Currency code (a read-only property).</summary>
		public string CurrencyCode
		{
			get { return m_sCurrencyCode; }
		}

		/// <summary>Amount value (read-write).</summary>
		public decimal Amount
		{
			get { return m_dAmount; }
			set { m_dAmount = value; }
		}

		/// <summary>Purpose text (read-write).</summary>
		public SwiftTextLines Purpose
		{
			get { return m_aPurpose; }
			set { m_aPurpose = value; }
		}
		#endregion
		#region Public interface (implements ISubmitOrder)

		/// <summary>If present, return an error message about the specified order on the form.</summary>
		/// <param name="nOrderType">Type of order to post.</param>
		/// <returns>Error message or null.</returns>
		public string ValidateOrder(OutboxOrderType nOrderType)
		{
			// The passed type is ignored and recomputed from the chosen accounts.
			nOrderType = OrderReclass.GetRealOrderType(m_aSourceAcct, m_aDestinationAcct);
			if (nOrderType == OutboxOrderType.None)
				return Txt.Get("OrderReclass_ReclassNotSupported");

			if (OutboxOrder.GetOrderPaymtClass(nOrderType) == PaymtClass.SEPA)
			{
				if (! SepaIBAN.IsValid(m_aSourceAcct.IBAN) || ! SepaBIC.IsValid(m_aSourceAcct.BIC))
					return Txt.Get("OrderReclass_NoSepaOrderAcct");
			}

			return null;
		}

		/// <summary>Return true if this order can be saved for future submission.</summary>
		/// <param name="nOrderType">Type of order to post.</param>
		/// <returns>True if this order can be saved for future submission.</returns>
		public bool CanSaveOrder(OutboxOrderType nOrderType)
		{
			return false;
		}

		/// <summary>Save this order for future submission, if <see cref="CanSaveOrder" /> permits it.</summary>
		/// <param name="nOrderType">Type of order to post.</param>
		public void SaveOrder(OutboxOrderType nOrderType)
		{
			// Noop, not possible with reclass
		}

		/// <summary>Return true if the specified order can be submitted.</summary>
		/// <param name="nOrderType">Type of order to post.</param>
		/// <returns>True if this order can be submitted.</returns>
		public bool CanSubmitOrder(OutboxOrderType nOrderType)
		{
			return true;
		}

		/// <summary>Submit this order to an outbox.</summary>
		/// <param name="aOutbox">Outbox to which the order will be posted.</param>
		/// <param name="nOrderType">Type of order to post.</param>
		/// <returns>The posted order.</returns>
		public OutboxOrder SubmitOrder(Outbox aOutbox, OutboxOrderType nOrderType)
		{
			// The type is recomputed here as in ValidateOrder, so both agree for the same
			// accounts.
			nOrderType = OrderReclass.GetRealOrderType(m_aSourceAcct, m_aDestinationAcct);
			AcctPaymt aSourcePaymt = _GetSourcePaymt(aOutbox.Model, nOrderType);
			AcctPaymt aDestinationPaymt = _GetDestinationPaymt(aOutbox.Model, nOrderType);
			// Both sides share one scheduled date; they are null if an account is missing, which
			// throws here.
			aSourcePaymt.ScheduledDate = aDestinationPaymt.ScheduledDate = SwiftDate.Now;

			// Add the matching credit to the destination account...
			if (m_aDestinationAcct.Paymts != null)
				m_aDestinationAcct.Paymts.Add(aDestinationPaymt);

			// ...submit the debit from the source account...
			OutboxOrder aOrder = aSourcePaymt.SubmitOrder(aOutbox, nOrderType);

			// ...and link the credit to the posted order
			if (aOrder != null)
			{
				// Update brackets are used so the later OID change is recorded on a payment that
				// is already stored.
				aDestinationPaymt.BeginUpdate();
				aDestinationPaymt.OutboxOID = aOrder.OID;
				aDestinationPaymt.EndUpdate();
			}
			else
			{
				// ...or, with no order posted, take both payments back out
				aSourcePaymt.Remove();
				aDestinationPaymt.Remove();
			}

			return aOrder;
		}
		#endregion
		#region Private methods

		private AcctPaymt _GetSourcePaymt(Model aModel, OutboxOrderType nOrderType)
		{
			if (m_aSourceAcct == null || m_aDestinationAcct == null)
				return null;

			AcctPaymt aPaymt = new AcctPaymt(aModel, AcctPaymtState.Local);
			aPaymt.Acct = m_aSourceAcct;
			aPaymt.Debit = true;
			aPaymt.Amount = m_dAmount;
			aPaymt.CurrencyCode = m_sCurrencyCode;

			aPaymt.PayeePayerName = m_aDestinationAcct.AcctHolderName;
			// For that bank code the payee name is cut to 27 characters.
			if (m_aSourceAcct.BankCode == "50010517" && aPaymt.PayeePayerName != null && aPaymt.PayeePayerName.Length > 27)
				aPaymt.PayeePayerName = aPaymt.PayeePayerName.Substring(0, 27);
			string sPayeePayerAcctNo = null;
			string sPayeePayerBankCode = null;
			PaymtClass nOrderClass = OutboxOrder.GetOrderPaymtClass(nOrderType);
			// SEPA orders address the other account by IBAN and BIC, others by account number and
			// bank code.
			if (nOrderClass == PaymtClass.SEPA)
			{
				sPayeePayerAcctNo = m_aDestinationAcct.IBAN;
				sPayeePayerBankCode = m_aDestinationAcct.BIC;
			}
			else
			{
				sPayeePayerAcctNo = m_aDestinationAcct.AcctNo;
				sPayeePayerBankCode = m_aDestinationAcct.BankCode;
			}
			aPaymt.PayeePayerAcctNo = sPayeePayerAcctNo;
			aPaymt.PayeePayerBankCode = sPayeePayerBankCode;
			aPaymt.PayeePayerCountryCode = m_aDestinationAcct.CountryCode;
			// Each payment gets its own copy of the purpose, so editing one does not change the
			// other.
			aPaymt.PaymtPurpose = m_aPurpose.Clone();

			return aPaymt;
		}

		private AcctPaymt _GetDestinationPaymt(Model aModel, OutboxOrderType nOrderType)
		{
			if (m_aSourceAcct == null || m_aDestinationAcct == null)
				return null;

			AcctPaymt aPaymt = new AcctPaymt(aModel, AcctPaymtState.Local);
			aPaymt.Acct = m_aDestinationAcct;
			aPaymt.Debit = false;
			aPaymt.Amount = m_dAmount;
			aPaymt.CurrencyCode = m_sCurrencyCode;
			aPaymt.PayeePayerName = m_aSourceAcct.AcctHolderName;
			PaymtClass nOrderClass = OutboxOrder.GetOrderPaymtClass(nOrderType);
			if (nOrderClass == PaymtClass.SEPA)
			{
				aPaymt.PayeePayerAcctNo = m_aSourceAcct.IBAN;
				aPaymt.PayeePayerBankCode = m_aSourceAcct.BIC;
			}
			else
			{
				aPaymt.PayeePayerAcctNo = m_aSourceAcct.AcctNo;
				aPaymt.PayeePayerBankCode = m_aSourceAcct.BankCode;
			}
			aPaymt.PayeePayerCountryCode = m_aSourceAcct.CountryCode;
			aPaymt.PaymtPurpose = m_aPurpose.Clone();

			return aPaymt;
		}
		#endregion

		#region Private member variables

		/// <value>Source for reclass order.</value>
		private Acct m_aSourceAcct;

		/// <value>Destination for reclass order.</value>
		private Acct m_aDestinationAcct;

		/// <value>Currency code, for the moment hardcoded to EUR.</value>
		private string m_sCurrencyCode;

		/// <value>Amount value.</value>
		private decimal m_dAmount;

		/// <value>Purpose value.</value>
		private SwiftTextLines m_aPurpose;
		#endregion
	}
}
