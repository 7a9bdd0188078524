using System;
using System.Text;
using System.Xml;

using Galvira.Swift;
using Galvira.Util;

namespace Galvira.FinModel
{
	/// <summary>Prepaid load order with the fields required for a telephone remitt order.</summary>
	public class OrderPrepaidLoad : OrderBase, ISubmitOrder
	{
		#region Constructor

		/// <summary>Construct new prepaid load order.</summary>
		public OrderPrepaidLoad(Model aModel)
		{
			m_aModel = aModel;
			// Currency starts as EUR; phone number and category are prefilled from the last
			// submitted order.
			m_sCurrencyCode = "EUR"; // For now, always EUR
			m_sPhoneNumber = m_aModel.Settings.GetValue(KEY_PREPAIDLOAD_PHONENUMBER);
			m_sCategory = m_aModel.Settings.GetValue(KEY_PREPAIDLOAD_CATEGORY);
		}
		#endregion

		#region Public properties

		/// <summary>ID of top-up provider.</summary>
		public int ProviderID
		{
			get { return m_nProviderID; }
			set { m_nProviderID = value; }
		}

		/// <summary>Prepaid provider (if present).</summary>
		public PrepaidProvider Provider
		{
			get { return m_aProvider; }
			set { m_aProvider = value; }
		}
		
		/// <summary>The provider token from <see cref="Provider" />, or the last saved one (a read-only property).</summary>
		public string ProviderToken
		{
			get
			{
				// Without a chosen provider the token saved by the last submission is reused.
				if (m_aProvider != null)
					return m_aProvider.ProviderToken;
				return m_aModel.Settings.GetValue(KEY_PREPAIDLOAD_PROVIDERTOKEN);
			}
		}

		/// <summary>Number of telephone.</summary>
		public string PhoneNumber
		{
			get { return m_sPhoneNumber; }
			set { string s = Model.Trim(value); m_sPhoneNumber = s; }
		}

		/// <summary>Amount value.</summary>
		public decimal Amount
		{
			get { return m_dAmount; }
			set { m_dAmount = value; }
		}

		/// <summary>Currency code, for the moment hardcoded to EUR.</summary>
		public string CurrencyCode
		{
			get { return m_sCurrencyCode; }
			set { string s = Model.Trim(value); m_sCurrencyCode = s; }
		}

		/// <summary>User-definable category.</summary>
		public string Category
		{
			get { return m_sCategory; }
			set { m_sCategory = value; }
		}
		#endregion

		#region Public functions for validation

		/// <summary>Format phone number for packing.</summary>
		/// <param name="sPhoneNumber">Phone number.</param>
		/// <returns>Telephone number without separators.</returns>
		public static string PackPhoneNumber(string sPhoneNumber)
		{
			// Trimming may yield null, which is passed on as null.
			sPhoneNumber = Model.Trim(sPhoneNumber);
			if (sPhoneNumber == null)
				return null;

			int nLength = sPhoneNumber.Length;
			StringBuilder sbPackedPhoneNumber = new StringBuilder(nLength);
			int i = 0;
			while (i < nLength)
			{
				char c = sPhoneNumber[i];
				// Separators such as spaces, dashes, plus signs and slashes are dropped; letters
				// are kept so validation can reject them, e.g. "0049 171-234" packs to
				// "0049171234".
				if (char.IsLetterOrDigit(c))
					sbPackedPhoneNumber.Append(c);
				i++;
			}
			return sbPackedPhoneNumber.ToString();
		}

		/// <summary>Return true if the specified telephone number is valid.</summary>
		/// <param name="sPhoneNumber">Phone number.</param>
		/// <returns>True if phone number is valid.</returns>
		public static bool ValidatePhoneNumber(string sPhoneNumber)
		{
			// Ignore anything except letters and digits
			sPhoneNumber = PackPhoneNumber(sPhoneNumber);
			if (sPhoneNumber == null)
				return false;

			int nLength = sPhoneNumber.Length;
			// Length counts packed characters only, between 6 and 35.
			if (nLength < 6 || nLength > 35)
				return false;

			// Mandatory leading zero for international country code
			if (sPhoneNumber[0] != '0')
				return false;

			for (int i = 1; i < nLength; ++i)
			{
				char c = sPhoneNumber[i];
				if (c < '0' || c > '9')
					return false;
			}
			return true;
		}
		#endregion
		#region Public interface (implements ISubmitOrder)

		/// <summary>If present, return an error message about the specified order on the form.</summary>
		/// <param name="nOrderType">Type of order to post.</param>
		/// <returns>Error message or null.</returns>
		public string ValidateOrder(OutboxOrderType nOrderType)
		{
			return null;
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
			// Settings are stored before posting so the next order is prefilled even if later
			// steps fail.
			m_aModel.Settings.SetValue(KEY_PREPAIDLOAD_PROVIDERTOKEN, ProviderToken);
			m_aModel.Settings.SetValue(KEY_PREPAIDLOAD_PHONENUMBER, m_sPhoneNumber);
			m_aModel.Settings.SetValue(KEY_PREPAIDLOAD_CATEGORY, m_sCategory);

			OutboxOrder aOrder = CreateOrder(aOutbox, nOrderType);
			// Amount and currency go on the outbox order as well as in its XML.
			aOrder.OrderCurrency = m_sCurrencyCode;
			aOrder.OrderAmount = m_dAmount;

			aOutbox.PostOrder(aOrder);

			// Create payment object for the account book
			AcctPaymt aPaymt = new AcctPaymt(aOutbox.Model, AcctPaymtState.Local);
			aPaymt.Acct = OrderingCustAcct;
			aPaymt.Debit = true;
			aPaymt.Amount = m_dAmount;
			aPaymt.CurrencyCode = m_sCurrencyCode;
			aPaymt.PaymtPurpose = new SwiftTextLines(aOrder.OrderText);
			aPaymt.UserCategory = m_sCategory;
			aPaymt.ScheduledDate = SwiftDate.Now;
			aPaymt.OutboxOID = aOrder.OID;
			// The state is switched only after all fields are set.
			aPaymt.State = AcctPaymtState.OutboxRemitt;
			OrderingCustAcct.Paymts.Add(aPaymt);

			return aOrder;
		}
		#endregion
		#region (overrides OrderBase) CreateOrderText - Compose order text
		/// <summary>Compose the visible order text, for viewing.</summary>
		/// <returns>The order text.</returns>
		protected override string CreateOrderText()
		{
			StringBuilder sOrderText = new StringBuilder(80);
			if (m_aProvider != null)
				sOrderText.Append(Txt.Format("OrderPrepaidLoad_Provider", m_aProvider.ToString()));
			if (m_sPhoneNumber != null)
			{
				if (sOrderText.Length > 0)
					sOrderText.Append(Model.CRLF);
				sOrderText.Append(Txt.Format("OrderPrepaidLoad_PhoneNumber", m_sPhoneNumber));
			}
			return sOrderText.ToString();
		}
		#endregion
		#region (overrides OrderBase) CreateOrderXml - Create the outbox order XML
		/// <summary>Create the outbox order XML fragment.</summary>
		/// <param name="aXmlWriter">Xml writer.</param>
		/// <param name="nOrderType">Type of order to post.</param>
		protected override void CreateOrderXml(XmlWriter aXmlWriter, OutboxOrderType nOrderType)
		{
			WriteOrderingCustAcctXml(aXmlWriter);
			aXmlWriter.WriteElementString("ProviderID", m_nProviderID.ToString());
			aXmlWriter.WriteElementString("PhoneNumber", m_sPhoneNumber);
			aXmlWriter.WriteStartElement("Amount");
			// Amount is written with a dot as decimal separator, independent of the device
			// culture.
			aXmlWriter.WriteElementString("Value", SwiftAmt.Format(m_dAmount, '.', -1));
			aXmlWriter.WriteElementString("Currency", m_sCurrencyCode);
			aXmlWriter.WriteEndElement();
		}
		#endregion

		#region Private constants

		/// <value>Settings key for prepaid load category.</value>
		private const string KEY_PREPAIDLOAD_CATEGORY = "PrepaidLoadOrderPanel_Category";

		/// <value>Settings key for prepaid load phone number.</value>
		private const string KEY_PREPAIDLOAD_PHONENUMBER = "PrepaidLoadOrderPanel_PhoneNumber";

		/// <value>Settings key for prepaid load provider token.</value>
		private const string KEY_PREPAIDLOAD_PROVIDERTOKEN = "PrepaidLoadOrderPanel_ProviderToken";
		#endregion
		#region Private member variables

		/// <value>Reference to current model.</value>
		private Model m_aModel;

		/// <value>ID of top-up provider.</value>
		private int m_nProviderID;

		/// <value>Topup provider.</value>
		private PrepaidProvider m_aProvider;

		/// <value>Telephone number.</value>
		private string m_sPhoneNumber;

		/// <value>Amount value.</value>
		private decimal m_dAmount;

		/// <value>Currency code, for the moment hardcoded to EUR.</value>
		private string m_sCurrencyCode;

		/// <value>User-definable category.</value>
		private string m_sCategory;
		#endregion
	}
}
