/*
 * Scans live camera preview frames for a QR code using ZXing and returns the first decoded text.
 * Every frame goes through _ExtractQRCode. On a hit, the preview stops, the text is put into the
 * result intent and the activity finishes. Frames without a code leave the preview running.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Hardware;
using Android.OS;
using Android.Views;
using Android.Widget;
using Galvira.BotUtil;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace Galvira.BankingVision
{
	[Activity(Theme = "@style/photoactivity", ScreenOrientation = ScreenOrientation.SensorPortrait,	WindowSoftInputMode = SoftInput.StateAlwaysHidden)]
	public class QRCodeActivity : BotCameraActivity
	{
		public const string INTENT_QRCODE = "INTENT_QRCODE";
		public const string INTENTEXTRA_QRCODE_QRCODE = "INTENTEXTRA_QRCODE_QRCODE";

		public QRCodeActivity()
			: base(Resource.Layout.qrcodeactivity, Resource.Id.qrcodeactivity_preview, true, "on")
		{}

		protected override void OnCreate(Bundle aBundle)
		{
			base.OnCreate(aBundle);
			m_aQRCodeReader = new QRCodeReader();
		}

		protected override void OnPreview(byte[] vbData, Camera aCamera)
		{
			string sQRCode = _ExtractQRCode(vbData, PreviewWidth, PreviewHeight);
			if (sQRCode != null)
			{
				StopCameraPreview();
				Intent aIntent = new Intent(INTENT_QRCODE);
				aIntent.PutExtra(INTENTEXTRA_QRCODE_QRCODE, sQRCode);
				SetResult(Android.App.Result.Ok, aIntent);
				Finish();
			}
		}

		public string _ExtractQRCode(byte[] vbPreviewBits, int nWidth, int nHeight)
		{
			string sResult = null;
			// The frame bytes are read as planar YUV using its full area, and HybridBinarizer
			// turns the brightness values into black and white for the reader.
			BinaryBitmap aBitmap = new BinaryBitmap(new HybridBinarizer(new PlanarYUVLuminanceSource(vbPreviewBits, nWidth, nHeight, 0, 0, nWidth, nHeight, false)));
			ZXing.Result aResult = m_aQRCodeReader.decode(aBitmap);
			if (aResult != null)
				sResult = aResult.Text;
			return sResult;
		}

		private QRCodeReader m_aQRCodeReader;
	}
}
