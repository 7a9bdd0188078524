// Stand-in for the Android platform: ZXing.Net.Mobile's Android barcode writer (not served for .NET), which
// renders the codes that ZXing.Net encodes into a Bitmap.
using ZXing.Common;
using ZXing.Rendering;
using Bitmap = global::Android.Graphics.Bitmap;

namespace ZXing.Android
{
	public class BarcodeWriter : BarcodeWriter<Bitmap>
	{
		public BarcodeWriter() { Renderer = new BitmapRenderer(); }
	}

	public class BitmapRenderer : IBarcodeRenderer<Bitmap>
	{
		public Bitmap Render(BitMatrix aMatrix, BarcodeFormat nFormat, string sContent) => Render(aMatrix, nFormat, sContent, null);

		public Bitmap Render(BitMatrix aMatrix, BarcodeFormat nFormat, string sContent, EncodingOptions aOptions)
		{
			int[] vnPixels = new int[aMatrix.Width * aMatrix.Height];
			for (int y = 0; y < aMatrix.Height; y++)
				for (int x = 0; x < aMatrix.Width; x++)
					vnPixels[y * aMatrix.Width + x] = aMatrix[x, y] ? unchecked((int)0xFF000000) : -1;
			return Bitmap.CreateBitmap(vnPixels, aMatrix.Width, aMatrix.Height, Bitmap.Config.Argb8888);
		}
	}
}
