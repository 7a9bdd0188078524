// Stand-in for the Android platform: gravity, key and touch events, soft input and window flags.
using System;

namespace Android.Views
{
	[Flags]
	public enum GravityFlags
	{
		NoGravity = 0, Left = 3, Right = 5, Top = 48, Bottom = 80, CenterHorizontal = 1, CenterVertical = 16, Center = 17,
		Start = 8388611, End = 8388613,
		VerticalGravityMask = 112
	}

	public enum Keycode
	{
		Back = 4,
		P = 44,
		Comma = 55, Period = 56, Enter = 66, Del = 67, Minus = 69, Equals = 70, Plus = 81, Menu = 82,
		NumpadSubtract = 156, NumpadAdd = 157, NumpadDot = 158,
		NumpadComma = 159, NumpadEnter = 160, NumpadEquals = 161
	}

	public enum KeyEventActions { Down = 0, Up = 1 }
	[Flags] public enum KeyEventFlags { Canceled = 32 }

	public class KeyEvent : Java.Lang.Object
	{
		public KeyEvent(KeyEventActions nAction, Keycode nCode) { Action = nAction; KeyCode = nCode; }
		public KeyEventActions Action { get; }
		public Keycode KeyCode { get; }
		public KeyEventFlags Flags { get; set; }
		public bool IsCanceled => Flags.HasFlag(KeyEventFlags.Canceled);
	}

	public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }

	public class MotionEvent : Java.Lang.Object
	{
		float m_fX, m_fY;
		MotionEvent() { }
		public MotionEventActions Action { get; private set; }
		public float RawX { get; private set; }
		public float RawY { get; private set; }
		public float GetX() => m_fX;
		public float GetY() => m_fY;
	}

	[Flags]
	public enum SoftInput
	{
		StateHidden = 2, StateAlwaysHidden = 3, StateVisible = 4, StateAlwaysVisible = 5,
		AdjustResize = 16, AdjustPan = 32
	}

	[Flags]
	public enum WindowManagerFlags
	{
		NotFocusable = 8, NotTouchable = 16, KeepScreenOn = 128, LayoutInScreen = 256,
		LayoutNoLimits = 512, Secure = 8192
	}

	public enum SurfaceOrientation { Rotation0 = 0, Rotation90 = 1, Rotation180 = 2, Rotation270 = 3 }

	public enum ShowAsAction { Never = 0, IfRoom = 1, Always = 2, CollapseActionView = 8 }

	public class WindowManagerLayoutParams : ViewGroup.LayoutParams
	{
		public WindowManagerLayoutParams() : base(MatchParent, MatchParent) { }
		public int X { get; set; }
		public int Y { get; set; }
		public WindowManagerFlags Flags { get; set; }
		public Android.Graphics.Format Format { get; set; }
		public GravityFlags Gravity { get; set; }
		public SoftInput SoftInputMode { get; set; }
		public int WindowAnimations { get; set; }
		public float ScreenBrightness { get; set; } = -1f;
	}

	public class Display : Java.Lang.Object
	{
		public SurfaceOrientation Rotation => SurfaceOrientation.Rotation0;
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
	[Flags] public enum HideSoftInputFlags {  }
	[Flags] public enum ShowFlags {  }

	public enum ImeAction { Unspecified = 0, Next = 5, Done = 6 }

	/// <summary>The soft keyboard: shown or hidden, nothing else.</summary>
	public class InputMethodManager : Java.Lang.Object
	{
		public bool IsShowing { get; private set; }
		public bool HideSoftInputFromWindow(Android.OS.IBinder aToken, HideSoftInputFlags nFlags) { IsShowing = false; return true; }
		public bool ShowSoftInput(View aView, ShowFlags nFlags) { IsShowing = true; return true; }
	}
}
