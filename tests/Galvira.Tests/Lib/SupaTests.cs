using System;
using Galvira.Json;
using Galvira.Sepa;
using Galvira.Supa;
using Xunit;

namespace Galvira.Tests.Lib
{
	public class SupaTests
	{
		[Fact]
		public void RecordUriGivesTheFieldsOfItsQuery()
		{
			var aRecordUri = new SupaRecordUri(new Uri("supa:Remitt?RmtdNm=Max%20M%C3%BCller&RmtdAcctIBAN=DE02120300000000202051&Amt=12.50"));
			Assert.Equal("Max Müller", aRecordUri.GetValue("RmtdNm"));
			Assert.Equal(12.50m, aRecordUri.GetDecimal("Amt"));
			Assert.Null(aRecordUri.GetValue("AmtCcy"));
			Assert.Equal(0m, aRecordUri.GetDecimal("Missing"));
		}

		[Fact]
		public void AccountAndBalanceSurviveTheirJson()
		{
			var aAcct = new SepaAccount { IBAN = new SepaIBAN("DE02120300000000202051"), Currency = "EUR", TypeCode = "CACC", Name = "Giro" };
			aAcct.Servicer.BIC = new SepaBIC("BYLADEM1001");
			aAcct.Owner.Name = "Max";
			SepaAccount aRead = SupaConverter.ProduceAccount(JsonObject.Parse(SupaConverter.ProduceJson(aAcct).ToString()));
			Assert.Equal("DE02120300000000202051", aRead.IBAN.IBAN);
			Assert.Equal("BYLADEM1001", aRead.Servicer.BIC.BIC);
			Assert.Equal("12030000", aRead.GermanBankCode);
			Assert.Equal("Max", aRead.Owner.Name);
			Assert.Equal("CACC", aRead.TypeCode);

			var aBal = new SepaBalance(-12.34m, "EUR", new DateTime(2024, 3, 15, 8, 30, 0), SepaBalanceType.ITBD);
			aBal.CreditLineAmount.SetValue(500m);
			aBal.CreditLineIncluded = true;
			SepaBalance aBalRead = SupaConverter.ProduceBalance(JsonObject.Parse(SupaConverter.ProduceJson(aBal).ToString()));
			Assert.Equal(-12.34m, aBalRead.Amount.Value);
			Assert.Equal("EUR", aBalRead.Amount.Currency);
			Assert.Equal(aBal.Date, aBalRead.Date);
			Assert.Equal(SepaBalanceType.ITBD, aBalRead.Type);
			Assert.Equal(500m, aBalRead.CreditLineAmount.Value);
			Assert.True(aBalRead.CreditLineIncluded);
			Assert.Null(SupaConverter.ProduceBalance(null));
		}

		[Fact]
		public void SearchPatternOfTheAppGivesTheAccountScrapersCheck()
		{
			var jsPattern = new JsonObject { { "AcctTpCd", "CRDC" }, { "AcctNo", "371234567890123" }, { "AcctBankCode", "10010010" } };
			SepaAccount aAcct = SupaConverter.ProduceAccount(jsPattern);
			Assert.Equal("CRDC", aAcct.TypeCode);
			Assert.Equal("371234567890123", aAcct.OtherId);
			Assert.Equal("10010010", aAcct.GermanBankCode);
			Assert.True(aAcct.IBAN.IsNull);
			Assert.Throws<SepaException>(() => SupaConverter.ProduceAccount(new JsonObject { { "AcctIBAN", "DE00120300000000202051" } }));
		}
	}
}
