using System;
using Android.Graphics;
using Android.Widget;
using Galvira.AppBase;
using ZXing;
using ZXing.QrCode;
using ZXing.QrCode.Internal;

namespace Galvira.Forms
{
	/// <summary>
	/// Shows a text as a QR code image (drawn by ZXing.Net); the accessory button lets the user
	/// copy it.
	/// </summary>
	public class FormQRImageComponent : FormComponentImpl
	{
		private const int SIZE_QRIMAGE = 256;

		private ImageView m_aImageView;
		private ImageButton m_aAccessoryImageButton;
		private string m_sQRCode;

		public event EventHandler AccessoryClick;

		public FormQRImageComponent(FormPanelImpl aForm, ImageView aImageView, ImageButton aAccessoryImageButton) : base(aForm)
		{
			m_aImageView = aImageView;
			m_aAccessoryImageButton = aAccessoryImageButton;
			if (m_aAccessoryImageButton != null)
				m_aAccessoryImageButton.Click += (a, e) => AccessoryClick?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// The error correction level of the code: "L", "M", "Q" or "H".
		/// </summary>
		public string QRCodeErrorCorrectionLevel { get; set; } = "M";

		/// <summary>
		/// The text shown as a QR code.
		/// </summary>
		public string QRCode
		{
			get { return m_sQRCode; }
			set
			{
				m_sQRCode = value;
				m_aImageView.SetImageBitmap(String.IsNullOrEmpty(value) ? null : _CreateQRImage(value));
			}
		}

		/// <summary>
		/// Copies the code to the clipboard; false when there is none.
		/// </summary>
		public bool CopyQRImageToClipboard()
		{
			return App.Singleton.Clipboard.SetText(m_sQRCode);
		}

		protected override string GetText()
		{
			return m_sQRCode;
		}

		protected override void OnEnabledChanged(EventArgs e)
		{
			if (m_aAccessoryImageButton != null)
				m_aAccessoryImageButton.Enabled = AccessoryButtonEnabled;
			base.OnEnabledChanged(e);
		}

		private Bitmap _CreateQRImage(string sText)
		{
			var aWriter = new BarcodeWriter<Bitmap>
			{
				Format = BarcodeFormat.QR_CODE,
				Renderer = new FormBitmapRenderer(),
				Options = new QrCodeEncodingOptions
				{
					Width = SIZE_QRIMAGE, Height = SIZE_QRIMAGE, Margin = 1, CharacterSet = "UTF-8",
					ErrorCorrection = QRCodeErrorCorrectionLevel == "L" ? ErrorCorrectionLevel.L : QRCodeErrorCorrectionLevel == "Q" ? ErrorCorrectionLevel.Q :
						QRCodeErrorCorrectionLevel == "H" ? ErrorCorrectionLevel.H : ErrorCorrectionLevel.M,
				},
			};
			return aWriter.Write(sText);
		}
	}
}
