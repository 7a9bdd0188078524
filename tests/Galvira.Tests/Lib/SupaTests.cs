using System;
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
	}
}
