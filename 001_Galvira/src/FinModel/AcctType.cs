using System;
using Galvira.Util;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.AcctType

	/// <summary>
	/// Helpers around AcctTypes: names, the key used in schemas and settings, currencies and the
	/// data an account of a type can fetch.
	/// </summary>
	public static class AcctType
	{
		/// <summary>
		/// The display name of a type, from the texts "AcctType_GIROKTO", "AcctType_CASH" and so on.
		/// </summary>
		public static string GetName(AcctTypes nAcctType)
		{
			return Txt.Get("AcctType_" + AcctTypeToString(nAcctType));
		}

		/// <summary>
		/// The key of a single type, as payment schemas name it ("GIROKTO", "CREDITCARD" …); null
		/// for None or a set of types. Written out, as the enum has several names per value.
		/// </summary>
		public static string AcctTypeToString(AcctTypes nAcctType)
		{
			switch (nAcctType) {
			case AcctTypes.Bank:		return "GIROKTO";
			case AcctTypes.Cash:		return "CASH";
			case AcctTypes.CreditCard:	return "CREDITCARD";
			case AcctTypes.Portfolio:	return "PORTFOLIO";
			case AcctTypes.Asset:		return "ASSET";
			case AcctTypes.PayPal:		return "PAYPAL";
			case AcctTypes.Bitcoin:		return "BITCOIN";
			}
			return null;
		}

		public static AcctTypes AcctTypeFromString(string sAcctType)
		{
			foreach (AcctTypes nAcctType in new[] { AcctTypes.Bank, AcctTypes.Cash, AcctTypes.CreditCard, AcctTypes.Portfolio, AcctTypes.Asset, AcctTypes.PayPal, AcctTypes.Bitcoin })
				if (AcctTypeToString(nAcctType) == sAcctType)
					return nAcctType;
			return AcctTypes.None;
		}

		/// <summary>
		/// The kinds of currencies an account of the type may be kept in.
		/// </summary>
		public static AcctCurrencyTypes GetCurrencyTypes(AcctTypes nAcctType)
		{
			switch (nAcctType) {
			case AcctTypes.Bitcoin:
				return AcctCurrencyTypes.Virtual;
			case AcctTypes.Asset:
			case AcctTypes.Cash:
				return AcctCurrencyTypes.Active | AcctCurrencyTypes.PreciousMetal;
			default:
				return AcctCurrencyTypes.Active;
			}
		}

		/// <summary>
		/// What an account of the type fetches in a send and receive.
		/// </summary>
		public static OnlineSendReceiveFlags GetSupportedAcctSendRecvFlags(AcctTypes nAcctType)
		{
			switch (nAcctType) {
			case AcctTypes.Bank:
				return OnlineSendReceiveFlags.Balances | OnlineSendReceiveFlags.Statements |
					OnlineSendReceiveFlags.StandingOrders | OnlineSendReceiveFlags.PostdatedRemitts |
					OnlineSendReceiveFlags.Files;
			case AcctTypes.CreditCard:
			case AcctTypes.PayPal:
				return OnlineSendReceiveFlags.Balances | OnlineSendReceiveFlags.Statements;
			case AcctTypes.Portfolio:
				return OnlineSendReceiveFlags.Portfolio | OnlineSendReceiveFlags.Files;
			case AcctTypes.Asset:
				return OnlineSendReceiveFlags.Assets;
			default:
				return OnlineSendReceiveFlags.None;
			}
		}
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.AcctIcon

	/// <summary>
	/// Names of the icons shown for accounts.
	/// </summary>
	public static class AcctIcon
	{
		public static string GetAcctTypeIconName(AcctTypes nAcctType)
		{
			string sAcctType = AcctType.AcctTypeToString(nAcctType);
			return "AcctType" + (sAcctType ?? AcctType.AcctTypeToString(AcctTypes.Bank));
		}

		/// <summary>
		/// The icon of a bank, by its BIC or else its bank code; null when neither is known.
		/// </summary>
		public static string GetBankIconName(string sBankCode, string sBIC)
		{
			if (!String.IsNullOrEmpty(sBIC) && sBIC.Length >= 4)
				return "Bank" + sBIC.Substring(0, 4).ToUpper();
			if (!String.IsNullOrEmpty(sBankCode))
				return "Bank" + sBankCode;
			return null;
		}

		/// <summary>
		/// The icon of a card by the first digit of its number (4 Visa, 5 MasterCard, 3 Amex).
		/// </summary>
		public static string GetCreditCardIconName(string sCardNo, string sBankCode)
		{
			string s = Model.Squeeze(sCardNo);
			if (s != null) {
				switch (s[0]) {
				case '4': return "CreditCardVisa";
				case '5': return "CreditCardMasterCard";
				case '3': return "CreditCardAmex";
				}
			}
			return GetAcctTypeIconName(AcctTypes.CreditCard);
		}
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.AcctSummaryItem

	/// <summary>
	/// A line of an account's summary on the home screen: label, date and amount.
	/// </summary>
	public class AcctSummaryItem
	{
		private Model m_aModel;
		private Acct m_aAcct;
		private AcctSummaryFlags m_nFlags;
		private string m_sLabel;
		private DateTime m_tDateTime;
		private decimal m_dValue;
		private string m_sCurrencyCode;

		public AcctSummaryItem(Model aModel, Acct aAcct, AcctSummaryFlags nFlags, string sLabel,
			DateTime tDateTime, decimal dValue, string sCurrencyCode)
		{
			m_aModel = aModel;
			m_aAcct = aAcct;
			m_nFlags = nFlags;
			m_sLabel = sLabel;
			m_tDateTime = tDateTime;
			m_dValue = dValue;
			m_sCurrencyCode = sCurrencyCode;
		}

		/// <summary>
		/// An item without amount; label and date are set after.
		/// </summary>
		public AcctSummaryItem(Acct aAcct)
			: this(aAcct.Model, aAcct, AcctSummaryFlags.None, null, DateTime.MinValue, 0, null)
		{
		}

		public Acct Acct
		{
			get { return m_aAcct; }
		}

		public AcctSummaryFlags Flags
		{
			get { return m_nFlags; }
			set { m_nFlags = value; }
		}

		public string Label
		{
			get { return m_sLabel; }
			set { m_sLabel = value; }
		}

		public DateTime DateTime
		{
			get { return m_tDateTime; }
			set { m_tDateTime = value; }
		}

		public decimal Value
		{
			get { return m_dValue; }
		}

		public string CurrencyCode
		{
			get { return m_sCurrencyCode; }
		}

		public bool Bold
		{
			get { return (m_nFlags & AcctSummaryFlags.Bold) != 0; }
		}

		public bool Balance
		{
			get { return (m_nFlags & AcctSummaryFlags.Balance) != 0; }
		}

		/// <summary>
		/// The amount with its currency; empty for an item without currency.
		/// </summary>
		public string ValueString
		{
			get { return (m_sCurrencyCode == null) ? String.Empty : m_aModel.FormatCurrency(m_dValue, m_sCurrencyCode); }
		}
	}
}
