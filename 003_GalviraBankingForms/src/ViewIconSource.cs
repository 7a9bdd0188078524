/*
 * Supplies tinted view icons from one image library file, which is loaded on first construction
 * and shared by every instance. GetViewIcon turns a ViewID into an icon name, and GetIcon falls
 * back to the default view icon when a name is not found.
 */
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Content;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
	/*************************************************************************************************/
	public class ViewIconSource : TintedIconSource
	{
		/// <summary>
		/// Static cache: the library and the context it was built with come from the first
		/// constructor call, and later contexts are ignored.
		/// </summary>
		private static ImageLibraryImpl g_aViewIconLibrary;

		private const string ICONNAME_DEFAULT = "ViewDefault";

		/*---------------------------------------------------------------------------------------------*/
		public ViewIconSource(Context aContext) :
			base(aContext, _GetImageLibrary(aContext))
		{
		}

		/*---------------------------------------------------------------------------------------------*/
		public ViewIconSource(Context aContext, Color tTintColor) :
			base(aContext, _GetImageLibrary(aContext), tTintColor)
		{
		}

		/*---------------------------------------------------------------------------------------------*/
		public Drawable GetViewIcon(ViewID nViewID)
		{
			Drawable aIcon = null;

			string sName = ViewName.GetViewName(nViewID);
			// A view without a name goes straight to the default icon.
			if (string.IsNullOrEmpty(sName))
			{
				aIcon = GetIcon(ICONNAME_DEFAULT);
			}
			else
			{
				aIcon = GetIcon(sName);
			}

			return aIcon;
		}

		/*---------------------------------------------------------------------------------------------*/
		public override Drawable GetIcon(string sIconName)
		{
			Drawable aIcon = base.GetIcon(sIconName);
			// The name check avoids looking up the default twice; null is returned only when the
			// default icon is missing as well.
			if (aIcon == null && sIconName != ICONNAME_DEFAULT)
			{
				aIcon = base.GetIcon(ICONNAME_DEFAULT);
			}

			return aIcon;
		}

		/*---------------------------------------------------------------------------------------------*/
		private static ImageLibraryImpl _GetImageLibrary(Context aContext)
		{
			if (g_aViewIconLibrary == null)
			{
				g_aViewIconLibrary = new ImageLibraryImpl("BankingViewImages.bin", aContext);
			}

			return g_aViewIconLibrary;
		}
	}
}
