using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Hardware;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

using Galvira.BotUtil;
using Galvira.Swift;

using ZXing;
using ZXing.QrCode;
using ZXing.Common;

using Camera = Android.Hardware.Camera;


namespace Galvira.BankingForms
{
	////
	////
	//// QRCodeActivity
	////
	////


	[Activity(Theme = "@style/qrcodeactivity", WindowSoftInputMode = Android.Views.SoftInput.StateAlwaysHidden)]
	public class QRCodeActivity : Activity, ISurfaceHolderCallback, Android.Hardware.Camera.IPreviewCallback, Android.Hardware.Camera.IAutoFocusCallback
	{
		////
		//// intents & extras
		////


		public const string INTENT_QRCODE = "INTENT_QRCODE";

		public const string INTENTEXTRA_QRCODE_QRCODE = "INTENTEXTRA_QRCODE_QRCODE";


		////
		//// private instance fields
		////

		private Camera m_aCamera;
		private FrameLayout m_aPreviewFrame;
		private SurfaceView m_aPreviewSurface;
		private ISurfaceHolder m_aPreviewHolder;
		private FrameLayout.LayoutParams m_aPreviewLayout;
		private QRCodeReader m_aQRCodeReader;
		private int m_nPreviewWidth;
		private int m_nPreviewHeight;
		private double m_nPreviewAspectRatio;
		private ImageFormatType m_nPreviewFormat;
		private bool m_fPreviewActive;

		private const string LOGTAG = "QRCodeActivity";


		////
		//// public methods - Activity overrides
		////


		// OnCreate
		protected override void OnCreate(Bundle aBundle)
        {
			// call super first
			base.OnCreate(aBundle);

			// set the layout 
			SetContentView(Resource.Layout.qrcodeactivity);
			////
			//// set up the preview surface
			////

			// create the view and layout
			this.m_aPreviewLayout = new FrameLayout.LayoutParams(240, 320, GravityFlags.Center);
			this.m_aPreviewSurface = new SurfaceView(this);
			this.m_aPreviewSurface.LayoutParameters = this.m_aPreviewLayout;
			this.m_aPreviewSurface.Clickable = true;
			this.m_aPreviewSurface.Click += PreviewSurface_Click;

			// add the surface to the preview frame
			this.m_aPreviewFrame = FindViewById<FrameLayout>(Resource.Id.qrcodeactivity_preview);
			this.m_aPreviewFrame.AddView(this.m_aPreviewSurface);

			// configure the preview holder
			this.m_aPreviewHolder = this.m_aPreviewSurface.Holder;
			this.m_aPreviewHolder.AddCallback(this);
			// PushBuffers is deprecated and ignored on newer Android versions, but required by old
			// devices for camera preview.
			this.m_aPreviewHolder.SetType(SurfaceType.PushBuffers);

			////
			//// create the QR code scanner
			////
			this.m_aQRCodeReader = new QRCodeReader();
		}


		// OnStart
		protected override void OnStart()
        {
			// call super first
			base.OnStart();

			// open the camera
			if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.Camera) != Android.Content.PM.Permission.Granted)
            {
				// request camera permission
				string[] vsPermissions = { Android.Manifest.Permission.Camera };
				// Request code 0 is ignored in the result callback, which only checks the grant
				// result.
				ActivityCompat.RequestPermissions(this, vsPermissions, 0);

				// return, waiting for the result in callback
				return;
			}

			// OK, permission already given
			if (!this._OpenCamera())
			{
				// alert that no camera is avaialable
				BotDialogs.Alert(this, Resource.String.qrcodeactivity_nocamera,
				                 Android.Resource.String.DialogAlertTitle, 
				                 (a, e) =>
				                 {
					// 0 is the value of Result.Canceled, so the caller sees the scan as cancelled.
					SetResult(0);
				  	Finish();
				});
			}
		}


		// OnRequestPermissionsResult
		public override void OnRequestPermissionsResult(int nRequestCode, string[] vsPermissions, Android.Content.PM.Permission[] vnGrantResults)
		{
			// got the camera permissions?
			if (vnGrantResults.Length == 1 && vnGrantResults[0] == Android.Content.PM.Permission.Granted)
			{
				// try opening the cmara
				this._OpenCamera();
			}
			else
			{
				// no permission, no camera
				SetResult(0);
				Finish();
			}
		}


		// OnResume
		protected override void OnResume()
        {
			// call super first
			base.OnResume();

			// update the preview layout
			this._UpdatePreviewLayout();
		}


		// OnStop
		protected override void OnStop()
		{
			// call super first
			base.OnStop();

			// close the camera
			if (this.m_aCamera != null)
			{
				this._StopCameraPreview();

				// Release frees the device for other apps; the field is nulled so the next OnStart
				// opens it again.
				this.m_aCamera.Release();
				this.m_aCamera = null;
			}
		}


		////
		//// public methods - IPreviewCallback
		////

		// OnPreviewFrame		
		public void OnPreviewFrame(byte[] vbData, Camera aCamera)
        {
			// still looking for a QR code?
			if (!this.m_fPreviewActive)
            {
				// all done
				return;
			}

			// look for a QR code in the image
			string sQRCode = this._ExtractQRCode(vbData, this.m_nPreviewWidth, this.m_nPreviewHeight);
			// On success the buffer is not re-queued, so no later frame can deliver a second
			// result before Finish takes effect.
			if (sQRCode != null)
			{
				// return the QR code string
				this._StopCameraPreview();

				Intent aIntent = new Intent(INTENT_QRCODE);
				aIntent.PutExtra(INTENTEXTRA_QRCODE_QRCODE, sQRCode);
				this.SetResult(Android.App.Result.Ok, aIntent);

				Finish();
			}
			else
			{
				// put the preview buffer back on the queue
				this.m_aCamera.AddCallbackBuffer(vbData);
			}
		}


		////
		//// public methods - IAutoFocusCallback
		////

		// OnAutoFocus
		public void OnAutoFocus(bool fSuccess, Android.Hardware.Camera aCamera)
        {
			// NOTE: no action
        }


		////
		//// public methods - ISurfaceHolderCallback
		////

		// SurfaceCreated
		public void SurfaceCreated(ISurfaceHolder aHolder)
        {
			this._StartCameraPreview();
		}


		// SurfaceChanged
		public void SurfaceChanged(ISurfaceHolder aHolder, Format nFormat, int nWidth, int nHeight)
        {
			// A stop/start pair applies the new surface geometry and orientation; both calls are
			// no-ops in the wrong state.
			this._StopCameraPreview();
			this._StartCameraPreview();
		}


		// SurfaceDestroyed
		public void SurfaceDestroyed(ISurfaceHolder aHolder)
        {
			// The camera must stop drawing to the surface before the surface goes away; the camera
			// itself is released only in OnStop.
			this._StopCameraPreview();
		}


		////
		//// event handlers
		////

		// PreviewSurface_Click
		private void PreviewSurface_Click(object sender, EventArgs e)
        {
			if (this.m_fPreviewActive && this.m_aCamera != null)
			{
				// if autofocus mode is available, trigger a focus event
				Camera.Parameters aPreviewParams = this.m_aCamera.GetParameters();
				if (this._FocusModeSupported(Camera.Parameters.FocusModeAuto, aPreviewParams))
				{
					// Switching into auto mode from a continuous mode is needed before AutoFocus
					// triggers a single focus pass.
					if (aPreviewParams.FocusMode != Camera.Parameters.FocusModeAuto)
					{
						aPreviewParams.FocusMode = Camera.Parameters.FocusModeAuto;
						this.m_aCamera.SetParameters(aPreviewParams);
					}

					// trigger the focus action
					this.m_aCamera.AutoFocus(this);
				}
			}
		}


		////
		//// private methods
		////

		// _OpenCamera
		private bool _OpenCamera()
		{
			////
			//// open the camera
			////
			try
            {
				// Open() throws when the camera is busy or absent; the exception is swallowed and
				// the null check reports failure.
				this.m_aCamera = Android.Hardware.Camera.Open();
            }
			catch
            {
				// NOTE: no action, check for null handle below
            }

			if (this.m_aCamera == null)
			{
				return false;
			}

			////
			//// Find a suitable preview size
			////
			Camera.Parameters
				aPreviewParams = this.m_aCamera.GetParameters();

			this.m_nPreviewWidth = 0;
			this.m_nPreviewHeight = 0;

			var vaPreviewSizes = aPreviewParams.SupportedPreviewSizes;
			if (vaPreviewSizes != null)
			{
				// Caps the longer side at 1280 so decoding each frame stays fast; the largest size
				// within the cap wins.
				const int PREFERRED_BUFFER_SIZE = 1280;

				// look for the largest usable preview size
				foreach (Camera.Size aPreviewSize in vaPreviewSizes)
				{
					int nPreviewSize = Math.Max(aPreviewSize.Width, aPreviewSize.Height);
					int nPreferredSize = Math.Max(this.m_nPreviewWidth, this.m_nPreviewHeight);

					// pick the largest preview size available
					if (nPreviewSize > nPreferredSize)
					{
						// stop when over 1280 for fast performance
						if (nPreviewSize <= PREFERRED_BUFFER_SIZE)
						{
							this.m_nPreviewWidth = aPreviewSize.Width;
							this.m_nPreviewHeight = aPreviewSize.Height;
							// Stops at once on a size whose longer side is exactly 1280, since
							// none larger can pass the cap.
							if (nPreviewSize >= PREFERRED_BUFFER_SIZE)
							{
								// GOOD ENOUGH!
								break;
							}
						}
					}
				}

				// set the preview size
				aPreviewParams.SetPreviewSize(this.m_nPreviewWidth, this.m_nPreviewHeight);
				this.m_aCamera.SetParameters(aPreviewParams);
			}
			else
            {
				// unsupported feature, use the default
				Camera.Size aPreviewSize = aPreviewParams.PreviewSize;
				this.m_nPreviewWidth = aPreviewSize.Width;
				this.m_nPreviewHeight = aPreviewSize.Height;
			}

			// get the preview image format
			this.m_nPreviewFormat = aPreviewParams.PreviewFormat;

			// calculate the aspect ratio
			if (this.m_nPreviewWidth > this.m_nPreviewHeight)
            {
				// Both branches give width / height, so the ratio is above 1 for landscape sizes
				// and below 1 for portrait ones.
				this.m_nPreviewAspectRatio = (double)this.m_nPreviewWidth / (double)this.m_nPreviewHeight;
            }
			else
            {
				this.m_nPreviewAspectRatio = (double)this.m_nPreviewWidth / (double)this.m_nPreviewHeight;
			}

			////
			//// set up autofocus, if supported
			////

			// look for the max autofocus feature relevant to QR codes
			if (this._FocusModeSupported(Camera.Parameters.FocusModeContinuousPicture, aPreviewParams))
            {
				aPreviewParams.FocusMode = Camera.Parameters.FocusModeContinuousPicture;
            }
			else if (this._FocusModeSupported(Camera.Parameters.FocusModeContinuousVideo, aPreviewParams))
			{
				aPreviewParams.FocusMode = Camera.Parameters.FocusModeContinuousVideo;
			}
			else if (this._FocusModeSupported(Camera.Parameters.FocusModeAuto, aPreviewParams))
            {
				aPreviewParams.FocusMode = Camera.Parameters.FocusModeAuto;
			}
			else if (this._FocusModeSupported(Camera.Parameters.FocusModeMacro, aPreviewParams))
			{
				aPreviewParams.FocusMode = Camera.Parameters.FocusModeMacro;
			}

			// set the configuration
			this.m_aCamera.SetParameters(aPreviewParams);

			////
			//// start preview
			////

			// start the preview
			this._StartCameraPreview();

			// successful open
			return true;
        }


		// _FocusModeSupported
		private bool _FocusModeSupported(string sFocusMode, Camera.Parameters aParameters)
        {
			// examines the supported focus modes and returns true if found
			foreach (string sSupportedMode in aParameters.SupportedFocusModes)
            {
				if (sFocusMode == sSupportedMode)
                {
					return true;
                }
            }

			// not found
			return false;
        }


		// _UpdatePreviewLayout
		private void _UpdatePreviewLayout()
		{
			// get out if not yet initialized
			if (this.m_aCamera == null)
			{
				// OnResume runs before the camera is opened in OnStart after a permission prompt,
				// so the layout keeps its initial 240×320 until the next resume.
				return;
			}

			// adjust the preview size to maximize
			DisplayMetrics
				aDisplayMetrics = this.Resources.DisplayMetrics;

			int
				nWidth = aDisplayMetrics.WidthPixels,
				nHeight = aDisplayMetrics.HeightPixels;

			if (nWidth <= nHeight)
			{
				this.m_aPreviewLayout.Width = nWidth;
				// In portrait the height comes from width × ratio; e.g. a 1080-pixel-wide screen
				// with a 1280×720 preview gives 1080 × 1.778 = 1920.
				this.m_aPreviewLayout.Height = (int)Math.Round(nWidth * this.m_nPreviewAspectRatio);
			}
			else
			{
				this.m_aPreviewLayout.Height = nHeight;
				this.m_aPreviewLayout.Width = (int)Math.Round(nHeight * this.m_nPreviewAspectRatio);
			}

			// set the new preview layout
			this.m_aPreviewFrame.RequestLayout();
		}


		// _StopCameraPreview
		private void _StopCameraPreview()
        {
			// avoid _StopCameraPreview when preview isn't active
			if (!this.m_fPreviewActive)
            {
				// preview isn't active
				return;
            }

			// validate
			if (this.m_aCamera == null)
            {
				Android.Util.Log.Error(LOGTAG, "_StopCameraPreview: No Camera!");
				return;
            }

			// stop the callbacks
			try
            {
				// Cleared before the camera calls, so even if they throw, the preview counts as
				// stopped and frames arriving later are ignored.
				this.m_fPreviewActive = false;

				this.m_aCamera.SetPreviewCallbackWithBuffer(null);
				this.m_aCamera.StopPreview();
            }
			catch
            {
				Android.Util.Log.Error(LOGTAG, "_StopCameraPreview: Exception!");
			}
		}

		// _StartCameraPreview
		private void _StartCameraPreview()
        {
			// avoid _StartCameraPreview when preview is already active
			if (this.m_fPreviewActive)
			{
				// preview already started
				return;
			}

			// validate
			if (this.m_aCamera == null || this.m_aPreviewHolder.Surface == null)
			{
				Android.Util.Log.Error(LOGTAG, "_StartCameraPreview: No Camera or Surface!");
				return;
			}

			// set the preview orientation to portrait
			Camera.CameraInfo aCameraInfo = new Camera.CameraInfo();
			// Camera id 0 is read here, while _OpenCamera uses the parameterless Open(), so the
			// orientation comes from camera 0.
			Camera.GetCameraInfo(0, aCameraInfo);
			int nCameraOrientation = aCameraInfo.Orientation;

			int nDisplayRotation = 0;
			switch (this.WindowManager.DefaultDisplay.Rotation)
			{
				case SurfaceOrientation.Rotation0:
					nDisplayRotation = 0;
					break;
				case SurfaceOrientation.Rotation90:
					nDisplayRotation = 90;
					break;
				case SurfaceOrientation.Rotation180:
					nDisplayRotation = 180;
					break;
				case SurfaceOrientation.Rotation270:
					nDisplayRotation = 270;
					break;
			}

			// Counter-rotates the sensor mounting against the display rotation; the +360 keeps the
			// value non-negative before the modulo. Sensor 90 with display 270 gives (90 - 270 +
			// 360) % 360 = 180.
			int nDisplayOrientation = (nCameraOrientation - nDisplayRotation + 360) % 360;

			// enable preview on every surface change callback
			try
			{
				// create buffer to extract the preview bits
				int nDataSize = (ImageFormat.GetBitsPerPixel(this.m_nPreviewFormat) + 7) / 8;
                // Holds one full preview frame: width × height × whole bytes per pixel, rounded
                // up. A 12-bit format gives (12+7)/8 = 2 bytes, so 1280×720 asks for 1,843,200
                // bytes, more than the frame needs, which is enough for the camera to fill it.
                byte[] vbPreviewSurfaceData = new byte[this.m_nPreviewWidth * this.m_nPreviewHeight * nDataSize];

				this.m_aCamera.SetDisplayOrientation(nDisplayOrientation);
				this.m_aCamera.SetPreviewDisplay(this.m_aPreviewHolder);
				this.m_aCamera.SetPreviewCallbackWithBuffer(this);
				// Only this one buffer is queued, so the camera delivers no further frames until
				// OnPreviewFrame hands it back with AddCallbackBuffer.
				this.m_aCamera.AddCallbackBuffer(vbPreviewSurfaceData);
				this.m_aCamera.StartPreview();

				// Set only after every call above succeeds; if any throws, the flag stays false
				// and a later surface callback can try again.
				this.m_fPreviewActive = true;
			}
			catch
            {
				Android.Util.Log.Error(LOGTAG, "_StartCameraPreview: Exception!");
			}
        }

		// _ExtractQRCode
		public string _ExtractQRCode(byte[] vbPreviewBits, int nWidth, int nHeight)
        {
			string sQRCode  = null;

            PlanarYUVLuminanceSource aLuminanceSource
				= new PlanarYUVLuminanceSource(vbPreviewBits, nWidth, nHeight, 0, 0, nWidth, nHeight, false);

			BinaryBitmap aBinaryBitmap
				= new BinaryBitmap(new HybridBinarizer(aLuminanceSource));

			// decode returns null when no code is found in the frame.
			ZXing.Result r = this.m_aQRCodeReader.decode(aBinaryBitmap);
			if (r != null)
			{
				// get the encoded QR code string
				sQRCode = r.Text;
			}

			// return the QR code result string
			return sQRCode;
		}
	}
}
