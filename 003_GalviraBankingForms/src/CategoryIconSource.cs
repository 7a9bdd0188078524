/*
 * Category icons drawn from one image library that is loaded from "BankingCategoryImages.bin" and
 * shared by every instance through a static field. GetIcon falls back to the "default" icon for
 * names it cannot find, and the tint helpers turn a color name into a tint.
 */
using System;
using System.Drawing;

using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{

    public class CategoryIconSource : TintedIconSource
    {
        /// <summary>
        /// Created by the first constructor call with that call's context, then reused by all later
        /// instances.
        /// </summary>
        private static ImageLibraryImpl
            g_aCatImageLibrary;

        public CategoryIconSource(Context aContext) : base(aContext, _GetImageLibrary(aContext))
        {
        }

        public Android.Graphics.Color GetTintColor(string sColorName)
        {
            // Un-tinted (for legacy PNG-icons)
            Android.Graphics.Color aTintColor = TintColor;
            // Null gives the tertiary text color, an empty string keeps the base TintColor, and
            // any other value is parsed. If parsing throws, the base tint is kept; "#FF0000", for
            // example, parses to red.
            if (sColorName == null)
            {
                aTintColor = BotTheme.GetColor(Context, Resource.Attribute.shinyColorTextTertiary);
            }
            else if (!string.IsNullOrEmpty(sColorName))
            {
                try
                {
                    aTintColor = Android.Graphics.Color.ParseColor(sColorName);
                }
                catch { }
            }
            return aTintColor;
        }

        public ColorStateList GetTintList(string sColorName)
        {
            return ColorStateList.ValueOf(GetTintColor(sColorName));
        }

        public override Drawable GetIcon(string sIconName)
        {
            // Get icon from Image Library
            Drawable RET = base.GetIcon(sIconName);
            // The name check stops a repeat lookup when "default" itself is missing; in that case
            // null is returned.
            if (RET == null && sIconName != "default")
            {
                RET = base.GetIcon("default");
            }
            return RET;
        }

        private static ImageLibraryImpl _GetImageLibrary(Context aContext)
        {
            if (g_aCatImageLibrary == null)
            {
                g_aCatImageLibrary = new ImageLibraryImpl(
                    "BankingCategoryImages.bin", aContext);
            }
            return g_aCatImageLibrary;
        }

    }

}
