using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace Galvira.FinModel.Business
{
	/// <summary>
	/// Reads a QR code from a camera preview frame.
	/// </summary>
	public static class QRCode
	{
		/// <summary>
		/// The text of the QR code in a YUV preview frame (its luminance plane is read); null when
		/// the frame holds none.
		/// </summary>
		public static string ExtractData(byte[] vbFrame, int nWidth, int nHeight)
		{
			PlanarYUVLuminanceSource aLuminanceSource
				= new PlanarYUVLuminanceSource(vbFrame, nWidth, nHeight, 0, 0, nWidth, nHeight, false);
			BinaryBitmap aBinaryBitmap = new BinaryBitmap(new HybridBinarizer(aLuminanceSource));

			Result aResult = new QRCodeReader().decode(aBinaryBitmap);
			return (aResult != null) ? aResult.Text : null;
		}
	}
}
