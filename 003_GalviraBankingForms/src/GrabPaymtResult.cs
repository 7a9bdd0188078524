using Galvira.FinModel;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Return value for IGrabPaymtController's PerformGrab() method.
	/// This class lets a grab controller specify an error or a success
	/// result with a grabbed PaymtGrab, or an indication to retry.
	/// This class can also be used to report feedback from the user,
	/// such as cancellation.
	/// </summary>
	
	public class GrabPaymtResult
	{



		//----------


		private GrabPaymtResultCode m_nResultCode;
		private string m_sErrorMessage;
		private PaymtGrab m_aResultPaymt;

		//----------


		public static GrabPaymtResult Cancelled = new GrabPaymtResult(GrabPaymtResultCode.Cancelled);
		public static GrabPaymtResult RetryPermission = new GrabPaymtResult(GrabPaymtResultCode.RetryPermission);
		public static GrabPaymtResult Continue = new GrabPaymtResult(GrabPaymtResultCode.Continue);

		//----------
		// Construct, Dispose
		//----------


		public GrabPaymtResult(GrabPaymtResultCode nResultCode)
		{
			m_nResultCode = nResultCode;
		}

		public GrabPaymtResult(string sErrorMessage)
		{
			// An error message always means Failure; there is no constructor that pairs a message
			// with any other code.
			m_nResultCode = GrabPaymtResultCode.Failure;
			m_sErrorMessage = sErrorMessage;
		}

		public GrabPaymtResult(PaymtGrab aResultPaymt)
		{
			// A payment always means Success, even if the PaymtGrab passed in is null.
			m_nResultCode = GrabPaymtResultCode.Success;
			m_aResultPaymt = aResultPaymt;
		}

		//----------
		// Public properties
		//----------

		
		/// <summary>
		/// Return code specifying success, cancellation, retry request, etc.
		/// </summary>
		
		public GrabPaymtResultCode ResultCode
		{
			get { return m_nResultCode; }
		}

		/// <summary>
		/// Returns error message for a result of Failure.
		/// </summary>

		public string ErrorMessage
		{
			// Null unless the result was built from an error message.
			get { return m_sErrorMessage; }
		}

		/// <summary>
		/// If the result code is 'Success', this is the resulting PaymtGrab object.
		/// </summary>

		public PaymtGrab ResultPaymt
		{
			// Null unless the result was built from a payment.
			get { return m_aResultPaymt; }
		}


		//----------
	}
}
