/*
 * Base activity that runs the legacy Android camera. It opens the camera and configures picture
 * and preview sizes, flash and focus. It shows the preview in a SurfaceView inside a
 * BotCameraPreviewLayout and hands preview frames and captured JPEGs to subclasses through
 * OnPreview and OnPicture. The camera is opened in OnStart, after a runtime permission request if
 * needed, and released in OnStop. Starting the preview needs both the camera and the surface, so
 * StartCameraPreview is called from both _OpenCamera and SurfaceCreated, and only the later call
 * starts it; m_fPreviewActive gates starting, stopping and frame delivery.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Hardware;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

using AndroidX.Core.App;
using AndroidX.Core.Content;

namespace Galvira.BotUtil
{
/// <summary>
/// Base Activity for implementing an activity that is a native Android camera or takes photos with native camera.
/// </summary>
public abstract class BotCameraActivity : BotSecureActivity, Android.Views.ISurfaceHolderCallback, Android.Hardware.Camera.IPreviewCallback, Android.Hardware.Camera.IAutoFocusCallback, Android.Hardware.Camera.IPictureCallback
	{
	#region Constants

	/// <summary>
	/// Target sizes for _FindSize; both pairs are 4:3, so only 4:3 sizes the camera reports can
	/// replace its defaults.
	/// </summary>
	public const int PREVIEW_WIDTH = 1440;
	public const int PREVIEW_HEIGHT = 1080;

	public const int PICTURE_WIDTH = 4320;
	public const int PICTURE_HEIGHT = 3240;

	/// <summary>
	/// Identifies this class's own permission request in OnRequestPermissionsResult.
	/// </summary>
	const int REQUESTCODE_REQUESTPERMISSIONS = 7475;

	#endregion

	#region Construction

	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="nContentLayoutID">ContentView layout resource ID</param>
	/// <param name="nPreviewFrameID">Resource ID of the FrameLayout BotCameraPreviewLayout container for camera preview surface</param>
	/// <param name="fPreviewStream">True to enable automatically processing of live camera preview buffers</param>
	/// <param name="sFlashMode">Android camera flash mode ID; defaults to 'auto'</param>
	protected BotCameraActivity(int nContentLayoutID, int nPreviewFrameID, bool fPreviewStream, string sFlashMode = Android.Hardware.Camera.Parameters.FlashModeAuto)
		{
		m_nContentLayoutID = nContentLayoutID;
		m_nPreviewFrameID = nPreviewFrameID;
		m_fPreviewStream = fPreviewStream;
		m_sFlashMode = sFlashMode;
		}

	#endregion

	#region Overrides

	protected override void OnCreate(Bundle aBundle)
		{
		base.OnCreate(aBundle);

		Intent aIntent = this.Intent;

		SetContentView(m_nContentLayoutID);

		// The surface is created in code and inserted at child index 0, so it is drawn beneath any
		// views the layout already places in the frame.
		m_aPreviewSurface = new SurfaceView(this);
		m_aPreviewSurface.Clickable = true;
		m_aPreviewSurface.Click += PreviewSurface_Click;

		// The content layout must contain a BotCameraPreviewLayout with this ID; _OpenCamera later
		// passes the chosen preview size to it.
		m_aPreviewFrame = FindViewById<BotCameraPreviewLayout>(m_nPreviewFrameID);
		m_aPreviewFrame.AddView(m_aPreviewSurface, 0);

		m_aPreviewHolder = m_aPreviewSurface.Holder;
		m_aPreviewHolder.AddCallback(this);
		}

	protected override void OnStart()
		{
		base.OnStart();

		Permission nPermission = AndroidX.Core.Content.ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.Camera);
		if (nPermission != Permission.Granted)
			{
			string[] vsRequested = new string[] { Android.Manifest.Permission.Camera };
			AndroidX.Core.App.ActivityCompat.RequestPermissions(this, vsRequested, REQUESTCODE_REQUESTPERMISSIONS);
			}
		else
			{
			// Fails when no camera can be opened; dismissing the alert finishes the activity with
			// a cancelled result.
			if (!_OpenCamera())
				{
				BotDialogs.Alert(this, Resource.String.botcameraactivity_nocamera, global::Android.Resource.String.DialogAlertTitle, (s, e)=>{ SetResult(Result.Canceled); Finish(); });
				}
			}
		}

	public override void OnRequestPermissionsResult(int nRequestCode, string[] vsPermissions, [global::Android.Runtime.GeneratedEnum] Permission[] vnGrantResults)
		{
		if (nRequestCode == REQUESTCODE_REQUESTPERMISSIONS)
			{
			// Only a single granted result opens the camera; a denial or an empty result finishes
			// with a cancelled result.
			if ((vnGrantResults.Length == 1) && (vnGrantResults[0] == Permission.Granted))
				{
				_OpenCamera();
				}
			else
				{
				SetResult(Result.Canceled);
				Finish();
				}
			}
		}

	protected override void OnStop()
		{
		base.OnStop();

		// Releasing here frees the camera while the activity is stopped; OnStart opens it again
		// when the activity returns.
		if (m_aCamera != null)
			{
			StopCameraPreview();
			m_aCamera.Release();
			m_aCamera = null;
			}
		}

	public virtual void OnPreviewFrame(byte[] vbData, Android.Hardware.Camera aCamera)
		{
		// Frames arriving after StopCameraPreview cleared the flag are dropped and their buffer is
		// not requeued.
		if (!m_fPreviewActive)
			{
			return;
			}

		OnPreview(vbData, aCamera);
		// The buffer is handed back after the subclass returns, so OnPreview must not keep vbData;
		// only one buffer is queued per preview start, so the next frame cannot arrive until this
		// one is returned.
		m_aCamera.AddCallbackBuffer(vbData);
		}

	public virtual void OnAutoFocus(bool fSuccess, Android.Hardware.Camera aCamera)
		{
		// receive result of autofocus
		}

	public virtual void SurfaceCreated(ISurfaceHolder aHolder)
		{
		StartCameraPreview();
		}

	/// <summary>
	/// Restarting applies the current display rotation after the surface changes.
	/// </summary>
	public virtual void SurfaceChanged(ISurfaceHolder aHolder, Format nFormat, int nWidth, int nHeight)
		{
		StopCameraPreview();
		StartCameraPreview();
		}

	public virtual void SurfaceDestroyed(ISurfaceHolder aHolder)
		{
		StopCameraPreview();
		}

	public void OnPictureTaken(byte[] vbData, Android.Hardware.Camera aCamera)
		{
		// The camera stops its preview after a capture, so the flag is cleared and a later
		// StartCameraPreview can restart it.
		m_fPreviewActive = false;
		OnPicture(vbData, aCamera);
		}

	#endregion

	#region Properties

	protected bool IsPreviewActive
		{
		get { return(m_fPreviewActive); }
		}

	protected int PreviewWidth
		{
		get { return(m_nPreviewWidth); }
		}

	protected int PreviewHeight
		{
		get { return(m_nPreviewHeight); }
		}

	/// <summary>
	/// Rotation for SetDisplayOrientation: camera 0's sensor orientation minus the display
	/// rotation, kept in 0–359. Example: a sensor at 90 with the display at Rotation90 gives 0; at
	/// Rotation270 it gives (90 − 270 + 360) % 360 = 180.
	/// </summary>
	protected int PreviewRotation
		{
		get
			{
			Android.Hardware.Camera.CameraInfo aCameraInfo = new Android.Hardware.Camera.CameraInfo();
			Android.Hardware.Camera.GetCameraInfo(0, aCameraInfo);
			int nDeviceRotation = aCameraInfo.Orientation;
			int nCameraRotation = 0;

			switch (WindowManager.DefaultDisplay.Rotation)
				{
				case SurfaceOrientation.Rotation0:
					nCameraRotation = 0;
					break;
				case SurfaceOrientation.Rotation90:
					nCameraRotation = 90;
					break;
				case SurfaceOrientation.Rotation180:
					nCameraRotation = 180;
					break;
				case SurfaceOrientation.Rotation270:
					nCameraRotation = 270;
					break;
				}

			int nRotation = (nDeviceRotation - nCameraRotation + 360) % 360;

			return(nRotation);
			}
		}

	protected int PictureWidth
		{
		get { return(m_nPictureWidth); }
		}

	protected int PictureHeight
		{
		get { return(m_nPictureHeight); }
		}

	#endregion

	#region Methods

	protected void StartCameraPreview()
		{
		if (m_fPreviewActive)
			{
			return;
			}

		// Returns quietly until both the camera is open and the surface exists; whichever becomes
		// ready last starts the preview.
		if ((m_aCamera == null) || (m_aPreviewHolder.Surface == null))
			{
			return;
			}

		int nRotation = this.PreviewRotation;

		try
			{
			// With streaming on, one frame buffer is queued and preview frames reach OnPreview;
			// with it off, no frames are delivered.
			if (m_fPreviewStream)
				{
				_AddCallbackBuffer();
				m_aCamera.SetPreviewCallbackWithBuffer(this);
				}

			m_aCamera.SetDisplayOrientation(nRotation);
			m_aCamera.SetPreviewDisplay(m_aPreviewHolder);
			m_aCamera.StartPreview();
			// Set only after StartPreview succeeds; an exception is swallowed and leaves the
			// preview marked inactive.
			m_fPreviewActive = true;
			}
		catch
			{
			}
		}

	protected void StopCameraPreview()
		{
		if (!m_fPreviewActive)
			{
			return;
			}

		if (m_aCamera == null)
			{
			return;
			}

		try
			{
			// Cleared first, so OnPreviewFrame ignores frames delivered while stopping.
			m_fPreviewActive = false;
			m_aCamera.SetPreviewCallbackWithBuffer(null);
			m_aCamera.StopPreview();
			}
		catch
			{
			}
		}

	protected void TakePicture()
		{
		if (m_aCamera == null)
			{
			return;
			}

		try
			{
			// Only the JPEG callback is passed, so the result arrives in OnPictureTaken;
			// exceptions are swallowed.
			m_aCamera.TakePicture(null, null, this);
			}
		catch (Exception)
			{
			}
		}

	/// <summary>
	/// Called for each preview frame while active; vbData holds one frame in the camera's preview
	/// format at PreviewWidth × PreviewHeight.
	/// </summary>
	protected virtual void OnPreview(byte[] vbData, Android.Hardware.Camera aCamera)
		{
		}

	/// <summary>
	/// Receives the JPEG bytes of the captured picture; the preview stays stopped until
	/// StartCameraPreview is called.
	/// </summary>
	protected virtual void OnPicture(byte[] vbData, Android.Hardware.Camera aCamera)
		{
		}

	#endregion

	#region Events

	/// <summary>
	/// A tap on the preview switches the camera to auto focus, replacing the continuous mode chosen
	/// at open, and starts a focus cycle whose result goes to OnAutoFocus.
	/// </summary>
	void PreviewSurface_Click(object sender, EventArgs e)
		{
		if (m_fPreviewActive && (m_aCamera != null))
			{
			Android.Hardware.Camera.Parameters aCameraParameters = m_aCamera.GetParameters();
			if (_FocusModeSupported(Android.Hardware.Camera.Parameters.FocusModeAuto, aCameraParameters))
				{
				if (aCameraParameters.FocusMode != Android.Hardware.Camera.Parameters.FocusModeAuto)
					{
					aCameraParameters.FocusMode = Android.Hardware.Camera.Parameters.FocusModeAuto;
					m_aCamera.SetParameters(aCameraParameters);
					}

				m_aCamera.AutoFocus(this);
				}
			}
		}

	#endregion

	#region Implementation

	/// <summary>
	/// Opens the default camera, applies all parameters in one SetParameters call, then tries to
	/// start the preview; returns false only when no camera could be opened.
	/// </summary>
	bool _OpenCamera()
		{
		// open the camera
		try
			{
			m_aCamera = Android.Hardware.Camera.Open();
			}
		catch
			{
			}

		if (m_aCamera == null)
			{
			return(false);
			}

		Android.Hardware.Camera.Parameters aCameraParameters = m_aCamera.GetParameters();

		// setup picture size/format
		Android.Hardware.Camera.Size aPictureSize = aCameraParameters.PictureSize;
		m_nPictureWidth = aPictureSize.Width;
		m_nPictureHeight = aPictureSize.Height;

		IList<Android.Hardware.Camera.Size> vSupportedPictureSizes = aCameraParameters.SupportedPictureSizes;
		if (vSupportedPictureSizes != null)
			{
			// Keeps the camera's current picture size unless _FindSize returns a non-zero match.
			Android.Util.Size aSize = _FindSize(vSupportedPictureSizes, PICTURE_WIDTH, PICTURE_HEIGHT);
			if ((aSize != null) && (aSize.Width > 0) && (aSize.Height > 0))
				{
				m_nPictureWidth = aSize.Width;
				m_nPictureHeight = aSize.Height;
				aCameraParameters.SetPictureSize(m_nPictureWidth, m_nPictureHeight);
				}
			}

		aCameraParameters.PictureFormat = Android.Graphics.ImageFormatType.Jpeg;
		aCameraParameters.JpegQuality = 100;

		// setup flash
		if ((m_sFlashMode != null) && (aCameraParameters.SupportedFlashModes != null) && aCameraParameters.SupportedFlashModes.Contains(m_sFlashMode))
			{
			aCameraParameters.FlashMode = m_sFlashMode;
			}

		// setup preview size
		Android.Hardware.Camera.Size aPreviewSize = aCameraParameters.PreviewSize;
		m_nPreviewWidth = aPreviewSize.Width;
		m_nPreviewHeight = aPreviewSize.Height;

		IList<Android.Hardware.Camera.Size> vSupportedPreviewSizes = aCameraParameters.SupportedPreviewSizes;
		if (vSupportedPreviewSizes != null)
			{
			Android.Util.Size aClosestSize = _FindSize(vSupportedPreviewSizes, PREVIEW_WIDTH, PREVIEW_HEIGHT);
			if ((aClosestSize != null) && (aClosestSize.Width > 0) && (aClosestSize.Height > 0))
				{
				m_nPreviewWidth = aClosestSize.Width;
				m_nPreviewHeight = aClosestSize.Height;
				aCameraParameters.SetPreviewSize(m_nPreviewWidth, m_nPreviewHeight);
				}
			}

		m_aPreviewFrame.PreviewWidth = m_nPreviewWidth;
		m_aPreviewFrame.PreviewHeight = m_nPreviewHeight;
		// The landscape flag is set only when the preview is taller than wide; for 1440×1080 it is
		// false, and the frame lays the preview out as 1080 wide by 1440 high.
		m_aPreviewFrame.PreviewLandscape = (m_nPreviewWidth < m_nPreviewHeight);

		m_nPreviewFormat = aCameraParameters.PreviewFormat;

		// setup focus
		if (_FocusModeSupported(Android.Hardware.Camera.Parameters.FocusModeContinuousPicture, aCameraParameters))
			{
			aCameraParameters.FocusMode = Android.Hardware.Camera.Parameters.FocusModeContinuousPicture;
			}
		else if (_FocusModeSupported(Android.Hardware.Camera.Parameters.FocusModeContinuousVideo, aCameraParameters))
			{
			aCameraParameters.FocusMode = Android.Hardware.Camera.Parameters.FocusModeContinuousVideo;
			}
		else if (_FocusModeSupported(Android.Hardware.Camera.Parameters.FocusModeAuto, aCameraParameters))
			{
			aCameraParameters.FocusMode = Android.Hardware.Camera.Parameters.FocusModeAuto;
			}
		else if (_FocusModeSupported(Android.Hardware.Camera.Parameters.FocusModeMacro, aCameraParameters))
			{
			aCameraParameters.FocusMode = Android.Hardware.Camera.Parameters.FocusModeMacro;
			}

		// save parameters
		m_aCamera.SetParameters(aCameraParameters);
		StartCameraPreview();

		return(true);
		}

	bool _FocusModeSupported(string sFocusMode, Android.Hardware.Camera.Parameters aParameters)
		{
		foreach (string sMode in aParameters.SupportedFocusModes)
			{
			if (sFocusMode == sMode)
				{
				return(true);
				}
			}

		return(false);
		}

	void _AddCallbackBuffer()
		{
		// Bits per pixel are rounded up to whole bytes; a 16-bit format at 1440×1080 gives 2 bytes
		// per pixel and a 3,110,400-byte buffer.
		int nBytesPerPixel = (ImageFormat.GetBitsPerPixel(m_nPreviewFormat) + 7) / 8;
		int nBufferSize = (m_nPreviewWidth * m_nPreviewHeight) * nBytesPerPixel;

		byte[] b = new byte[nBufferSize];
		m_aCamera.AddCallbackBuffer(b);
		}

	/// <summary>
	/// Picks the largest supported size with the desired aspect ratio that fits within the desired
	/// width and height; returns 0×0 when none qualifies, which callers reject so the camera's
	/// default stays.
	/// </summary>
	Android.Util.Size _FindSize(IList<Android.Hardware.Camera.Size> vSupportedSizes, int nDesiredWidth, int nDesiredHeight)
		{
		int nWidth = 0;
		int nHeight = 0;

		foreach (Android.Hardware.Camera.Size aSize in vSupportedSizes)
			{
			// Integer aspect test: against 1440×1080, 1280×960 passes since 960 × 1440 / 1080 =
			// 1280, while 1920×1080 fails because it yields 1440.
			if (((aSize.Height * nDesiredWidth) / nDesiredHeight) == aSize.Width)
				{
				// Both dimensions must grow, so a candidate with the same width never replaces the
				// current pick.
				if ((aSize.Width > nWidth) && (aSize.Width <= nDesiredWidth) && (aSize.Height > nHeight) && (aSize.Height <= nDesiredHeight))
					{
					nWidth = aSize.Width;
					nHeight = aSize.Height;
					}
				}
			}

		Android.Util.Size aClosestSize = new Android.Util.Size(nWidth, nHeight);

		return(aClosestSize);
		}

	#endregion

	#region Data

	int					m_nContentLayoutID;
	int					m_nPreviewFrameID;
	bool				m_fPreviewStream;
	/// <summary>
	/// Null while the camera is closed; every method that uses it checks for this first.
	/// </summary>
	Android.Hardware.Camera				m_aCamera;
	BotCameraPreviewLayout		m_aPreviewFrame;
	SurfaceView			m_aPreviewSurface;
	ISurfaceHolder		m_aPreviewHolder;
	int					m_nPreviewWidth;
	int					m_nPreviewHeight;
	ImageFormatType		m_nPreviewFormat;
	/// <summary>
	/// The shared gate for starting, stopping and frame delivery; true only between a successful
	/// StartPreview and the next stop or capture.
	/// </summary>
	bool				m_fPreviewActive;
	string				m_sFlashMode;
	int					m_nPictureWidth;
	int					m_nPictureHeight;
	#endregion
	}
}
