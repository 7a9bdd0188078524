using System;
using Galvira.Swift;
using Galvira.VisionML.Banking;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// PaymtGrabSource

	/// <summary>
	/// Where a grabbed payment comes from: VisionML's sources, and the clipboard.
	/// </summary>
	public enum PaymtGrabSource
	{
		Unknown = VisionPaymtGrabSource.Unknown,
		SepaQrCode = VisionPaymtGrabSource.SepaQrCode,
		Bezahlcode = VisionPaymtGrabSource.Bezahlcode,
		Text = VisionPaymtGrabSource.Text,
		PhotoRemitt = VisionPaymtGrabSource.PhotoRemitt,
		SupaUri = VisionPaymtGrabSource.SupaUri,
		Clipboard,
	}

	/////////////////////////////////////////////////////////////////////////
	// PaymtGrab

	/// <summary>
	/// A payment read from a QR code, a photo or a text (VisionML's VisionPaymtGrab), as a
	/// template for a new transfer or payee.
	/// </summary>
	public class PaymtGrab : VisionPaymtGrab, IPaymtTemplate
	{
		public PaymtGrab(PaymtGrabSource nSource) : base((VisionPaymtGrabSource)nSource)
		{
		}

		/// <summary>
		/// A payment that VisionML read.
		/// </summary>
		public PaymtGrab(VisionPaymtGrab aGrab) : base(aGrab.Source)
		{
			Name = aGrab.Name;
			IBAN = aGrab.IBAN;
			BIC = aGrab.BIC;
			CurrencyCode = aGrab.CurrencyCode;
			Amount = aGrab.Amount;
			EndToEndId = aGrab.EndToEndId;
			PaymtPurpose = aGrab.PaymtPurpose;
			CountryCode = aGrab.CountryCode;
		}

		// A grabbed payment knows only the payee's account and the payment itself; it is grabbed
		// for the wallet that is open.
		public Model Model { get { return ModelSession.Singleton?.Model; } }
		public Acct Acct { get { return null; } }
		public string DomesticAcctNo { get { return null; } }
		public string DomesticBankCode { get { return null; } }
		public string UserCategory { get { return null; } }
		public string Address { get { return null; } }
		public string BankName { get { return null; } }
		public string BankAddress { get { return null; } }
		public string MandateId { get { return null; } }
		public SwiftDate MandateDateOfSignature { get { return SwiftDate.Null; } }
	}

	/////////////////////////////////////////////////////////////////////////
	// PaymtGrabResultCode

	public enum PaymtGrabResultCode
	{
		Success = 0,
		Error,
		Cancelled,
		InvalidData,
		AwaitingPermission,
		ConsentActivity,
	}

	/////////////////////////////////////////////////////////////////////////
	// PaymtGrabResult

	/// <summary>
	/// The outcome of a grab: a payment, or why there is none.
	/// </summary>
	public class PaymtGrabResult
	{
		public static readonly PaymtGrabResult Cancelled = new PaymtGrabResult(PaymtGrabResultCode.Cancelled);

		public PaymtGrabResult(PaymtGrabResultCode nResultCode, string sErrorMessage = null)
		{
			ResultCode = nResultCode;
			ErrorMessage = sErrorMessage;
		}

		public PaymtGrabResult(PaymtGrab aResultPaymt)
		{
			ResultCode = PaymtGrabResultCode.Success;
			ResultPaymt = aResultPaymt;
		}

		public PaymtGrabResultCode ResultCode { get; private set; }

		/// <summary>
		/// Null unless the grab failed with a message.
		/// </summary>
		public string ErrorMessage { get; private set; }

		/// <summary>
		/// The payment when the grab succeeded.
		/// </summary>
		public PaymtGrab ResultPaymt { get; private set; }

		public bool IsSuccess
		{
			get { return ResultCode == PaymtGrabResultCode.Success; }
		}
	}
}
