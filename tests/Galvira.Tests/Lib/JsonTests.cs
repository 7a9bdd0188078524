using System;
using Galvira.Json;
using Galvira.Util;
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
		public void DottedNamesWalkIntoMembers()
		{
			JsonObject js = JsonObject.Parse("{\"_links\":{\"self\":{\"href\":\"/x\"}},\"a.b\":\"direct\",\"e\":\"\"}");
			Assert.Equal("/x", js.GetIfNotEmpty("_links.self.href"));
			Assert.Equal("direct", (string)js["a.b"]);
			Assert.Null(js["_links.next.href"]);
			Assert.Null(js.GetIfNotEmpty("e"));
		}

		[Fact]
		public void SetIfNotEmptySkipsOnlyNullAndEmptyText()
		{
			var js = new JsonObject { { "n", 0 } };
			js.SetIfNotEmpty("s", (string)null);
			js.SetIfNotEmpty("t", "");
			js.SetIfNotEmpty("f", false);
			js.SetIfNotEmpty("id", 1569932381411);
			js["x"] = JsonValue.Null;
			Assert.Equal("{\"n\":0,\"f\":false,\"id\":1569932381411,\"x\":null}", js.ToString());
			Assert.True(js.HasOwnProperty("x"));
		}

		[Fact]
		public void GetIfNotNaNFallsBackForMissingAndNonNumbers()
		{
			JsonObject js = JsonObject.Parse("{\"n\":2,\"s\":\"abc\",\"d\":1.5}");
			Assert.Equal(2, js.GetIfNotNaN<int>("n", 0));
			Assert.Equal(DayOfWeek.Tuesday, js.GetIfNotNaN("n", DayOfWeek.Sunday));
			Assert.Equal(7, js.GetIfNotNaN("s", 7));
			Assert.Equal(-1d, js.GetIfNotNaN("missing", -1d));
			Assert.Equal(1.5, js.GetIfNotNaN("d", 0.0));
		}

		[Fact]
		public void ValueBuiltByTypeServesTheWalletList()
		{
			var aTimes = new JsonValue(JsonType.Object);
			aTimes["/w/a.dat"] = new JsonValue(JsonType.String, "2020-05-01T08:30:15Z");
			JsonValue aParsed = JsonValue.Parse(aTimes.ToString());
			Assert.Equal("2020-05-01T08:30:15Z", aParsed.ValueAsObject["/w/a.dat"].ValueAsString);
			Assert.Null(JsonValue.Parse("{\"a\":1}")["contents"]);
			Assert.Equal(2, JsonValue.Parse("[1,\"2\"]").ValueAsArray.Length);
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
