/*
 * Reads colours and dimensions from the current theme's attributes and builds state-aware colour
 * lists and drawables from them. It also stores the app-wide dark or light mode in shared
 * preferences and applies it. The colour helpers all go through GetColor, and disabled variants
 * come from BotDrawable.MakeDisabledColor.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidX.AppCompat.App;

namespace Galvira.BotUtil
{
    public static class BotTheme
    {
        /// <summary>
        /// The configuration changes a screen with a splash handles itself (all of them), so it is
        /// not recreated.
        /// </summary>
        public const Android.Content.PM.ConfigChanges SplashConfigChanges = Bot.AllConfigChanges;

        //-----------------------------------------------------------------------------------------
        public static Color GetColor(Context aContext, int nAttr, bool fDisabled = false)
        {
            // Transparent black (0) is returned when the attribute is 0 or not set in the theme.
            Color aColor = new Color(0);

            if (nAttr != 0)
            {
                TypedArray aTypedArray = aContext.ObtainStyledAttributes(new int[] { nAttr });
                if (aTypedArray.IndexCount > 0)
                {
                    aColor = aTypedArray.GetColor(0, aColor);
                }

                // The TypedArray is recycled whether or not a colour was found.
                aTypedArray.Recycle();

                // A zero colour is not converted, so a missing attribute stays 0 even when the
                // disabled colour is asked for.
                if (fDisabled && aColor != 0)
                {
                    aColor = BotDrawable.MakeDisabledColor(aColor);
                }
            }

            return aColor;
        }

        //-----------------------------------------------------------------------------------------
        public static ColorStateList CreateColorStateList(Context aContext, int nAttr)
        {
            Color aEnabledColor = GetColor(aContext, nAttr);
            Color aDisabledColor = BotDrawable.MakeDisabledColor(aEnabledColor);

            // State sets are matched in order and the empty set matches any state, so the
            // not-enabled entry must come first or it would never be chosen.
            ColorStateList aColorStateList = new ColorStateList(new int[][] { new int[] { -Android.Resource.Attribute.StateEnabled }, new int[] { } }, new int[] { (int)aDisabledColor, (int)aEnabledColor });

            return aColorStateList;
        }

        //-----------------------------------------------------------------------------------------
        public static Drawable CreateIconDrawable(this Context aContext, int nImageResID)
        {
            // Icons are tinted with the theme's secondary text colour; the disabled form uses
            // MakeDisabledColor of that same colour.
            Color aColor = GetColor(aContext, Resource.Attribute.shinyColorTextSecondary);
            return BotDrawable.CreateTintedDrawable(aContext, nImageResID, aColor);
        }

        //-----------------------------------------------------------------------------------------
        public static Drawable CreateDisabledIconDrawable(Context aContext, int nImageResID)
        {
            Color aColor = GetColor(aContext, Resource.Attribute.shinyColorTextSecondary);
            aColor = BotDrawable.MakeDisabledColor(aColor);

            return BotDrawable.CreateTintedDrawable(aContext, nImageResID, aColor);
        }

        //-----------------------------------------------------------------------------------------
        public static Drawable CreateStateIconDrawable(Context aContext, int nImageResID)
        {
            // Two tinted copies of the image, normal and disabled, are combined by
            // BotDrawable.CreateStateDrawable.
            Drawable aIconDrawable = CreateIconDrawable(aContext, nImageResID);
            Drawable aDisabledIconDrawable = CreateDisabledIconDrawable(aContext, nImageResID);

            return BotDrawable.CreateStateDrawable(aContext, aIconDrawable, aDisabledIconDrawable);
        }

        //-----------------------------------------------------------------------------------------
        public static Drawable CreateStateBackgroundDrawable(Context aContext, Drawable aBackgroundDrawable)
        {
            Color aSelectedBackgroundColor = GetColor(aContext, Resource.Attribute.shinyColorBackgroundSelected);

            ColorDrawable aSelectedBackgroundDrawable = new ColorDrawable(aSelectedBackgroundColor);

            StateListDrawable aStateListDrawable = new StateListDrawable();
            // The checked state shows the theme's selected-background colour; the empty state set,
            // added last, is the fallback for every other state.
            aStateListDrawable.AddState(new int[] { Android.Resource.Attribute.StateChecked }, aSelectedBackgroundDrawable);
            aStateListDrawable.AddState(new int[] { }, aBackgroundDrawable);

            return aStateListDrawable;
        }

        //-----------------------------------------------------------------------------------------
        public static float GetDimension(Context aContext, int nAttr)
        {
            // Returns 0 when the attribute is not defined in the theme; GetDimension returns the
            // value converted to pixels.
            float nDimension = 0;

            TypedArray aTypedArray = aContext.ObtainStyledAttributes(new int[] { nAttr });
            if (aTypedArray.IndexCount > 0)
            {
                nDimension = aTypedArray.GetDimension(0, 0);
            }

            aTypedArray.Recycle();

            return nDimension;
        }

        //-----------------------------------------------------------------------------------------
        public static void EstablishDarkLightTheme()
        {
            // DefaultNightMode is process-wide, so the stored mode applies to all AppCompat
            // activities.
            AppCompatDelegate.DefaultNightMode = DarkLightThemeSetting;
        }

        public static int DarkLightThemeSetting
        {
            get
            {
                ISharedPreferences aSharedPreferences = Application.Context.GetSharedPreferences("BotTheme", FileCreationMode.Private);
                // Read from the key DarkLightTheme in the private BotTheme preferences file; the
                // default is ModeNightNo (light) when nothing has been saved.
                return aSharedPreferences.GetInt("DarkLightTheme", AppCompatDelegate.ModeNightNo);
            }
            set
            {
                ISharedPreferences aSharedPreferences = Application.Context.GetSharedPreferences("BotTheme", FileCreationMode.Private);

                ISharedPreferencesEditor aEditor = aSharedPreferences.Edit();
                aEditor.PutInt("DarkLightTheme", value);
                // Commit writes synchronously, so the value is stored when the setter returns; the
                // setter does not apply the mode, which needs EstablishDarkLightTheme.
                aEditor.Commit();
            }
        }
    }
}
