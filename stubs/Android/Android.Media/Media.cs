// Stand-in for the Android platform: audio. Sounds are not played; volumes are those of a phone at mid volume.
using System;
using Android.Content;

namespace Android.Media
{
	public enum Stream { VoiceCall = 0, System = 1, Ring = 2, Music = 3, Alarm = 4, Notification = 5 }

	public class AudioManager : Java.Lang.Object
	{
		public int GetStreamVolume(Stream nStream) => 7;
		public int GetStreamMaxVolume(Stream nStream) => 15;
		public RingerMode RingerMode => RingerMode.Normal;
	}

	public enum RingerMode { Silent = 0, Vibrate = 1, Normal = 2 }

	public class MediaPlayer : Java.Lang.Object
	{
		public static MediaPlayer Create(Context aContext, int nResId) => new MediaPlayer();
		public bool IsPlaying { get; private set; }
		public void Start() { }
		public void Stop() => IsPlaying = false;
		public void Pause() => IsPlaying = false;
		public void Reset() => IsPlaying = false;
		public void Release() => IsPlaying = false;
		public void SetVolume(float fLeft, float fRight) { }
		public event EventHandler Completion;
	}
}
