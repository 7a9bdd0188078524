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
		public static void Prepare() { }
		public static void Loop() { }
		public Java.Lang.Thread Thread => null;
		public bool IsCurrentThread => this == MainLooper && Device.IsUiThread;
	}

	public class Message : Java.Lang.Object
	{
		public int What;
		public int Arg1;
		public int Arg2;
		public Java.Lang.Object Obj;
		public Handler Target { get; set; }
		public static Message Obtain() => new Message();
		public static Message Obtain(Handler aHandler, int nWhat) => new Message { Target = aHandler, What = nWhat };
		public void SendToTarget() => Target?.SendMessage(this);
	}

	public class Handler : Java.Lang.Object
	{
		sealed class Token
		{
			public Handler aHandler;
			public object oWork;
		}

		readonly Action<Message> m_fnHandle;

		public Handler() { }
		public Handler(Looper aLooper) { }
		public Handler(Action<Message> fnHandle) { m_fnHandle = fnHandle; }
		public Handler(Looper aLooper, Action<Message> fnHandle) { m_fnHandle = fnHandle; }
		public Handler(IntPtr pHandle, Android.Runtime.JniHandleOwnership nTransfer) { }

		public Looper Looper => Looper.MainLooper;

		bool Queue(object oWork, Action fnWork, long nDelay)
		{
			Device.Post(fnWork, nDelay, new Token { aHandler = this, oWork = oWork });
			return true;
		}

		public bool Post(Action fnAction) => Queue(fnAction, fnAction, 0);
		public bool Post(IRunnable aRunnable) => Queue(aRunnable, aRunnable.Run, 0);
		public bool PostDelayed(Action fnAction, long nDelayMillis) => Queue(fnAction, fnAction, nDelayMillis);
		public bool PostDelayed(IRunnable aRunnable, long nDelayMillis) => Queue(aRunnable, aRunnable.Run, nDelayMillis);
		public bool PostAtFrontOfQueue(Action fnAction) => Queue(fnAction, fnAction, 0);

		public void RemoveCallbacks(Action fnAction) => Device.RemoveWork(o => o is Token t && t.aHandler == this && Equals(t.oWork, fnAction));
		public void RemoveCallbacks(IRunnable aRunnable) => Device.RemoveWork(o => o is Token t && t.aHandler == this && t.oWork == aRunnable);
		public void RemoveCallbacksAndMessages(Java.Lang.Object oToken) => Device.RemoveWork(o => o is Token t && t.aHandler == this);
		public void RemoveMessages(int nWhat) => Device.RemoveWork(o => o is Token t && t.aHandler == this && t.oWork is Message m && m.What == nWhat);

		public bool SendMessage(Message aMessage) => SendMessageDelayed(aMessage, 0);
		public bool SendEmptyMessage(int nWhat) => SendMessage(new Message { What = nWhat });
		public bool SendEmptyMessageDelayed(int nWhat, long nDelayMillis) => SendMessageDelayed(new Message { What = nWhat }, nDelayMillis);

		public bool SendMessageDelayed(Message aMessage, long nDelayMillis)
		{
			aMessage.Target = this;
			return Queue(aMessage, () => DispatchMessage(aMessage), nDelayMillis);
		}

		public virtual void DispatchMessage(Message aMessage) => HandleMessage(aMessage);

		public virtual void HandleMessage(Message aMessage) => m_fnHandle?.Invoke(aMessage);

		public Message ObtainMessage(int nWhat) => new Message { Target = this, What = nWhat };
		public Message ObtainMessage(int nWhat, Java.Lang.Object o) => new Message { Target = this, What = nWhat, Obj = o };
	}

	public static class SystemClock
	{
		public static long ElapsedRealtime() => System.Environment.TickCount64;
		public static long UptimeMillis() => System.Environment.TickCount64;
		public static void Sleep(long nMillis) => System.Threading.Thread.Sleep((int)nMillis);
	}

	public interface IBinder : Android.Runtime.IJavaObject { }

	internal sealed class WindowToken : Java.Lang.Object, IBinder { }

	public class CancellationSignal : Java.Lang.Object
	{
		public bool IsCanceled { get; private set; }
		public void Cancel() => IsCanceled = true;
	}

	public class OperationCanceledException : Java.Lang.RuntimeException { }
}

namespace Java.Lang
{
	public class Thread : Java.Lang.Object
	{
		public static void Sleep(long nMillis) => System.Threading.Thread.Sleep((int)nMillis);
	}
}
