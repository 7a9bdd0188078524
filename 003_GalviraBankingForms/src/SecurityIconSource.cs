/*
 * Supplies security icons from an image library, tinted with the theme's secondary text colour.
 * The library is loaded on the first construction and kept in a static field, so every later
 * instance shares it. A lookup by name falls back to the "SecurityDefault" icon, and
 * OnlineContactIcon values are first mapped to names.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Galvira.FinModel;
using Galvira.BotUtil;

namespace Galvira.BankingForms
  {
	public class SecurityIconSource : TintedIconSource
	  {
		private static ImageLibraryImpl			g_aIconLibrary;

		public SecurityIconSource(Context aContext)
            : base(aContext, _GetImageLibrary(aContext), _GetTintColor(aContext))
          {
          }

        public override Drawable GetIcon(string sIconName)
		  {
            Drawable aIcon = base.GetIcon(sIconName);

            // The name check avoids repeating the same lookup when the default icon itself is
            // requested; if the default is missing, null is returned.
            if (aIcon == null && sIconName != "SecurityDefault")
                aIcon = base.GetIcon("SecurityDefault");

            return aIcon;
            }

        public Drawable GetIcon(OnlineContactIcon nIcon)
		  {
			return GetIcon(OnlineContactIconName.GetIconName(nIcon));
            }

        private static ImageLibraryImpl _GetImageLibrary(Context aContext)
          {
            if (g_aIconLibrary == null)
              {
                g_aIconLibrary = new ImageLibraryImpl("BankingSecurityImages.bin", aContext);
                }

            return g_aIconLibrary;
            }

        private static Color _GetTintColor(Context aContext)
          {
            return BotTheme.GetColor(aContext, Resource.Attribute.shinyColorTextSecondary, false);
            }
      }
  }
