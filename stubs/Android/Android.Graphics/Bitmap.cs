// Stand-in for the Android platform: Bitmap (ARGB pixels in memory) and BitmapFactory, which decodes real image
// files with SkiaSharp; drawable resources decode to blank bitmaps.
using System;
using System.IO;
using SkiaSharp;

namespace Android.Graphics
{
	public sealed class Bitmap : Java.Lang.Object
	{
		readonly int[] m_vnPixels;

		Bitmap(int nWidth, int nHeight, int[] vnPixels)
		{
			Width = nWidth;
			Height = nHeight;
			m_vnPixels = vnPixels ?? new int[nWidth * nHeight];
		}

		public int Width { get; }
		public int Height { get; }

		public sealed class Config : Java.Lang.Object
		{
			Config() { }
			public static Config Argb8888 { get; } = new Config();
		}

		public sealed class CompressFormat : Java.Lang.Object
		{
			CompressFormat(SKEncodedImageFormat nFormat) { Format = nFormat; }
			internal SKEncodedImageFormat Format { get; }
			public static CompressFormat Png { get; } = new CompressFormat(SKEncodedImageFormat.Png);
		}

		public static Bitmap CreateBitmap(int nWidth, int nHeight, Config aConfig)
		{
			if (nWidth <= 0 || nHeight <= 0)
				throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
			return new Bitmap(nWidth, nHeight, null);
		}

		public static Bitmap CreateBitmap(int[] vnColors, int nWidth, int nHeight, Config aConfig) => new Bitmap(nWidth, nHeight, (int[])vnColors.Clone());
		public static Bitmap CreateBitmap(Bitmap aSource) => CreateBitmap(aSource, 0, 0, aSource.Width, aSource.Height);
		public static Bitmap CreateBitmap(Bitmap aSource, int x, int y, int nWidth, int nHeight) => CreateBitmap(aSource, x, y, nWidth, nHeight, null, false);

		public static Bitmap CreateBitmap(Bitmap aSource, int x, int y, int nWidth, int nHeight, Matrix aMatrix, bool fFilter)
		{
			var vnPixels = new int[nWidth * nHeight];
			for (int r = 0; r < nHeight; r++)
				Array.Copy(aSource.m_vnPixels, (y + r) * aSource.Width + x, vnPixels, r * nWidth, nWidth);
			return new Bitmap(nWidth, nHeight, vnPixels);
		}

		public static Bitmap CreateScaledBitmap(Bitmap aSource, int nWidth, int nHeight, bool fFilter)
		{
			var vnPixels = new int[nWidth * nHeight];
			for (int y = 0; y < nHeight; y++)
				for (int x = 0; x < nWidth; x++)
					vnPixels[y * nWidth + x] = aSource.m_vnPixels[(y * aSource.Height / nHeight) * aSource.Width + x * aSource.Width / nWidth];
			return new Bitmap(nWidth, nHeight, vnPixels);
		}

		public bool Compress(CompressFormat aFormat, int nQuality, Stream aStream)
		{
			using var aSk = ToSkia();
			using var aData = aSk.Encode(aFormat.Format, nQuality);
			aData.SaveTo(aStream);
			return true;
		}

		internal SKBitmap ToSkia()
		{
			var aSk = new SKBitmap(new SKImageInfo(Width, Height, SKColorType.Bgra8888, SKAlphaType.Unpremul));
			var vColors = new SKColor[m_vnPixels.Length];
			for (int i = 0; i < vColors.Length; i++)
				vColors[i] = (SKColor)unchecked((uint)m_vnPixels[i]);
			aSk.Pixels = vColors;
			return aSk;
		}

		internal static Bitmap FromSkia(SKBitmap aSk)
		{
			if (aSk == null)
				return null;
			var vColors = aSk.Pixels;
			var vnPixels = new int[vColors.Length];
			for (int i = 0; i < vColors.Length; i++)
				vnPixels[i] = unchecked((int)(uint)vColors[i]);
			return new Bitmap(aSk.Width, aSk.Height, vnPixels);
		}

		/// <summary>Luminance of each pixel (the Y plane of a camera's NV21 preview frame).</summary>
		internal byte[] Luminance()
		{
			var vb = new byte[Width * Height];
			for (int i = 0; i < vb.Length; i++)
			{
				int n = m_vnPixels[i];
				vb[i] = (byte)((((n >> 16) & 0xff) * 299 + ((n >> 8) & 0xff) * 587 + (n & 0xff) * 114) / 1000);
			}
			return vb;
		}
	}

	public static class BitmapFactory
	{
		public class Options : Java.Lang.Object
		{
			public bool InJustDecodeBounds;
			public int InDensity;
			public int OutWidth;
			public int OutHeight;
		}

		public static Bitmap DecodeStream(Stream aStream) => DecodeStream(aStream, null, null);

		public static Bitmap DecodeStream(Stream aStream, Rect aPadding, Options aOptions)
		{
			if (aStream == null)
				return null;
			var aMemory = new MemoryStream();
			aStream.CopyTo(aMemory);
			return DecodeByteArray(aMemory.ToArray(), 0, (int)aMemory.Length, aOptions);
		}

		public static Bitmap DecodeByteArray(byte[] vbData, int nOffset, int nLength) => DecodeByteArray(vbData, nOffset, nLength, null);

		public static Bitmap DecodeByteArray(byte[] vbData, int nOffset, int nLength, Options aOptions)
		{
			if (vbData == null || nLength <= 0)
				return null;
			using var aSk = SKBitmap.Decode(new ReadOnlySpan<byte>(vbData, nOffset, nLength));
			var aBitmap = Bitmap.FromSkia(aSk);
			if (aOptions != null && aBitmap != null)
			{
				aOptions.OutWidth = aBitmap.Width;
				aOptions.OutHeight = aBitmap.Height;
				if (aOptions.InJustDecodeBounds)
					return null;
			}
			return aBitmap;
		}

		public static Bitmap DecodeFile(string sPath) => File.Exists(sPath) ? DecodeByteArray(File.ReadAllBytes(sPath), 0, (int)new FileInfo(sPath).Length) : null;

		// A drawable resource is a blank 48x48 bitmap, or the real image when the resource file is one.
		public static Bitmap DecodeResource(Android.Content.Res.Resources aResources, int nId) => DecodeResource(aResources, nId, null);

		public static Bitmap DecodeResource(Android.Content.Res.Resources aResources, int nId, Options aOptions)
		{
			string sFile = StandIn.ResourceTable.FileOf("drawable", nId) ?? StandIn.ResourceTable.FileOf("mipmap", nId);
			Bitmap aBitmap = null;
			if (sFile != null && !sFile.EndsWith(".xml"))
				try { aBitmap = DecodeFile(sFile); } catch (Exception) { }
			return aBitmap ?? Bitmap.CreateBitmap(48, 48, Bitmap.Config.Argb8888);
		}
	}
}
