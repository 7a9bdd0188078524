/*
 * Photographs a payment document, runs on-device text recognition and QR-code detection on each
 * photo, and gathers candidate values for payee name, IBAN, invoice number, client number and
 * amount into one PaymtGrabPhoto. That object is static, so it survives when Android recreates the
 * activity. The screen moves between TakePicture, WaitTextRecognizer and ChooseData modes. From
 * ChooseData, Add goes back to the camera, so later photos add to the same candidates. Recognition
 * callbacks go through static listeners to whichever instance is current. Each field is a
 * GrabMatchesChip whose chooser dialog is fed by GrabMatchesAdapter, and Next returns the chosen
 * values as result extras.
 */
using System;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Tasks;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Hardware;
using Android.OS;
using Android.Views;
using Android.Widget;
using Firebase.ML.Vision;
using Firebase.ML.Vision.Barcode;
using Firebase.ML.Vision.Common;
using Firebase.ML.Vision.Text;
using Galvira.AppBase;
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.VisionML;

namespace Galvira.BankingVision
{
	[Activity(Theme = "@style/photoactivity", ScreenOrientation = ScreenOrientation.SensorPortrait,	WindowSoftInputMode = SoftInput.StateAlwaysHidden)]
	public class GrabActivity : BotCameraActivity
	{
		/// <summary>
		/// The *SELECTION keys and INTENT_EXTRA_MODE name Bundle entries written by
		/// _SaveInstanceState and read by _LoadInstanceState; they are not result extras.
		/// </summary>
		public const string INTENT_EXTRA_PAYEENAMESELECTION = "INTENT_EXTRA_PAYEENAMESELECTION";
		public const string INTENT_EXTRA_PAYEEIBANSELECTION = "INTENT_EXTRA_PAYEEIBANSELECTION";
		public const string INTENT_EXTRA_INVOICENUMBERSELECTION = "INTENT_EXTRA_INVOICENUMBERSELECTION";
		public const string INTENT_EXTRA_CUSTOMERNUMBERSELECTION = "INTENT_EXTRA_CUSTOMERNUMBERSELECTION";
		public const string INTENT_EXTRA_AMOUNTSELECTION = "INTENT_EXTRA_AMOUNTSELECTION";
		public const string INTENT_EXTRA_MODE = "INTENT_EXTRA_MODE";

		/// <summary>
		/// Result extras set by NextButton_Click: all are strings except the amount, which is an
		/// int in cents. An extra is absent when its chip has no selected match.
		/// </summary>
		public const string INTENT_EXTRA_PAYEENAME = "INTENT_EXTRA_PAYEENAME";
		public const string INTENT_EXTRA_PAYEEIBAN = "INTENT_EXTRA_PAYEEIBAN";
		public const string INTENT_EXTRA_INVOICENUMBER = "INTENT_EXTRA_INVOICENUMBER";
		public const string INTENT_EXTRA_CLIENTNUMBER = "INTENT_EXTRA_CLIENTNUMBER";
		public const string INTENT_EXTRA_AMOUNT = "INTENT_EXTRA_AMOUNT";

		/// <summary>
		/// Registering the instance here, before OnCreate, means any recognition task still running
		/// from a destroyed instance delivers its result to this one.
		/// </summary>
		public GrabActivity()
			: base(Resource.Layout.grabactivity, Resource.Id.grabactivity_preview, false, "on")
		{ g_aCurrentGrabActivity = this; }

		//==================================================================
		// events

		protected override void OnCreate(Bundle aSavedInstanceState)
		{
			base.OnCreate(aSavedInstanceState);

			// A fresh start begins an empty grab. A restore whose static grab was lost, as after
			// the process was killed, also starts empty, because the saved chip indices cannot
			// bring the matches back.
			if (aSavedInstanceState == null || g_aCurrentGrab == null)
			{
				g_aCurrentGrab = new PaymtGrabPhoto();
			}

			m_aPhotoFrame = FindViewById<ImageView>(Resource.Id.grabactivity_photoframe);
			m_aCancelButton = FindViewById<ImageButton>(Resource.Id.grabactivity_cancelbutton);
			m_aCancelButton.Click += new EventHandler(CancelButton_Click);

			m_aAddButton = FindViewById<ImageButton>(Resource.Id.grabactivity_addbutton);
			m_aAddButton.Click += new EventHandler(AddButton_Click);

			m_aTriggerButton = FindViewById<ImageButton>(Resource.Id.grabactivity_triggerbutton);
			m_aTriggerButton.Click += new EventHandler(TriggerButton_Click);

			m_aProgressBar = FindViewById<ProgressBar>(Resource.Id.grabactivity_progressbar);

			m_aNextButton = FindViewById<ImageButton>(Resource.Id.grabactivity_nextbutton);
			m_aNextButton.Click += new EventHandler(NextButton_Click);

			m_aChipsLayout = FindViewById<LinearLayout>(Resource.Id.grabactivity_chips);
            m_aPayeeNameChip = new GrabMatchesChip(this, Resource.Id.grabactivity_payeenamechip);
            m_aPayeeIbanChip = new GrabMatchesChip(this, Resource.Id.grabactivity_payeeibanchip);
            m_aInvoiceNumberChip = new GrabMatchesChip(this, Resource.Id.grabactivity_invoicenumberchip);
            m_aClientNumberChip = new GrabMatchesChip(this, Resource.Id.grabactivity_clientnumberchip);
            m_aAmountChip = new GrabMatchesChip(this, Resource.Id.grabactivity_amountchip);
			// Binding the chips here shows any matches from before a recreation straight away.
			// Binding resets each selection to 0, and OnRestoreInstanceState, which Android calls
			// after OnCreate, then applies the saved indices.
			_UpdateChips();


			// If we have a new instance, go ahead and start taking pictures.
			// If we have an old instance we need to wait until our state is restored.

			if (aSavedInstanceState == null)
				_StartTakePicture();
		}

		protected override void OnRestoreInstanceState(Bundle aBundle)
		{
			base.OnRestoreInstanceState(aBundle);
			// Needs the chips already bound by OnCreate, because SelectedIndex ignores values
			// while a chip has no matches and falls back to 0 for an index beyond the list.
			_LoadInstanceState(aBundle);
		}

		protected override void OnSaveInstanceState(Bundle aBundle)
		{
			_SaveInstanceState(aBundle);
			base.OnSaveInstanceState(aBundle);
		}

		public override void OnBackPressed()
		{
			// Back while taking an extra photo returns to the choice screen when earlier photos
			// found something, rather than leaving the activity; CancelButton_Click applies the
			// same rule.
			if (m_nMode == GrabActivityMode.TakePicture && !g_aCurrentGrab.IsEmpty)
				_UpdateMode(GrabActivityMode.ChooseData);
			else
				base.OnBackPressed();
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

			// With no current instance, the static listeners drop any late results through their
			// null-conditional calls.
			g_aCurrentGrabActivity = null;
			// On a configuration change the grab is kept for the next instance; only a real finish
			// discards it.
			if (IsFinishing)
				g_aCurrentGrab = null;

			base.OnDestroy();
		}

		/// <summary>
		/// Each captured photo goes straight to recognition; the mode change to WaitTextRecognizer
		/// happens inside _StartTextRecognizer.
		/// </summary>
		protected override void OnPicture(byte[] vbData, Camera aCamera)
		{
			_StartTextRecognizer(vbData);
		}


		//==================================================================
		// text and bar code recognition

		// called when text or qr code analysis succeeds
		public void OnTextRecogSuccess(Java.Lang.Object aResult)
		{
			// if no longer waiting for text recognizer, ignore any success callbacks
			if (m_nMode != GrabActivityMode.WaitTextRecognizer)
				return;

			// A result that is not FirebaseVisionText falls through to the "found nothing" toast
			// and a new picture, as does an empty document.
			if (aResult is FirebaseVisionText aText)
			{
				TextRecogDocument aDocument = TextRecogDocumentHelper.ConvertVisionDocument(aText, PictureWidth, PictureHeight);
				g_aCurrentGrab.AddGrab(aDocument);
				_UpdateChips();
				// IsEmpty covers the whole grab, so a photo that adds nothing still leads to
				// ChooseData when earlier photos or a QR code already found values.
				if (!g_aCurrentGrab.IsEmpty)
				{
					_UpdateMode(GrabActivityMode.ChooseData);
					return;
				}
			}
			Toast.MakeText(this, Resource.String.photoremittgrabber_textrecognizerfoundnothing, ToastLength.Long).Show();
			_StartTakePicture();
		}

		// called when text or qr code analysis fails
		public void OnTextRecogFailure(Java.Lang.Exception x)
		{
			// Unlike the success path, this does not check the mode; it always shows a toast,
			// logs, and returns to the camera.
			Toast.MakeText(this, Resource.String.photoremittgrabber_textrecognizerfailed, ToastLength.Long).Show();
			App.Singleton.Logging.Exception(x, $"TextRecognizer.OnTextRecogFailure()");
			_StartTakePicture();
		}


		//==================================================================
		// bar code recognition

		// called when text or qr code analysis succeeds
		public void OnBarcodeSuccess(Java.Lang.Object aResult)
		{
			// Only the first detected barcode is used. Barcode results never change the mode; they
			// add matches and rebind the chips, which resets every chip's selection to the first
			// match.
			if (aResult is Android.Runtime.JavaList aList && aList.Count > 0)
			{
				if (aList.Get(0) is FirebaseVisionBarcode aBarCode)
				{
					TextRecogElement aElement = TextRecogDocumentHelper.ConvertVisionBarcode(aBarCode);
					PaymtGrab aPaymtGrab = PaymtGrabber.GrabQrCode(aElement.Text);
					if (aPaymtGrab != null)
					{
						// QR values are inserted with int.MaxValue, the largest int, as their
						// numeric argument. The end-to-end id is filed under invoice numbers and
						// the purpose text under client numbers. An amount of zero counts as
						// absent.
						if (!string.IsNullOrEmpty(aPaymtGrab.Name))
							g_aCurrentGrab.PayeeNameMatchList.InsertMatch(PaymtGrabPhotoMatch.CreatePayeeNameMatch(aElement, aPaymtGrab.Name, int.MaxValue));
						if (!string.IsNullOrEmpty(aPaymtGrab.IBAN))
							g_aCurrentGrab.PayeeIbanMatchList.InsertMatch(PaymtGrabPhotoMatch.CreatePayeeIbanMatch(aElement, aPaymtGrab.IBAN, int.MaxValue));
						if (!string.IsNullOrEmpty(aPaymtGrab.EndToEndId))
							g_aCurrentGrab.InvoiceNoMatchList.InsertMatch(new TextRecogMatch(aElement, int.MaxValue, aPaymtGrab.EndToEndId, null));
						if (!string.IsNullOrEmpty(aPaymtGrab.PaymtPurposeDisplayString))
							g_aCurrentGrab.ClientNoMatchList.InsertMatch(new TextRecogMatch(aElement, int.MaxValue, aPaymtGrab.PaymtPurposeDisplayString, null));
						if (aPaymtGrab.Amount != decimal.Zero)
							g_aCurrentGrab.AmountMatchList.InsertMatch(PaymtGrabPhotoMatch.CreateAmountMatch(aElement, aPaymtGrab.Amount, int.MaxValue));
						_UpdateChips();
					}
				}
			}
		}

		// called when text or qr code analysis fails
		public void OnBarcodeFailure(Java.Lang.Exception x)
		{
		}


		//==================================================================
		// events

		private void TriggerButton_Click(object sender, EventArgs e)
		{
			// Ignored outside TakePicture, so taps while recognition runs or on the choice screen
			// take no photo.
			if (m_nMode == GrabActivityMode.TakePicture)
				TakePicture();
		}

		private void CancelButton_Click(object sender, EventArgs e)
		{
			// Outside TakePicture, or with nothing grabbed yet, Cancel ends the activity with
			// Result.Canceled and no data.
			if (m_nMode == GrabActivityMode.TakePicture && !g_aCurrentGrab.IsEmpty)
				_UpdateMode(GrabActivityMode.ChooseData);
			else
			{
				SetResult(Result.Canceled);
				Finish();
			}
		}

		private void AddButton_Click(object sender, EventArgs e)
		{
			if (m_nMode == GrabActivityMode.ChooseData)
				_StartTakePicture();
		}

		private void NextButton_Click(object sender, EventArgs e)
		{
			Intent aResultIntent = new Intent();
			// Each text field's MatchValue is cast to string for the extra; fields whose chip has
			// no selection are skipped.
			void __AddMatch(GrabMatchesChip aChip, string sIntentExtraName)
			{
				TextRecogMatch aMatch = aChip.SelectedMatch;
				if (aMatch != null)
					aResultIntent.PutExtra(sIntentExtraName, (string)aMatch.MatchValue);
			}
			__AddMatch(m_aPayeeNameChip, INTENT_EXTRA_PAYEENAME);
			__AddMatch(m_aPayeeIbanChip, INTENT_EXTRA_PAYEEIBAN);
			__AddMatch(m_aInvoiceNumberChip, INTENT_EXTRA_INVOICENUMBER);
			__AddMatch(m_aClientNumberChip, INTENT_EXTRA_CLIENTNUMBER);
			// The amount is sent as whole cents, and the decimal-to-int cast truncates: 12.345
			// gives 1234.5, sent as 1234, and 49.90 gives 4990.
			TextRecogMatch aAmountMatch = m_aAmountChip.SelectedMatch;
			// An amount beyond the int range of cents is left out.
			if (aAmountMatch != null && (decimal)aAmountMatch.MatchValue * 100M <= int.MaxValue)
				aResultIntent.PutExtra(INTENT_EXTRA_AMOUNT, (int)((decimal)aAmountMatch.MatchValue * 100M));

			// Returns Result.Ok even when no chip has a selection, in which case the intent
			// carries no extras.
			SetResult(Result.Ok, aResultIntent);
			Finish();
		}

		/// <summary>
		/// Only the selection indices and the mode are saved; the matches themselves live in the
		/// static g_aCurrentGrab.
		/// </summary>
		private void _SaveInstanceState(Bundle aBundle)
		{
			aBundle.PutInt(INTENT_EXTRA_PAYEENAMESELECTION, m_aPayeeNameChip.SelectedIndex);
			aBundle.PutInt(INTENT_EXTRA_PAYEEIBANSELECTION, m_aPayeeIbanChip.SelectedIndex);
			aBundle.PutInt(INTENT_EXTRA_INVOICENUMBERSELECTION, m_aInvoiceNumberChip.SelectedIndex);
			aBundle.PutInt(INTENT_EXTRA_CUSTOMERNUMBERSELECTION, m_aClientNumberChip.SelectedIndex);
			aBundle.PutInt(INTENT_EXTRA_AMOUNTSELECTION, m_aAmountChip.SelectedIndex);
			aBundle.PutInt(INTENT_EXTRA_MODE, (int)m_nMode);
		}

		private void _LoadInstanceState(Bundle aBundle)
		{
			m_aPayeeNameChip.SelectedIndex = aBundle.GetInt(INTENT_EXTRA_PAYEENAMESELECTION);
			m_aPayeeIbanChip.SelectedIndex = aBundle.GetInt(INTENT_EXTRA_PAYEEIBANSELECTION);
			m_aInvoiceNumberChip.SelectedIndex = aBundle.GetInt(INTENT_EXTRA_INVOICENUMBERSELECTION);
			m_aClientNumberChip.SelectedIndex = aBundle.GetInt(INTENT_EXTRA_CUSTOMERNUMBERSELECTION);
			m_aAmountChip.SelectedIndex = aBundle.GetInt(INTENT_EXTRA_AMOUNTSELECTION);
			// A restored WaitTextRecognizer mode shows the progress bar again; it only ends when a
			// callback from a pending task reaches this instance through the static listener.
			GrabActivityMode nMode = (GrabActivityMode)aBundle.GetInt(INTENT_EXTRA_MODE);
			_UpdateMode(nMode);
		}

		private void _UpdateChips()
		{
            // Each assignment rebinds a chip and resets its selection to 0 when the list has
            // matches, so choices made earlier are lost on every refresh.
            m_aPayeeNameChip.GrabMatch = g_aCurrentGrab.PayeeNameMatchList;
            m_aPayeeIbanChip.GrabMatch = g_aCurrentGrab.PayeeIbanMatchList;
            m_aInvoiceNumberChip.GrabMatch = g_aCurrentGrab.InvoiceNoMatchList;
            m_aClientNumberChip.GrabMatch = g_aCurrentGrab.ClientNoMatchList;
            m_aAmountChip.GrabMatch = g_aCurrentGrab.AmountMatchList;
		}

		/// <summary>
		/// The cancel button is never touched, so it stays visible in every mode. An unknown mode
		/// still updates m_nMode but leaves all widgets as they were.
		/// </summary>
		private void _UpdateMode(GrabActivityMode nMode)
		{
			m_nMode = nMode;
			switch (nMode)
			{
				default:
					break;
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
			_UpdateMode(GrabActivityMode.TakePicture);
			StartCameraPreview();
		}

		private void _StartTextRecognizer(byte[] vbPictureData)
		{
			try
			{
				// The bitmap is rotated by PreviewRotation before recognition; at 90 or 270
				// degrees its width and height swap.
				Bitmap aBitmap = BitmapFactory.DecodeByteArray(vbPictureData, 0, vbPictureData.Length);
				if (PreviewRotation != 0)
				{
					Matrix aMatrix = new Matrix();
					aMatrix.PostRotate(PreviewRotation);
					aBitmap = Bitmap.CreateBitmap(aBitmap, 0, 0, aBitmap.Width, aBitmap.Height, aMatrix, false);
				}

				FirebaseVisionImage aImage = FirebaseVisionImage.FromBitmap(aBitmap);
				FirebaseVision aFirebaseVision = FirebaseVision.Instance;
				// Disables Firebase's usage statistics collection before the detectors are
				// obtained.
				aFirebaseVision.StatsCollectionEnabled = false;
				FirebaseVisionTextRecognizer aTextRecognizer = aFirebaseVision.OnDeviceTextRecognizer;
				FirebaseVisionBarcodeDetectorOptions.Builder aBarcodeRecognizerOptions = new FirebaseVisionBarcodeDetectorOptions.Builder();
				// The barcode detector only looks for QR codes.
				aBarcodeRecognizerOptions.SetBarcodeFormats(FirebaseVisionBarcode.FormatQrCode);
				FirebaseVisionBarcodeDetector aBarcodeDetector = aFirebaseVision.GetVisionBarcodeDetector(aBarcodeRecognizerOptions.Build());

				// The mode must be WaitTextRecognizer before the tasks start, or
				// OnTextRecogSuccess would discard the result. Both tasks run on the same image
				// and report separately.
				_UpdateMode(GrabActivityMode.WaitTextRecognizer);
				var aTextRecognizeTask = aTextRecognizer.ProcessImage(aImage);
				aTextRecognizeTask.AddOnSuccessListener(g_aTextRecogListener);
				aTextRecognizeTask.AddOnFailureListener(g_aTextRecogListener);
				var aBarcodeTask = aBarcodeDetector.DetectInImage(aImage);
				aBarcodeTask.AddOnSuccessListener(g_aBarcodeListener);
				aBarcodeTask.AddOnFailureListener(g_aBarcodeListener);
				return;
			}
			catch (Exception x)
			{
				App.Singleton.Logging.Exception(x, $"_StartTextRecognizer failed");
				_StartTakePicture();
			}
		}


		//==================================================================
		// general fields

		// listeners
		private static readonly TextRecogListener g_aTextRecogListener = new TextRecogListener();
		private static readonly BarcodeListener g_aBarcodeListener = new BarcodeListener();
		private class TextRecogListener : Java.Lang.Object, IOnSuccessListener, IOnFailureListener
		{
			public void OnSuccess(Java.Lang.Object aResult) { g_aCurrentGrabActivity?.OnTextRecogSuccess(aResult); }
			public void OnFailure(Java.Lang.Exception x) { g_aCurrentGrabActivity?.OnTextRecogFailure(x); }
		}
		private class BarcodeListener : Java.Lang.Object, IOnSuccessListener, IOnFailureListener
		{
			public void OnSuccess(Java.Lang.Object aResult) { g_aCurrentGrabActivity?.OnBarcodeSuccess(aResult); }
			public void OnFailure(Java.Lang.Exception x) { g_aCurrentGrabActivity?.OnBarcodeFailure(x); }
		}

		// widgets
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

		// fields
		private GrabActivityMode m_nMode;

		/// <summary>
		/// Shared by all instances; created in OnCreate when missing and cleared in OnDestroy only
		/// when the activity is finishing.
		/// </summary>
		private static PaymtGrabPhoto g_aCurrentGrab;

		// single so that callbacks get to correct instance
		private static GrabActivity g_aCurrentGrabActivity;
	}

	//==================================================================
	public class GrabMatchesAdapter : BaseAdapter
	{
		/// <summary>
		/// Feeds the chooser dialog that GrabMatchesChip opens; list positions map one-to-one onto
		/// the match array.
		/// </summary>
		public GrabMatchesAdapter(TextRecogMatch[] vMatches)
			: base() { m_vMatches = vMatches; }


		//==================================================================
		// interface

		public TextRecogMatch GetMatch(int nPosition)
		{
			TextRecogMatch aMatch = null;
			if (nPosition >= 0 && nPosition < m_vMatches.Length)
				aMatch = m_vMatches[nPosition];
			return aMatch;
		}


		//==================================================================
		// base adapter overrides

		public override int Count { get { return m_vMatches.Length; } }

		/// <summary>
		/// Every item has the id long.MinValue, and HasStableIds is false, so a selection is
		/// identified by its position, not its id.
		/// </summary>
		public override Java.Lang.Object GetItem(int nPosition) { return new Java.Lang.Long(GetItemId(nPosition)); }

		public override long GetItemId(int nPosition) { return long.MinValue; }

		public override bool HasStableIds { get { return false; } }

		/// <summary>
		/// Reuses the convert view when one is given and shows the match's MatchText in the
		/// platform's one-line list item layout.
		/// </summary>
		public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
		{
			TextRecogMatch aMatch = GetMatch(nPosition);
			if (aConvertView == null)
				aConvertView = Bot.Inflate(aParentView, Android.Resource.Layout.SimpleListItem1);
			TextView aTextView = aConvertView.FindViewById<TextView>(Android.Resource.Id.Text1);
			if (aTextView != null)
				aTextView.Text = aMatch.MatchText;
			return aConvertView;
		}


		//==================================================================
		// fields

		private TextRecogMatch[] m_vMatches;
	}

	//==================================================================
	public class GrabMatchesChip
	{
		/// <summary>
		/// Tapping either the chip body or its close icon opens the same chooser.
		/// </summary>
		public GrabMatchesChip(GrabActivity aActivity, int nChipResId)
		{
			Color aBackColor = aActivity.Resources.GetColor(Resource.Color.grabchip_back);
			Color aTextColor = aActivity.Resources.GetColor(Resource.Color.grabchip_text);
			Color aIconColor = aActivity.Resources.GetColor(Resource.Color.grabchip_icon);
			Color aDropdownColor = aActivity.Resources.GetColor(Resource.Color.grabchip_dropdown);
			m_aChip = aActivity.FindViewById<BotChipTextView>(nChipResId);
			m_aChip.ChipIconTint = aIconColor;
			m_aChip.SetTextColor(aTextColor);
			m_aChip.ChipBackgroundColor = Android.Content.Res.ColorStateList.ValueOf(aBackColor);
			m_aChip.CloseIconTint = aDropdownColor;
			m_aChip.Click += Chip_Click;
			m_aChip.CloseIconClick += Chip_CloseIconClick;
		}

		/// <summary>
		/// Binding a non-empty list shows the chip, uses the list caption as its title, and shows
		/// the dropdown icon only when there are two or more candidates. An empty list hides the
		/// chip.
		/// </summary>
		public PaymtGrabPhotoMatchList GrabMatch
		{
			get { return m_aMatch; }
			set
			{
				m_aMatch = value;
				if (m_aMatch.FieldMatchCount > 0)
				{
					m_aChip.Visibility = ViewStates.Visible;
					m_aChip.ContentDescription = m_aMatch.FieldCaption;
					m_aChip.ChipIcon = _GetChipIcon();
					if (m_aMatch.FieldMatchCount > 1)
						m_aChip.CloseIcon = m_aChip.Resources.GetDrawable(Resource.Drawable.ic_chip_dropdown);
					else
						m_aChip.CloseIcon = null;

					SelectedIndex = 0;
				}
				else
				{
					m_aChip.Visibility = ViewStates.Gone;
				}
			}
		}

		public PaymtGrabPhotoFieldKind FieldKind
		{
			get { return m_aMatch.FieldKind; }
		}

		/// <summary>
		/// Ignored when no list is bound or the list is empty. An out-of-range index becomes 0: a
		/// saved index of 3 with two matches selects the first one.
		/// </summary>
		public int SelectedIndex
		{
			get { return m_nSelectedIndex; }
			set
			{
				if (m_aMatch != null && m_aMatch.FieldMatchCount > 0)
				{
					int nSelectedIndex = value;
					if (nSelectedIndex < 0 || nSelectedIndex >= m_aMatch.FieldMatchCount)
						nSelectedIndex = 0;
					m_nSelectedIndex = nSelectedIndex;
					m_aChip.Text = m_aMatch.FieldMatches[m_nSelectedIndex].MatchText;
				}
			}
		}

		/// <summary>
		/// Returns null for the initial -1 and whenever the bound list is empty, because no index
		/// is below a count of 0.
		/// </summary>
		public TextRecogMatch SelectedMatch
		{
			get
			{
				TextRecogMatch aMatch = null;
				if (m_nSelectedIndex >= 0 && m_nSelectedIndex < m_aMatch.FieldMatchCount)
					aMatch = m_aMatch.FieldMatches[m_nSelectedIndex];
				return aMatch;
			}
		}

		private void Chip_Click(object sender, EventArgs e)
		{
			_ChipClick();
		}

		private void Chip_CloseIconClick(object sender, EventArgs e)
		{
			_ChipClick();
		}

		/// <summary>
		/// Which is the tapped position in GrabMatchesAdapter, which equals the index in
		/// FieldMatches.
		/// </summary>
		private void Choose_DialogClick(object sender, DialogClickEventArgs e)
		{
			int nWhich = (int)e.Which;
			SelectedIndex = nWhich;
		}

		private void _ChipClick()
		{
			// The dialog title comes from ContentDescription, which the GrabMatch setter fills
			// with the field caption.
			BotDialogs.Choose(m_aChip.Context, m_aChip.ContentDescription, new GrabMatchesAdapter(m_aMatch.FieldMatches), Choose_DialogClick);
		}

		/// <summary>
		/// Only payee-name and amount chips get an icon; every other field kind returns null.
		/// </summary>
		private Drawable _GetChipIcon()
		{
			Drawable aIcon = null;
			switch (FieldKind)
			{
				default:
					break;
				case PaymtGrabPhotoFieldKind.PayeeName:
					aIcon = m_aChip.Context.GetDrawable(Resource.Drawable.ic_chip_payee);
					break;
				case PaymtGrabPhotoFieldKind.Amount:
					aIcon = m_aChip.Context.GetDrawable(Resource.Drawable.ic_chip_amount);
					break;
			}
			return aIcon;
		}

		//==================================================================
		// fields

		private BotChipTextView m_aChip;
		private PaymtGrabPhotoMatchList m_aMatch;
		/// <summary>
		/// Stays -1, meaning no selection, until a list with at least one match is bound.
		/// </summary>
		private int m_nSelectedIndex = -1;
	}
}
