using Android.Content;
using Android.Graphics;

using Galvira.AppBase;
using Galvira.BotUtil;

namespace Galvira.BankingForms
{
    /// <summary>
    /// An icon source for banking tool icons.  The icons are already colored, and do not need tinting.
    /// </summary>
    public class ToolIconSource : TintedIconSource
    {
        //----- Private fields:

        private static ImageLibraryImpl g_aIconLibrary;

        //---------------------------------------------------------

        public ToolIconSource(Context aContext) : base(aContext, _GetImageLibrary(aContext))
        {
        }

        /// <summary>
        /// Passes an explicit tint; without this the base class applies the theme's secondary text
        /// colour.
        /// </summary>
        public ToolIconSource(Context aContext, Color tTintColor) : base(aContext, _GetImageLibrary(aContext), tTintColor)
        {
        }

        //---------------------------------------------------------

        private static ImageLibraryImpl _GetImageLibrary(Context aContext)
        {
            if (g_aIconLibrary == null)
            {
                // Not synchronised; meant to be called from the UI thread.
                g_aIconLibrary = new ImageLibraryImpl(@"BankingToolImages.bin", aContext);
            }//if

            return g_aIconLibrary;
        }//_GetImageLibrary()
    }//class ToolIconSource
}//ns
