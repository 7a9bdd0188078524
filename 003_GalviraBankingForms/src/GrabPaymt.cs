using Android.App;
using Android.Content;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using Galvira.FinModel;
using System.Linq;
using SysIOS = System.IO;
using Fragment = AndroidX.Fragment.App.Fragment;

namespace Galvira.BankingForms {
	#region GrabPaymt class

	/// <summary>Provides base implementation for auto-grab features.</summary>
	public abstract class GrabPaymt : IGrabPaymt {
		/// <summary>
		/// Static grabbers are set once by the app; CanGrabQR and CanGrabPhoto stay false until
		/// they are set.
		/// </summary>
		private static IGrabPaymt g_aPhotoGrabber;
		private static IGrabPaymt g_aQRCodeGrabber;
		private int m_nRequestCode;


		/// <summary>Implemented by subclasses to continue processing activity results from a grab launch.</summary>
		/// <param name="nResultCode">Grab activity result code.</param>
		/// <param name="aResultIntent">Grab activity result intent.</param>
		/// <returns>The grab result, which typically is either a success with imported transactions, or a failure.</returns>
		protected abstract PaymtGrabResult OnContinueGrab(Result nResultCode, Intent aResultIntent);


		public static IGrabPaymt PhotoGrabber {
			get { return g_aPhotoGrabber; }
			set { g_aPhotoGrabber = value; }
		}


		public static IGrabPaymt QRCodeGrabber {
			get { return g_aQRCodeGrabber; }
			set { g_aQRCodeGrabber = value; }
		}


		/// <summary>Indicates whether the QR-code grabber is available on this device.</summary>
		public static bool CanGrabQR {
			get { return g_aQRCodeGrabber != null && _HasCamera(); }
		}


		/// <summary>Indicates whether the photo grabber is available on this device.</summary>
		public static bool CanGrabPhoto {
			get { return g_aPhotoGrabber != null && _HasCamera(); }
		}


		// IGrabPaymt implementation...


		public bool IsActive {
			// A nonzero request code marks a grab in flight, so a request code of 0 can never be
			// used to start a grab.
			get { return m_nRequestCode != 0; }
		}


		public int RequestCode {
			get { return m_nRequestCode; }
		}


		public PaymtGrabResult StartGrab(Activity aParentActivity, Fragment aFromFragment, int nRequestCode) {
			// Check whether a grab is already in progress...

			if (m_nRequestCode != 0) {
				return PaymtGrabResult.Cancelled;
			}

			// Check whether CAMERA permission is granted...

			Android.Content.PM.Permission nStatus = ContextCompat.CheckSelfPermission(aParentActivity, Android.Manifest.Permission.Camera);
			if (nStatus != Android.Content.PM.Permission.Granted) {
				string[] aPermissions = new string[] { Android.Manifest.Permission.Camera };
				// The permission request reuses the grab's request code, and the caller must start
				// the grab again once permission is granted; the code is not recorded as active
				// here.
				ActivityCompat.RequestPermissions(aParentActivity, aPermissions, nRequestCode);
				return new PaymtGrabResult(PaymtGrabResultCode.AwaitingPermission);
			}

			// Ensure any prior grab is cleared from memory...

			OnClear();

			// Launch grab activity...

			m_nRequestCode = nRequestCode;
			PaymtGrabResult aResult;

			// If launching throws, the active flag is reset so a later grab is not refused as
			// already in progress.
			try {
				aResult = OnStartGrab(aParentActivity, aFromFragment, nRequestCode);
			} catch {
				aResult = PaymtGrabResult.Cancelled;
				m_nRequestCode = 0;
			}
			_ToastErrorMessage(aResult);
			return aResult;
		}


		public PaymtGrabResult ContinueGrab(Result nResultCode, Intent aResultIntent) {
			PaymtGrabResult aResult;

			try {
				if (nResultCode == Result.Canceled) {
					aResult = PaymtGrabResult.Cancelled;
					m_nRequestCode = 0;
				}
				else {
					aResult = OnContinueGrab(nResultCode, aResultIntent);
					// A ConsentActivity result means another activity was launched, so the grab
					// stays active for its result; any other result ends the grab.
					if (aResult.ResultCode != PaymtGrabResultCode.ConsentActivity) {
						m_nRequestCode = 0;
					}
				}
			} catch {
				aResult = PaymtGrabResult.Cancelled;
				m_nRequestCode = 0;
			}
			_ToastErrorMessage(aResult);
			return aResult;
		}


		// Subclass overrides...


		/// <summary>Implemented by subclasses to clear grab resources in preparation for another grab.</summary>
		protected virtual void OnClear() {
		}


		/// <summary>Create intent to launch consent activity for grabbing images.</summary>
		protected virtual Intent OnCreateStartIntent(Activity aParentActivity) {
			return null;
		}


		/// <summary>Start consent activity for grabbing images.</summary>
		/// <param name="aParentActivity">Activity requesting the start launch.</param>
		/// <param name="aFromFragment">Fragment requesting the start launch, or null.</param>
		/// <param name="nRequestCode">Request code for handling to activity result.</param>
		/// <returns>The result of the start launch, which could be in progress or successful.</returns>
		protected virtual PaymtGrabResult OnStartGrab(Activity aParentActivity, Fragment aFromFragment, int nRequestCode) {
			Intent aStartIntent = OnCreateStartIntent(aParentActivity);
			if (aFromFragment != null) {
				aFromFragment.StartActivityForResult(aStartIntent, nRequestCode);
			}
			else {
				aParentActivity.StartActivityForResult(aStartIntent, nRequestCode);
			}
			return new PaymtGrabResult(PaymtGrabResultCode.ConsentActivity);
		}


		// Private methods...


		private static bool _HasCamera() {
			// Checks only that the device has a camera, not that the permission is granted.
			return Application.Context.PackageManager.HasSystemFeature(Android.Content.PM.PackageManager.FeatureCamera);
		}


		/// <summary>Display given grab error message as a toast, if any.</summary>
		private static void _ToastErrorMessage(PaymtGrabResult aGrabResult) {
			if (aGrabResult.ResultCode == PaymtGrabResultCode.Error && !string.IsNullOrEmpty(aGrabResult.ErrorMessage)) {
				Android.Widget.Toast.MakeText(Application.Context, aGrabResult.ErrorMessage, Android.Widget.ToastLength.Long).Show();
			}
		}
	}

	#endregion
}
