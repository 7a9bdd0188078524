/*
 * Builds themed status icons and status-badged variants of other icons. Each public method chooses
 * fixed drawable resources and a theme colour attribute, resolves the colour with
 * BotTheme.GetColor against the given context, and passes everything to BotDrawable. Status icons
 * pair a status image with a shared mask. Overlay icons place a status mark and its mask over a
 * base image, which is given either as a resource ID or as a ready Drawable.
 */
using Android.Content;
using Android.Graphics.Drawables;

namespace Galvira.BotUtil
{
    public static class BotStatusIcon
    {
        //-----------------------------------------------------------------------------------------
        public static Drawable CreateStatusSuccessDrawable(Context aContext)
        {
            // Colours follow the status through the success, info, warn and error attributes of
            // the context's theme, so the icons change with the theme.
            return _CreateStatusDrawable(aContext, Resource.Drawable.ic_status_success, Resource.Attribute.shinyColorIconSuccess);
        }

        //-----------------------------------------------------------------------------------------
        public static Drawable CreateStatusInfoDrawable(Context aContext)
        {
            return _CreateStatusDrawable(aContext, Resource.Drawable.ic_status_info, Resource.Attribute.shinyColorIconInfo);
        }

        //-----------------------------------------------------------------------------------------
        public static Drawable CreateStatusWarnDrawable(Context aContext)
        {
            return _CreateStatusDrawable(aContext, Resource.Drawable.ic_status_warn, Resource.Attribute.shinyColorIconWarn);
        }

        //-----------------------------------------------------------------------------------------
        public static Drawable CreateStatusFailDrawable(Context aContext)
        {
            return _CreateStatusDrawable(aContext, Resource.Drawable.ic_status_fail, Resource.Attribute.shinyColorIconError);
        }

        //-----------------------------------------------------------------------------------------
        public static Drawable CreateOverlaySuccessDrawable(Context aContext, int nImageResID)
        {
            // The resource-ID overlay methods pass the theme's secondary text colour along with
            // the base image, the same colour CreateIconDrawable uses for plain icons.
            return _CreateOverlayDrawable(aContext, nImageResID, Resource.Drawable.ov_mask, Resource.Drawable.ov_success, Resource.Attribute.shinyColorIconSuccess);
        }

        //-----------------------------------------------------------------------------------------
        public static Drawable CreateOverlaySuccessDrawable(Context aContext, Drawable aBaseDrawable)
        {
            return _CreateOverlayDrawable(aContext, aBaseDrawable, Resource.Drawable.ov_mask, Resource.Drawable.ov_success, Resource.Attribute.shinyColorIconSuccess);
        }

        //-----------------------------------------------------------------------------------------
        public static Drawable CreateOverlaySyncDrawable(Context aContext, int nImageResID)
        {
            // Sync overlays use the info colour, not a colour of their own.
            return _CreateOverlayDrawable(aContext, nImageResID, Resource.Drawable.ov_mask, Resource.Drawable.ov_sync, Resource.Attribute.shinyColorIconInfo);
        }

        //-----------------------------------------------------------------------------------------
        public static Drawable CreateOverlaySyncDrawable(Context aContext, Drawable aBaseDrawable)
        {
            return _CreateOverlayDrawable(aContext, aBaseDrawable, Resource.Drawable.ov_mask, Resource.Drawable.ov_sync, Resource.Attribute.shinyColorIconInfo);
        }

        //-----------------------------------------------------------------------------------------
        public static Drawable CreateOverlayWarnDrawable(Context aContext, int nImageResID)
        {
            return _CreateOverlayDrawable(aContext, nImageResID, Resource.Drawable.ov_mask, Resource.Drawable.ov_warn, Resource.Attribute.shinyColorIconWarn);
        }

        //-----------------------------------------------------------------------------------------
        public static Drawable CreateOverlayWarnDrawable(Context aContext, Drawable aBaseDrawable)
        {
            return _CreateOverlayDrawable(aContext, aBaseDrawable, Resource.Drawable.ov_mask, Resource.Drawable.ov_warn, Resource.Attribute.shinyColorIconWarn);
        }

        //-----------------------------------------------------------------------------------------
        public static Drawable CreateOverlayFailDrawable(Context aContext, int nImageResID)
        {
            return _CreateOverlayDrawable(aContext, nImageResID, Resource.Drawable.ov_mask, Resource.Drawable.ov_fail, Resource.Attribute.shinyColorIconError);
        }

        //-----------------------------------------------------------------------------------------
        public static Drawable CreateOverlayFailDrawable(Context aContext, Drawable aBaseDrawable)
        {
            return _CreateOverlayDrawable(aContext, aBaseDrawable, Resource.Drawable.ov_mask, Resource.Drawable.ov_fail, Resource.Attribute.shinyColorIconError);
        }

        //-----------------------------------------------------------------------------------------
        public static Drawable CreateOverlayCancelDrawable(Context aContext, int nImageResID)
        {
            // Cancel is the only overlay with its own mask, ov_mask_cancel; fail and cancel share
            // the error colour.
            return _CreateOverlayDrawable(aContext, nImageResID, Resource.Drawable.ov_mask_cancel, Resource.Drawable.ov_cancel, Resource.Attribute.shinyColorIconError);
        }

        //-----------------------------------------------------------------------------------------
        public static Drawable CreateOverlayCancelDrawable(Context aContext, Drawable aBaseDrawable)
        {
            return _CreateOverlayDrawable(aContext, aBaseDrawable, Resource.Drawable.ov_mask_cancel, Resource.Drawable.ov_cancel, Resource.Attribute.shinyColorIconError);
        }

        //-----------------------------------------------------------------------------------------
        private static Drawable _CreateStatusDrawable(Context aContext, int nStatusImageResID, int nStatusImageColorAttr)
        {
            // Every status icon uses the same mask, ic_status_mask; only the image and the colour
            // vary.
            return BotDrawable.CreateStickerDrawable(aContext, Resource.Drawable.ic_status_mask, nStatusImageResID, BotTheme.GetColor(aContext, nStatusImageColorAttr));
        }

        //-----------------------------------------------------------------------------------------
        private static Drawable _CreateOverlayDrawable(Context aContext, int nBaseImageResID, int nOverlayMaskResID, int nOverlayImageResID, int nOverlayImageColorAttr)
        {
            // Both colours are resolved here and the drawing is left to
            // BotDrawable.CreateOverlayDrawable; the base colour is always the secondary text
            // attribute.
            return BotDrawable.CreateOverlayDrawable(aContext, nBaseImageResID, BotTheme.GetColor(aContext, Resource.Attribute.shinyColorTextSecondary), nOverlayMaskResID, nOverlayImageResID, BotTheme.GetColor(aContext, nOverlayImageColorAttr));
        }

        //-----------------------------------------------------------------------------------------
        private static Drawable _CreateOverlayDrawable(Context aContext, Drawable aBaseDrawable, int nOverlayMaskResID, int nOverlayImageResID, int nOverlayImageColorAttr)
        {
            // The Drawable overload assembles the parts itself: it loads the mask without a
            // colour, tints only the overlay image, and passes the caller's base drawable with no
            // base colour.
            Drawable aOverlayMaskDrawable = aContext.Resources.GetDrawable(nOverlayMaskResID);

            Drawable aOverlayImageDrawable = BotDrawable.CreateTintedDrawable(aContext, nOverlayImageResID, BotTheme.GetColor(aContext, nOverlayImageColorAttr));

            return BotDrawable.CreateOverlayDrawable(aContext, aBaseDrawable, aOverlayMaskDrawable, aOverlayImageDrawable);
        }
    }
}
