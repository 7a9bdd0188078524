/*
 * Shows an indeterminate, optionally cancelable progress dialog as a DialogFragment and lets
 * static callers dismiss it later without holding a reference. The caption, text and cancel flag
 * travel in the fragment's argument bundle so they survive recreation. A static field remembers
 * the current host activity so DismissCurrentInstance can find the dialog by its tag. Only one
 * host is remembered at a time.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using AndroidX.Fragment.App;

namespace Galvira.BotUtil
{
    public class BotProgressDialog :
        AndroidX.Fragment.App.DialogFragment
    {
        const string KEY_CAPTION = "Caption";
        const string KEY_TEXT = "Text";
        const string KEY_CANCELABLE = "Cancelable";
        
        /// <summary>
        /// Set on show and on attach, cleared on dismiss and destroy; it is shared by every
        /// instance.
        /// </summary>
        static FragmentActivity g_aHostActivity;


        public const string TAG = "BotProgressDialog";

        public static BotProgressDialog NewInstance(string sCaption, string sText, bool fCancelable)
        {
            var aInstance = new BotProgressDialog();
            var aArgs = new Bundle();
            if (!string.IsNullOrEmpty(sCaption))
            {
                aArgs.PutString(BotProgressDialog.KEY_CAPTION, sCaption);
            }
            // An empty or null caption is not stored, and OnCreateDialog then skips the title; the
            // text is stored even when null.
            aArgs.PutString(BotProgressDialog.KEY_TEXT, sText);
            aArgs.PutBoolean(BotProgressDialog.KEY_CANCELABLE, fCancelable);
            aInstance.Arguments = aArgs;
            return aInstance;
        }

        public static void ShowNewInstance(FragmentActivity aHostActivity, string sCaption, string sText, bool fCancelable)
        {
            var aInstance = BotProgressDialog.NewInstance(sCaption, sText, fCancelable);
            BotProgressDialog.g_aHostActivity = aHostActivity;
            // The dialog is added under TAG, which DismissCurrentInstance later uses to find it.
            aInstance.ShowAllowingStateLoss(aHostActivity.SupportFragmentManager);
        }

        public static void DismissCurrentInstance()
        {
            var aFragmentManager = BotProgressDialog.g_aHostActivity?.SupportFragmentManager;
            // Run any pending add transaction first, so a dialog that was just shown can be found.
            aFragmentManager?.ExecutePendingTransactions();
            var aInstance = aFragmentManager?.FindFragmentByTag(BotProgressDialog.TAG) as BotProgressDialog;
            // The host is cleared even when no dialog is found, so a second dismiss call does
            // nothing.
            BotProgressDialog.g_aHostActivity = null;
            if (aInstance != null)
            {
                aInstance.DismissAllowingStateLoss();
            }
        }

        // Implementation
        public void ShowAllowingStateLoss(AndroidX.Fragment.App.FragmentManager fm)
        {
            // Run dialog show operation bypassing IllegalStateException (if any)
            var aTransaction = fm.BeginTransaction();
            aTransaction.Add(this, BotProgressDialog.TAG);
            // Committing with state loss allowed avoids the exception once the activity has saved
            // its state, but a dialog shown this way can be lost if the activity is later
            // restored.
            aTransaction.CommitAllowingStateLoss();
        }

        // Overridden: DialogFragment
        public override void OnAttach(Context aContext)
        {
            base.OnAttach(aContext);
            var aFragmentActivity = aContext as FragmentActivity;
            if (aFragmentActivity != null)
            {
                // After a configuration change the recreated fragment attaches to the new
                // activity, and this keeps the static host pointing at it.
                BotProgressDialog.g_aHostActivity = aFragmentActivity;
            }
        }

        // Overridden: DialogFragment
        public override Dialog OnCreateDialog(Bundle aSavedInstanceState)
        {
            var aArgs = this.Arguments;
            var sCaption = aArgs.GetString(BotProgressDialog.KEY_CAPTION);
            var sText = aArgs.GetString(BotProgressDialog.KEY_TEXT);
            var fCancelable = aArgs.GetBoolean(BotProgressDialog.KEY_CANCELABLE);

            var aProgressDialog = new ProgressDialog(this.Activity);
            if (!string.IsNullOrEmpty(sCaption))
            {
                aProgressDialog.SetTitle(sCaption);
            }
            aProgressDialog.SetMessage(sText);
            aProgressDialog.Indeterminate = true;
            // Cancelable is set on the fragment rather than on the dialog; DialogFragment applies
            // it to the dialog it shows.
            this.Cancelable = fCancelable;
            return aProgressDialog;
        }

        // Overridden: DialogFragment
        public override void OnCancel(Android.Content.IDialogInterface aDialog)
        {
            var aListener = this.Activity as IBotProgressDialogActivity;
            if (aListener != null)
            {
                // The host activity is told about the cancel only when it implements
                // IBotProgressDialogActivity; the dialog is dismissed either way.
                aListener.OnProgressDialogCancel();
            }
            this.Dismiss();
        }

        // Overridden: Fragment
        public override void OnDestroy()
        {
            base.OnDestroy();
            // This also runs when the activity is recreated, before the new fragment's OnAttach
            // sets the host again.
            BotProgressDialog.g_aHostActivity = null;
        }
    }
}
