using System.Collections.Generic;
using Android.Content;
using Android.Graphics.Drawables;
using Java.Nio;
using Java.Nio.Channels;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Given the name of a notification icon, returns the corresponding Drawable of the
	/// appropriate size for the device. The icons are loaded from the notification image
	/// library, and loaded icon drawables are cached.
	/// </summary>

	public class NotificationIconSource
	{
		//
		// Construct, Dispose
		//

        public NotificationIconSource(Context aContext)
        {
            // The image library is created only once and shared; the first caller's context is the
            // one it keeps. The null check is not locked, so instances created concurrently on
            // different threads could each create one.
            if (g_aIconLibrary == null)
            {
                g_aIconLibrary = new ImageLibraryImpl("BankingNotificationImages.bin", aContext);
            }
            // Each instance has its own cache, so a Drawable loaded here is not shared with other
            // instances.
            m_vIconCache = new System.Collections.Generic.Dictionary<string,Drawable>();
        }

		//
		// Methods
		//

		/// <summary>
		/// Given the name of a notification icon, returns the corresponding Drawable
		/// of the appropriate size for the device, creating one if not already cached.
		/// </summary>

		public virtual Drawable GetIcon(string sIconName)
		{
            Drawable aIcon = null;
            // A null name returns null without reaching the dictionary, which would throw on a
            // null key.
            if (sIconName != null && !m_vIconCache.TryGetValue(sIconName, out aIcon))
            {
                aIcon = g_aIconLibrary.LoadDrawable(sIconName);
                // Failed loads are not cached, so a missing icon is requested from the library
                // again on every call.
                if (aIcon != null)
                {
                    m_vIconCache[sIconName] = aIcon;
                }
            }
			return aIcon;
		}

		/// <summary>
		/// Our static library of notification icons, shared by all instances.
		/// </summary>
		
		static ImageLibraryImpl g_aIconLibrary;

		Dictionary<string, Drawable> m_vIconCache;
	}
}
