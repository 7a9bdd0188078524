using System;
using Galvira.Swift;
using Galvira.VisionML.Banking;

namespace Galvira.FinModel
{
	/////////////////////////////////////////////////////////////////////////
	// FinModel.PaymtGrabSource

	/// <summary>
	/// Where grabbed payment data came from: the sources of VisionPaymtGrabSource, in its order,
	/// and the clipboard.
	/// </summary>
	public enum PaymtGrabSource
	{
		Unknown,
		SepaQrCode,
		Bezahlcode,
		Text,
		PhotoRemitt,
		SupaUri,
		Clipboard
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.PaymtGrab

	/// <summary>
	/// Payment data grabbed from a QR code, a photo, a link or the clipboard (VisionML's
	/// VisionPaymtGrab, as the app uses it): the template of a new payee or payment.
	/// </summary>
	public class PaymtGrab : VisionPaymtGrab, IPaymtTemplate
	{
		public PaymtGrab(PaymtGrabSource nSource)
			: base(nSource == PaymtGrabSource.Clipboard ? VisionPaymtGrabSource.Unknown : (VisionPaymtGrabSource)nSource)
		{
			m_nSource = nSource;
		}

		/// <summary>
		/// The data VisionML grabbed.
		/// </summary>
		public PaymtGrab(VisionPaymtGrab aGrab)
			: base(aGrab.Source)
		{
			m_nSource = (PaymtGrabSource)aGrab.Source;
			Name = aGrab.Name;
			IBAN = aGrab.IBAN;
			BIC = aGrab.BIC;
			CurrencyCode = aGrab.CurrencyCode;
			Amount = aGrab.Amount;
			EndToEndId = aGrab.EndToEndId;
			PaymtPurpose = aGrab.PaymtPurpose;
			CountryCode = aGrab.CountryCode;
		}

		public new PaymtGrabSource Source
		{
			get { return m_nSource; }
		}

		// IPaymtTemplate: grabbed data belongs to no wallet or account and has no domestic
		// account data.
		public Model Model					{ get { return null; } }
		public Acct Acct					{ get { return null; } }
		public string DomesticAcctNo		{ get { return null; } }
		public string DomesticBankCode		{ get { return null; } }
		public string UserCategory			{ get { return null; } }
		public string Address				{ get { return null; } }
		public string BankName				{ get { return null; } }
		public string BankAddress			{ get { return null; } }
		public string MandateId				{ get { return null; } }
		public SwiftDate MandateDateOfSignature	{ get { return SwiftDate.NullDate; } }

		private PaymtGrabSource m_nSource;
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.PaymtGrabResultCode

	public enum PaymtGrabResultCode
	{
		Success,
		Error,
		Cancelled,
		InvalidData,
		AwaitingPermission,
		ConsentActivity
	}


	/////////////////////////////////////////////////////////////////////////
	// FinModel.PaymtGrabResult

	/// <summary>
	/// The result of a grab: the payment data grabbed, an error, or a state of the grab (waiting
	/// for a permission, an activity started). BankingForms' GrabPaymtResult is an older form of
	/// it.
	/// </summary>
	public class PaymtGrabResult
	{
		public static readonly PaymtGrabResult Cancelled = new PaymtGrabResult(PaymtGrabResultCode.Cancelled);

		public PaymtGrabResult(PaymtGrabResultCode nResultCode)
		{
			m_nResultCode = nResultCode;
		}

		/// <summary>
		/// An error with its message.
		/// </summary>
		public PaymtGrabResult(string sErrorMessage)
		{
			m_nResultCode = PaymtGrabResultCode.Error;
			m_sErrorMessage = sErrorMessage;
		}

		/// <summary>
		/// Success with the data grabbed.
		/// </summary>
		public PaymtGrabResult(PaymtGrab aResultPaymt)
		{
			m_nResultCode = PaymtGrabResultCode.Success;
			m_aResultPaymt = aResultPaymt;
		}

		public PaymtGrabResultCode ResultCode	{ get { return m_nResultCode; } }
		public string ErrorMessage				{ get { return m_sErrorMessage; } }
		public PaymtGrab ResultPaymt			{ get { return m_aResultPaymt; } }

		public bool IsSuccess
		{
			get { return m_nResultCode == PaymtGrabResultCode.Success; }
		}

		private PaymtGrabResultCode m_nResultCode;
		private string m_sErrorMessage;
		private PaymtGrab m_aResultPaymt;
	}
}
