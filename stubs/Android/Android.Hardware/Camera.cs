// Stand-in for the Android platform: the camera. It sees the picture the host hands in (Camera.HandIn, the host's
// "camera PATH"): a preview frame (NV21: the picture's luminance at the preview size) goes to the preview
// callback once per picture, and TakePicture returns the picture file's bytes as the JPEG. A picture answers the
// capture that sees it: once that camera is released, the next one waits for a new picture.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Graphics;
using Android.StandIn;
using Android.Content;
using Android.Views;

namespace Android.Hardware
{
	public class Camera : Java.Lang.Object
	{
		static readonly List<Camera> s_vOpen = new List<Camera>();
		Parameters m_aParameters = new Parameters();
		IPreviewCallback m_aPreviewCallback;
		readonly Queue<byte[]> m_vBuffers = new Queue<byte[]>();
		bool m_fPreviewing;
		string m_sSeenPicture;
		IPictureCallback m_aWaitingJpeg;

		Camera() { }

		public static Camera Open() => Open(0);

		public static Camera Open(int nCameraId)
		{
			var aCamera = new Camera();
			s_vOpen.Add(aCamera);
			return aCamera;
		}

		public static void GetCameraInfo(int nCameraId, CameraInfo aInfo)
		{
			aInfo.Facing = CameraFacing.Back;
			aInfo.Orientation = 90;
		}

		/// <summary>The host hands the camera a picture: open cameras see it.</summary>
		public static void HandIn(string sPicturePath)
		{
			Device.CameraPicture = sPicturePath;
			foreach (var aCamera in s_vOpen.ToArray())
				Device.Post(aCamera.Deliver);
		}

		void Deliver()
		{
			string sPicture = Device.CameraPicture;
			if (sPicture == null || !s_vOpen.Contains(this))
				return;
			if (m_aWaitingJpeg != null)
			{
				var aCallback = m_aWaitingJpeg;
				m_aWaitingJpeg = null;
				m_fPreviewing = false;
				m_sSeenPicture = sPicture;
				aCallback.OnPictureTaken(File.ReadAllBytes(sPicture), this);
				return;
			}
			if (!m_fPreviewing || m_aPreviewCallback == null || m_sSeenPicture == sPicture)
				return;
			var aSize = m_aParameters.PreviewSize;
			int nLength = aSize.Width * aSize.Height * 3 / 2;
			byte[] vbFrame = null;
			if (m_vBuffers.Count > 0)
			{
				if (m_vBuffers.Peek().Length < nLength) { m_vBuffers.Dequeue(); return; }
				vbFrame = m_vBuffers.Dequeue();
			}
			else if (!m_fWithBuffer)
				vbFrame = new byte[nLength];
			if (vbFrame == null)
				return;
			m_sSeenPicture = sPicture;
			var aBitmap = BitmapFactory.DecodeFile(sPicture);
			if (aBitmap == null)
				return;
			var vbY = Bitmap.CreateScaledBitmap(aBitmap, aSize.Width, aSize.Height, true).Luminance();
			Array.Copy(vbY, vbFrame, vbY.Length);
			for (int i = vbY.Length; i < nLength; i++)
				vbFrame[i] = 128;
			m_aPreviewCallback.OnPreviewFrame(vbFrame, this);
		}

		bool m_fWithBuffer;

		public Parameters GetParameters() => m_aParameters;
		public void SetParameters(Parameters aParameters) => m_aParameters = aParameters;
		public void SetDisplayOrientation(int nDegrees) { }
		public void SetPreviewDisplay(ISurfaceHolder aHolder) { }
		public void SetPreviewCallbackWithBuffer(IPreviewCallback aCallback) { m_aPreviewCallback = aCallback; m_fWithBuffer = true; }

		public void AddCallbackBuffer(byte[] vbBuffer)
		{
			m_vBuffers.Enqueue(vbBuffer);
			if (m_fPreviewing && Device.CameraPicture != null && m_sSeenPicture != Device.CameraPicture)
				Device.Post(Deliver);
		}

		public void StartPreview()
		{
			m_fPreviewing = true;
			Device.Post(Deliver);
		}

		public void StopPreview() => m_fPreviewing = false;

		public void AutoFocus(IAutoFocusCallback aCallback) => Device.Post(() => aCallback.OnAutoFocus(true, this));

		public void TakePicture(IShutterCallback aShutter, IPictureCallback aRaw, IPictureCallback aJpeg)
		{
			aShutter?.OnShutter();
			m_aWaitingJpeg = aJpeg;
			Device.Post(Deliver);
		}

		public void Release()
		{
			m_fPreviewing = false;
			s_vOpen.Remove(this);
			// the picture answered this capture: a later one waits for the next picture
			if (m_sSeenPicture != null && m_sSeenPicture == Device.CameraPicture)
				Device.CameraPicture = null;
		}

		public enum CameraFacing { Back = 0 }

		public class CameraInfo : Java.Lang.Object
		{
			public CameraFacing Facing { get; set; }
			public int Orientation { get; set; }
		}

		public class Size : Java.Lang.Object
		{
			internal Size(int nWidth, int nHeight) { Width = nWidth; Height = nHeight; }
			public int Width { get; set; }
			public int Height { get; set; }
			public override bool Equals(object o) => o is Size s && s.Width == Width && s.Height == Height;
			public override int GetHashCode() => Width * 31 + Height;
		}

		public class Parameters : Java.Lang.Object
		{
			public const string FocusModeAuto = "auto";
			public const string FocusModeMacro = "macro";
			public const string FocusModeContinuousVideo = "continuous-video";
			public const string FocusModeContinuousPicture = "continuous-picture";
			public const string FlashModeOff = "off";
			public const string FlashModeAuto = "auto";
			public const string FlashModeOn = "on";
			public const string FlashModeTorch = "torch";

			static readonly Size[] s_vSizes = { new Size(1920, 1080), new Size(1280, 720), new Size(640, 480) };

			public string FocusMode { get; set; } = FocusModeAuto;
			public string FlashMode { get; set; } = FlashModeOff;
			public ImageFormatType PreviewFormat { get; set; } = ImageFormatType.Nv21;
			public ImageFormatType PictureFormat { get; set; } = ImageFormatType.Jpeg;
			public int JpegQuality { get; set; } = 90;
			public Size PreviewSize { get; private set; } = new Size(1280, 720);
			public Size PictureSize { get; private set; } = new Size(1920, 1080);
			public IList<string> SupportedFocusModes => new List<string> { FocusModeAuto, FocusModeContinuousPicture, FocusModeContinuousVideo, FocusModeMacro };
			public IList<string> SupportedFlashModes => new List<string> { FlashModeOff, FlashModeAuto, FlashModeOn, FlashModeTorch };
			public IList<Size> SupportedPreviewSizes => s_vSizes.ToList();
			public IList<Size> SupportedPictureSizes => s_vSizes.ToList();
			public void SetPreviewSize(int nWidth, int nHeight) => PreviewSize = new Size(nWidth, nHeight);
			public void SetPictureSize(int nWidth, int nHeight) => PictureSize = new Size(nWidth, nHeight);
		}

		public interface IPreviewCallback : Android.Runtime.IJavaObject { void OnPreviewFrame(byte[] vbData, Camera aCamera); }
		public interface IAutoFocusCallback : Android.Runtime.IJavaObject { void OnAutoFocus(bool fSuccess, Camera aCamera); }
		public interface IPictureCallback : Android.Runtime.IJavaObject { void OnPictureTaken(byte[] vbData, Camera aCamera); }
		public interface IShutterCallback : Android.Runtime.IJavaObject { void OnShutter(); }
	}
}

namespace Android.Views
{
	public enum SurfaceType { PushBuffers = 3 }

	public class Surface : Java.Lang.Object
	{
	}

	public interface ISurfaceHolder : Android.Runtime.IJavaObject
	{
		Surface Surface { get; }
		void AddCallback(ISurfaceHolderCallback aCallback);
		void SetType(SurfaceType nType);
	}

	public interface ISurfaceHolderCallback : Android.Runtime.IJavaObject
	{
		void SurfaceChanged(ISurfaceHolder aHolder, [Android.Runtime.GeneratedEnum] Android.Graphics.Format nFormat, int nWidth, int nHeight);
		void SurfaceCreated(ISurfaceHolder aHolder);
		void SurfaceDestroyed(ISurfaceHolder aHolder);
	}

	/// <summary>A surface exists while the view is in a window; its callbacks say so.</summary>
	public class SurfaceView : View
	{
		readonly SurfaceHolder m_aHolder;
		public SurfaceView(Context aContext) : base(aContext) { m_aHolder = new SurfaceHolder(); }
		public SurfaceView(Context aContext, Android.Util.IAttributeSet aAttrs) : base(aContext, aAttrs) { m_aHolder = new SurfaceHolder(); }

		public ISurfaceHolder Holder => m_aHolder;

		protected override void OnAttachedToWindow()
		{
			base.OnAttachedToWindow();
			m_aHolder.Surface = new Surface();
			foreach (var c in m_aHolder.vCallbacks.ToArray())
			{
				c.SurfaceCreated(m_aHolder);
				c.SurfaceChanged(m_aHolder, Android.Graphics.Format.Opaque, 720, 1280);
			}
		}

		protected override void OnDetachedFromWindow()
		{
			foreach (var c in m_aHolder.vCallbacks.ToArray())
				c.SurfaceDestroyed(m_aHolder);
			m_aHolder.Surface = null;
			base.OnDetachedFromWindow();
		}

		sealed class SurfaceHolder : Java.Lang.Object, ISurfaceHolder
		{
			internal readonly List<ISurfaceHolderCallback> vCallbacks = new List<ISurfaceHolderCallback>();
			public Surface Surface { get; internal set; }
			public void AddCallback(ISurfaceHolderCallback aCallback) => vCallbacks.Add(aCallback);
			public void SetType(SurfaceType nType) { }
		}
	}
}
