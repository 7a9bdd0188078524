using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.OS;

namespace Galvira.BotUtil
{
    /// <summary>
    /// For the listed configuration changes the activity is not recreated, so the fragment passed
    /// through the static fields stays in place.
    /// </summary>
    [Activity(Theme = "@style/botactivity",
              ConfigurationChanges = ConfigChanges.Mcc | ConfigChanges.Mnc | ConfigChanges.Locale |
                                     ConfigChanges.Touchscreen | ConfigChanges.Keyboard |
                                     ConfigChanges.KeyboardHidden | ConfigChanges.Navigation |
                                     ConfigChanges.Orientation | ConfigChanges.ScreenLayout |
                                     ConfigChanges.UiMode | ConfigChanges.ScreenSize |
                                     ConfigChanges.SmallestScreenSize | ConfigChanges.FontScale)]            
    public class BotActivity : BotFragmentActivity {

       /// <summary>
       /// Title to be used by the activity, or null to use the fragment's title.
       /// </summary>
       public static String TitleParam;

       /// <summary>
       /// Initial fragment to be show in the new activity.
       /// (ListFragment fragments are not currently supported.)
       /// </summary>
       public static BotFragment FragmentParam;

       /// <summary>
       /// Start a BotActivity containing a specified BotFragment. The fragment specified here becomes the top-level
       /// fragment within the activity. Hence, Back buttons will navigate within the inner fragment and eventually
       /// reach the root fragment and exit the activity. However, no user interface and no additional fragments are
       /// provided automatically within BotActivity.
       /// </summary>
       /// <param name="aContext">caller's Android Context.</param>
       /// <param name="aFragment">specified fragment with which the new activity is initialized.</param>
       /// <param name="sTitle">title to be shown upon activity startup, or null to use the fragment's title.</param>
       public static void StartForResult(Activity aContext, BotFragment aFragment, String sTitle, 
                                                 int nRequestCode) {
          // Set up initial data for the activity.
          TitleParam = sTitle;
          // A fragment object cannot travel in an Intent, so it is handed over through static
          // fields that OnCreate reads. Only one launch can be pending at a time.
          FragmentParam = aFragment;

          // Start the activity.
          aContext.StartActivityForResult(typeof(BotActivity), nRequestCode);
       }

       /// <summary>
       /// Called with activity is first created.
       /// </summary>
       protected override void OnCreate(Bundle aBundle) {
          // The base is created first, so the fragment can then be placed into the new activity.
          base.OnCreate(aBundle);

          // Initialize the activity.
          if (TitleParam != null) {
             // With a null title, the activity keeps its default title.
             Title = TitleParam;
          }

          // Now replace the top-level fragment.
          // After the process was recreated the static field is empty and the fragment
          // manager restores the saved fragment instead.
          if (FragmentParam != null) {
             ReplaceFragment(0, FragmentParam);
          }
       }

    }
}
