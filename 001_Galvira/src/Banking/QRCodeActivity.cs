/*
 * Shows a camera preview and scans each preview frame for a QR code, finishing with Result.Ok and
 * the decoded text once one is found. The camera is opened in OnStart and released in OnStop. The
 * preview can only start once both the camera and the surface exist, so _StartCameraPreview is
 * called from OnStart and from SurfaceCreated and relies on m_fPreviewActive to start only once. A
 * single preallocated frame buffer is handed to the camera and given back after each frame that
 * held no code.
 */
using System;
using Java.IO;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Graphics;
using Android.Hardware;
using Android.Util;
using Android.Widget;
using Galvira.FinModel.Business;
using Galvira.BotUtil;
using ZXing;
using Camera = Android.Hardware.Camera;
using Result = Android.App.Result;

namespace Galvira.Banking
{
    // Listing these configuration changes keeps the activity alive on rotation and similar events,
    // so the open camera is not torn down. OnConfigurationChanged then only resizes the preview.
    [Activity (Theme="@style/qrcodeactivity", WindowSoftInputMode=SoftInput.AdjustResize | SoftInput.StateHidden, ConfigurationChanges=global::Android.Content.PM.ConfigChanges.Mcc
                                                                                                           | global::Android.Content.PM.ConfigChanges.Mnc
                                                                                                           | global::Android.Content.PM.ConfigChanges.Locale
                                                                                                           | global::Android.Content.PM.ConfigChanges.Touchscreen
                                                                                                           | global::Android.Content.PM.ConfigChanges.Keyboard
                                                                                                           | global::Android.Content.PM.ConfigChanges.KeyboardHidden
                                                                                                           | global::Android.Content.PM.ConfigChanges.Navigation
                                                                                                           | global::Android.Content.PM.ConfigChanges.Orientation
                                                                                                           | global::Android.Content.PM.ConfigChanges.ScreenLayout
                                                                                                           | global::Android.Content.PM.ConfigChanges.UiMode
                                                                                                           | global::Android.Content.PM.ConfigChanges.ScreenSize
                                                                                                           | global::Android.Content.PM.ConfigChanges.SmallestScreenSize
                                                                                                           | global::Android.Content.PM.ConfigChanges.FontScale)]
    public class QRCodeActivity : Activity, ISurfaceHolderCallback, Camera.IPreviewCallback, Camera.IAutoFocusCallback
    {
        //================================================================
        #region Creating and Closing
        //================================================================
        protected override void OnCreate (Bundle aBundle)
        {
            base.OnCreate (aBundle);
                        
            // Set content view.
            this.SetContentView(Resource.Layout.qrcode);

            // Create camera preview.
            m_aPreviewLayout  = new FrameLayout.LayoutParams (240, 320, GravityFlags.Center);

            // The 240x320 size given to m_aPreviewLayout is only a starting value;
            // _UpdatePreviewLayout overwrites it from the display metrics in OnStart.
            m_aPreviewSurface = new SurfaceView (this);
            m_aPreviewSurface.LayoutParameters = m_aPreviewLayout;
            m_aPreviewSurface.Clickable        = true;
            // Tapping the preview requests a one-off autofocus.
            m_aPreviewSurface.Click           += PreviewSurface_Click;
            
            m_aPreviewFrame = (FrameLayout) FindViewById (Resource.Id.cameraPreview);
            m_aPreviewFrame.AddView (m_aPreviewSurface);

            m_aPreviewHolder = m_aPreviewSurface.Holder;
            // Registering this activity lets SurfaceCreated, SurfaceChanged and SurfaceDestroyed
            // drive preview start and stop.
            m_aPreviewHolder.AddCallback (this);
        }
                
        protected override void OnStart()
        {
            base.OnStart ();

            // Acquire camera.
            try {
                // Any exception leaves m_aCamera null, which the branch below turns into an alert
                // that cancels the activity.
                m_aCamera = Camera.Open ();
            } catch { }
            
            if (m_aCamera != null) {
                // Get camera preview layout.
                Camera.Parameters aParams = m_aCamera.GetParameters ();
                Camera.Size       aSize   = aParams.PreviewSize;
                
                m_nPreviewWidth  = aSize.Width;
                m_nPreviewHeight = aSize.Height;

                // The ratio is always width over height as the camera reports it; for example,
                // 640x480 gives 1.333 with m_fPreviewLandscape true.
                if (m_nPreviewWidth > m_nPreviewHeight) {
                    m_nPreviewAspectRatio = (double) m_nPreviewWidth / (double) m_nPreviewHeight;
                    m_fPreviewLandscape   = true;
                } else {
                    m_nPreviewAspectRatio = (double) m_nPreviewWidth / (double) m_nPreviewHeight;
                    m_fPreviewLandscape   = false;
                }
                
                // Select continuous auto-focus mode if available.
                foreach (String sMode in aParams.SupportedFocusModes) {
                    // Continuous video focus is chosen only when the camera lists it. Otherwise
                    // the default focus mode stays and the user can tap to focus.
                    if (sMode == Camera.Parameters.FocusModeContinuousVideo) {
                        aParams.FocusMode = sMode;
                        m_aCamera.SetParameters (aParams);
                        break;
                    }
                }

                // Initialize video frame buffer.
                int nBitsPerPixel       = ImageFormat.GetBitsPerPixel (aParams.PreviewFormat);
                // Rounds bits up to whole bytes: a 12-bit format gives (12+7)/8 = 2, so a 640x480
                // preview gets a 614400-byte buffer for one frame.
                int nBytesPerPixel      = (nBitsPerPixel + 7) / 8;
                m_vbPreviewBuffer       = new byte[m_nPreviewWidth * m_nPreviewHeight * nBytesPerPixel];

                _UpdatePreviewLayout ();
                // This does nothing if the surface is not ready yet; in that case SurfaceCreated
                // starts the preview later.
                _StartCameraPreview ();
            
            } else {   
                // Can't get camera. Show alert and bail.
                BotDialogs.Alert (this, Resource.String.error_cameraunavailable, Android.Resource.String.Ok,
                                    (object sender, DialogClickEventArgs e) => {
                                        // Dismissing the alert reports cancellation to the caller
                                        // and closes the activity.
                                        SetResult (Result.Canceled);
                                        Finish ();
                                    });
            }
        }

        protected override void OnStop ()
        {
            base.OnStop ();

            if (m_aCamera != null) {
                _StopCameraPreview ();
                // The preview is stopped before release so the frame callback is detached. The
                // field is then nulled so later surface callbacks find no camera and only log.
                m_aCamera.Release ();
                m_aCamera = null;
            }
        }
        #endregion

        //================================================================
        #region Configuration Changes
        //================================================================
        public override void OnConfigurationChanged(Android.Content.Res.Configuration aNewConfig)
        {
            base.OnConfigurationChanged (aNewConfig);
            _UpdatePreviewLayout ();
        }
        #endregion

        //================================================================
        #region Preview Layout
        //================================================================
        private void _UpdatePreviewLayout ()
        {
            DisplayMetrics aMetrics = this.Resources.DisplayMetrics;
            int            nWidth   = aMetrics.WidthPixels;
            int            nHeight  = aMetrics.HeightPixels;

            // Portrait screens take the full width and derive the height; landscape screens take
            // the full height and derive the width. With ratio 1.333, a 720x1280 screen gives
            // 720x960 and a 1280x720 screen gives 960x720.
            if (nWidth <= nHeight) {
                m_aPreviewLayout.Width  = nWidth;
                m_aPreviewLayout.Height = (int) Math.Round ((double) nWidth * m_nPreviewAspectRatio);
            } else {
                m_aPreviewLayout.Height = nHeight;
                m_aPreviewLayout.Width  = (int) Math.Round ((double) nHeight * m_nPreviewAspectRatio);
            }
        }
        #endregion

        //================================================================
        #region Preview Loop
        //================================================================
        private void _StopCameraPreview ()
        {
            // Does nothing when no preview is running, so OnStop, SurfaceChanged and
            // SurfaceDestroyed can each call it freely.
            if (!m_fPreviewActive) { return; }

            if (m_aCamera == null) {
                Log.Error (LOGTAG, "_StopCameraPreview: No Camera!");
                return; 
            }

            try {
                // The flag is cleared before the callback is detached, so frames still arriving
                // are dropped by OnPreviewFrame.
                m_fPreviewActive = false;
                m_aCamera.SetPreviewCallbackWithBuffer (null);
                m_aCamera.StopPreview ();
            } catch {
                Log.Error (LOGTAG, "_StopCameraPreview: Exception!");
            }
        }

        private void _StartCameraPreview ()
        {
            if (m_fPreviewActive) { return; }

            if (m_aCamera == null || m_aPreviewHolder.Surface == null) {
                Log.Error (LOGTAG, "_StartCameraPreview: No Camera or Surface!");
                return;
            }
            
            // Determine screen orientation relative to camera orientation.
            int       nPhoneOrientation  = (m_fPreviewLandscape ? 90 : 0);
            Camera.CameraInfo aCameraInfo = null;
            int        nScreenRotation   = 0;
						
			// From SDK 13 on, the reported mounting orientation of camera 0 is used. Older systems
			// assume 90 degrees for a landscape preview and 0 otherwise.
			if ((int) Android.OS.Build.VERSION.SdkInt >= 13) {
				aCameraInfo = new Camera.CameraInfo ();
				Camera.GetCameraInfo (0, aCameraInfo);
				nPhoneOrientation = aCameraInfo.Orientation;
			}

            switch (this.WindowManager.DefaultDisplay.Rotation) {
                case SurfaceOrientation.Rotation0: nScreenRotation = 0;   break;
                case SurfaceOrientation.Rotation90: nScreenRotation = 90; break;
                case SurfaceOrientation.Rotation180: nScreenRotation = 180; break;
                case SurfaceOrientation.Rotation270: nScreenRotation = 270; break;
            }
            
            // Adding 360 keeps the result non-negative. A camera at 90 gives (90-0+360)%360 = 90
            // with the screen at 0, and (90-270+360)%360 = 180 with the screen at 270.
            int nDifference = (nPhoneOrientation - nScreenRotation + 360) % 360;

            // Start camera preview.
            try {
                m_aCamera.SetDisplayOrientation (nDifference);
                m_aCamera.SetPreviewDisplay (m_aPreviewHolder);
                // With buffered callbacks, frames are only delivered into buffers queued by
                // AddCallbackBuffer. With this one buffer, a single frame is in flight until
                // OnPreviewFrame gives it back.
                m_aCamera.SetPreviewCallbackWithBuffer (this);
                m_aCamera.AddCallbackBuffer (m_vbPreviewBuffer);
                m_aCamera.StartPreview ();
                
                // Set only after StartPreview succeeds; after an exception it stays false, so a
                // later call can try again.
                m_fPreviewActive = true;
                
            } catch {
                Log.Error (LOGTAG, "_StartCameraPreview: Exception!");
            }
        }

        public void OnPreviewFrame (byte[] vbData, Camera aCamera)
        {
            // Sometimes we still get callbacks after stopping.
            if (!m_fPreviewActive) { return; }

            // Get preview dimensions.
            Camera.Parameters aParams = aCamera.GetParameters ();
            // The size is read from the camera for each frame rather than taken from
            // m_nPreviewWidth and m_nPreviewHeight.
            Camera.Size       aSize   = aParams.PreviewSize;
            int               nWidth  = aSize.Width;
            int               nHeight = aSize.Height;
            
            // Try to extract QR code data from frame data.
            string sQRCodeData = QRCode.ExtractData (vbData, nWidth, nHeight);
            if (sQRCodeData != null) {
                _StopCameraPreview ();
                // The decoded text reaches the caller through the Intent(string) constructor of
                // the result Intent.
                SetResult (Result.Ok, new Intent (sQRCodeData));
                Finish ();
                return;
            }
            
            // Return the video buffer to the camera for the next frame.
            m_aCamera.AddCallbackBuffer (m_vbPreviewBuffer);
        }

        // Required by Camera.IAutoFocusCallback for the tap-to-focus request; the focus result is
        // not used.
        public void OnAutoFocus (bool fSuccess, Camera aCamera)
        {
        }

        public void SurfaceCreated (ISurfaceHolder aHolder)
        {
            _StartCameraPreview ();
        }

        // Restarting reapplies the display orientation and preview display after the surface
        // changes, for example on rotation.
        public void SurfaceChanged (ISurfaceHolder aHolder, Android.Graphics.Format nFormat, int nWidth, int nHeight)
        {
            _StopCameraPreview ();
            _StartCameraPreview ();
        }

        public void SurfaceDestroyed (ISurfaceHolder aHolder)
        {
            _StopCameraPreview ();
        }
        

        private void PreviewSurface_Click (object sender, EventArgs e)
        {
            if (m_fPreviewActive && m_aCamera != null) {
                m_aCamera.AutoFocus (this);
            }
        }
        #endregion

        //================================================================
        #region Data
        //================================================================
        private const string LOGTAG = "QRCodeActivity";

        private Camera            m_aCamera;
        
        private FrameLayout       m_aPreviewFrame;
        private SurfaceView       m_aPreviewSurface;
        private ISurfaceHolder    m_aPreviewHolder;
        private FrameLayout.LayoutParams m_aPreviewLayout;

        // Preview frame size as configured when the camera was opened.
        private int               m_nPreviewWidth;
        private int               m_nPreviewHeight;
        private bool              m_fPreviewLandscape;
        // Preview width divided by height, used by _UpdatePreviewLayout to size the surface.
        private double            m_nPreviewAspectRatio;
        
        private byte[]            m_vbPreviewBuffer;
        // True only between a successful StartPreview and _StopCameraPreview. It guards against a
        // double start, a double stop and late frames.
        private bool              m_fPreviewActive;
        #endregion
    }
}
