/*
 * Loads notification drawables by name from one image library shared by every instance, created
 * from the context passed to the first constructor. Each instance keeps its own cache of non-null
 * results, so a repeated name skips the library.
 */
using System.Collections.Generic;

using Android.Content;
using Android.Graphics.Drawables;

using Galvira.BankingForms;

namespace Galvira.BotBanking.ListAdapters
{
	// =======================================================================
	// NotificationIconSource
	// =======================================================================

	public class NotificationIconSource
	{
		// Instance Constructor
		public NotificationIconSource(Context aContext)
		{
			// Later instances ignore their context and reuse the static library built from the
			// first one.
			if (g_aIconLibrary == null)
			{
				g_aIconLibrary = new ImageLibraryImpl("BankingNotificationImages.bin", aContext);
			}

			m_vIconCache = new Dictionary<string, Drawable>();
		}




		// Operations

		public virtual Drawable GetIcon(string sIconName)
		{
			Drawable aDrawable = null;

			if (sIconName != null)
			{
				if (!m_vIconCache.TryGetValue(sIconName, out aDrawable))
				{
					aDrawable = g_aIconLibrary.LoadDrawable(sIconName);

					if (aDrawable != null)
					{
						// Null results are not stored, so a name the library cannot load is looked
						// up again on every call.
						m_vIconCache[sIconName] = aDrawable;
					}
				}
			}

			return aDrawable;
		}




		// Private Static

		private static ImageLibraryImpl g_aIconLibrary;

		
		// Private Fields

		private Dictionary<string, Drawable> m_vIconCache;
	}
}
