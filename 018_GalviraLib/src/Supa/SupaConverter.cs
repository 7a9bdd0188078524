using System;
using Galvira.Json;
using Galvira.Sepa;

namespace Galvira.Supa
{
	/// <summary>
	/// Accounts and balances as SUPA JSON objects, as scraper sessions save them and as the app
	/// describes an account to the scrapers ("AcctTpCd", "AcctIBAN", "AcctNo", "AcctBankCode", ...).
	/// </summary>
	/// <remarks>
	/// Members whose value is empty are left out; amounts are signed numbers, dates ISO 8601 text.
	/// </remarks>
	public static class SupaConverter
	{
		/// <summary>
		/// The account that jsAcct describes; null for null. An invalid IBAN throws a
		/// SepaException.
		/// </summary>
		public static SepaAccount ProduceAccount(JsonObject jsAcct)
		{
			if (jsAcct == null)
				return null;
			SepaAccount aAcct = new SepaAccount();
			aAcct.IBAN = new SepaIBAN(jsAcct.GetIfNotEmpty("AcctIBAN"));
			aAcct.OtherId = jsAcct.GetIfNotEmpty("AcctNo");
			aAcct.OtherSchemeNameCode = jsAcct.GetIfNotEmpty("AcctNoSchmeNm");
			aAcct.Currency = jsAcct.GetIfNotEmpty("AcctCcy");
			aAcct.Name = jsAcct.GetIfNotEmpty("AcctNm");
			aAcct.TypeCode = jsAcct.GetIfNotEmpty("AcctTpCd");
			aAcct.Owner.Name = jsAcct.GetIfNotEmpty("AcctOwnrNm");
			aAcct.Servicer.BIC = SepaBIC.TryCapture(jsAcct.GetIfNotEmpty("AcctBIC"));
			aAcct.Servicer.ClearingSystemMemberIdentification = jsAcct.GetIfNotEmpty("AcctBankCode");
			aAcct.Servicer.ClearingSystemCode = jsAcct.GetIfNotEmpty("AcctClrSysCd");
			aAcct.Servicer.Name = jsAcct.GetIfNotEmpty("AcctBankNm");
			aAcct.Servicer.OtherId = jsAcct.GetIfNotEmpty("AcctBankOthrId");
			return aAcct;
		}

		public static JsonObject ProduceJson(SepaAccount aAcct)
		{
			if (aAcct == null)
				return null;
			JsonObject jsAcct = new JsonObject();
			jsAcct.SetIfNotEmpty("AcctIBAN", aAcct.IBAN.IBAN);
			jsAcct.SetIfNotEmpty("AcctNo", aAcct.OtherId);
			jsAcct.SetIfNotEmpty("AcctNoSchmeNm", aAcct.OtherSchemeNameCode);
			jsAcct.SetIfNotEmpty("AcctCcy", aAcct.Currency);
			jsAcct.SetIfNotEmpty("AcctNm", aAcct.Name);
			jsAcct.SetIfNotEmpty("AcctTpCd", aAcct.TypeCode);
			jsAcct.SetIfNotEmpty("AcctOwnrNm", aAcct.Owner.Name);
			jsAcct.SetIfNotEmpty("AcctBIC", aAcct.Servicer.BIC.BIC);
			jsAcct.SetIfNotEmpty("AcctBankCode", aAcct.Servicer.ClearingSystemMemberIdentification);
			jsAcct.SetIfNotEmpty("AcctClrSysCd", aAcct.Servicer.ClearingSystemCode);
			jsAcct.SetIfNotEmpty("AcctBankNm", aAcct.Servicer.Name);
			jsAcct.SetIfNotEmpty("AcctBankOthrId", aAcct.Servicer.OtherId);
			return jsAcct;
		}

		/// <summary>
		/// The balance that jsBal describes; null for null.
		/// </summary>
		public static SepaBalance ProduceBalance(JsonObject jsBal)
		{
			if (jsBal == null)
				return null;
			SepaBalance aBal = new SepaBalance();
			if (jsBal.HasOwnProperty("Amt"))
				aBal.Amount.SetValue(jsBal["Amt"]);
			aBal.Amount.Currency = jsBal.GetIfNotEmpty("Ccy");
			string sDate = jsBal.GetIfNotEmpty("Dt");
			if (sDate != null)
				aBal.Date = JsonDate.Parse(sDate);
			string sTypeCode = jsBal.GetIfNotEmpty("TpCd");
			if (sTypeCode != null)
				aBal.TypeCode = sTypeCode;
			if (jsBal.HasOwnProperty("CdtLineAmt"))
				aBal.CreditLineAmount.SetValue(jsBal["CdtLineAmt"]);
			aBal.CreditLineAmount.Currency = jsBal.GetIfNotEmpty("CdtLineCcy");
			aBal.CreditLineIncluded = jsBal.HasOwnProperty("CdtLineIncl") && jsBal["CdtLineIncl"];
			return aBal;
		}

		public static JsonObject ProduceJson(SepaBalance aBal)
		{
			if (aBal == null)
				return null;
			JsonObject jsBal = new JsonObject();
			jsBal["Amt"] = aBal.Amount.Value;
			jsBal.SetIfNotEmpty("Ccy", aBal.Amount.Currency);
			jsBal["Dt"] = JsonDate.ToDateTimeString(aBal.Date);
			jsBal.SetIfNotEmpty("TpCd", aBal.TypeCode);
			if (aBal.CreditLineAmount.Amount != 0 || aBal.CreditLineAmount.Currency != null)
			{
				jsBal["CdtLineAmt"] = aBal.CreditLineAmount.Value;
				jsBal.SetIfNotEmpty("CdtLineCcy", aBal.CreditLineAmount.Currency);
			}
			if (aBal.CreditLineIncluded)
				jsBal["CdtLineIncl"] = true;
			return jsBal;
		}
	}
}
