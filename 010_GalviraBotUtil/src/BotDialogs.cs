/*
 * Shows common modal dialogs (alert, info, OK/Cancel confirmation, Yes/No question, and item
 * chooser) in a single call. Each overload that takes resource IDs turns them into strings with
 * Context.GetString, then hands off to the overload of the same kind that takes only strings. That
 * overload gets a builder from CreateAlert, adds the message and buttons, then creates and shows
 * the dialog. Each method returns as soon as the dialog is shown, so results arrive only through
 * the click handlers.
 */
using System;
using Android.Content;
using Android.Widget;
using AndroidX.AppCompat.App;
using Android.App;

namespace Galvira.BotUtil
{

public static class BotDialogs
{
    /// <summary>
    /// Alert takes the message before the title, while Confirm and Question take the title first.
    /// Mixing up two int IDs still compiles, so check the order.
    /// </summary>
    public static void Alert(Context aContext, int nMessageResID, int nTitleResID = global::Android.Resource.String.DialogAlertTitle, EventHandler<DialogClickEventArgs> fnOK = null)
    {
        string sTitle = aContext.GetString(nTitleResID);
        string sMessage = aContext.GetString(nMessageResID);
        Alert(aContext, sMessage, sTitle, fnOK);
    }

    public static void Alert(Context aContext, string sMessage, int nTitleResID = global::Android.Resource.String.DialogAlertTitle, EventHandler<DialogClickEventArgs> fnOK = null)
    {
        string sTitle = aContext.GetString(nTitleResID);
        Alert(aContext, sMessage, sTitle, fnOK);
    }

    public static void Alert(Context aContext, int nMessageResID, string sTitle, EventHandler<DialogClickEventArgs> fnOK = null)
    {
        string sMessage = aContext.GetString(nMessageResID);
        Alert(aContext, sMessage, sTitle, fnOK);
    }

    public static void Alert(Context aContext, string sMessage, string sTitle, EventHandler<DialogClickEventArgs> fnOK = null)
    {
        // Only Alert passes true here, so it alone shows the theme's alert-dialog icon.
        var aBuilder = BotDialogs.CreateAlert(aContext, sTitle, true);
        // fnOK may be null. The OK button is still added, and its click is not reported to the
        // caller.
        aBuilder.SetPositiveButton(global::Android.Resource.String.Ok, fnOK);
        aBuilder.SetMessage(sMessage);
        Dialog aDialog = aBuilder.Create();
        aDialog.Show();
    }

    public static void Info(Context aContext, int nMessageResID, EventHandler<DialogClickEventArgs> fnOK = null)
    {
        string sMessage = aContext.GetString(nMessageResID);
        Info(aContext, sMessage, null, fnOK);
    }

    public static void Info(Context aContext, int nMessageResID, string sTitle, EventHandler<DialogClickEventArgs> fnOK = null)
    {
        string sMessage = aContext.GetString(nMessageResID);
        Info(aContext, sMessage, sTitle, fnOK);
    }

    /// <summary>
    /// With no title given, CreateAlert skips SetTitle, so the dialog shows only the message and
    /// OK.
    /// </summary>
    public static void Info(Context aContext, string sMessage, string sTitle = null, EventHandler<DialogClickEventArgs> fnOK = null)
    {
        var aBuilder = BotDialogs.CreateAlert(aContext, sTitle);
        aBuilder.SetPositiveButton(global::Android.Resource.String.Ok, fnOK);
        aBuilder.SetMessage(sMessage);
        Dialog aDialog = aBuilder.Create();
        aDialog.Show();
    }

    /// <summary>
    /// With only a message, the title falls back to the platform's standard alert title string.
    /// </summary>
    public static void Confirm(Context aContext, int nMessageResID, EventHandler<DialogClickEventArgs> fnConfirmed, EventHandler<DialogClickEventArgs> fnCancelled = null)
    {
        string sTitle = aContext.GetString(global::Android.Resource.String.DialogAlertTitle);
        string sMessage = aContext.GetString(nMessageResID);
        Confirm(aContext, sTitle, sMessage, fnConfirmed, fnCancelled);
    }

    public static void Confirm(Context aContext, string sMessage, EventHandler<DialogClickEventArgs> fnConfirmed, EventHandler<DialogClickEventArgs> fnCancelled = null)
    {
        string sTitle = aContext.GetString(global::Android.Resource.String.DialogAlertTitle);
        Confirm(aContext, sTitle, sMessage, fnConfirmed, fnCancelled);
    }

    public static void Confirm(Context aContext, int nTitleResID, int nMessageResID, EventHandler<DialogClickEventArgs> fnConfirmed, EventHandler<DialogClickEventArgs> fnCancelled = null)
    {
        string sTitle = aContext.GetString(nTitleResID);
        string sMessage = aContext.GetString(nMessageResID);
        Confirm(aContext, sTitle, sMessage, fnConfirmed, fnCancelled);
    }

    public static void Confirm(Context aContext, string sTitle, int nMessageResID, EventHandler<DialogClickEventArgs> fnConfirmed, EventHandler<DialogClickEventArgs> fnCancelled = null)
    {
        string sMessage = aContext.GetString(nMessageResID);
        Confirm(aContext, sTitle, sMessage, fnConfirmed, fnCancelled);
    }

    /// <summary>
    /// Confirm uses the platform's OK and Cancel labels. Question below uses the library's own yes
    /// and no strings instead.
    /// </summary>
    public static void Confirm(Context aContext, string sTitle, string sMessage, EventHandler<DialogClickEventArgs> fnConfirmed, EventHandler<DialogClickEventArgs> fnCancelled = null)
    {
        var aBuilder = BotDialogs.CreateAlert(aContext, sTitle);
        aBuilder.SetMessage(sMessage);
        aBuilder.SetPositiveButton(global::Android.Resource.String.Ok, fnConfirmed);
        // fnCancelled is optional. A null value still shows a Cancel button but reports nothing to
        // the caller.
        aBuilder.SetNegativeButton(global::Android.Resource.String.Cancel, fnCancelled);
        Dialog aDialog = aBuilder.Create();
        aDialog.Show();
    }

    public static void Question(Context aContext, int nTitleResID, int nMessageResID, EventHandler<DialogClickEventArgs> fnYes, EventHandler<DialogClickEventArgs> fnNo = null)
    {
        string sTitle = aContext.GetString(nTitleResID);
        string sMessage = aContext.GetString(nMessageResID);
        Question(aContext, sTitle, sMessage, fnYes, fnNo);
    }

    public static void Question(Context aContext, string sTitle, int nMessageResID, EventHandler<DialogClickEventArgs> fnYes, EventHandler<DialogClickEventArgs> fnNo = null)
    {
        string sMessage = aContext.GetString(nMessageResID);
        Question(aContext, sTitle, sMessage, fnYes, fnNo);
    }

    public static void Question(Context aContext, string sTitle, string sMessage, EventHandler<DialogClickEventArgs> fnYes, EventHandler<DialogClickEventArgs> fnNo = null)
    {
        var aBuilder = BotDialogs.CreateAlert(aContext, sTitle);
        aBuilder.SetMessage(sMessage);
        aBuilder.SetPositiveButton(Resource.String.bot_yes, fnYes);
        aBuilder.SetNegativeButton(Resource.String.bot_no, fnNo);
        Dialog aDialog = aBuilder.Create();
        aDialog.Show();
    }

    public static void Choose(Context aContext, int nTitleResID, int nItemStringArrayResID, EventHandler<DialogClickEventArgs> fnEvent)
    {
        // The items come from a string-array resource and are passed straight to the overload that
        // takes a string array.
        string[] vsItemStrings = aContext.Resources.GetStringArray(nItemStringArrayResID);
        Choose(aContext, nTitleResID, vsItemStrings, fnEvent);
    }

    public static void Choose(Context aContext, int nTitleResID, string[] vsItemStrings, EventHandler<DialogClickEventArgs> fnEvent)
    {
        string sTitle = aContext.GetString(nTitleResID);
        Choose(aContext, sTitle, vsItemStrings, fnEvent);
    }

    public static void Choose(Context aContext, string sTitle, string[] vsItemStrings, EventHandler<DialogClickEventArgs> fnEvent)
    {
        var aBuilder = BotDialogs.CreateAlert(aContext, sTitle);
        // The list replaces a message, and fnEvent receives the tapped item's position in its
        // Which property.
        aBuilder.SetItems(vsItemStrings, fnEvent);
        AndroidX.AppCompat.App.AlertDialog aDialog = aBuilder.Create();
        // The chooser has no buttons, so tapping outside is how the user leaves without choosing.
        // In that case fnEvent is not called.
        aDialog.SetCanceledOnTouchOutside(true);
        aDialog.Show();
    }

    public static void Choose(Context aContext, int nTitleResID, IListAdapter aItemAdapter, EventHandler<DialogClickEventArgs> fnEvent)
    {
        string sTitle = aContext.GetString(nTitleResID);
        Choose(aContext, sTitle, aItemAdapter, fnEvent);
    }

    public static void Choose(Context aContext, string sTitle, IListAdapter aItemAdapter, EventHandler<DialogClickEventArgs> fnEvent)
    {
        var aBuilder = BotDialogs.CreateAlert(aContext, sTitle);
        aBuilder.SetAdapter(aItemAdapter, fnEvent);
        AndroidX.AppCompat.App.AlertDialog aDialog = aBuilder.Create();
        aDialog.SetCanceledOnTouchOutside(true);
        aDialog.Show();
    }

    /// <summary>
    /// The returned builder is not shown yet. The caller adds content and buttons, then creates and
    /// shows the dialog itself.
    /// </summary>
    public static AndroidX.AppCompat.App.AlertDialog.Builder CreateAlert(Context aContext, int nTitleResID)
    {
        string sTitle = aContext.GetString(nTitleResID);
        var aBuilder = CreateAlert(aContext, sTitle);
        return aBuilder;
    }
    /// <summary>
    /// A null title leaves the builder's title unset instead of setting an empty one. fAlertIcon
    /// takes the icon from the theme's alertDialogIcon attribute.
    /// </summary>
    public static AndroidX.AppCompat.App.AlertDialog.Builder CreateAlert(Context aContext, string sTitle = null, bool fAlertIcon = false)
    {
        var aBuilder = new AndroidX.AppCompat.App.AlertDialog.Builder(aContext);
        if (sTitle != null)
        {
            aBuilder.SetTitle(sTitle);
        }
        if (fAlertIcon)
        {
            aBuilder.SetIconAttribute(global::Android.Resource.Attribute.AlertDialogIcon);
        }
        return aBuilder;
    }
}

}
