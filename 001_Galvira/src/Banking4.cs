/*
 * Sets up app-wide hooks at startup before the base startup runs: it registers the main activity,
 * stops the replenish service, installs photo and QR payment grabbers, sets the model server and
 * installs a license object. That license object starts a store license check and reports banking
 * as available unless the check says NotLicensed.
 */
using System;
using Android.App;

using Android.Content;
using Android.Runtime;

using Galvira;
using Galvira.AppBase;
using Galvira.BankingReplenish;
using Galvira.BankingVision;
using Galvira.BankingForms;
using Galvira.Cloud;
using Galvira.FinModel;
using Galvira.FinModelClient;

namespace Galvira {

    [Application(Name = "galvira.Banking4")]
    public class Banking4 : Application {
        public Banking4() {
        }
        /// <summary>
        /// Constructor the Android runtime uses when wrapping an existing Java instance from a JNI
        /// handle.
        /// </summary>
        public Banking4(IntPtr pJavaReference, JniHandleOwnership nTransfer) : base(pJavaReference, nTransfer) {
        }

        public override void OnCreate() {

            CloudGlue.RegisterMainActivity(typeof(Galvira.Banking.MainActivity));

            ReplenishService.KillService();

            GrabPaymt.PhotoGrabber = new PhotoRemittGrabber();
            GrabPaymt.QRCodeGrabber = new QRCodeGrabber();

            Model.FinModelServer = new FimService();

            ModelLicense.Singleton = new ModelLicensePlayStore();

            base.OnCreate();
        }
    }

    public class ModelLicensePlayStore : ModelLicense {

        public ModelLicensePlayStore() {

            // The check starts when the object is built, so the license may still be null when
            // first read.
            AppPlayStore.StartCheckPlayStoreLicense(false);
        }

        public override bool HasBanking {
            get {
                AppPlayStoreLicense lic = AppPlayStore.PlayStoreLicense;

                // A null license counts as licensed; only an explicit NotLicensed result turns
                // banking off.
                return lic == null || lic.LicenseResult != AppPlayStoreLicenseResult.NotLicensed;
            }
        }

        /// <summary>
        /// Adds a warning line and a payday line, both read from the application's string
        /// resources.
        /// </summary>
        public override void AppendNoBankingDocketMessages(OnlineScript aScript) {

            Context  app = Application.Context;
            aScript.DocketAppend(OnlineDocketIcon.Warning, app.GetString(Resource.String.NoBankingA));
            aScript.DocketAppend(OnlineDocketIcon.Payday,  app.GetString(Resource.String.NoBankingB));
        }
    }
}
