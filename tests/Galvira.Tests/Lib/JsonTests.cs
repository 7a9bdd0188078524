using System;
using Galvira.Json;
using Xunit;

namespace Galvira.Tests.Lib
{
	public class JsonTests
	{
		[Fact]
		public void ParseAndSerializeRoundTripWithNestingAndEscapes()
		{
			string sJson = "{\"name\":\"A \\\"quoted\\\" \\\\ text\\n\\u00e4\\u0001\",\"amount\":1234567890123.45,"
				+ "\"list\":[{\"ok\":true},null,[1,-2.5e3]],\"empty\":{}}";
			JsonObject js = JsonObject.Parse(" " + sJson.Replace(",", " ,\r\n\t") + " ");

			Assert.Equal("A \"quoted\" \\ text\nä\u0001", (string)js["name"]);
			decimal dAmount = js["amount"];
			Assert.Equal(1234567890123.45m, dAmount);
			JsonArray jsList = js["list"] as JsonArray;
			Assert.Equal(3, jsList.Count);
			Assert.True((jsList[0] as JsonObject)["ok"]);
			Assert.Null(jsList[1]);
			Assert.Equal(-2500d, (double)((JsonArray)jsList[2])[1]);
			Assert.Equal("{\"name\":\"A \\\"quoted\\\" \\\\ text\\nä\\u0001\",\"amount\":1234567890123.45,"
				+ "\"list\":[{\"ok\":true},null,[1,-2.5e3]],\"empty\":{}}", js.ToString());
		}

		[Fact]
		public void BrokenTextIsRefused()
		{
			Assert.Throws<FormatException>(() => JsonValue.Parse("{\"a\":1,}"));
			Assert.Throws<FormatException>(() => JsonValue.Parse("[1 2]"));
			Assert.Throws<FormatException>(() => JsonValue.Parse("\"open"));
		}

		[Fact]
		public void DatesConvertToMillisecondsAndIsoText()
		{
			var tDate = new DateTime(2024, 3, 15, 8, 30, 0, DateTimeKind.Utc);
			Assert.Equal(1710491400000d, JsonDate.GetTime(tDate));
			Assert.Equal(tDate, JsonDate.SetTime(1710491400000L).ToUniversalTime());
			Assert.Equal("2024-03-15", JsonDate.ToDateString(tDate));
			Assert.Equal(new DateTime(2024, 3, 15), JsonDate.Parse("2024-03-15"));
			Assert.Equal(new DateTime(2024, 3, 15, 8, 30, 0), JsonDate.Parse(JsonDate.ToDateTimeString(new DateTime(2024, 3, 15, 8, 30, 0))));
		}
	}
}
