/*
 * Starts QRCodeActivity and turns the QR text it returns into a payment through
 * PaymtGrabber.GrabQrCode.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using Galvira.BankingForms;
using Galvira.FinModel;

namespace Galvira.BankingVision
{
	public class QRCodeGrabber : GrabPaymt
    {
		protected override Intent OnCreateStartIntent(Activity aParentActivity)
		{
			return new Intent(aParentActivity, typeof(QRCodeActivity));
		}

		protected override GrabPaymtResult OnContinueGrab(Result nResultCode, Intent aResultIntent)
		{
			// The outcome is Cancelled when there is no intent or no QR text, whatever the result
			// code says.
			GrabPaymtResult aResult = GrabPaymtResult.Cancelled;
			if (aResultIntent != null)
			{
				string sQRCode = aResultIntent.GetStringExtra(QRCodeActivity.INTENTEXTRA_QRCODE_QRCODE);
				if (!string.IsNullOrEmpty(sQRCode))
				{
					PaymtGrab aPaymtGrab = PaymtGrabber.GrabQrCode(sQRCode);
					aResult = new GrabPaymtResult(aPaymtGrab);
				}
			}
			return aResult;
		}
    }
}
