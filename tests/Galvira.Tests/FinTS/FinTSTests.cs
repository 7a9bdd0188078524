using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Galvira.FinTS;
using Galvira.Sepa;
using Galvira.Swift;
using Xunit;

namespace Galvira.Tests.FinTS
{
	/// <summary>
	/// A bank on 127.0.0.1: answers each FinTS request (Base64, as the MIM filter sends it) with
	/// the next answer given, or with the HTTP status given instead.
	/// </summary>
	internal sealed class FinTestBank : IDisposable
	{
		public FinTestBank(params string[] vsAnswers)
		{
			TcpListener aPortFinder = new TcpListener(IPAddress.Loopback, 0);
			aPortFinder.Start();
			int nPort = ((IPEndPoint)aPortFinder.LocalEndpoint).Port;
			aPortFinder.Stop();
			Url = "http://127.0.0.1:" + nPort + "/fints/";
			m_aListener.Prefixes.Add(Url);
			m_aListener.Start();
			m_vsAnswers = new Queue<string>(vsAnswers);
			Task.Run(_Serve);
		}

		public string Url { get; }

		public int Status { get; set; } = 200;

		/// <summary>The requests received, decoded from Base64.</summary>
		public List<byte[]> Requests { get; } = new List<byte[]>();

		public void Dispose()
		{
			m_aListener.Close();
		}

		private async Task _Serve()
		{
			while (m_aListener.IsListening)
			{
				HttpListenerContext aContext;
				try
				{
					aContext = await m_aListener.GetContextAsync();
				}
				catch (Exception)
				{
					return;
				}
				string sRequest = new StreamReader(aContext.Request.InputStream).ReadToEnd();
				lock (Requests)
					Requests.Add(Convert.FromBase64String(sRequest));
				aContext.Response.StatusCode = Status;
				if (Status == 200)
				{
					byte[] vbAnswer = Encoding.ASCII.GetBytes(Convert.ToBase64String(Encoding.Latin1.GetBytes(m_vsAnswers.Dequeue())));
					aContext.Response.OutputStream.Write(vbAnswer, 0, vbAnswer.Length);
				}
				aContext.Response.Close();
			}
		}

		private HttpListener m_aListener = new HttpListener();
		private Queue<string> m_vsAnswers;
	}

	public class FinTSTests
	{
		/// <summary>
		/// The bank's parameters: bank data, SEPA account information with the pain.001 format,
		/// SEPA transfer, one TAN procedure (942, mobile TAN), PIN/TAN rules.
		/// </summary>
		const string BPD =
			"HIBPA:5:3:4+12+280:12345678+Testbank+3+1+300+0'" +
			"HISPAS:6:1:4+1+1+0+J:J:N:urn?:iso?:std?:iso?:20022?:tech?:xsd?:pain.001.003.03'" +
			"HICCSS:7:1:4+1+1+0'" +
			"HITANS:8:6:4+1+1+0+N:N:0:942:2:MTAN2:mobileTAN::mobile TAN:6:1:SMS:2048:J:2:N:0:0:N:N:00:2:N:1'" +
			"HIPINS:9:1:4+1+1+0+5:20:6:Benutzerkennung::HKCCS:J:HKSPA:N'";

		const string UPD =
			"HIUPA:10:4:4+user1+3+0'" +
			"HIUPD:11:6:4+532013000::280:12345678+DE89370400440532013000+user1+1+EUR+Erika Muster++Girokonto++HKCCS:1'";

		/// <summary>
		/// A complete bank message: head, cryptogram head, the segments in the cryptogram
		/// (PIN/TAN: not enciphered) and end, with the message size in the head.
		/// </summary>
		internal static string _BankMessage(string sDialogID, int nMsgNo, string sSegments)
		{
			string sContent = "HNVSK:998:3+PIN:1+998+1+2::0+1:20240305:120000+2:2:13:@8@00000000:5:1+280:12345678:user1:V:0:0+0'" +
				"HNVSD:999:1+@" + sSegments.Length + "@" + sSegments + "'";
			string sEnd = "HNHBS:6:1+" + nMsgNo + "'";
			string sHead = "HNHBK:1:3+000000000000+300+" + sDialogID + "+" + nMsgNo + "'";
			int nSize = sHead.Length + sContent.Length + sEnd.Length;
			return sHead.Replace("000000000000", nSize.ToString("D12")) + sContent + sEnd;
		}

		static FinContact _Contact(string sUrl)
		{
			return new FinContact(sUrl, 300, null, "12345678", "user1");
		}

		static FinSegment _Segment(FinSegmentBuffer aBuffer)
		{
			FinSegment aSegment = new FinSegment();
			aSegment.ParseBytes(aBuffer);
			return aSegment;
		}

		[Fact]
		public void SegmentWithGroupsEscapesAndBinaryDataIsWrittenAndReadBack()
		{
			FinSegment aSegment = new FinSegment("HKTST", 2);
			aSegment.SegNo = 3;
			aSegment.SetStringElement(2, 1, "280");
			aSegment.SetStringElement(2, 2, "A+B:C'D?E@F");
			aSegment.SetIntegerElement(4, 1, 42);
			aSegment.SetBinaryElement(5, 1, Encoding.ASCII.GetBytes("x'+:y"));
			aSegment.SetBoolElement(5, 3, true);

			FinSegmentBuffer aBuffer = aSegment.GenerateBytes();
			Assert.Equal("HKTST:3:2+280:A?+B?:C?'D??E?@F++42+@5@x'+:y::J'", aBuffer.ToString());
			Assert.Equal("HKTST", aBuffer.SegmentType);

			FinSegment aRead = _Segment(aBuffer);
			Assert.Equal("HKTST", aRead.Type);
			Assert.Equal(3, aRead.SegNo);
			Assert.Equal(2, aRead.Version);
			Assert.Equal("A+B:C'D?E@F", aRead.GetStringElement(2, 2));
			Assert.False(aRead.ElementExists(3, 1));
			Assert.Equal(42, aRead.GetIntegerElement(4, 1));
			Assert.Equal("x'+:y", Encoding.ASCII.GetString(aRead.GetBinaryElement(5, 1).ToArray()));
			Assert.True(aRead.GetBoolElement(5, 3));
			Assert.Equal(5, aRead.MaxDEG);
			Assert.Equal(3, aRead.MaxGD(5));

			// a segment cut off inside its binary data is incomplete
			Assert.Throws<FinParseException>(() => aRead.ParseBytes(aBuffer.Bytes, 0, 30));
		}

		[Fact]
		public void DialogInitialisationOfPinTanContactIsSignedWithThePin()
		{
			using (FinTestBank aBank = new FinTestBank(_BankMessage("DIALOG1", 1, "HIRMG:2:2+0010::Nachricht entgegengenommen.'")))
			using (FinDialog aDialog = new FinDialog(_Contact(aBank.Url)))
			{
				aDialog.InitDialog(FinDialogType.Standard, null, "1234", null);

				FinMessageBuffer aRequest = FinMessageBuffer.Read(new MemoryStream(aBank.Requests[0]));
				Assert.Equal("0", aRequest.DialogID);
				Assert.Equal(1, aRequest.MsgNo);
				Assert.True(aRequest.Encrypted);
				Assert.Equal("HNVSK", aRequest.FirstBuffer.SegmentType);
				aRequest.Decrypt(null, null);
				List<FinSegment> vSegments = new List<FinSegment>();
				foreach (FinSegmentBuffer aBuffer in aRequest.Buffers)
					vSegments.Add(_Segment(aBuffer));

				Assert.Equal(new[] { "HNSHK", "HKIDN", "HKVVB", "HNSHA" }, vSegments.ConvertAll(aSeg => aSeg.Type));
				Assert.Equal(new[] { 2, 3, 4, 5 }, vSegments.ConvertAll(aSeg => aSeg.SegNo));
				FinSegment aHNSHK = vSegments[0];
				Assert.Equal("PIN", aHNSHK.GetStringElement(2, 1));
				Assert.Equal(999, aHNSHK.GetIntegerElement(3, 1));
				Assert.Equal("user1", aHNSHK.GetStringElement(12, 3));
				FinSegment aHKIDN = vSegments[1];
				Assert.Equal("280", aHKIDN.GetStringElement(2, 1));
				Assert.Equal("12345678", aHKIDN.GetStringElement(2, 2));
				Assert.Equal("user1", aHKIDN.GetStringElement(3, 1));
				Assert.Equal("0", aHKIDN.GetStringElement(4, 1));
				FinSegment aHKVVB = vSegments[2];
				Assert.Equal(3, aHKVVB.Version);
				Assert.Equal(0, aHKVVB.GetIntegerElement(2, 1));
				Assert.Equal("SubFinTS", aHKVVB.GetStringElement(5, 1));
				Assert.Equal("1234", vSegments[3].GetStringElement(4, 1));
			}
		}

		[Fact]
		public void BankAnswerGivesReturnCodesParameterDataAndTanProcedures()
		{
			string sAnswer = _BankMessage("DIALOG1", 1,
				"HIRMG:2:2+0010::Nachricht entgegengenommen.'" +
				"HIRMS:3:2:4+0020::Auftrag ausgeführt.+3920::Zugelassene TAN-Verfahren:942:999'" + BPD + UPD);
			FinContact aContact;
			using (FinTestBank aBank = new FinTestBank(sAnswer))
			using (FinDialog aDialog = new FinDialog(aContact = _Contact(aBank.Url)))
			{
				FinMessage aMessage = aDialog.InitDialog(FinDialogType.Standard, null, "1234", null);

				Assert.Equal(FinMessageResult.Success, aMessage.EvaluateMessageResult());
				Assert.Equal("DIALOG1", aDialog.DialogID);
				Assert.NotNull(aMessage.FindStatusCode(10, false, false));
				Assert.Equal("Zugelassene TAN-Verfahren", aMessage.FindStatusCode(3920, false, true).Text);
			}

			Assert.Equal("Testbank", aContact.BPD.BankName);
			Assert.Equal(12, aContact.BPDVersion);
			Assert.Equal(1, aContact.BPD.TanRequired("HKCCS"));
			Assert.Equal(3, aContact.UPDVersion);
			Assert.True(aContact.UPD.FindAccount("532013000").IsAllowed("HKCCS"));

			FinTanProcInfo[] vTanProcs = FinTanProcInfo.GetAllowedTanProcs(aContact);
			Assert.Single(vTanProcs);
			Assert.Equal(942, vTanProcs[0].SecurityFunction);
			Assert.Equal("mobile TAN", vTanProcs[0].ToString());
			FinTanProcessParameters aTanProc = aContact.TanBuilder.FindTanProcessParameters(942);
			Assert.Equal(2, aTanProc.TanProcess);
			Assert.True(aTanProc.TanMediaNameReqd);
			Assert.Equal("M", aTanProc.GetTanMediaClass());
		}

		[Fact]
		public void SepaTransferBuilderWritesAccountFormatAndPainDocument()
		{
			FinContact aContact = _Contact("https://bank.invalid/fints");
			aContact.BPD = FinBankParamData.Read(new MemoryStream(Encoding.Latin1.GetBytes(BPD)));
			FinAcct aAcct = new FinAcct("532013000", "37040044");
			aAcct.IBAN = "DE89370400440532013000";
			aAcct.BIC = "COBADEFFXXX";

			SepaMessageInfo aInfo = SepaMessageInfo.Create(SepaWellKnownMessageInfos.Pain00100109ZKA_BdbOeV23);
			SepaPaymentInitiation aPain = (SepaPaymentInitiation)aInfo.NewMessage();
			SepaCreditTransferPaymentInformation aPmtInf = (SepaCreditTransferPaymentInformation)aPain.NewPaymentInformation();
			aPmtInf.Debtor.Name = "Erika Muster";
			aPmtInf.DebtorAccountIBAN = new SepaIBAN(aAcct.IBAN);
			aPmtInf.DebtorAgentBIC = new SepaBIC(aAcct.BIC);
			aPain.PaymentInformations.Add(aPmtInf);
			SepaCreditTransferTransactionInformation aTx = (SepaCreditTransferTransactionInformation)aPmtInf.NewTransactionInformation();
			aTx.Amount = 10.50m;
			aTx.AmountCurrency = "EUR";
			aTx.Creditor.Name = "Hans Beispiel";
			aTx.CreditorAccountIBAN = new SepaIBAN("AT611904300234573201");
			aPmtInf.TransactionInformations.Add(aTx);

			FinSepaSingRemittBuilder aBuilder = new FinSepaSingRemittBuilder(aContact);
			Assert.True(aBuilder.IsSupported);
			Assert.True(aBuilder.TanRequired);
			FinOrder aOrder = aBuilder.Build(aAcct, aPain);

			FinSegment aHKCCS = aOrder.OrderSegment;
			Assert.Equal("HKCCS", aHKCCS.Type);
			Assert.Equal(1, aHKCCS.Version);
			Assert.Equal("DE89370400440532013000", aHKCCS.GetStringElement(2, 1));
			Assert.Equal("COBADEFFXXX", aHKCCS.GetStringElement(2, 2));
			Assert.Equal("532013000", aHKCCS.GetStringElement(2, 3));
			Assert.Equal("urn:iso:std:iso:20022:tech:xsd:pain.001.003.03", aHKCCS.GetStringElement(3, 1));
			string sPain = Encoding.UTF8.GetString(aHKCCS.GetBinaryElement(4, 1).ToArray());
			Assert.Contains("<IBAN>AT611904300234573201</IBAN>", sPain);
			Assert.Contains("1999-01-01", sPain);
			Assert.Equal(10.50m, aOrder.OrderAmount.Value);
			Assert.Equal(9, aOrder.OrderVisualizationClass);
		}

		[Fact]
		public void HttpServiceSendsTheMessageAndReadsTheAnswer()
		{
			using (FinTestBank aBank = new FinTestBank(_BankMessage("D7", 2, "HIRMG:2:2+0100::Dialog beendet.'")))
			{
				FinCommServiceHttp aService = new FinCommServiceHttp();
				aService.Connect(aBank.Url, null, new FinFilterBase64());
				FinMessageBuffer aRequest = new FinMessageBuffer(300, "D7", 2, 0, 4);
				FinSegment aHKEND = new FinSegment("HKEND", 1);
				aHKEND.SegNo = 3;
				aHKEND.SetStringElement(2, 1, "D7");
				aRequest.Add(aHKEND.GenerateBytes());

				FinMessageBuffer aAnswer = aService.SendReceive(aRequest, null);

				Assert.Equal("HNHBK:1:3+000000000057+300+D7+2'HKEND:3:1+D7'HNHBS:4:1+2'", Encoding.Latin1.GetString(aBank.Requests[0]));
				Assert.Equal("D7", aAnswer.DialogID);
				Assert.Equal(2, aAnswer.MsgNo);
				Assert.True(aAnswer.Encrypted);
				aAnswer.Decrypt(null, null);
				Assert.Equal("HIRMG:2:2+0100::Dialog beendet.'", aAnswer.FirstBuffer.ToString());

				// an HTTP error of the bank's server is a protocol error
				aBank.Status = 500;
				FinCommServiceException aError = Assert.Throws<FinCommServiceException>(() => aService.SendReceive(aRequest, null));
				Assert.Equal(FinCommServiceExceptionCode.ProtocolError, aError.Code);
			}
		}

		static SwiftTextLines _FourLines(string sText)
		{
			SwiftTextLines aLines = new SwiftTextLines(sText);
			aLines.SetLineCount(4);
			return aLines;
		}

		[Fact]
		public void DtazvFileIsReadBackToItsRemittances()
		{
			FinIntRemitt aRemitt = new FinIntRemitt();
			aRemitt.OrderingCustAcct = new FinAcct("532013000", "37040044");
			aRemitt.OrderingCustName = _FourLines("Erika Muster");
			FinAcct aPayeeAcct = new FinAcct();
			aPayeeAcct.IBAN = "CH9300762011623852957";
			aPayeeAcct.BIC = "UBSWCHZH80A";
			aRemitt.PayeeAcct = aPayeeAcct;
			aRemitt.PayeeName = _FourLines("Hans Beispiel");
			aRemitt.PayeeInstName = _FourLines("UBS");
			aRemitt.PaymtPurpose = _FourLines("Rechnung 4711");
			aRemitt.PayeeCountry = "CH";
			aRemitt.Amount = new SwiftAmt(1250.75m, "CHF");
			aRemitt.CostBearer = FinIntRemittCostBearer.OUR;
			string sFile = Path.GetTempFileName();
			try
			{
				File.WriteAllBytes(sFile, FinDtaBuilder.GenerateDTAZV(aRemitt, 2013).ToBytes());

				FinIntRemitt[] vRead = FinDtaParser.ReadDTAZV(sFile);

				FinIntRemitt aRead = Assert.Single(vRead);
				Assert.Equal("37040044", aRead.OrderingCustAcct.BankCode);
				Assert.Equal("532013000", aRead.OrderingCustAcct.AcctNo);
				Assert.Equal("ERIKA MUSTER", aRead.OrderingCustName[0]);
				Assert.Equal("CH9300762011623852957", aRead.PayeeAcct.IBAN);
				Assert.Equal("UBSWCHZH80A", aRead.PayeeAcct.BIC);
				Assert.Equal("HANS BEISPIEL", aRead.PayeeName[0]);
				Assert.Equal(1250.75m, aRead.Amount.Value);
				Assert.Equal("CHF", aRead.Amount.Currency);
				Assert.Equal(FinIntRemittCostBearer.OUR, aRead.CostBearer);

				// a wrong control total in the Z record is found
				string sData = File.ReadAllText(sFile, Encoding.Latin1);
				File.WriteAllText(sFile, sData.Substring(0, sData.Length - 256) + "0256Z000000000009999" + sData.Substring(sData.Length - 236), Encoding.Latin1);
				Assert.Equal(FinDtaExceptionCode.BadChecksum, Assert.Throws<FinDtaException>(() => FinDtaParser.ReadDTAZV(sFile)).Code);
			}
			finally
			{
				File.Delete(sFile);
			}
		}

		[Fact]
		public void RdhKeySignsAndTheStoredPublicKeyVerifies()
		{
			FinSecureKey aUserKey = FinSecureKey.Generate(128);
			aUserKey.KeyType = FinSecureKeyType.BankAuthenticationKey;
			aUserKey.BankCode = "12345678";
			aUserKey.KeyNumber = 2;
			byte[] vbHash = System.Security.Cryptography.SHA256.HashData(Encoding.ASCII.GetBytes("HNSHK...HKCCS..."));

			// the public part goes through the INKEY form in which a contact keeps bank keys
			FinSecureKey aPublicKey = FinSecureKey.ParseINKEY(aUserKey.GenerateINKEY(FinOperationMode.None));
			Assert.False(aPublicKey.IsPrivateRSA);
			Assert.Equal("12345678", aPublicKey.BankCode);
			Assert.Equal(2, aPublicKey.KeyNumber);
			Assert.Equal(aUserKey.ComputeFingerprint(FinHash.Sha256), aPublicKey.ComputeFingerprint(FinHash.Sha256));

			foreach (FinOperationMode nOpMode in new[] { FinOperationMode.PKCS1, FinOperationMode.PSS })
			{
				byte[] vbSignature = aUserKey.SignHash(nOpMode, FinHash.Sha256, vbHash);
				Assert.True(aPublicKey.Verify(nOpMode, FinHash.Sha256, vbHash, vbSignature));
				vbHash[0] ^= 1;
				Assert.False(aPublicKey.Verify(nOpMode, FinHash.Sha256, vbHash, vbSignature));
				vbHash[0] ^= 1;
			}

			// a session key enciphered with the public key comes back with the private one
			byte[] vbSessionKey = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };
			byte[] vbBlock = aUserKey.Decrypt(FinOperationMode.ZeroPad, aPublicKey.Encrypt(FinOperationMode.ZeroPad, vbSessionKey));
			Assert.Equal(vbSessionKey, vbBlock[^16..]);
		}
	}
}
