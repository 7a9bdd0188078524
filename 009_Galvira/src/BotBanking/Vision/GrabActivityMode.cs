using Android.App;
using Android.Runtime;
using Android.Views;
using Android.OS;
using Android.Content;
using Android.Widget;
using Android.Util;
using Android.Graphics;
using Android.Content.PM;

using Java.Util.Concurrent;

using Xamarin.Google.MLKit.Vision.Common;
using Xamarin.Google.MLKit.Vision.Text;
using Xamarin.Google.MLKit.Vision.BarCode;


using Galvira.AppBase;
using Galvira.BankingForms;
using Galvira.FinModel;
using Galvira.VisionML;
using Galvira.Swift;

namespace Galvira.BotBanking.Vision
{
    /// <summary>
    /// Steps the grab activity goes through, in order: take picture, wait for recognition, then let
    /// the user choose. Null is the zero default and marks an unset mode.
    /// </summary>
    internal enum GrabActivityMode
    {
        /// <summary>Should not happen.</summary>
        Null = 0,

        /// <summary>Start camera to take picture for remittance info.</summary>
        TakePicture,

        /// <summary>Wait for results of the on-device text recognizer.</summary>
        WaitTextRecognizer,

        /// <summary>Let user choose among all extracted payment data.</summary>
        ChooseData
    }
}
