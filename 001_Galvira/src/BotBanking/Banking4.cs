using System;
using System.Collections.Concurrent;
using System.Reflection;

using Android;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Util;

using Galvira.AppBase;
using Galvira.Cloud;
using Galvira.FinModel;
using Galvira.FinModelClient;
using Galvira.BankingForms;
using Galvira.BotBanking.Shared;
using Galvira.BotBanking.Vision;

using Log = Android.Util.Log;
    
namespace Galvira.BotBanking
{
    /// <summary>
    /// The Java class name set here must match the application name the manifest refers to.
    /// </summary>
    [Application(Name="galvira.Banking4")]
    public class Banking4 : Application
    {
        public Banking4(){
        }

        /// <summary>
        /// The Android runtime uses this constructor when it wraps an existing Java instance, so it
        /// must keep this signature.
        /// </summary>
        public Banking4( IntPtr pJavaReference, JniHandleOwnership nTransfer) : base( pJavaReference, nTransfer)
        {
        }

        /// Application fires OnCreate before any activity starts.
        /// This is single place we can do initialization before Views are instantiated.
        public override void OnCreate()
        {
            App.SetAppSingleton( new Galvira.AppBase.AppImpl(), Assembly.GetExecutingAssembly());
            CloudGlue.Starter = new MainGlue();
            GrabPaymt.PhotoGrabber = new PhotoRemittGrabber();
            GrabPaymt.QRCodeGrabber = new QRCodeGrabber();

            FimTelemetryService.Install();

            ModelLicense.Singleton = new ModelLicensePlayStore(); // this will trigger PlayStore App License check
            base.OnCreate();
        }

    }

    /// This is the singleton ModelLicense instance. It has access to a 
    /// PlayStore license object, when available.
    public class ModelLicensePlayStore : ModelLicense 
    {
        
        public ModelLicensePlayStore()
        {
            // Start a background check for License state.
            AppPlayStore.StartCheckPlayStoreLicense( false);
        }
        
        public override bool HasBanking {
            get {
                var license = AppPlayStore.PlayStoreLicense;
                // Banking stays enabled while the license is null (background check still running)
                // or has any result other than NotLicensed; only a completed NotLicensed result
                // disables it.
                return! (license != null && license.LicenseResult == AppPlayStoreLicenseResult.NotLicensed);
            }
        }
        
        /// Show nag for pay license subscription

        public override void AppendNoBankingDocketMessages( OnlineScript aScript)
        {
            // The application context is used so the strings resolve even when no activity is
            // running.
            var androidCtx = global::Android.App.Application.Context;     
            aScript.DocketAppend(OnlineDocketIcon.Checkmark, androidCtx.GetString( Resource.String.NotLicensedApp));
            aScript.DocketAppend(OnlineDocketIcon.ShoppingCart, androidCtx.GetString( Resource.String.BankingNotLicensed));
        }


    }
}
