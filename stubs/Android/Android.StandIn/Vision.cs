// Stand-in for the Android platform: what the device's vision libraries see. Text: none unless the host hands
// some in (Device.RecognisedText: one line of text per line, words split at spaces, laid out top to bottom).
// QR codes: decoded for real from the picture's pixels with ZXing.Net.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace Android.StandIn
{
	internal static class Vision
	{
		internal sealed class Word { public string sText; public Point[] vCorners; }
		internal sealed class Line { public string sText; public Point[] vCorners; public List<Word> vWords = new List<Word>(); }

		const int LineHeight = 40, CharWidth = 20;

		static Point[] Box(int x, int y, int w, int h) => new[] { new Point(x, y), new Point(x + w, y), new Point(x + w, y + h), new Point(x, y + h) };

		/// <summary>The lines of text in the picture: those the host handed in.</summary>
		internal static List<Line> Text()
		{
			var vLines = new List<Line>();
			string sText = Device.RecognisedText;
			if (string.IsNullOrEmpty(sText))
				return vLines;
			int y = 0;
			foreach (string sLine in sText.Replace("\r", "").Split('\n').Where(s => s.Trim().Length > 0))
			{
				var aLine = new Line { sText = sLine.Trim(), vCorners = Box(0, y, sLine.Trim().Length * CharWidth, LineHeight) };
				int x = 0;
				foreach (string sWord in aLine.sText.Split(' ', StringSplitOptions.RemoveEmptyEntries))
				{
					aLine.vWords.Add(new Word { sText = sWord, vCorners = Box(x, y, sWord.Length * CharWidth, LineHeight) });
					x += (sWord.Length + 1) * CharWidth;
				}
				vLines.Add(aLine);
				y += LineHeight;
			}
			return vLines;
		}

		/// <summary>The QR code in the picture (raw text and corner points), or null.</summary>
		internal static (string, Point[])? QrCode(Bitmap aBitmap)
		{
			if (aBitmap == null)
				return null;
			var aSource = new RGBLuminanceSource(aBitmap.Luminance(), aBitmap.Width, aBitmap.Height, RGBLuminanceSource.BitmapFormat.Gray8);
			var vHints = new Dictionary<DecodeHintType, object> { { DecodeHintType.TRY_HARDER, true } };
			var aResult = new QRCodeReader().decode(new BinaryBitmap(new HybridBinarizer(aSource)), vHints)
				?? new QRCodeReader().decode(new BinaryBitmap(new HybridBinarizer(new InvertedLuminanceSource(aSource))), vHints);
			if (aResult == null)
				return null;
			var vPoints = aResult.ResultPoints.Select(p => new Point((int)p.X, (int)p.Y)).ToList();
			while (vPoints.Count < 4)
				vPoints.Add(vPoints.Count > 0 ? vPoints[vPoints.Count - 1] : new Point());
			return (aResult.Text, vPoints.Take(4).ToArray());
		}
	}
}

namespace Xamarin.Google.MLKit.Vision.Common
{
	public class InputImage : Java.Lang.Object
	{
		InputImage(Bitmap aBitmap, int nRotation) { Bitmap = aBitmap; Rotation = nRotation; }
		internal Bitmap Bitmap { get; }
		public int Rotation { get; }
		public static InputImage FromBitmap(Bitmap aBitmap, int nRotationDegrees) => new InputImage(aBitmap, nRotationDegrees);
	}
}

namespace Xamarin.Google.MLKit.Vision.Text
{
	public interface ITextRecognizerOptionsInterface : Android.Runtime.IJavaObject { }

	public class TextRecognizerOptions : Java.Lang.Object, ITextRecognizerOptionsInterface
	{
		public static TextRecognizerOptions DefaultOptions { get; } = new TextRecognizerOptions();
	}

	public interface ITextRecognizer : Android.Runtime.IJavaObject
	{
		Android.Gms.Tasks.Task Process(Common.InputImage aImage);
	}

	public static class TextRecognition
	{
		public static ITextRecognizer GetClient(ITextRecognizerOptionsInterface aOptions) => new Recognizer();

		sealed class Recognizer : Java.Lang.Object, ITextRecognizer
		{
			public Android.Gms.Tasks.Task Process(Common.InputImage aImage) => Android.Gms.Tasks.Task.FromResult(new Text(Android.StandIn.Vision.Text()));
		}
	}

	public class Text : Java.Lang.Object
	{
		internal Text(List<Android.StandIn.Vision.Line> vLines)
		{
			TextBlocks = vLines.Select(l => new TextBlock(l)).ToList();
		}

		public IList<TextBlock> TextBlocks { get; }

		public class TextBlock : Java.Lang.Object
		{
			readonly Point[] m_vCorners;
			internal TextBlock(Android.StandIn.Vision.Line aLine) { Text = aLine.sText; m_vCorners = aLine.vCorners; Lines = new List<Line> { new Line(aLine) }; }
			public string Text { get; }
			public IList<Line> Lines { get; }
			public Point[] GetCornerPoints() => m_vCorners;
		}

		public class Line : Java.Lang.Object
		{
			readonly Point[] m_vCorners;
			internal Line(Android.StandIn.Vision.Line aLine) { Text = aLine.sText; m_vCorners = aLine.vCorners; Elements = aLine.vWords.Select(w => new Element(w)).ToList(); }
			public string Text { get; }
			public IList<Element> Elements { get; }
			public Point[] GetCornerPoints() => m_vCorners;
		}

		public class Element : Java.Lang.Object
		{
			readonly Point[] m_vCorners;
			internal Element(Android.StandIn.Vision.Word aWord) { Text = aWord.sText; m_vCorners = aWord.vCorners; }
			public string Text { get; }
			public Point[] GetCornerPoints() => m_vCorners;
		}
	}
}

namespace Xamarin.Google.MLKit.Vision.BarCode
{
	public class Barcode : Java.Lang.Object
	{
		public const int FormatQrCode = 256;
		readonly Point[] m_vCorners;
		internal Barcode(string sRaw, Point[] vCorners) { RawValue = DisplayValue = sRaw; m_vCorners = vCorners; }
		public string RawValue { get; }
		public string DisplayValue { get; }
		public Point[] GetCornerPoints() => m_vCorners;
	}

	public class BarcodeScannerOptions : Java.Lang.Object
	{
		public class Builder : Java.Lang.Object
		{
			public Builder SetBarcodeFormats(int nFormat, params int[] vnMore) => this;
			public BarcodeScannerOptions Build() => new BarcodeScannerOptions();
		}
	}

	public interface IBarcodeScanner : Android.Runtime.IJavaObject
	{
		Android.Gms.Tasks.Task Process(Common.InputImage aImage);
	}

	public static class BarcodeScanning
	{
		public static IBarcodeScanner GetClient(BarcodeScannerOptions aOptions) => new Scanner();

		sealed class Scanner : Java.Lang.Object, IBarcodeScanner
		{
			public Android.Gms.Tasks.Task Process(Common.InputImage aImage)
			{
				var vFound = new Android.Runtime.JavaList();
				var aCode = Android.StandIn.Vision.QrCode(aImage.Bitmap);
				if (aCode != null)
					vFound.Add(new Barcode(aCode.Value.Item1, aCode.Value.Item2));
				return Android.Gms.Tasks.Task.FromResult(vFound);
			}
		}
	}
}

namespace Firebase.ML.Vision.Common
{
	public class FirebaseVisionImage : Java.Lang.Object
	{
		FirebaseVisionImage(Bitmap aBitmap) { Bitmap = aBitmap; }
		internal Bitmap Bitmap { get; }
	}
}

namespace Firebase.ML.Vision.Text
{
	public class FirebaseVisionText : Java.Lang.Object
	{
		internal FirebaseVisionText(List<Android.StandIn.Vision.Line> vLines)
		{
			TextBlocks = vLines.Select(l => new TextBlock(l)).ToList();
			Text = string.Join("\n", vLines.Select(l => l.sText));
		}

		public string Text { get; }
		public IList<TextBlock> TextBlocks { get; }

		public class TextBlock : Java.Lang.Object
		{
			internal TextBlock(Android.StandIn.Vision.Line aLine) { Text = aLine.sText; CornerPoints = aLine.vCorners; Lines = new List<Line> { new Line(aLine) }; }
			public string Text { get; }
			public Point[] CornerPoints { get; }
			public IList<Line> Lines { get; }
		}

		public class Line : Java.Lang.Object
		{
			internal Line(Android.StandIn.Vision.Line aLine) { Text = aLine.sText; CornerPoints = aLine.vCorners; Elements = aLine.vWords.Select(w => new Element(w)).ToList(); }
			public string Text { get; }
			public Point[] CornerPoints { get; }
			public IList<Element> Elements { get; }
		}

		public class Element : Java.Lang.Object
		{
			internal Element(Android.StandIn.Vision.Word aWord) { Text = aWord.sText; CornerPoints = aWord.vCorners; }
			public string Text { get; }
			public Point[] CornerPoints { get; }
		}
	}
}

namespace Firebase.ML.Vision.Barcode
{
	public class FirebaseVisionBarcode : Java.Lang.Object
	{
		internal FirebaseVisionBarcode(string sRaw, Point[] vCorners) { RawValue = DisplayValue = sRaw; CornerPoints = vCorners; }
		public string RawValue { get; }
		public string DisplayValue { get; }
		public Point[] CornerPoints { get; }
	}
}

namespace Firebase.ML.Vision
{
}

namespace Firebase.Messaging
{
	/// <summary>Push messaging: this device gets no token (no messaging service is reachable).</summary>
	public class FirebaseMessaging : Java.Lang.Object
	{
		public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();
		public Android.Gms.Tasks.Task GetToken() => Android.Gms.Tasks.Task.FromResult(null);
	}
}
