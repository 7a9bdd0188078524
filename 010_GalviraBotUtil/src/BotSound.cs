/*
 * Plays one sound resource at a time through a single shared MediaPlayer, with the level scaled to
 * the device's notification volume.
 */
using Android.Content;
using Android.Media;

namespace Galvira.BotUtil
{
    public static class BotSound
    {
        public static void PlaySound(Context aResourceContext, int nResourceID)
        {
            // Any previous player is reset and released first, so a new sound stops the old one.
            if (g_aMediaPlayer != null)
            {
                g_aMediaPlayer.Reset();
                g_aMediaPlayer.Release();
                g_aMediaPlayer = null;
            }

            g_aMediaPlayer = MediaPlayer.Create(aResourceContext, nResourceID);
            if (g_aMediaPlayer != null)
            {
                AudioManager aAudioManager = (AudioManager)aResourceContext.GetSystemService(Context.AudioService);

                int nVolume = aAudioManager.GetStreamVolume(Stream.Notification);
                // Nothing plays when the notification volume is 0.
                if (nVolume > 0)
                {
                    int nMaxVolume = aAudioManager.GetStreamMaxVolume(Stream.Notification);
                    // The mapping is logarithmic: with max 7 and volume 3, log(4)/log(7) is about
                    // 0.71, so the player volume is about 0.29; volume 6 gives log(1) = 0 and a
                    // full volume of 1.
                    float fVolume = (float)(System.Math.Log(nMaxVolume - nVolume) / System.Math.Log(nMaxVolume));
                    g_aMediaPlayer.SetVolume(1 - fVolume, 1 - fVolume);
                    g_aMediaPlayer.Start();
                }
            }
        }

        private static MediaPlayer g_aMediaPlayer;
    }
}
