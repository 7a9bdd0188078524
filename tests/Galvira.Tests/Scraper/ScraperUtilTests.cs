using System;
using Galvira.Scraper;
using Galvira.Util;
using Xunit;

namespace Galvira.Tests.Scraper
{
	public class ScraperUtilTests
	{
		[Fact]
		public void AmountsAndDatesOfThePagesAreParsed()
		{
			Assert.Equal(-1234.56m, ScraperUtil.ParseValue("-1.234,56 EUR"));
			Assert.Equal(1234.56m, ScraperUtil.ParseValue("1,234.56", true));
			Assert.Equal(3567.89m, ScraperUtil.ParseValue("3.567,89", true));
			Assert.Throws<FormatException>(() => ScraperUtil.ParseValue("EUR"));

			Assert.Equal(new DateTime(2013, 7, 4), ScraperUtil.ParseDate("4.  Juli 2013", "DMY"));
			Assert.Equal(new DateTime(2023, 12, 24), ScraperUtil.ParseDate("24.12.23", "DMY"));
			Assert.Equal(new DateTime(2019, 5, 1), ScraperUtil.ParseDate("2019-05-01", "DMY"));
			Assert.Equal(DateTime.MinValue, ScraperUtil.ParseDate("31.02.2024", "DMY"));
			Assert.Equal(DateTime.MinValue, ScraperUtil.ParseDate(null, "DMY"));
		}

		[Fact]
		public void CardAndAccountNumbersAreCompared()
		{
			Assert.True(ScraperUtil.IsValidCreditCardNo("4111111111111111"));
			Assert.False(ScraperUtil.IsValidCreditCardNo("4111111111111112"));
			Assert.True(ScraperUtil.IsMaskedCreditCardNo("4344123412341234", "4344 12** **** 1234"));
			Assert.False(ScraperUtil.IsMaskedCreditCardNo("4344123412341234", "4344 12** **** 1235"));
			Assert.True(ScraperUtil.AcctNoCompare("0001234567", "1234567"));
			Assert.False(ScraperUtil.AcctNoCompare(null, ""));
		}

		[Fact]
		public void FormsCellsAndLinksAreScrapedFromHtml()
		{
			const string HTML = "<form name=\"frmLogon\" action=\"/login?a=1&amp;b=2\"><input type=\"hidden\" name=\"token\" value=\"T1\"/>" +
				"<input name=\"user\" value=\"\"></form><table><tr><td>A</td><td>B &amp; C</td></tr></table><a href=\"/out\">Beenden</a>";
			string sAction;
			UrlQueryParams aParams = ScraperHelper.ScrapeFormParams(out sAction, HTML, "frmLogon", "name");
			Assert.Equal("/login?a=1&b=2", sAction);
			Assert.Equal("T1", aParams.GetValue("token"));
			Assert.Null(ScraperHelper.ScrapeFormParams(out sAction, HTML, "frmOther", "name"));
			Assert.Equal("B & C", ScraperHelper.ScrapeElementByPosition(HTML, "td", 1));
			Assert.Null(ScraperHelper.ScrapeElementByPosition(HTML, "td", 2));
			Assert.Equal("/out", ScraperHelper.ScrapeLinkContaining(HTML, "Beenden"));
			Assert.Equal("B & C", HtmlUtil.HtmlDecode(HtmlUtil.StripHtmlTags("<b>B &amp; C</b>")));
		}

		[Fact]
		public void ScraperRangeReadsElementsAndAttributesAsWritten()
		{
			Assert.Equal("<b>x</b>", new ScraperRange("<div><b>x</b></div>").ScrapeElementByPosition("b", 0, ScraperElementPart.OuterHtml).HtmlRange);
			Assert.Equal("1", new ScraperRange("<input type=\"checkbox\" checked name=\"agb\" value=\"1\">").ScrapeInputValue("agb"));
			Assert.Equal("/kto", new ScraperRange("<abbr title=\"Konto\">Kto</abbr> <a href=\"/kto\">Kto</a>").ScrapeLinkContaining("Kto"));
			Assert.Equal("1 <b> 2 &amp; 3", new ScraperRange("<td>1 &lt;b&gt; 2 &amp;amp; 3</td>").ScrapeElement("td").HtmlText);
			Assert.Equal("/konto/umsaetze", new ScraperRange("<a href=/konto/umsaetze id=lnk>Umsätze</a>").ScrapeLink("lnk"));
		}
	}
}
