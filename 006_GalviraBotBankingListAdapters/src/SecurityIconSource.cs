using Android.Content;
using Android.Content.Res;
using Android.Graphics.Drawables;

using Galvira.BankingForms;
using Galvira.FinModel;

namespace Galvira.BotBanking.ListAdapters
{
    //=======================================================================
    /// <summary>
    /// Icon source for bank security resources.
    /// </summary>
    public class SecurityIconSource : TintedIconSource
    {
        /// <summary>
        /// The image library is created once and shared by every instance; the context passed on
        /// the first call is the one it keeps.
        /// </summary>
        public SecurityIconSource(Context aContext) : base(aContext, _GetImageLibrary(aContext))
        {
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Returns the Drawable for the given icon, or null if there is no such icon.
        /// </summary>

        public override Drawable GetIcon(string sIconName)
        {
            Drawable aIcon = base.GetIcon(sIconName);

            // Falls back to the default security icon, and the name check stops a second lookup
            // when the default itself is missing, so null is still possible.
            if (aIcon == null && sIconName != "SecurityDefault")
            {
                aIcon = base.GetIcon("SecurityDefault");
            }
                        
            return aIcon;
        }

        //-------------------------------------------------------------------
        /// <summary>
        /// Returns the drawable for the image representing the contact
        /// icon for the given bank security object.
        /// </summary>

        public Drawable GetIcon(OnlineContactIcon nIcon)
        {
            return GetIcon(OnlineContactIconName.GetIconName(nIcon));
        }

        //-------------------------------------------------------------------
        private static ImageLibraryImpl _GetImageLibrary(Context aContext)
        {
            // Not synchronized, so two threads calling here together could each create a library.
            if (g_aIconLibrary == null)
            {
                g_aIconLibrary = new ImageLibraryImpl(
                    "BankingSecurityImages.bin",
                    aContext);
            }

            return g_aIconLibrary;
        }

        //-------------------------------------------------------------------
        private static ImageLibraryImpl g_aIconLibrary = null;
    }
}
