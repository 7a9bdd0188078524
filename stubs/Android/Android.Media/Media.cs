// Stand-in for the Android platform: audio. Sounds are not played; volumes are those of a phone at mid volume.
using Android.Content;

namespace Android.Media
{
	public enum Stream { Notification = 5 }

	public class AudioManager : Java.Lang.Object
	{
		public int GetStreamVolume(Stream nStream) => 7;
		public int GetStreamMaxVolume(Stream nStream) => 15;
	}

	public class MediaPlayer : Java.Lang.Object
	{
		public static MediaPlayer Create(Context aContext, int nResId) => new MediaPlayer();
		public bool IsPlaying { get; private set; }
		public void Start() { }
		public void Reset() => IsPlaying = false;
		public void Release() => IsPlaying = false;
		public void SetVolume(float fLeft, float fRight) { }
	}
}
