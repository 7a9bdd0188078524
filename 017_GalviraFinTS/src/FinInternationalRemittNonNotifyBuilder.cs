using System;
using System.Collections.Generic;
using Galvira.FinTS;

namespace Galvira.FinTS
{
	/// <summary>
	/// Builder for the 'HKAOM' (international remittance) order.
	/// </summary>
	public class FinInternationalRemittNonNotifyBuilder : FinOrderBuilder
	{
		#region Public Properties

		/// <summary>
		/// Indicates whether transfers may contain foreign IBAN's.
		/// </summary>
		public bool IBANPossible { get { return this.GetBoolParameter(1); } }

		/// <summary>
		/// Returns the list of supported country codes.
		/// </summary>
		/// <param name="fAlphaCountryCodes"><c>true</c> to returns Alpha-2 codes, <c>false</c> to return numeric ISO 3166 codes.</param>
		/// <returns>Array of country codes.</returns>
		public string[] GetAllowedCountryCodes(bool fAlphaCountryCodes)
		{
			List<string> aCountryCodeList = new List<string>(40);
			// Parameters 2 to 100 are scanned until the first missing one.
			for (int nParam = 2; nParam <= 100; nParam++)
			{
				string sCountryCode = this.GetStringParameter(nParam);
				if (sCountryCode == null)
					break;

				if (sCountryCode.Length >= 3)
				{
					// Only the first three characters of each entry are used; for example "49;"
					// becomes "049".
					string sCountryCodeEntry = sCountryCode.Substring(0,3);
					// a two-digit code followed by ';' is padded
					// to three digits with a leading '0'
					if (sCountryCodeEntry[2] == ';')
						sCountryCodeEntry = '0' + sCountryCode.Substring(0,2);
					// Codes that cannot be converted to Alpha-2 are dropped.
					if (fAlphaCountryCodes)
						sCountryCodeEntry = FinIntRemitt.GetAlphaCountryCode(sCountryCodeEntry);
	
					if (sCountryCodeEntry != null)
						aCountryCodeList.Add(sCountryCodeEntry);
				}
			}
			return aCountryCodeList.ToArray();
		}
		
		#endregion

		#region Public Methods

		/// <summary>
		/// Creates a <see cref="FinOrder"/> for a supported FIN contact.
		/// </summary>
		/// <param name="aIntRemitt">Encapsulated international remittance request.</param>
		/// <returns>An instance of the <see cref="FinOrder"/>.</returns>
		public FinOrder Build(FinIntRemitt aIntRemitt)
        {
			if (aIntRemitt == null)
				throw new ArgumentNullException();
			if (!aIntRemitt.IsValid) // validate object
				throw new ArgumentException();

            // >>> Build Order Segment
			FinSegment aOrderSegment = this.BuildOrderSegment(aIntRemitt.OrderingCustAcct);

			string sPayeeIBAN = aIntRemitt.PayeeAcct.IBAN;
			string sPayeeBIC = aIntRemitt.PayeeAcct.BIC;

			// The name falls back to the account holder name, then to "Unbekannt", and is capped
			// at 35 characters.
			string sOrderingCustName = aIntRemitt.OrderingCustName.Pack(35);
			if (sOrderingCustName == null || sOrderingCustName == "")
				sOrderingCustName = aIntRemitt.OrderingCustAcct.HolderName;
			if (sOrderingCustName == null || sOrderingCustName == "")
				sOrderingCustName = "Unbekannt";
			if (sOrderingCustName.Length > 35)
				sOrderingCustName = sOrderingCustName.Substring(0, 35);
			aOrderSegment.SetStringElement(3, 1, sOrderingCustName);

			//
			// Payee account, completed from IBAN and BIC where
			// its fields are missing.
			//
			FinAcct aOrderingCustAcct = aIntRemitt.PayeeAcct.Clone();
			if (aOrderingCustAcct.AcctNo == null || aOrderingCustAcct.AcctNo == "")
			{
				// For IBANs longer than 30 characters the leading four characters are removed
				// before the rest is used as the account number.
				if (sPayeeIBAN.Length > 30)
					aOrderingCustAcct.AcctNo = sPayeeIBAN.Substring(4);
				else
					aOrderingCustAcct.AcctNo = sPayeeIBAN;
			}
			if (aOrderingCustAcct.BankCode == null || aOrderingCustAcct.BankCode == "")
				aOrderingCustAcct.BankCode = sPayeeBIC;
			if (aOrderingCustAcct.CountryCode == null || aOrderingCustAcct.CountryCode == "")
				aOrderingCustAcct.CountryCode = FinIntRemitt.GetNumericCountryCode(sPayeeIBAN.Substring(0, 2));
			aOrderSegment.SetAccount(4, true, aOrderingCustAcct);

			//
			// International customer account number. Also known as IBAN; 
			// The IBAN field shall be completed for transfers to IBAN countries
			//
			aOrderSegment.SetStringElement(5, 1, sPayeeIBAN);

			// The bank name defaults to "Bank" when empty.
			string sPayeeInstName = aIntRemitt.PayeeInstName.Pack(35);
			if (sPayeeInstName == null || sPayeeInstName == "")
				sPayeeInstName = "Bank";
			if (sPayeeInstName.Length > 140)
				sPayeeInstName = sPayeeInstName.Substring(0, 140);
			aOrderSegment.SetStringElement(6, 1, sPayeeInstName);

			string sPayeeName = aIntRemitt.PayeeName.Pack(35);
			if (sPayeeName != null && sPayeeName != "")
			{
				if (sPayeeName.Length > 140)
					sPayeeName = sPayeeName.Substring(0, 140);
				aOrderSegment.SetStringElement(7, 1, sPayeeName);
			}

			aOrderSegment.SetAmount(8, 1, aIntRemitt.Amount);

			FinIntRemittCostBearer eCostBearer = aIntRemitt.CostBearer;
			// An undefined cost bearer is sent as SHA.
			if (eCostBearer == FinIntRemittCostBearer.UNDEFINED)
				eCostBearer = FinIntRemittCostBearer.SHA; // Default under Sepa
			aOrderSegment.SetIntegerElement(9, 1, (int)eCostBearer);

			string sPaymtPurpose = aIntRemitt.PaymtPurpose.Pack(35);
			if (sPaymtPurpose != null && sPaymtPurpose != "")
			{
				if (sPaymtPurpose.Length > 140)
					sPaymtPurpose = sPaymtPurpose.Substring(0, 140);
				aOrderSegment.SetStringElement(10, 1, sPaymtPurpose);
			}

			//
			// Construct object to encapsulate ordering request...
			//
			FinOrder aOrder = new FinOrder(aOrderSegment, "FinOrder");
			aOrder.OrderAcct = aIntRemitt.OrderingCustAcct;
			aOrder.OrderAmount = aIntRemitt.Amount;
			aOrder.OrderChallengeClass = FinUtil.DigitCount(sPayeeIBAN) < 2 ? 21 : 20;
			aOrder.OrderChallengeParameter = sPayeeIBAN; // only digits are used to calculate hash value
			aOrder.OrderVisualizationClass = 9;
			aOrder.AddOrderVisualizationParameter(new FinDataElement(aIntRemitt.Amount.Value));
			aOrder.AddOrderVisualizationParameter(new FinDataElement(sPayeeIBAN));
			return aOrder;
        }

		#endregion Public Methods
        
		#region Constructor

		/// <summary>
		/// Initializes a pain order object using the specified
		/// <see cref="FinContact"/>
		/// <paramref name="aContact"/>.
		/// </summary>
		/// <param name="aContact">Contact associated with the order.</param>
		public FinInternationalRemittNonNotifyBuilder(FinContact aContact)
			: base(aContact, FinAcctTypeClass.Giro)
		{
			FinOrderSegmentInfo[] vaSegInfos =
			{
				new FinOrderSegmentInfo("HKAOM", "HIAOMS", 2, 300),
				new FinOrderSegmentInfo("HKAOM", "HIAOMS", 1, 220)
			};
			this.Init(vaSegInfos);
		}

		#endregion Constructor
	}
}
