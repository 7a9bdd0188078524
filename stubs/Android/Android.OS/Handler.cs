// Stand-in for the Android platform: Handler, Looper and Message on the device's main-thread queue; the work runs
// when the host pumps the queue (single-threaded and deterministic).
using System;
using Android.StandIn;
using Java.Lang;

namespace Android.OS
{
	public sealed class Looper : Java.Lang.Object
	{
		Looper() { }
		public static Looper MainLooper { get; } = new Looper();
		public static Looper MyLooper() => Device.IsUiThread ? MainLooper : null;
	}

	public class Message : Java.Lang.Object
	{
		public Handler Target { get; set; }
	}

	public class Handler : Java.Lang.Object
	{
		sealed class Token
		{
			public Handler aHandler;
			public object oWork;
		}

		public Handler() { }
		public Handler(Looper aLooper) { }

		bool Queue(object oWork, Action fnWork, long nDelay)
		{
			Device.Post(fnWork, nDelay, new Token { aHandler = this, oWork = oWork });
			return true;
		}

		public bool Post(Action fnAction) => Queue(fnAction, fnAction, 0);
		public bool PostDelayed(Action fnAction, long nDelayMillis) => Queue(fnAction, fnAction, nDelayMillis);
		public bool PostDelayed(IRunnable aRunnable, long nDelayMillis) => Queue(aRunnable, aRunnable.Run, nDelayMillis);

		public void RemoveCallbacks(Action fnAction) => Device.RemoveWork(o => o is Token t && t.aHandler == this && Equals(t.oWork, fnAction));
		public void RemoveCallbacks(IRunnable aRunnable) => Device.RemoveWork(o => o is Token t && t.aHandler == this && t.oWork == aRunnable);

		public bool SendMessage(Message aMessage) => SendMessageDelayed(aMessage, 0);

		public bool SendMessageDelayed(Message aMessage, long nDelayMillis)
		{
			aMessage.Target = this;
			return Queue(aMessage, () => DispatchMessage(aMessage), nDelayMillis);
		}

		public virtual void DispatchMessage(Message aMessage) => HandleMessage(aMessage);

		public virtual void HandleMessage(Message aMessage) { }
	}

	public static class SystemClock
	{
		public static long ElapsedRealtime() => System.Environment.TickCount64;
	}

	public interface IBinder : Android.Runtime.IJavaObject { }

	internal sealed class WindowToken : Java.Lang.Object, IBinder { }

	public class CancellationSignal : Java.Lang.Object
	{
	}
}

namespace Java.Lang
{
}
