/*
 * Loads a typeface by name once per instance and applies it to toolbar titles and text views.
 * Toolbar titles are wrapped in a SpannableString carrying BotTypefaceSpan, which sets the
 * typeface on the paint both when text is measured and when it is drawn.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Widget;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace Galvira.BotUtil
{
    public class BotTypeface
    {
        public BotTypeface(string sTypefaceName)
        {
            // The name must be non-null and non-empty; null throws ArgumentNullException and an
            // empty string throws ArgumentException.
            if (sTypefaceName == null)
            {
                throw new System.ArgumentNullException();
            }
            else if (sTypefaceName.Length == 0)
            {
                throw new System.ArgumentException();
            }
            g_sTypefaceName = sTypefaceName;
        }

        public Typeface GetTypeface(Context aContext)
        {
            // The first call's context decides the typeface; later calls return the cached one,
            // whatever context they pass.
            if (g_aTypeface == null)
            {
                // Names ending in .ttf or .otf are read from the app's assets under fonts/; Serif,
                // SansSerif and Monospace map to the built-in families; any other name is passed
                // to Typeface.Create as a family name.
                if (g_sTypefaceName.EndsWith(".ttf") || g_sTypefaceName.EndsWith(".otf"))
                {
                    g_aTypeface = Typeface.CreateFromAsset(aContext.Assets, "fonts/" + g_sTypefaceName);
                }
                else
                {
                    switch (g_sTypefaceName)
                    {
                    case "Serif":
                        g_aTypeface = Typeface.Serif;
                        break;

                    case "SansSerif":
                        g_aTypeface = Typeface.SansSerif;
                        break;

                    case "Monospace":
                        g_aTypeface = Typeface.Monospace;
                        break;

                    default:
                        g_aTypeface = Typeface.Create(g_sTypefaceName, TypefaceStyle.Normal);
                        break;
                    }
                }
            }

            return g_aTypeface;
        }

        public void SetTitle(Toolbar aToolbar, int nTitleResID)
        {
            string sTitle = aToolbar.Context.GetString(nTitleResID);
            SetTitle(aToolbar, sTitle);
        }

        public void SetTitle(Toolbar aToolbar, string sTitle)
        {
            SpannableString sTitleSpannable = BotTypefaceSpan.CreateSpannableString(GetTypeface(aToolbar.Context), sTitle);
            aToolbar.TitleFormatted = sTitleSpannable;
        }

        public void SetTypeface(TextView aTextView)
        {
            aTextView.Typeface = GetTypeface(aTextView.Context);
        }

        private string g_sTypefaceName;
        private Typeface g_aTypeface;
    }

    public class BotTypefaceSpan : Android.Text.Style.MetricAffectingSpan
    {
        private Typeface m_aTypeface;

        public static SpannableString CreateSpannableString(Typeface aTypeface, string sString)
        {
            SpannableString sSpannable = new SpannableString(sString);

            BotTypefaceSpan aSpan = new BotTypefaceSpan(aTypeface);
            // The span covers the whole string; ExclusiveExclusive means text inserted later at
            // either end is not covered.
            sSpannable.SetSpan(aSpan, 0, sSpannable.Length(), SpanTypes.ExclusiveExclusive);

            return sSpannable;
        }

        public BotTypefaceSpan(Typeface aTypeface)
        {
            m_aTypeface = aTypeface;
        }

        /// <summary>
        /// Setting the typeface in both the draw and the measure update keeps measured widths in
        /// line with drawn text; a null typeface leaves the paint unchanged.
        /// </summary>
        public override void UpdateDrawState(TextPaint p)
        {
            if (m_aTypeface != null)
            {
                p.SetTypeface(m_aTypeface);
                p.SubpixelText = true;
            }
        }

        public override void UpdateMeasureState(TextPaint p)
        {
            if (m_aTypeface != null)
            {
                p.SetTypeface(m_aTypeface);
                p.SubpixelText = true;
            }
        }
    }
}
