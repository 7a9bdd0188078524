/*
 * Photographs a payment document, runs text recognition and QR-code scanning on each photo, and
 * lets the user pick a payee name, IBAN, invoice number, client number and amount from the
 * candidates found. Results from all photos build up in the static g_aCurrentGrab, which lives on
 * when the activity is re-created. Five GrabMatchesChip objects show each field's match list and
 * keep the user's choice. _UpdateMode moves the screen between taking a picture, waiting for
 * recognition and choosing data, and sets which views are visible in each. The Next button returns
 * the chosen values as Intent extras.
 */
using System;
using System.Linq;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Hardware;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Gms.Tasks;
using Android.Runtime;
using Java.Lang;
using Xamarin.Google.MLKit.Vision.BarCode;
using Xamarin.Google.MLKit.Vision.Common;
using Xamarin.Google.MLKit.Vision.Text;

using Galvira.AppBase;
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.VisionML;
using Galvira.VisionML.Banking;

namespace Galvira.BotBanking.Vision
{
	// === GrabActivity ===

	[Activity(Theme = "@style/photoactivity", WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ScreenOrientation = ScreenOrientation.Portrait)]
	public class GrabActivity : BotCameraActivity
	{
		/// <summary>
		/// Bundle keys for saving and restoring the five chip selections and the current mode; they
		/// are never put into an Intent.
		/// </summary>
		public const string		INTENT_EXTRA_PAYEENAMESELECTION = "INTENT_EXTRA_PAYEENAMESELECTION";
		public const string		INTENT_EXTRA_PAYEEIBANSELECTION = "INTENT_EXTRA_PAYEEIBANSELECTION";
		public const string		INTENT_EXTRA_INVOICENUMBERSELECTION = "INTENT_EXTRA_INVOICENUMBERSELECTION";
		public const string		INTENT_EXTRA_CUSTOMERNUMBERSELECTION = "INTENT_EXTRA_CUSTOMERNUMBERSELECTION";
		public const string		INTENT_EXTRA_AMOUNTSELECTION = "INTENT_EXTRA_AMOUNTSELECTION";
		public const string		INTENT_EXTRA_MODE = "INTENT_EXTRA_MODE";

		/// <summary>
		/// Extra names of the result Intent built by NextButton_Click; the amount goes out as an
		/// int of cents, the rest as strings.
		/// </summary>
		public const string		INTENT_EXTRA_PAYEENAME = "INTENT_EXTRA_PAYEENAME";
		public const string		INTENT_EXTRA_PAYEEIBAN = "INTENT_EXTRA_PAYEEIBAN";
		public const string		INTENT_EXTRA_INVOICENUMBER = "INTENT_EXTRA_INVOICENUMBER";
		public const string		INTENT_EXTRA_CLIENTNUMBER = "INTENT_EXTRA_CLIENTNUMBER";
		public const string		INTENT_EXTRA_AMOUNT = "INTENT_EXTRA_AMOUNT";

		public GrabActivity()
			: base(Resource.Layout.grabactivity, Resource.Id.grabactivity_preview, false, Android.Hardware.Camera.Parameters.FlashModeOn)
		{
			// The static listeners find this instance through this field. It is set in the
			// constructor, so it is in place before any recognition callback can arrive.
			g_aCurrentGrabActivity = this;
		}
		
		// === Lifecycle-Functions ===

		protected override void OnCreate(Bundle aSavedInstanceState)
		{
			base.OnCreate(aSavedInstanceState);

			// Create a new GrabPhoto in a new instance, or when no grab survived the re-creation
			if (aSavedInstanceState == null || g_aCurrentGrab == null)
			{
				// When the activity is re-created, the existing grab is kept, so matches from
				// earlier photos stay available.
				g_aCurrentGrab = new VisionPaymtGrabPhoto();
			}

			// Find all UI elements used by this activity
			m_aPhotoFrame = FindViewById<ImageView>(Resource.Id.grabactivity_photoframe);
			m_aCancelButton = FindViewById<ImageButton>(Resource.Id.grabactivity_cancelbutton);
			m_aCancelButton.Click += CancelButton_Click;
			m_aAddButton = FindViewById<ImageButton>(Resource.Id.grabactivity_addbutton);
			m_aAddButton.Click += AddButton_Click;
			m_aTriggerButton = FindViewById<ImageButton>(Resource.Id.grabactivity_triggerbutton);
			m_aTriggerButton.Click += TriggerButton_Click;
			m_aProgressBar = FindViewById<ProgressBar>(Resource.Id.grabactivity_progressbar);
			m_aNextButton = FindViewById<ImageButton>(Resource.Id.grabactivity_nextbutton);
			m_aNextButton.Click += NextButton_Click;
			m_aChipsLayout = FindViewById<LinearLayout>(Resource.Id.grabactivity_chips);

			// Create and initialize grab chips
			m_aPayeeNameChip = new GrabMatchesChip(this, VisionPaymtGrabPhotoFieldKind.PayeeName, Resource.Id.grabactivity_payeenamechip);
			m_aPayeeIbanChip = new GrabMatchesChip(this, VisionPaymtGrabPhotoFieldKind.PayeeIban, Resource.Id.grabactivity_payeeibanchip);
			m_aInvoiceNumberChip = new GrabMatchesChip(this, VisionPaymtGrabPhotoFieldKind.InvoiceNumber, Resource.Id.grabactivity_invoicenumberchip);
			m_aClientNumberChip = new GrabMatchesChip(this, VisionPaymtGrabPhotoFieldKind.ClientNumber, Resource.Id.grabactivity_clientnumberchip);
			m_aAmountChip = new GrabMatchesChip(this, VisionPaymtGrabPhotoFieldKind.Amount, Resource.Id.grabactivity_amountchip);

			// Update chips from current picture
			_UpdateChips();

			// Start picture-taking mode only in a new instance (not when the activity has just been re-created)
			if (aSavedInstanceState == null)
			{
				_StartTakePicture();
			}
		}

		protected override void OnRestoreInstanceState(Bundle aBundle)
		{
			base.OnRestoreInstanceState(aBundle);
			// Android calls this after OnCreate, so the chips already hold their lists. Restoring
			// the indices any earlier would be undone, because the GrabMatch setter resets the
			// selection to 0.
			_LoadInstanceState(aBundle);
		}

		protected override void OnSaveInstanceState(Bundle aBundle)
		{
			_SaveInstanceState(aBundle);
			base.OnSaveInstanceState(aBundle);
		}

		public override void OnBackPressed()
		{
			// Back while taking a further photo, with results already found, returns to the choice
			// screen instead of leaving.
			if (m_nMode == GrabActivityMode.TakePicture && !g_aCurrentGrab.IsEmpty)
			{
				_UpdateMode(GrabActivityMode.ChooseData);
			}
			else
			{
				base.OnBackPressed();
			}
		}

		protected override void OnDestroy()
		{
			if (m_aCancelButton != null)
			{
				m_aCancelButton.Click -= CancelButton_Click;
				m_aCancelButton = null;
			}

			if (m_aAddButton != null)
			{
				m_aAddButton.Click -= AddButton_Click;
				m_aAddButton = null;
			}

			if (m_aTriggerButton != null)
			{
				m_aTriggerButton.Click -= TriggerButton_Click;
				m_aTriggerButton = null;
			}

			if (m_aNextButton != null)
			{
				m_aNextButton.Click -= NextButton_Click;
				m_aNextButton = null;
			}

			m_aPayeeNameChip = null;
			m_aPayeeIbanChip = null;
			m_aInvoiceNumberChip = null;
			m_aClientNumberChip = null;
			m_aAmountChip = null;
			m_aProgressBar = null;

			// Once this is null, recognition callbacks that arrive after destruction are dropped
			// by the null-conditional calls in the listeners.
			g_aCurrentGrabActivity = null;

			// The accumulated grab is dropped only when the activity is really finishing. When it
			// is destroyed for re-creation, the grab stays for the new instance.
			if (IsFinishing)
			{
				g_aCurrentGrab = null;
			}

			base.OnDestroy();
		}

		protected override void OnPicture(byte[] vbData, Android.Hardware.Camera aCamera)
		{
			// The base class delivers the taken photo as encoded bytes, and these go to both
			// recognizers.
			_StartTextRecognizer(vbData);
		}

		// === TextRecognizer ===

		private class TextRecogListener : Java.Lang.Object, IOnSuccessListener, IOnFailureListener
		{
			public void OnSuccess(Java.Lang.Object aResult)
			{
				// The static field is read at callback time rather than captured, so the result
				// goes to whichever instance is live.
				GrabActivity aCurrentGrabActivity = GrabActivity.g_aCurrentGrabActivity;
				aCurrentGrabActivity?.OnTextRecogSuccess(aResult);
			}

			public void OnFailure(Java.Lang.Exception x)
			{
				GrabActivity aCurrentGrabActivity = GrabActivity.g_aCurrentGrabActivity;
				aCurrentGrabActivity?.OnTextRecogFailure(x);
			}
		}
		/// <summary>
		/// One shared listener serves every recognition request and holds no reference to an
		/// activity.
		/// </summary>
		private static TextRecogListener g_aTextRecogListener = new TextRecogListener();

		public void OnTextRecogSuccess(Java.Lang.Object aResult)
		{
			// Results are applied only while waiting for recognition; in any other mode they are
			// ignored.
			if (m_nMode == GrabActivityMode.WaitTextRecognizer)
			{
				Text x = aResult as Text;
				if (x != null)
				{
					// The recognized text is converted using the photo's dimensions and merged
					// into the matches from earlier photos.
					TextRecogDocument aTextRecogDocument = TextRecogDocumentHelper.ConvertVisionDocument(x, PictureWidth, PictureHeight);
					g_aCurrentGrab.AddGrab(aTextRecogDocument);
					_UpdateChips();

					// IsEmpty checks the accumulated grab, not just this photo. A photo that adds
					// nothing still leads to the choice screen if earlier photos found data.
					if (!g_aCurrentGrab.IsEmpty)
					{
						_UpdateMode(GrabActivityMode.ChooseData);
						return;
					}
				}

				// Reached when the result is not a Text or the grab is still empty; the camera
				// restarts for another try.
				Toast.MakeText(this, Resource.String.grabactivity_textrecognizerfoundnothing, ToastLength.Long).Show();
				_StartTakePicture();
			}				
		}

		public void OnTextRecogFailure(Java.Lang.Exception x)
		{
			// Unlike the success path, a failure is handled in any mode and always returns to
			// taking a picture.
			Toast.MakeText(this, Resource.String.grabactivity_textrecognizerfailed, ToastLength.Long).Show();
			App.Singleton.Logging.Exception(x, "TextRecognizer.OnTextRecogFailure()");
			_StartTakePicture();
		}

		// === Barcode-Listener ===

		private class BarcodeListener : Java.Lang.Object, IOnSuccessListener, IOnFailureListener
		{
			public void OnSuccess(Java.Lang.Object aResult)
			{
				GrabActivity aCurrentGrabActivity = GrabActivity.g_aCurrentGrabActivity;
				aCurrentGrabActivity?.OnBarcodeSuccess(aResult);
			}

			public void OnFailure(Java.Lang.Exception x)
			{
				GrabActivity aCurrentGrabActivity = GrabActivity.g_aCurrentGrabActivity;
				aCurrentGrabActivity?.OnBarcodeFailure(x);
			}
		}
		private static BarcodeListener g_aBarcodeListener = new BarcodeListener();

		/// <summary>
		/// Runs alongside text recognition with no mode check, and only the first barcode in the
		/// list is used. Its text is parsed as a payment code, and each non-empty value is inserted
		/// into the matching field list. The EndToEndId goes to the invoice-number list and the
		/// purpose string to the client-number list. An amount of zero counts as absent.
		/// </summary>
		public void OnBarcodeSuccess(Java.Lang.Object aResult)
		{
			JavaList vBarcodeList = aResult as JavaList;
			if (vBarcodeList != null && vBarcodeList.Count > 0)
			{
				Barcode aBarcode = vBarcodeList.Get(0) as Barcode;
				if (aBarcode != null)
				{
					TextRecogElement aTextRecogElement = TextRecogDocumentHelper.ConvertVisionBarcode(aBarcode);
					PaymtGrabResult eResult = PaymtGrabber.GrabQrCode(aTextRecogElement.Text);
					if (eResult.IsSuccess)
					{
						PaymtGrab aPaymt = eResult.ResultPaymt;
						if (!string.IsNullOrEmpty(aPaymt.Name))
						{
							g_aCurrentGrab.PayeeNameMatchList.InsertMatch(VisionPaymtGrabMatch.CreatePayeeNameMatch(aTextRecogElement, aPaymt.Name, int.MaxValue));
						}
						if (!string.IsNullOrEmpty(aPaymt.IBAN))
						{
							g_aCurrentGrab.PayeeIbanMatchList.InsertMatch(VisionPaymtGrabMatch.CreatePayeeIbanMatch(aTextRecogElement, aPaymt.IBAN, int.MaxValue));
						}
						if (!string.IsNullOrEmpty(aPaymt.EndToEndId))
						{
							g_aCurrentGrab.InvoiceNoMatchList.InsertMatch(new TextRecogMatch(aTextRecogElement, int.MaxValue, aPaymt.EndToEndId, null));
						}
						if (!string.IsNullOrEmpty(aPaymt.PaymtPurposeDisplayString))
						{
							g_aCurrentGrab.ClientNoMatchList.InsertMatch(new TextRecogMatch(aTextRecogElement, int.MaxValue, aPaymt.PaymtPurposeDisplayString, null));
						}
						if (aPaymt.Amount != 0.0M)
						{
							g_aCurrentGrab.AmountMatchList.InsertMatch(VisionPaymtGrabMatch.CreateAmountMatch(aTextRecogElement, aPaymt.Amount, int.MaxValue));
						}
						// Refreshing the chips resets every visible chip's selection to its first
						// match.
						_UpdateChips();
					}
				}
			}
		}

		public void OnBarcodeFailure(Java.Lang.Exception x)
		{
		}

		// === Button-Handler ===

		private void TriggerButton_Click(object sender, EventArgs e)
		{
			if (m_nMode == GrabActivityMode.TakePicture)
			{
				// Starts the base class's capture; the photo comes back through OnPicture.
				TakePicture();
			}
		}

		private void CancelButton_Click(object sender, EventArgs e)
		{
			// Same rule as OnBackPressed. In every other case the activity ends with
			// Result.Canceled and no data.
			if (m_nMode == GrabActivityMode.TakePicture && !g_aCurrentGrab.IsEmpty)
			{
				_UpdateMode(GrabActivityMode.ChooseData);
			}
			else
			{
				SetResult(Result.Canceled);
				Finish();
			}
		}

		private void AddButton_Click(object sender, EventArgs e)
		{
			if (m_nMode == GrabActivityMode.ChooseData)
			{
				// Takes another photo, whose matches are merged into the current grab.
				_StartTakePicture();
			}
		}
		
		private void NextButton_Click(object sender, EventArgs e)
		{
			Intent aResultIntent = new Intent();

			// Adds the chip's selected value as a string extra. A chip with no selection adds
			// nothing, so that key is missing from the result.
			void __AddMatch(GrabMatchesChip aChip, string sIntentExtraName)
			{
				TextRecogMatch aMatch = aChip.SelectedMatch;
				if (aMatch != null)
				{
					aResultIntent.PutExtra(sIntentExtraName, (string)aMatch.MatchValue);
				}
			}

			__AddMatch(m_aPayeeNameChip, GrabActivity.INTENT_EXTRA_PAYEENAME);
			__AddMatch(m_aPayeeIbanChip, GrabActivity.INTENT_EXTRA_PAYEEIBAN);
			__AddMatch(m_aInvoiceNumberChip, GrabActivity.INTENT_EXTRA_INVOICENUMBER);
			__AddMatch(m_aClientNumberChip, GrabActivity.INTENT_EXTRA_CLIENTNUMBER);

			// The amount match's value is unboxed as a decimal, unlike the four string fields.
			TextRecogMatch aAmountMatch = m_aAmountChip.SelectedMatch;
			if (aAmountMatch != null)
			{
				// The amount goes back as whole cents in an int, e.g. 12.34 becomes 1234; the int
				// cast drops any fraction below a cent. An amount beyond the int range is left out.
				decimal nAmountInCents = ((decimal)aAmountMatch.MatchValue) * 100.0M;
				if (nAmountInCents <= int.MaxValue)
					aResultIntent.PutExtra(GrabActivity.INTENT_EXTRA_AMOUNT, (int)nAmountInCents);
			}

			// The result is Ok even if no field had a selection.
			SetResult(Result.Ok, aResultIntent);
			Finish();
		}

		// === Internals ===

		private void _SaveInstanceState(Bundle aBundle)
		{
			aBundle.PutInt(GrabActivity.INTENT_EXTRA_PAYEENAMESELECTION, m_aPayeeNameChip.SelectedIndex);
			aBundle.PutInt(GrabActivity.INTENT_EXTRA_PAYEEIBANSELECTION, m_aPayeeIbanChip.SelectedIndex);
			aBundle.PutInt(GrabActivity.INTENT_EXTRA_INVOICENUMBERSELECTION, m_aInvoiceNumberChip.SelectedIndex);
			// The client-number chip is stored under the CUSTOMERNUMBER key.
			aBundle.PutInt(GrabActivity.INTENT_EXTRA_CUSTOMERNUMBERSELECTION, m_aClientNumberChip.SelectedIndex);
			aBundle.PutInt(GrabActivity.INTENT_EXTRA_AMOUNTSELECTION, m_aAmountChip.SelectedIndex);

			aBundle.PutInt(GrabActivity.INTENT_EXTRA_MODE, (int)m_nMode);
		}

		private void _LoadInstanceState(Bundle aBundle)
		{
			// Bundle.GetInt gives 0 for a missing key. The SelectedIndex setter turns an
			// out-of-range index into 0 and does nothing for a chip without matches.
			m_aPayeeNameChip.SelectedIndex = aBundle.GetInt(GrabActivity.INTENT_EXTRA_PAYEENAMESELECTION);
			m_aPayeeIbanChip.SelectedIndex = aBundle.GetInt(GrabActivity.INTENT_EXTRA_PAYEEIBANSELECTION);
			m_aInvoiceNumberChip.SelectedIndex = aBundle.GetInt(GrabActivity.INTENT_EXTRA_INVOICENUMBERSELECTION);
			m_aClientNumberChip.SelectedIndex = aBundle.GetInt(GrabActivity.INTENT_EXTRA_CUSTOMERNUMBERSELECTION);
			m_aAmountChip.SelectedIndex = aBundle.GetInt(GrabActivity.INTENT_EXTRA_AMOUNTSELECTION);

			var nMode = (GrabActivityMode)aBundle.GetInt(INTENT_EXTRA_MODE);
			// Restoring the mode also restores which views are visible.
			_UpdateMode(nMode);
		}

		private void _UpdateChips()
		{
			m_aPayeeNameChip.GrabMatch = g_aCurrentGrab.PayeeNameMatchList;
			m_aPayeeIbanChip.GrabMatch = g_aCurrentGrab.PayeeIbanMatchList;
			m_aInvoiceNumberChip.GrabMatch = g_aCurrentGrab.InvoiceNoMatchList;
			m_aClientNumberChip.GrabMatch = g_aCurrentGrab.ClientNoMatchList;
			m_aAmountChip.GrabMatch = g_aCurrentGrab.AmountMatchList;
		}

		/// <summary>
		/// The mode is stored even if it matches no case; then no visibility changes. The cancel
		/// button is not changed here and stays as the layout set it.
		/// </summary>
		private void _UpdateMode(GrabActivityMode nMode)
		{
			m_nMode = nMode;
			switch (nMode)
			{
				case GrabActivityMode.TakePicture:
					m_aPhotoFrame.Visibility = ViewStates.Visible;
					m_aAddButton.Visibility = ViewStates.Gone;
					m_aTriggerButton.Visibility = ViewStates.Visible;
					m_aProgressBar.Visibility = ViewStates.Gone;
					m_aNextButton.Visibility = ViewStates.Gone;
					m_aChipsLayout.Visibility = ViewStates.Gone;
					break;

				case GrabActivityMode.ChooseData:
					m_aPhotoFrame.Visibility = ViewStates.Gone;
					m_aAddButton.Visibility = ViewStates.Visible;
					m_aTriggerButton.Visibility = ViewStates.Gone;
					m_aProgressBar.Visibility = ViewStates.Gone;
					m_aNextButton.Visibility = ViewStates.Visible;
					m_aChipsLayout.Visibility = ViewStates.Visible;
					break;

				case GrabActivityMode.WaitTextRecognizer:
					m_aPhotoFrame.Visibility = ViewStates.Gone;
					m_aAddButton.Visibility = ViewStates.Gone;
					m_aTriggerButton.Visibility = ViewStates.Gone;
					m_aProgressBar.Visibility = ViewStates.Visible;
					m_aNextButton.Visibility = ViewStates.Gone;
					m_aChipsLayout.Visibility = ViewStates.Gone;
					break;
			}
		}

		private void _StartTakePicture()
		{
			// The mode is set before the preview restarts, so the trigger button shows as the
			// camera comes back.
			_UpdateMode(GrabActivityMode.TakePicture);
			StartCameraPreview();
		}

		private void _StartTextRecognizer(byte[] vbPictureData)
		{
			try
			{
				// Decodes the photo and wraps it with the preview rotation, and both recognizers
				// process this same image.
				Bitmap boPictureBitmap = BitmapFactory.DecodeByteArray(vbPictureData, 0, vbPictureData.Length);
				var boVisionImage = InputImage.FromBitmap(boPictureBitmap, PreviewRotation);

				// TextRecognizer (ML kit)

				ITextRecognizerOptionsInterface options = TextRecognizerOptions.DefaultOptions;
				ITextRecognizer aTextRecognizer = TextRecognition.GetClient(options);

				// BarcodeScanner (ML kit)

				BarcodeScannerOptions.Builder aBarcodeScannerOptionsBuilder = new BarcodeScannerOptions.Builder();
				aBarcodeScannerOptionsBuilder.SetBarcodeFormats(Barcode.FormatQrCode);
				BarcodeScannerOptions aBarcodeScannerOptions = aBarcodeScannerOptionsBuilder.Build();
				IBarcodeScanner aBarcodeScanner = BarcodeScanning.GetClient(aBarcodeScannerOptions);

				// The mode must change before the tasks start, because OnTextRecogSuccess ignores
				// results outside WaitTextRecognizer.
				_UpdateMode(GrabActivityMode.WaitTextRecognizer);

				var r = aTextRecognizer.Process(boVisionImage);
				r.AddOnSuccessListener(g_aTextRecogListener);
				r.AddOnFailureListener(g_aTextRecogListener);

				// Barcode results go to their own listener, which updates chips but never changes
				// the mode, so only the text result ends the wait.
				var b = aBarcodeScanner.Process(boVisionImage);
				b.AddOnSuccessListener(g_aBarcodeListener);
				b.AddOnFailureListener(g_aBarcodeListener);
			}
			catch (System.Exception x)
			{
				// Any exception while decoding or starting the tasks returns the user to taking a
				// picture.
				App.Singleton.Logging.Exception(x, "_StartTextRecognizer failed");
				_StartTakePicture();
			}
		}

		private ImageView m_aPhotoFrame;
		private ImageButton m_aCancelButton;
		private ImageButton m_aAddButton;
		private ImageButton m_aTriggerButton;
		private ProgressBar m_aProgressBar;
		private ImageButton m_aNextButton;
		private LinearLayout m_aChipsLayout;
		private GrabMatchesChip m_aPayeeNameChip;
		private GrabMatchesChip m_aPayeeIbanChip;
		private GrabMatchesChip m_aInvoiceNumberChip;
		private GrabMatchesChip m_aClientNumberChip;
		private GrabMatchesChip m_aAmountChip;
		private GrabActivityMode m_nMode;

		/// <summary>
		/// Shared by all instances: the grab collects matches across photos and re-creations, and
		/// the activity field receives the recognizer callbacks.
		/// </summary>
		private static VisionPaymtGrabPhoto g_aCurrentGrab;
		private static GrabActivity g_aCurrentGrabActivity;
	}

	// === GrabMatchesAdapter ===

	public class GrabMatchesAdapter : BaseAdapter
	{
		/// <summary>
		/// Lists one field's matches in the choice dialog opened by GrabMatchesChip; positions are
		/// indices into this array.
		/// </summary>
		public GrabMatchesAdapter(TextRecogMatch[] vMatches)
		{
			m_vMatches = vMatches;
		}

		public TextRecogMatch GetMatch(int nPosition)
		{
			// Returns null for a position outside the array.
			TextRecogMatch aMatch = null;
			if (nPosition >= 0 && nPosition < m_vMatches.Length)
			{
				aMatch = m_vMatches[nPosition];
			}
			return aMatch;
		}

		public override int Count
		{
			get
			{
				return m_vMatches.Length;
			}
		}

		public override Java.Lang.Object GetItem(int nPosition)
		{
			// Every item has the same id, taken from GetItemId, wrapped as a Java object.
			return new Java.Lang.Long(GetItemId(nPosition));
		}

		public override long GetItemId(int nPosition)
		{
			return long.MinValue;
		}

		public override bool HasStableIds
		{
			get
			{
				return false;
			}
		}

		public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
		{
			TextRecogMatch aMatch = GetMatch(nPosition);

			if (aConvertView == null)
			{
				// A recycled row is reused; a new one uses the platform's one-line list item,
				// whose text1 view shows the match text.
				aConvertView = Bot.Inflate(aParentView, Android.Resource.Layout.SimpleListItem1);
			}

			TextView aTextView = aConvertView.FindViewById<TextView>(Android.Resource.Id.Text1);
			if (aTextView != null)
			{
				aTextView.Text = aMatch.MatchText;
			}

			return aConvertView;
		}

		private TextRecogMatch[] m_vMatches;
	}
}
