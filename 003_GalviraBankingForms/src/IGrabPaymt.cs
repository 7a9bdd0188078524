/*
 * Contract for grabbing a payment in two steps. StartGrab gets the parent activity, a fragment and
 * a request code; ContinueGrab later gets the Android result code and intent.
 */
using Galvira.FinModel;
using Android.Content;
using AndroidX.Fragment.App;
using Android.App;
using Android.Graphics;
using Java.Net;

namespace Galvira.BankingForms
{
    public interface IGrabPaymt
    {
        bool IsActive { get; }

        int RequestCode { get; }

        PaymtGrabResult StartGrab(Activity aParentActivity, AndroidX.Fragment.App.Fragment aFromFragment, int nRequestCode);
        PaymtGrabResult ContinueGrab(Result nResultCode, Intent aResultIntent);
    }
}
