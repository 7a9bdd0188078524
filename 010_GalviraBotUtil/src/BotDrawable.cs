/*
 * Builds runtime drawables by tinting resource images, stacking several drawables onto one bitmap,
 * and pairing enabled and disabled variants in a state list. The tint helper feeds the sticker,
 * overlay and state builders. The app-bar builder takes its enabled color from the theme and makes
 * its disabled color by scaling that color's alpha. Each compositing method sizes its output
 * bitmap from the first (bottom) layer's intrinsic size. It then draws every later layer at that
 * layer's own intrinsic size from the top-left corner, so larger upper layers are clipped and
 * smaller ones sit in the corner.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using AndroidX.AppCompat.Content.Res;
using AndroidX.Core.Graphics;
using AndroidX.Core.Graphics.Drawable;
using AndroidX.Lifecycle;
using AndroidX.AppCompat.Widget;

namespace Galvira.BotUtil
{
    public static class BotDrawable
    {
        /// <summary>
        /// Draws the untinted background, then the tinted foreground, onto a new ARGB bitmap the
        /// size of the background; the foreground is neither centered nor scaled.
        /// </summary>
        public static Android.Graphics.Drawables.Drawable CreateStickerDrawable(Android.Content.Context aContext, int nBackImageResID, int nForeImageResID, Android.Graphics.Color aForeImageColor)
        {
            var aBackDrawable = aContext.Resources.GetDrawable(nBackImageResID);
            var aForeDrawable = CreateTintedDrawable(aContext, nForeImageResID, aForeImageColor);
            // An intrinsic width or height of -1 (a drawable with no fixed size, such as a plain
            // color) makes CreateBitmap throw, so both resources need real dimensions.
            var aResultBitmap = Android.Graphics.Bitmap.CreateBitmap(aBackDrawable.IntrinsicWidth, aBackDrawable.IntrinsicHeight, Android.Graphics.Bitmap.Config.Argb8888);
            var aCanvas = new Android.Graphics.Canvas(aResultBitmap);
            aBackDrawable.Bounds = new Android.Graphics.Rect(0, 0, aBackDrawable.IntrinsicWidth, aBackDrawable.IntrinsicHeight);
            aBackDrawable.Draw(aCanvas);
            aForeDrawable.Bounds = new Android.Graphics.Rect(0, 0, aForeDrawable.IntrinsicWidth, aForeDrawable.IntrinsicHeight);
            aForeDrawable.Draw(aCanvas);
            return new Android.Graphics.Drawables.BitmapDrawable(aContext.Resources, aResultBitmap);
        }

        public static Android.Graphics.Drawables.Drawable CreateOverlayDrawable(Android.Content.Context aContext, int nBaseImageResID, Android.Graphics.Color aBaseImageColor, int nMaskImageResID, int nOverlayImageResID, Android.Graphics.Color aOverlayImageColor)
        {
            var aBaseDrawable = CreateTintedDrawable(aContext, nBaseImageResID, aBaseImageColor);
            var aMaskDrawable = aContext.Resources.GetDrawable(nMaskImageResID);
            var aOverlayDrawable = CreateTintedDrawable(aContext, nOverlayImageResID, aOverlayImageColor);
            return CreateOverlayDrawable(aContext, aBaseDrawable, aMaskDrawable, aOverlayDrawable);
        }

        /// <summary>
        /// Layers are drawn in argument order (base, then mask, then overlay), each with normal
        /// alpha blending, so the mask is painted over the base rather than used to cut it.
        /// </summary>
        public static Android.Graphics.Drawables.Drawable CreateOverlayDrawable(Android.Content.Context aContext, Android.Graphics.Drawables.Drawable aBaseDrawable, Android.Graphics.Drawables.Drawable aMaskDrawable, Android.Graphics.Drawables.Drawable aOverlayDrawable)
        {
            var aResultBitmap = Android.Graphics.Bitmap.CreateBitmap(aBaseDrawable.IntrinsicWidth, aBaseDrawable.IntrinsicHeight, Android.Graphics.Bitmap.Config.Argb8888);
            var aCanvas = new Android.Graphics.Canvas(aResultBitmap);
            aBaseDrawable.Bounds = new Android.Graphics.Rect(0, 0, aBaseDrawable.IntrinsicWidth, aBaseDrawable.IntrinsicHeight);
            aBaseDrawable.Draw(aCanvas);
            aMaskDrawable.Bounds = new Android.Graphics.Rect(0, 0, aMaskDrawable.IntrinsicWidth, aMaskDrawable.IntrinsicHeight);
            aMaskDrawable.Draw(aCanvas);
            aOverlayDrawable.Bounds = new Android.Graphics.Rect(0, 0, aOverlayDrawable.IntrinsicWidth, aOverlayDrawable.IntrinsicHeight);
            aOverlayDrawable.Draw(aCanvas);
            return new Android.Graphics.Drawables.BitmapDrawable(aContext.Resources, aResultBitmap);
        }

        public static Android.Graphics.Drawables.Drawable CreateTintedDrawable(Android.Content.Context aContext, int nImageResID, Android.Graphics.Color aColor)
        {
            var aDrawable = AppCompatResources.GetDrawable(aContext, nImageResID);
            aDrawable = DrawableCompat.Wrap(aDrawable);
            // Mutate gives this drawable its own state, so the tint set next does not leak to
            // other drawables loaded from the same resource; CreateStateDrawable tints the same
            // resource twice with different colors and depends on this.
            aDrawable = aDrawable.Mutate();
            DrawableCompat.SetTint(aDrawable, aColor);
            return aDrawable;
        }

        public static Android.Graphics.Drawables.Drawable CreateStateDrawable(Android.Content.Context aContext, Android.Graphics.Drawables.Drawable aEnabledDrawable, Android.Graphics.Drawables.Drawable aDisabledDrawable)
        {
            if (!Bot.AndroidMinVersion(Android.OS.BuildVersionCodes.Lollipop))
            {                
                // Pre-5.0 Android doesn't have a very good image button enabled/disabled state, so we need to render the drawables and use them as bitmaps.
                aEnabledDrawable = _RenderDrawable(aContext, aEnabledDrawable);
                aDisabledDrawable = _RenderDrawable(aContext, aDisabledDrawable);
            }
            
            // A StateListDrawable uses the first entry whose state set matches the view's current
            // state, so the disabled entry must be added before the empty catch-all entry.
            var aStateDrawable = new Android.Graphics.Drawables.StateListDrawable();
            // A negated attribute ID means that state is absent, so this entry matches whenever
            // the view is not enabled.
            aStateDrawable.AddState(new int[] { Android.Resource.Attribute.StateEnabled * -1 }, aDisabledDrawable);
            aStateDrawable.AddState(new int[] { }, aEnabledDrawable);

            return aStateDrawable;
        }

        public static Android.Graphics.Drawables.Drawable CreateStateDrawable(Android.Content.Context aContext, int nImageResID, Android.Graphics.Color tEnabledColor, Android.Graphics.Color tDisabledColor)
        {
            var aEnabledDrawable = CreateTintedDrawable(aContext, nImageResID, tEnabledColor);
            var aDisabledDrawable = CreateTintedDrawable(aContext, nImageResID, tDisabledColor);
            return CreateStateDrawable(aContext, aEnabledDrawable, aDisabledDrawable);
        }
        
        public static Android.Graphics.Drawables.Drawable CreateAppBarDrawable(AndroidX.AppCompat.Widget.Toolbar aToolbar, int nImageResID)
        {
            var aContext = aToolbar.Context;
            var tEnabledColor = BotTheme.GetColor(aContext, Bot.AttrColorControlNormal, false);
            return CreateStateDrawable(aContext, nImageResID, tEnabledColor, MakeDisabledColor(tEnabledColor));
        }

        public static Android.Graphics.Color MakeDisabledColor(Android.Graphics.Color tEnabledColor)
        {
            // Keeps 40% of the original alpha, rounded: an opaque 255 becomes 102, and an alpha of
            // 128 gives 51.2, rounded to 51; the RGB channels are untouched.
            int nAlpha = (int)Math.Round(Android.Graphics.Color.GetAlphaComponent(tEnabledColor) * 0.4);
            var tDisabledColor = new Android.Graphics.Color(AndroidX.Core.Graphics.ColorUtils.SetAlphaComponent(tEnabledColor, nAlpha));
            return tDisabledColor;
        }

        /// <summary>
        /// Flattens any drawable into a fixed bitmap at its intrinsic size; the current tint is
        /// baked into the pixels, and the result no longer reacts to state or tint changes.
        /// </summary>
        private static Android.Graphics.Drawables.Drawable _RenderDrawable(Android.Content.Context aContext, Android.Graphics.Drawables.Drawable aDrawable)
        {
            var aResultBitmap = Android.Graphics.Bitmap.CreateBitmap(aDrawable.IntrinsicWidth, aDrawable.IntrinsicHeight, Android.Graphics.Bitmap.Config.Argb8888);
            var aCanvas = new Android.Graphics.Canvas(aResultBitmap);
            aDrawable.Bounds = new Android.Graphics.Rect(0, 0, aDrawable.IntrinsicWidth, aDrawable.IntrinsicHeight);
            aDrawable.Draw(aCanvas);
            return new Android.Graphics.Drawables.BitmapDrawable(aContext.Resources, aResultBitmap);
        }
    }
}
