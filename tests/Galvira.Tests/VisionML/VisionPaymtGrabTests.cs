using System;
using System.Drawing;
using System.Linq;
using Galvira.VisionML;
using Galvira.VisionML.Banking;
using Xunit;

namespace Galvira.Tests.VisionML
{
	public class VisionPaymtGrabTests
	{
		[Fact]
		public void GiroCodeGivesPayeeAccountAmountAndReference()
		{
			VisionPaymtGrab aGrab = VisionPaymtGrabber.GrabQrCode(
				"BCD\n002\n1\nSCT\nCOBADEFFXXX\nHans Beispiel\nDE89 3704 0044 0532 0130 00\nEUR123.45\n\nRF18539007547034\nRechnung 17");
			Assert.Equal(VisionPaymtGrabSource.SepaQrCode, aGrab.Source);
			Assert.Equal("Hans Beispiel", aGrab.Name);
			Assert.Equal("DE89370400440532013000", aGrab.IBAN);
			Assert.Equal("COBADEFFXXX", aGrab.BIC);
			Assert.Equal("DE", aGrab.CountryCode);
			Assert.Equal(123.45m, aGrab.Amount);
			Assert.Equal("RF18539007547034", aGrab.EndToEndId);
			Assert.Equal("Rechnung 17", aGrab.PaymtPurposeDisplayString);
		}

		[Fact]
		public void BezahlCodeUriGivesPaymentWithJoinedReasonFields()
		{
			VisionPaymtGrab aGrab = VisionPaymtGrabber.GrabQrCode(
				"bank://singlepaymentsepa?name=Hans%20Beispiel&iban=DE89370400440532013000&bic=COBADEFFXXX&amount=12,50&reason1=Kd%204711&reason3=Rg%2017");
			Assert.Equal(VisionPaymtGrabSource.Bezahlcode, aGrab.Source);
			Assert.Equal("Hans Beispiel", aGrab.Name);
			Assert.Equal("DE89370400440532013000", aGrab.IBAN);
			Assert.Equal(12.50m, aGrab.Amount);
			Assert.Equal("EUR", aGrab.CurrencyCode);
			Assert.Equal(new[] { "Kd 4711", "Rg 17" }, aGrab.PaymtPurpose.ToArray());
			Assert.Null(VisionPaymtGrabber.GrabQrCode("bank://contact?name=Hans"));
		}

		[Fact]
		public void RecognisedInvoiceLinesGiveIbanAmountAndReference()
		{
			VisionPaymtGrabPhoto aGrab = VisionPaymtGrabPhoto.GrabDocument(_Document(
				"Muster Versand GmbH",
				"Rechnungsnr.: 4711",
				"IBAN: DE89 3704 0044 0532 0130 00",
				"Zwischensumme 12,50 EUR",
				"Summe 1.234,56 EUR",
				"Verwendungszweck: RF18 5390 0754 7034"));
			Assert.Equal("Muster Versand GmbH", aGrab.PayeeNameMatchList.FieldMatches[0].MatchText);
			Assert.Equal("DE89370400440532013000", aGrab.PayeeIbanMatchList.FieldMatches.Single().MatchValue);
			Assert.Equal(1234.56m, aGrab.AmountMatchList.FieldMatches[0].MatchValue);
			Assert.Equal(new[] { "RF18539007547034", "Rg 4711" }, aGrab.InvoiceNoMatchList.FieldMatches.Select(m => m.MatchText).ToArray());
		}

		[Fact]
		public void IbanWithWrongCheckDigitsIsRejected()
		{
			VisionPaymtGrabPhoto aGrab = VisionPaymtGrabPhoto.GrabDocument(_Document("IBAN: DE88 3704 0044 0532 0130 00"));
			Assert.True(aGrab.PayeeIbanMatchList.IsEmpty);
			Assert.Null(VisionPaymtGrabber.GrabText("IBAN DE88 3704 0044 0532 0130 00 über 12,50 EUR").IBAN);
		}

		/// <summary>
		/// A page of recognised text: one block per line, one element per word, lines 40 points apart.
		/// </summary>
		static TextRecogDocument _Document(params string[] vLines)
		{
			var vBlocks = new TextRecogBlock[vLines.Length];
			for (int nLine = 0; nLine < vLines.Length; nLine++)
			{
				float nTop = 40 * nLine;
				var vElements = vLines[nLine].Split(' ').Select(s => new TextRecogElement(_Corners(0, nTop), s)).ToArray();
				var aLine = new TextRecogLine(_Corners(0, nTop), vLines[nLine], vElements);
				vBlocks[nLine] = new TextRecogBlock(_Corners(0, nTop), vLines[nLine], new[] { aLine });
			}
			return new TextRecogDocument(vBlocks, 600, 40 * vLines.Length);
		}

		static PointF[] _Corners(float nLeft, float nTop)
		{
			return new[] { new PointF(nLeft, nTop), new PointF(nLeft + 500, nTop), new PointF(nLeft + 500, nTop + 30), new PointF(nLeft, nTop + 30) };
		}
	}
}
