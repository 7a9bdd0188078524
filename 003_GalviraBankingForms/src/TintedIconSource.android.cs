using System;
using System.Collections.Generic;

using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;

using AndroidX.Core.Graphics.Drawable;

using Galvira.BotUtil;
using Galvira.AppBase;

namespace Galvira.BankingForms
{
    /// <summary>
    /// Provides a source for icons with the ability to tint them to a certain color.
    /// </summary>
    public class TintedIconSource
    {
        private Context m_aContext;
        private ImageLibraryImpl m_aImageLibrary;
        private Color m_tTintColor;
        private ColorStateList m_aTintList;
        /// <summary>
        /// Keyed by icon name; only successful loads are cached, so a missing icon is asked for
        /// again on each call.
        /// </summary>
        private Dictionary<string, Drawable> m_vIconCache;

        public TintedIconSource(Context aContext, ImageLibraryImpl aImageLibrary) : this(aContext, aImageLibrary, TintedIconSource.GetDefaultTintColor(aContext))
        {
        }

        public TintedIconSource(Context aContext, ImageLibraryImpl aImageLibrary, Color tTintColor)
        {
            m_aContext = aContext;
            m_aImageLibrary = aImageLibrary;
            m_tTintColor = tTintColor;
            m_aTintList = ColorStateList.ValueOf(tTintColor);
            m_vIconCache = new Dictionary<string, Drawable>();
        }//ctor

        //---------------------------------------------------------

        /// <summary>
        /// The context assigned for this icon source.
        /// </summary>
        public Context Context
        {
            get => m_aContext;
        }//Context

        /// <summary>
        /// The color that icons will be tinted to.
        /// </summary>
        public Color TintColor
        {
            get => m_tTintColor;
        }//TintColor

        /// <summary>
        /// The tint list for this icon source.
        /// </summary>

        public ColorStateList TintList
        {
            get => m_aTintList;
        }//TintList

        /// <summary>
        /// Returns null for a null name or an icon the library cannot load; a loaded icon is tinted
        /// once and then reused.
        /// </summary>
        public virtual Drawable GetIcon(string sIconName)
        {
            Drawable aIcon = null;

            if (sIconName != null)
            {
                // Look up the icon in the dictionary.  If not existing, load and
                // add it to the cache.
                if (!m_vIconCache.TryGetValue(sIconName, out aIcon))
                {
                    aIcon = m_aImageLibrary.LoadDrawable(sIconName);
                    if (aIcon != null)
                    {
                        // Mutate is called before tinting so that the tint does not show up on
                        // other users of the same loaded image.
                        aIcon.Mutate();

                        // Wrapping lets the tint work on older API levels; the wrapped Drawable is
                        // the one cached and returned.
                        aIcon = DrawableCompat.Wrap(aIcon);
                        DrawableCompat.SetTint(aIcon, m_tTintColor);

                        m_vIconCache[sIconName] = aIcon;
                    }//if
                }//if
            }//if

            return aIcon;
        }//GetIcon()

        //---------------------------------------------------------

        internal static Color GetDefaultTintColor(Context aContext)
        {
            // The default tint is the theme's secondary text colour, so icons match secondary
            // labels.
            Color tColor = BotTheme.GetColor(aContext, Resource.Attribute.shinyColorTextSecondary, false);
            return tColor;            
        }//GetDefaultTintColor()
    }//class TintedIconSource
}//ns
