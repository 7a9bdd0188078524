using System;
using System.Linq;
using System.Text;

using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Widget;

using Galvira.Banking;

namespace Galvira.BotUtil {
   /// <summary>
   /// This static class provides simplified methods for handling standard bot dialogs, including alerts,
   /// toasts, and dialogs.
   /// </summary>
   static class BotDialogs {
      /// <summary>
      /// Show an informational message and an OK button, with the alert icon next to the title. If no OK handler is
      /// passed in the fnOK parameter, the `OK' button is still shown but dialog is just dismissed when the user
      /// taps OK.
      /// </summary>
      public static void Alert(Context aContext, int nMessageResID, int nTitleResID = 
                               Android.Resource.String.DialogAlertTitle, 
                               EventHandler<DialogClickEventArgs> fnOK = null) {
         // Both strings are read from resources here. Display then goes through the string
         // overload.
         string sTitle = aContext.GetString(nTitleResID);
         string sMessage = aContext.GetString(nMessageResID);
         // The message comes before the title here, while the Confirm and Question overloads take
         // the title first.
         Alert(aContext, sMessage, sTitle, fnOK);
      }
      
      /// <summary>
      /// Show an informational message and an OK button, with the alert icon next to the title. If no OK handler is
      /// passed in the fnOK parameter, the `OK' button is still shown but dialog is just dismissed when the user
      /// taps OK.
      /// </summary>
      public static void Alert(Context aContext, string sMessage, int nTitleResID = 
                               Android.Resource.String.DialogAlertTitle, 
                               EventHandler<DialogClickEventArgs> fnOK = null) {
         string sTitle = aContext.GetString(nTitleResID);
         Alert(aContext, sMessage, sTitle, fnOK);
      }

      /// <summary>
      /// Show an informational message and an OK button. If NULL is passed in sTitle, only the message is shown and
      /// no title is displayed.If no OK handler is passed in the fnOK parameter, the `OK' button is still shown but
      /// dialog is just dismissed when the user taps OK.
      /// </summary>
      public static void Alert(Context aContext, int nMessageResID, string sTitle, 
                               EventHandler<DialogClickEventArgs> fnOK = null) {
         string sMessage = aContext.GetString(nMessageResID);
         Alert(aContext, sMessage, sTitle, fnOK);
      }

      /// <summary>
      /// Show an informational message and an OK button. If NULL is passed in sTitle, only the message is shown and
      /// no title is displayed.If no OK handler is passed in the fnOK parameter, the `OK' button is still shown but
      /// dialog is just dismissed when the user taps OK.
      /// </summary>
      public static void Alert(Context aContext, string sMessage, string sTitle, 
                               EventHandler<DialogClickEventArgs> fnOK = null) {
         // Alerts are the only dialogs here built with the alert icon.
         AlertDialog.Builder aBuilder = CreateAlert(aContext, sTitle, true);
         // A null handler still shows the OK button, and tapping it just closes the dialog.
         aBuilder.SetPositiveButton(Android.Resource.String.Ok, fnOK);
         aBuilder.SetMessage(sMessage);
         aBuilder.Create().Show();
      }
      
      /// <summary>
      /// Show an information message with a simple OK button. If no OK handler is passed in the fnOK parameter, the
      /// `OK' button is still shown but dialog is just dismissed when the user taps OK. No title is displayed.
      /// </summary>
      public static void Info(Context aContext, int nMessageResID, 
                              EventHandler<DialogClickEventArgs> fnOK = null) {
         string sMessage = aContext.GetString(nMessageResID);
         // Passing a null title means the dialog shows no title bar.
         Info(aContext, sMessage, null, fnOK);
      }
      
      /// <summary>
      /// Show an information message with a simple OK button. If no OK handler is passed in the fnOK parameter, the
      /// `OK' button is still shown but dialog is just dismissed when the user taps OK. If a title is passed in the
      /// sTitle parameter, it is shown without an icon.
      /// </summary>
      public static void Info(Context aContext, int nMessageResID, string sTitle, 
                              EventHandler<DialogClickEventArgs> fnOK = null) {
         string sMessage = aContext.GetString(nMessageResID);
         Info(aContext, sMessage, sTitle, fnOK);
      }

      /// <summary>
      /// Show an information message with a simple OK button. If no OK handler is passed in the fnOK parameter, the
      /// `OK' button is still shown but dialog is just dismissed when the user taps OK. If a title is passed in the
      /// sTitle parameter, it is shown without an icon.
      /// </summary>
      public static void Info(Context aContext, string sMessage, string sTitle = null, 
                              EventHandler<DialogClickEventArgs> fnOK = null) {
         // Info dialogs never show an icon, even when they have a title.
         AlertDialog.Builder aBuilder = CreateAlert(aContext, sTitle, false);
         aBuilder.SetPositiveButton(Android.Resource.String.Ok, fnOK);
         aBuilder.SetMessage(sMessage);
         aBuilder.Create().Show();
      }

      /// <summary>
      /// Show a confirmation message with an OK and a Cancel button. The fnConfirmed handler is called when the user
      /// taps OK; Cancel just dismisses the dialog.
      /// </summary>
      public static void Confirm(Context aContext, int nMessageResID, 
                                 EventHandler<DialogClickEventArgs> fnConfirmed) {
         // Without a caller title, the system's generic alert title is used.
         string sTitle = aContext.GetString(Android.Resource.String.DialogAlertTitle);
         string sMessage = aContext.GetString(nMessageResID);
         // The title comes before the message here, the reverse of the Alert overloads.
         Confirm(aContext, sTitle, sMessage, fnConfirmed);
      }

      /// <summary>
      /// Show a confirmation message with an OK and a Cancel button. The fnConfirmed handler is called when the user
      /// taps OK; Cancel just dismisses the dialog.
      /// </summary>
      public static void Confirm(Context aContext, string sMessage, 
                                 EventHandler<DialogClickEventArgs> fnConfirmed) {
         string sTitle = aContext.GetString(Android.Resource.String.DialogAlertTitle);
         Confirm(aContext, sTitle, sMessage, fnConfirmed);
      }

      /// <summary>
      /// Show a confirmation message with an OK and a Cancel button. The fnConfirmed handler is called when the user
      /// taps OK; Cancel just dismisses the dialog.
      /// </summary>
      public static void Confirm(Context aContext, int nTitleResID, int nMessageResID, 
                                 EventHandler<DialogClickEventArgs> fnConfirmed) {
         string sTitle = aContext.GetString(nTitleResID);
         string sMessage = aContext.GetString(nMessageResID);
         Confirm(aContext, sTitle, sMessage, fnConfirmed);
      }

      /// <summary>
      /// Show a confirmation message with an OK and a Cancel button. The fnConfirmed handler is called when the user
      /// taps OK; Cancel just dismisses the dialog.
      /// </summary>
      public static void Confirm(Context aContext, string sTitle, int nMessageResID, 
                                 EventHandler<DialogClickEventArgs> fnConfirmed) {
         string sMessage = aContext.GetString(nMessageResID);
         Confirm(aContext, sTitle, sMessage, fnConfirmed);
      }

      /// <summary>
      /// Show a confirmation message with an OK and a Cancel button. The fnConfirmed handler is called when the user
      /// taps OK; Cancel just dismisses the dialog.
      /// </summary>
      public static void Confirm(Context aContext, string sTitle, string sMessage, 
                                 EventHandler<DialogClickEventArgs> fnConfirmed) {
         AlertDialog.Builder aBuilder = CreateAlert(aContext, sTitle, false);
         aBuilder.SetMessage(sMessage);
         aBuilder.SetPositiveButton(Android.Resource.String.Ok, fnConfirmed);
         // The cast picks the handler overload for a null argument. Cancel then only closes the
         // dialog.
         aBuilder.SetNegativeButton(Android.Resource.String.Cancel, (EventHandler<DialogClickEventArgs>)null);
         aBuilder.Create().Show();
      }
      
      /// <summary>
      /// Show a question message with a Yes button and a No button. A handler must be passed in the fnYes parameter,
      /// and a handler may be passed in the fnNo parameter. No icon is displayed next to the header.
      /// </summary>
      public static void Question(Context aContext, int nTitleResID, int nMessageResID, 
                                  EventHandler<DialogClickEventArgs> fnYes, 
                                  EventHandler<DialogClickEventArgs> fnNo = null) {
         string sTitle = aContext.GetString(nTitleResID);
         string sMessage = aContext.GetString(nMessageResID);
         Question(aContext, sTitle, sMessage, fnYes, fnNo);
      }

      /// <summary>
      /// Show a question message with a Yes button and a No button. No icon is displayed next to the header.
      /// </summary>
      public static void Question(Context aContext, string sTitle, int nMessageResID, 
                                  EventHandler<DialogClickEventArgs> fnYes, 
                                  EventHandler<DialogClickEventArgs> fnNo = null) {
         string sMessage = aContext.GetString(nMessageResID);
         Question(aContext, sTitle, sMessage, fnYes, fnNo);
      }

      /// <summary>
      /// Show a question message with a Yes button and a No button. A handler must be passed in the fnYes parameter,
      /// and a handler may be passed in the fnNo parameter. No icon is displayed next to the header.
      /// </summary>
      public static void Question(Context aContext, string sTitle, string sMessage, 
                                  EventHandler<DialogClickEventArgs> fnYes, 
                                  EventHandler<DialogClickEventArgs> fnNo = null) {
         AlertDialog.Builder aBuilder = CreateAlert(aContext, sTitle, false);
         aBuilder.SetMessage(sMessage);
         // Yes and No come from the app's own resources, not from the Android.Resource strings
         // used by the other dialogs.
         aBuilder.SetPositiveButton(Resource.String.Yes, fnYes);
         // A null fnNo leaves No as a button that only closes the dialog.
         aBuilder.SetNegativeButton(Resource.String.No, fnNo);
         aBuilder.Create().Show();
      }

      /// <summary>
      /// Show a message with a title and a list of items - selecting an item will also dismiss the dialog. If the
      /// built-in package resource integer ID is not passed in the nTitleResID parameter, only the message is shown
      /// and no title is displayed. A list of items must be passed either from a string array resource in the second
      /// parameter or a string array reference in the third parameter.
      /// </summary>
      public static void Choose(Context aContext, int nTitleResID, int nItemStringArrayResID, 
                                EventHandler<DialogClickEventArgs> fnEvent) {
         // The array is loaded from resources. A tap's Which value is the index into this array.
         string[] vsItemStrings = aContext.Resources.GetStringArray(nItemStringArrayResID);
         Choose(aContext, nTitleResID, vsItemStrings, fnEvent);
      }

      /// <summary>
      /// Show a message with a title and a list of items - selecting an item will also dismiss the dialog. If the
      /// built-in package resource integer ID is not passed in the nTitleResID parameter, only the message is shown
      /// and no title is displayed. A list of items must be passed either from a string array resource in the second
      /// parameter or a string array reference in the third parameter.
      /// </summary>
      public static void Choose(Context aContext, int nTitleResID, string[] vsItemStrings, 
                                EventHandler<DialogClickEventArgs> fnEvent) {
         string sTitle = aContext.GetString(nTitleResID);
         Choose(aContext, sTitle, vsItemStrings, fnEvent);
      }

      /// <summary>
      /// Show a message with a title and a list of items - selecting an item will also dismiss the dialog. If the
      /// built-in package resource integer ID is not passed in the nTitleResID parameter, only the message is shown
      /// and no title is displayed. A list of items must be passed either from a string array resource in the second
      /// parameter or a string array reference in the third parameter.
      /// </summary>
      public static void Choose(Context aContext, string sTitle, string[] vsItemStrings, 
                                                          EventHandler<DialogClickEventArgs> fnEvent) {
         // A list dialog shows no buttons. A tap selects an item and closes the dialog.
         AlertDialog.Builder aBuilder = CreateAlert(aContext, sTitle, false);
         aBuilder.SetItems(vsItemStrings, fnEvent);
         AlertDialog aDialog = aBuilder.Create();
         // A touch outside closes the dialog without calling fnEvent.
         aDialog.SetCanceledOnTouchOutside(true);
         aDialog.Show();
      }

      /// <summary>
      /// Show a message with a title and a list of items - selecting an item will also dismiss the dialog. If the
      /// built-in package resource integer ID is not passed in the nTitleResID parameter, only the message is shown
      /// and no title is displayed. A item adapter must be passed either with a resource integer ID in the second
      /// parameter or as an instance in the fourth parameter.
      /// </summary>
      public static void Choose(Context aContext, int nTitleResID, IListAdapter aItemAdapter, 
                                EventHandler<DialogClickEventArgs> fnEvent) {
         string sTitle = aContext.GetString(nTitleResID);
         Choose(aContext, sTitle, aItemAdapter, fnEvent);
      }

      /// <summary>
      /// Show a message with a title and a list of items - selecting an item will also dismiss the dialog. If the
      /// built-in package resource integer ID is not passed in the nTitleResID parameter, only the message is shown
      /// and no title is displayed. A item adapter must be passed either with a resource integer ID in the second
      /// parameter or as an instance in the fourth parameter.
      /// </summary>
      public static void Choose(Context aContext, string sTitle, 
                                  IListAdapter aItemAdapter, EventHandler<DialogClickEventArgs> fnEvent) {
         AlertDialog.Builder aBuilder = CreateAlert(aContext, sTitle, false);
         // The adapter supplies the rows, and Which is the tapped adapter position.
         aBuilder.SetAdapter(aItemAdapter, fnEvent);
         AlertDialog aDialog = aBuilder.Create();
         aDialog.SetCanceledOnTouchOutside(true);
         aDialog.Show();
      }
      
      /// <summary>
      /// Create an AlertDialog.Builder instance with the specified title and no alert icon.
      /// Typically used for alerts and question dialogs.
      /// </summary>
      public static AlertDialog.Builder CreateAlert(Context aContext, int nTitleResID) {
         string sTitle = aContext.GetString(nTitleResID);
         return CreateAlert(aContext, sTitle, false);
      }

      /// <summary>
      /// Create an AlertDialog.Builder instance. If fAlertIcon is true, the alert dialog built with Create() and
      /// shown with Show() will have the Android alert icon shown next to the title. Typically used for alerts and
      /// question dialogs.
      /// </summary>
      public static AlertDialog.Builder CreateAlert(Context aContext, string sTitle = null, bool fAlertIcon = false) {
         // The builder is returned unshown, so callers can add buttons or items before Create.
         AlertDialog.Builder aBuilder = new AlertDialog.Builder(aContext);
         // A null title leaves the dialog without a title bar.
         if (sTitle != null) {
            aBuilder.SetTitle(sTitle);
         }
         if (fAlertIcon) {
            // From API level 11 the icon comes from the theme's alert attribute. Older versions
            // use the fixed system drawable.
            if (Bot.Android(11)) {
               _SetThemedAlertIcon(aBuilder);
            } else {
               aBuilder.SetIcon(Android.Resource.Drawable.IcDialogAlert);
            }
         }
         return aBuilder;
      }

      /// <summary>
      /// Rather than using the system alert icon, we can use the themed alert icon. However, sometimes this isn't
      /// found (in early version of Android 3.X, probably other OS versions too).
      /// </summary>
      private static void _SetThemedAlertIcon(AlertDialog.Builder aBuilder) {
         // The icon is resolved from the current theme's AlertDialogIcon attribute.
         aBuilder.SetIconAttribute(Android.Resource.Attribute.AlertDialogIcon);
      }
      
   }
}
