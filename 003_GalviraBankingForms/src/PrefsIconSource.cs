/*
 * Supplies tinted preference icons from an image library that is loaded once into a static field
 * and shared by every instance.
 */
using Android.Content;

using Galvira.BotUtil;

namespace Galvira.BankingForms
{
	//=========================================================================
	// class PrefsIconSource
	//

	public class PrefsIconSource : TintedIconSource
	{
		public PrefsIconSource(Context aContext) : base(aContext, _GetImageLibrary(aContext))
		{
		}

		private static ImageLibraryImpl _GetImageLibrary(Context aContext)
		{
			if (g_aIconLibrary == null)
			{
				g_aIconLibrary = new ImageLibraryImpl(@"BankingPrefsImages.bin", aContext);
			}
			return g_aIconLibrary;
		}

		private static ImageLibraryImpl g_aIconLibrary;
	}
}
