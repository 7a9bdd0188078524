using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Galvira.BotUtil;

namespace Galvira.BankingForms {
	//
	// Summary:
	// Utility Class for loading Account Logo Drawables
	// 
	public class AcctLogoSource {
		//
		// Summary:
		// Load Account Logo Drawable by iconName ("IconName#Suffix")
		// 
		public static Drawable LoadIconDrawable(Context aContext, string sAcctIconName) {
			if (sAcctIconName == null) {
				return null;
			}

			// The image library is created once on the first call and shared by all later calls.
			var aImageLibrary = _GetImageLibrary(aContext);
			var aDrawable = aImageLibrary.LoadDrawable(sAcctIconName);
			// An unknown icon name falls back to the default logo, so callers get null only when
			// the default is missing too.
			if (aDrawable == null) {
				// Fall back to default icon
				aDrawable = aImageLibrary.LoadDrawable(ICONNAME_DEFAULT);
			}
			return aDrawable;
		}
		//
		// Summary:
		// Load cropped Account Logo Drawable by iconName ("IconName#Suffix")
		// 
		public static Drawable LoadCroppedIconDrawable(Context aContext, string sAcctIconName) {
			if (sAcctIconName == null) {
				return null;
			}

			// The bitmap must not be null here; GetIconBitmap falls back to the default image, and
			// a missing default would throw on Height.
			var aBitmap = GetIconBitmap(aContext, sAcctIconName);
			// Crop the bitmap from the top, can't use Bitmap.NewBitmap because
			// it does not respect Density.  Perhaps this code should become
			// part of ImageLibraryImpl?
			// Also note the the icon has different proportions from the standard
			// crop but we could only manage to calculate the ok number by trying it
			// out.
			int nCropHeight = aBitmap.Height * 34 / 48; // LARGE ICONS ONLY (BANKICONS)
			var aCroppedBitmap = Bitmap.CreateBitmap(aBitmap, 0, 0, aBitmap.Width, nCropHeight); // LARGE ICONS ONLY (BANKICONS)
			return new BitmapDrawable(aContext.Resources, aCroppedBitmap);
		}
		//
		// Summary:
		// Load Account Logo Bitmap by iconName ("IconName#Suffix")
		// 
		public static Bitmap GetIconBitmap(Context aContext, string sAcctIconName) {
			// Unlike the drawable loaders, a null name is passed straight to the image library.
			var aImageLibrary = _GetImageLibrary(aContext);
			var aBitmap = aImageLibrary.GetImage(sAcctIconName);
			if (aBitmap == null) {
				// Fall back to default icon
				aBitmap = aImageLibrary.GetImage(ICONNAME_DEFAULT);
			}
			return aBitmap;
		}
		
		static ImageLibraryImpl _GetImageLibrary(Context aContext) {
			// Lazy single shared instance; the first caller's context is held for the life of the
			// process and later contexts are ignored.
			if (g_aImageLibrary == null) {
				// LARGE ICONS ONLY (BANKINGIASSETS)
				g_aImageLibrary = new ImageLibraryImpl("BankingCardImages.bin", aContext);
			}
			return g_aImageLibrary;
		}

		// LARGE ICONS ONLY (BANKINGIASSETS)
		//
		// Summary:
		// Library of Account Logo images in a resource .bin file
		// 
		static ImageLibraryImpl g_aImageLibrary;
		const string ICONNAME_DEFAULT = "BankAcct";
	}
}
