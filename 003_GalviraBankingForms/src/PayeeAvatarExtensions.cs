/*
 * Returns a payee's avatar image, building it once and keeping it in the payee's AvatarBitmapCache
 * so later calls reuse it. Internal payees get an image made from their account's icon: a band of
 * the icon is cropped and drawn into a new square bitmap. Other payees get their stored image data
 * decoded, or null when there is none.
 */
using System;

using Android.Content;
using Android.Graphics;

using Galvira.FinModel;
using Galvira.BotUtil;

namespace Galvira.BankingForms
{
    // Static class with extension methods that manage the Android Bitmap for a Payee object (payee.AvatarBitmapCache).
    public static class PayeeAvatarExtensions
    {
        /// <summary>
        /// The cached bitmap is returned as is when set. Otherwise one is built according to the
        /// payee type and stored. A null result is stored too, so the next call sees an empty cache
        /// and tries to build again.
        /// </summary>
        public static Bitmap GetAvatarBitmap( this Payee aPayee,
                                              Context    aContext )
        {
            Bitmap aAvatarBitmap = (Bitmap) aPayee.AvatarBitmapCache;
            if (aAvatarBitmap == null)
            {
                PayeeTypes ePayeeType = aPayee.PayeeType;
                if (ePayeeType == PayeeTypes.Internal)
                {
                    aAvatarBitmap = _CreatePayeeAcctBitmap(aPayee, aContext);
                }
                else
                {
                    aAvatarBitmap = _CreatePayeeAvatarBitmap(aPayee);
                }

                aPayee.AvatarBitmapCache = aAvatarBitmap;
            }

            return aAvatarBitmap;
        }


        private static Bitmap _CreatePayeeAvatarBitmap( Payee aPayee )
        {
            Bitmap aAvatarBitmap = null;
            // Image bytes come from the payee model's avatar store. Null data leaves the result
            // null instead of calling the decoder.
            byte[] data = aPayee.Model.Avatars.LoadImageData(aPayee);
            if (data != null)
            {
                aAvatarBitmap = BitmapFactory.DecodeByteArray(data, 0, data.Length);
            }

            return aAvatarBitmap;
        }


        private static Bitmap _CreatePayeeAcctBitmap( Payee   aPayee,
                                                      Context aContext )
        {
            AcctChoice aPayeeAcct = aPayee.PayeeAcct;

            String sAcctIconName = aPayeeAcct?.AcctIconName;
            Bitmap aLogoBitmap = AcctLogoSource.GetIconBitmap(aContext, sAcctIconName);

            const double BASE_IMG_WIDTH = 44;
            const double BASE_IMG_HEIGHT = 44;

            const double BASE_LOGO_LEFT = 2;
            const double BASE_LOGO_TOP = 2;

            const double BASE_LOGO_WIDTH = 44;
            const double BASE_LOGO_HEIGHT = 30;

            // Crop values are given for a 44x44 base icon and scaled to the real icon size. For an
            // 88x88 icon both ratios are 2, so the source rect is left 4, top 4, width 88, height
            // 60, giving Rect(4, 4, 92, 64).
            double nImgResRatioX = ((double) aLogoBitmap.Width) / BASE_IMG_WIDTH;
            double nImgResRatioY = ((double) aLogoBitmap.Height) / BASE_IMG_HEIGHT;

            int nLogoSrcLeft = (int) Math.Round(BASE_LOGO_LEFT * nImgResRatioX);
            int nLogoSrcTop = (int) Math.Round(BASE_LOGO_TOP * nImgResRatioY);

            int nLogoSrcWidth = (int) Math.Round(BASE_LOGO_WIDTH * nImgResRatioX);
            int nLogoSrcHeight = (int) Math.Round(BASE_LOGO_HEIGHT * nImgResRatioY);

            // The square output side, the logo band's top and its height all pass through
            // Bot.ScaleDP, so the drawn result tracks that scaling rather than the icon's pixel
            // size.
            int nDestSize = Bot.ScaleDP(aContext, BASE_IMG_WIDTH);
            int nDestLogoTop = Bot.ScaleDP(aContext, 7);
            int nDestLogoHeight = Bot.ScaleDP(aContext, BASE_LOGO_HEIGHT);

            Bitmap aAvatarBitmap = Bitmap.CreateBitmap(nDestSize, nDestSize, Bitmap.Config.Argb8888);
            Canvas aCanvas = new Canvas(aAvatarBitmap);
            Paint aPaint = new Paint(PaintFlags.AntiAlias|PaintFlags.FilterBitmap);

            // The cropped band is stretched across the full output width and placed 7 units down.
            // Pixels of the new ARGB bitmap outside the band stay transparent.
            aCanvas.DrawBitmap(
                    aLogoBitmap,
                    new Rect(nLogoSrcLeft, nLogoSrcTop, nLogoSrcLeft + nLogoSrcWidth, nLogoSrcTop + nLogoSrcHeight),
                    new RectF( 0, nDestLogoTop, nDestSize, nDestLogoTop + nDestLogoHeight),
                    aPaint);

            // Only the paint and canvas are disposed; the bitmap they drew into is returned to the
            // caller.
            aPaint.Dispose();
            aCanvas.Dispose();

            return aAvatarBitmap;
        }
    }
}
