// Stand-in for the Android platform: gravity, key and touch events, soft input and window flags.
using System;

namespace Android.Views
{
	[Flags]
	public enum GravityFlags
	{
		NoGravity = 0, Left = 3, Right = 5, Top = 48, Bottom = 80, CenterHorizontal = 1, CenterVertical = 16, Center = 17,
		FillHorizontal = 7, FillVertical = 112, Fill = 119, Start = 8388611, End = 8388613,
		HorizontalGravityMask = 7, VerticalGravityMask = 112, ClipVertical = 128, ClipHorizontal = 8
	}

	public enum Keycode
	{
		Unknown = 0, Back = 4, Num0 = 7, Num1 = 8, Num2 = 9, Num3 = 10, Num4 = 11, Num5 = 12, Num6 = 13, Num7 = 14, Num8 = 15, Num9 = 16,
		Star = 17, Pound = 18, DpadUp = 19, DpadDown = 20, DpadLeft = 21, DpadRight = 22, DpadCenter = 23, A = 29, P = 44,
		Comma = 55, Period = 56, Tab = 61, Space = 62, Enter = 66, Del = 67, Minus = 69, Equals = 70, Plus = 81, Menu = 82,
		Search = 84, NumpadDivide = 154, NumpadMultiply = 155, NumpadSubtract = 156, NumpadAdd = 157, NumpadDot = 158,
		NumpadComma = 159, NumpadEnter = 160, NumpadEquals = 161
	}

	public enum KeyEventActions { Down = 0, Up = 1, Multiple = 2 }
	[Flags] public enum KeyEventFlags { SoftKeyboard = 2, Canceled = 32, LongPress = 128 }
	[Flags] public enum MetaKeyStates { None = 0, ShiftOn = 1, AltOn = 2, CtrlOn = 4096 }

	public class KeyEvent : Java.Lang.Object
	{
		public KeyEvent(KeyEventActions nAction, Keycode nCode) { Action = nAction; KeyCode = nCode; }
		public KeyEventActions Action { get; }
		public Keycode KeyCode { get; }
		public KeyEventFlags Flags { get; set; }
		public MetaKeyStates MetaState { get; set; }
		public int RepeatCount { get; set; }
		public bool IsCanceled => Flags.HasFlag(KeyEventFlags.Canceled);
		public bool IsShiftPressed => MetaState.HasFlag(MetaKeyStates.ShiftOn);
		public long EventTime { get; } = Environment.TickCount64;
		public int UnicodeChar => 0;
	}

	public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4, PointerDown = 5, PointerUp = 6, Mask = 255 }

	public class MotionEvent : Java.Lang.Object
	{
		float m_fX, m_fY;
		MotionEvent() { }
		public static MotionEvent Obtain(long nDownTime, long nEventTime, MotionEventActions nAction, float x, float y, int nMetaState)
			=> new MotionEvent { Action = nAction, m_fX = x, m_fY = y, RawX = x, RawY = y, DownTime = nDownTime, EventTime = nEventTime };
		public MotionEventActions Action { get; private set; }
		public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;
		public float RawX { get; private set; }
		public float RawY { get; private set; }
		public long DownTime { get; private set; }
		public long EventTime { get; private set; }
		public int PointerCount => 1;
		public float GetX() => m_fX;
		public float GetY() => m_fY;
		public float GetX(int nPointer) => m_fX;
		public float GetY(int nPointer) => m_fY;
		public float X => m_fX;
		public float Y => m_fY;
		public void SetLocation(float x, float y) { m_fX = x; m_fY = y; }
		public void Recycle() { }
	}

	[Flags]
	public enum SoftInput
	{
		StateUnspecified = 0, StateUnchanged = 1, StateHidden = 2, StateAlwaysHidden = 3, StateVisible = 4, StateAlwaysVisible = 5,
		AdjustUnspecified = 0, AdjustResize = 16, AdjustPan = 32, AdjustNothing = 48
	}

	[Flags]
	public enum WindowManagerFlags
	{
		DimBehind = 2, NotFocusable = 8, NotTouchable = 16, NotTouchModal = 32, KeepScreenOn = 128, LayoutInScreen = 256,
		LayoutNoLimits = 512, Fullscreen = 1024, ForceNotFullscreen = 2048, Secure = 8192, ShowWhenLocked = 524288,
		TranslucentStatus = 67108864, TranslucentNavigation = 134217728, DrawsSystemBarBackgrounds = int.MinValue
	}

	public enum WindowFeatures { NoTitle = 1, Progress = 2, ActionBar = 8, ActionBarOverlay = 9, ActionModeOverlay = 10 }

	public enum SurfaceOrientation { Rotation0 = 0, Rotation90 = 1, Rotation180 = 2, Rotation270 = 3 }

	public enum ShowAsAction { Never = 0, IfRoom = 1, Always = 2, WithText = 4, CollapseActionView = 8 }

	public enum WindowManagerTypes { Application = 2, ApplicationPanel = 1000, Toast = 2005, ApplicationOverlay = 2038 }

	public class WindowManagerLayoutParams : ViewGroup.LayoutParams
	{
		public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
		public WindowManagerLayoutParams(WindowManagerTypes nType) : base(MatchParent, MatchParent) { Type = nType; }
		public WindowManagerLayoutParams(int w, int h, WindowManagerTypes nType, WindowManagerFlags nFlags, Android.Graphics.Format nFormat) : base(w, h) { Type = nType; Flags = nFlags; Format = nFormat; }
		public int X { get; set; }
		public int Y { get; set; }
		public WindowManagerFlags Flags { get; set; }
		public Android.Graphics.Format Format { get; set; }
		public GravityFlags Gravity { get; set; }
		public WindowManagerTypes Type { get; set; }
		public SoftInput SoftInputMode { get; set; }
		public int WindowAnimations { get; set; }
		public float ScreenBrightness { get; set; } = -1f;
		public float DimAmount { get; set; }
		public float Alpha { get; set; } = 1f;
		public string Title { get; set; }
	}

	public class Display : Java.Lang.Object
	{
		public SurfaceOrientation Rotation => SurfaceOrientation.Rotation0;
		public int Width => 720;
		public int Height => 1280;
		public void GetSize(Android.Graphics.Point aSize) { aSize.X = 720; aSize.Y = 1280; }
		public void GetMetrics(Android.Util.DisplayMetrics aMetrics) { aMetrics.WidthPixels = 720; aMetrics.HeightPixels = 1280; }
		public void GetRealMetrics(Android.Util.DisplayMetrics aMetrics) => GetMetrics(aMetrics);
	}

	public interface IWindowManager : IViewManager
	{
		Display DefaultDisplay { get; }
	}

	/// <summary>The device's window manager: views added to it are overlay windows the host can see.</summary>
	public sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
	{
		internal static readonly System.Collections.Generic.List<View> s_vOverlays = new System.Collections.Generic.List<View>();
		public Display DefaultDisplay { get; } = new Display();
		public void AddView(View aView, ViewGroup.LayoutParams aParams)
		{
			aView.LayoutParameters = aParams;
			s_vOverlays.Add(aView);
			aView.DispatchAttachedToWindow();
		}
		public void RemoveView(View aView)
		{
			if (s_vOverlays.Remove(aView))
				aView.DispatchDetachedFromWindow();
		}
		public void UpdateViewLayout(View aView, ViewGroup.LayoutParams aParams) => aView.LayoutParameters = aParams;
	}
}

namespace Android.Views.InputMethods
{
	[Flags] public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }
	[Flags] public enum ShowFlags { Implicit = 1, Forced = 2 }
	[Flags] public enum ShowSoftInputFlags { None = 0, Implicit = 1, Forced = 2 }

	public enum ImeAction { Unspecified = 0, ImeNull = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6, Previous = 7 }

	[Flags]
	public enum ImeFlags { NoExtractUi = 268435456, NoFullscreen = 33554432, NoEnterAction = 1073741824 }

	/// <summary>The soft keyboard: shown or hidden, nothing else.</summary>
	public class InputMethodManager : Java.Lang.Object
	{
		public bool IsShowing { get; private set; }
		public bool HideSoftInputFromWindow(Android.OS.IBinder aToken, HideSoftInputFlags nFlags) { IsShowing = false; return true; }
		public bool ShowSoftInput(View aView, ShowFlags nFlags) { IsShowing = true; return true; }
		public bool ShowSoftInput(View aView, ShowSoftInputFlags nFlags) { IsShowing = true; return true; }
		public void ToggleSoftInput(ShowFlags nShow, HideSoftInputFlags nHide) => IsShowing = !IsShowing;
		public bool IsActive => true;
	}
}
