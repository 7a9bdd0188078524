using System;
using Android.Graphics;
using ZXing;
using ZXing.Common;
using ZXing.Rendering;

namespace Galvira.Forms
{
	/// <summary>
	/// Renders a barcode that ZXing.Net's BarcodeWriter&lt;Bitmap&gt; encoded as an Android bitmap:
	/// black modules on white.
	/// </summary>
	public class FormBitmapRenderer : IBarcodeRenderer<Bitmap>
	{
		public Bitmap Render(BitMatrix aMatrix, BarcodeFormat nFormat, string sContent)
		{
			return Render(aMatrix, nFormat, sContent, null);
		}

		public Bitmap Render(BitMatrix aMatrix, BarcodeFormat nFormat, string sContent, EncodingOptions aOptions)
		{
			int[] vnColors = new int[aMatrix.Width * aMatrix.Height];
			for (int y = 0; y < aMatrix.Height; y++)
				for (int x = 0; x < aMatrix.Width; x++)
					vnColors[y * aMatrix.Width + x] = aMatrix[x, y] ? unchecked((int)0xff000000) : unchecked((int)0xffffffff);
			return Bitmap.CreateBitmap(vnColors, aMatrix.Width, aMatrix.Height, Bitmap.Config.Argb8888);
		}
	}
}
