/*
 * Scans live camera preview frames with ZXing for a QR code. It returns the first decoded text as
 * an Intent extra and finishes. QRCodeGrabber starts this activity and turns the returned text
 * into a payment result through PaymtGrabber.GrabQrCode.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Hardware;
using Android.Views;
using Android.Widget;
using Android.OS;

using ZXing;
using ZXing.Common;
using ZXing.QrCode;

using Galvira.AppBase;
using Galvira.BankingForms;
using Galvira.BotUtil;
using Galvira.FinModel;

namespace Galvira.BotBanking.Vision
{
	// === QRCodeActivity ===
	
	[Activity(Theme ="@style/photoactivity", WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ScreenOrientation = ScreenOrientation.Portrait)]
	public class QRCodeActivity : BotCameraActivity
	{
		public const string INTENT_QRCODE = "INTENT_QRCODE";
		public const string INTENTEXTRA_QRCODE_QRCODE = "INTENTEXTRA_QRCODE_QRCODE";

		public QRCodeActivity()
			: base(Resource.Layout.qrcodeactivity, Resource.Id.qrcodeactivity_preview, true, Android.Hardware.Camera.Parameters.FlashModeOn)
		{
			// nop
		}

		// === Lifecycle-Functions ===
		
		protected override void OnCreate(Bundle aBundle)
		{
			base.OnCreate(aBundle);
			m_aQRCodeReader = new QRCodeReader();
		}

		protected override void OnPreview(byte[] vbData, Android.Hardware.Camera aCamera)
		{
			// Runs for every preview frame. While no code is found, the preview keeps running and
			// the next frame is tried.
			string sQRCode = _ExtractQRCode(vbData, PreviewWidth, PreviewHeight);
			if (sQRCode != null)
			{
				StopCameraPreview();

				Intent aResultIntent = new Intent(QRCodeActivity.INTENT_QRCODE);
				aResultIntent.PutExtra(QRCodeActivity.INTENTEXTRA_QRCODE_QRCODE, sQRCode);
				SetResult(Android.App.Result.Ok, aResultIntent);

				Finish();
			}
		}
		
		// === ZXing Request

		public string _ExtractQRCode(byte[] vbPreviewBits, int nWidth, int nHeight)
		{
			string sQRCode = null;
			// The luminance source covers the whole frame and reads the preview bytes as planar
			// YUV.
			var aLum = new PlanarYUVLuminanceSource(vbPreviewBits, nWidth, nHeight, 0, 0, nWidth, nHeight, false);
			var aHyb = new HybridBinarizer(aLum);
			BinaryBitmap aBin = new BinaryBitmap(aHyb);

			var aResult = m_aQRCodeReader.decode(aBin);
			if (aResult != null)
			{
				sQRCode = aResult.Text;
			}
			else
			{
				// A second attempt uses inverted luminance, so a light code on a dark background
				// can still be read.
				var aInv = new InvertedLuminanceSource(aLum);
				aHyb = new HybridBinarizer(aInv);
				aBin = new BinaryBitmap(aHyb);
				aResult = m_aQRCodeReader.decode(aBin);
				if (aResult != null)
				{
					sQRCode = aResult.Text;
				}
			}
			
			return sQRCode;
		}

		private QRCodeReader m_aQRCodeReader;
	}

	// === QRCodeGrabber ===

	public class QRCodeGrabber : GrabPaymt
	{
		protected override Intent OnCreateStartIntent(Activity aParentActivity)
		{
			return new Intent(aParentActivity, typeof(QRCodeActivity));
		}

		protected override PaymtGrabResult OnContinueGrab(Android.App.Result nResultCode, Android.Content.Intent aResultIntent)
		{
			// Only a non-empty code extra decides the result; the result code is not consulted. A
			// missing Intent or empty extra gives Cancelled.
			PaymtGrabResult eGrabResult = PaymtGrabResult.Cancelled;
			if (aResultIntent != null)
			{
				string sQRCode = aResultIntent.GetStringExtra(QRCodeActivity.INTENTEXTRA_QRCODE_QRCODE);
				if (!string.IsNullOrEmpty(sQRCode))
				{
					eGrabResult = PaymtGrabber.GrabQrCode(sQRCode);
				}
			}
			return eGrabResult;
		}
	}
}
