/*
 * Shows a dialog for one account with its name, holder, IBAN and BIC, plus a QR code of SEPA
 * payment data for Giro accounts. Toolbar buttons hand off to a payments helper (edit, balance,
 * delete) or to the host activity (settings), or copy the details to the clipboard. Init must be
 * called before the fragment attaches, because OnAttach builds the payments helper from the
 * account's model. The view is filled once in OnCreateView and refilled on every account-list
 * change until OnDestroyView unsubscribes. While the dialog is started the host activity is told
 * to conceal itself, and OnStop undoes this.
 */
using System;

using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

using Toolbar = Android.Support.V7.Widget.Toolbar;

using BarcodeFormat = ZXing.BarcodeFormat;
using BarcodeWriter = ZXing.BarcodeWriter<Android.Graphics.Bitmap>;
using EncodingOptions = ZXing.Common.EncodingOptions;

using Galvira.AppBase;
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.FinModelClient;
using Galvira.Sepa;

namespace Galvira.BankingForms
{
	public class AcctHubFragment : DialogFragment
	{
		// Statics -------------------------------------------------------------

		public const string TAG = "AcctHubFragment";


		// Methods -------------------------------------------------------------

		public void Init(Acct aAcct)
		{
			// OnAttach reads m_aAcct.Model, so this must run first. Because the instance is
			// retained across rotation, the account stays set.
			m_aAcct = aAcct;
		}



		// Android -------------------------------------------------------------

		public override void OnCreate(Bundle aSavedInstanceState)
		{
			base.OnCreate(aSavedInstanceState);
			SetStyle(StyleNoTitle, 0); // this makes the fragment use the standard (and transparent) themes
			RetainInstance = true; // allow fragment to not die when rotated, otherwise state of comment box lost in Dialog_BankingTransfer etc.
		}

		[Obsolete]
		public override void OnAttach(Android.App.Activity aActivity)
		{
			// Null when the host activity does not implement IAcctHubHostActivity; OnStart,
			// OnStop and the settings button check for that.
			m_aHostActivity = aActivity as IAcctHubHostActivity;
			// Rebuilt on each attach and cleared in OnDetach, so the helper is bound to the
			// activity currently hosting the dialog.
			m_aPayments = new PaymentsImpl(m_aAcct.Model, aActivity);

			base.OnAttach(aActivity);
		}

		public override View OnCreateView(LayoutInflater aLayoutInflater, ViewGroup aViewGroup, Bundle aBundle)
		{
			View aView = aLayoutInflater.Inflate(Resource.Layout.accthub, aViewGroup, false);

			Toolbar aToolbar = aView.FindViewById<Toolbar>(Resource.Id.actionbar);

			aToolbar.NavigationIcon = BotTheme.CreateIconDrawable(aToolbar.Context, Resource.Drawable.form_cancel);
			// The navigation icon acts as a close button.
			aToolbar.NavigationClick += (a, e) => { Dismiss(); };

			// Edit account
			ImageButton aEditButton = aView.FindViewById<ImageButton>(Resource.Id.accthub_editbutton);
			aEditButton.Click += (a, e) => m_aPayments.ShowAcctDetails(m_aAcct, FormMode.EditExisting);

			// Account balance
			ImageButton aBalanceButton = aView.FindViewById<ImageButton>(Resource.Id.accthub_balancebutton);
			aBalanceButton.Click += (a, e) => m_aPayments.ShowAcctBalance(m_aAcct, FormMode.Detail);

			// Account settings
			ImageButton aSettingsButton = aView.FindViewById<ImageButton>(Resource.Id.accthub_settingsbutton);
			// Does nothing when the host does not implement IAcctHubHostActivity.
			aSettingsButton.Click += (a, e) => { if (m_aHostActivity != null) m_aHostActivity.ShowAcctSettings(m_aAcct); };

			// Copy Account details
			ImageButton aCopyButton = aView.FindViewById<ImageButton>(Resource.Id.accthub_copybutton);
			aCopyButton.Click += (a, e) => _CopyAcctDetails(this.Activity, m_aAcct);

			// Delete account
			ImageButton aDeleteButton = aView.FindViewById<ImageButton>(Resource.Id.accthub_deletebutton);
			// Dismiss is passed as the callback, so the hub closes only through DeleteAcct's
			// completion path and not on the click itself.
			aDeleteButton.Click += (a, e) => m_aPayments.DeleteAcct(m_aAcct, () => Dismiss());

			// The view is filled before subscribing, so the first display does not wait for a
			// change event.
			_RefreshView(aView);
			m_aAcct.Model.Accts.Changed += Accts_Changed;

			return aView;
		}

		public override void OnStart()
		{
			if (m_aHostActivity != null)
				m_aHostActivity.Conceal(true);

			base.OnStart();
		}

		public override void OnStop()
		{
			if (m_aHostActivity != null)
				m_aHostActivity.Conceal(false);

			base.OnStop();
		}

		public override void OnDestroyView()
		{
			// Pairs with the subscription in OnCreateView. Without it, a later change would call
			// _RefreshView with this.View after the view has been destroyed.
			m_aAcct.Model.Accts.Changed -= Accts_Changed;

			base.OnDestroyView();
		}

		public override void OnDetach()
		{
			m_aHostActivity = null;
			m_aPayments = null;

			base.OnDetach();
		}

		private void Accts_Changed(object sender, EventArgs e)
		{
			// Uses the fragment's current root view, the one returned by OnCreateView.
			_RefreshView(this.View);
		}

		private void _RefreshView(View aFragmentView)
		{
			Toolbar aToolbar = aFragmentView.FindViewById<Toolbar>(Resource.Id.actionbar);

			// Title
			AppTypeface.SetTitle(aToolbar, m_aAcct.AcctName);

			// QR Code
			ImageView aQrCodeImg = aFragmentView.FindViewById<ImageView>(Resource.Id.accthub_qrcode);
			// This is an equality test, so only accounts whose type is exactly Giro get a code;
			// every other type hides the image.
			if (m_aAcct.AcctType == AcctTypes.Giro)
			{
				aQrCodeImg.Visibility = ViewStates.Visible;
				aQrCodeImg.SetImageBitmap(_CreateQRCode(m_aAcct));
			}
			else
			{
				aQrCodeImg.Visibility = ViewStates.Gone;
			}

			// Account holder
			TextView aHolderText = aFragmentView.FindViewById<TextView>(Resource.Id.accthub_acctholdername);
			// A null or empty holder name hides the row instead of showing a blank line. The IBAN
			// and BIC rows below follow the same rule.
			if (string.IsNullOrEmpty(m_aAcct.AcctHolderName))
			{
				aHolderText.Visibility = ViewStates.Gone;
			}
			else
			{
				aHolderText.Visibility = ViewStates.Visible;
				aHolderText.Text = m_aAcct.AcctHolderName;
			}

			// IBAN
			TextView aIbanText = aFragmentView.FindViewById<TextView>(Resource.Id.accthub_acctiban);
			if (string.IsNullOrEmpty(m_aAcct.IBAN))
			{
				aIbanText.Visibility = ViewStates.Gone;
			}
			else
			{
				aIbanText.Visibility = ViewStates.Visible;
				aIbanText.Text = SepaIBAN.Format(m_aAcct.IBAN);
			}

			// BIC
			TextView aBicText = aFragmentView.FindViewById<TextView>(Resource.Id.accthub_acctbic);
			if (string.IsNullOrEmpty(m_aAcct.BIC))
			{
				aBicText.Visibility = ViewStates.Gone;
			}
			else
			{
				aBicText.Visibility = ViewStates.Visible;
				aBicText.Text = m_aAcct.BIC;
			}
		}

		/// <summary>
		/// Produces a 640 by 640 pixel QR bitmap with no quiet-zone margin, drawn by the forms
		/// bitmap renderer. The payload comes from PaymtGrabber.CreateSepaQrCodeData. A new bitmap
		/// is made on every refresh of a Giro account.
		/// </summary>
		private static Bitmap _CreateQRCode(Acct aAcct)
		{
			EncodingOptions aOpts = new EncodingOptions();
			aOpts.Width = 640;
			aOpts.Height = 640;
			aOpts.Margin = 0;

			BarcodeWriter aWriter = new BarcodeWriter();
			aWriter.Format = BarcodeFormat.QR_CODE;
			aWriter.Options = aOpts;
			aWriter.Renderer = new Galvira.Forms.FormBitmapRenderer();

			string sData = PaymtGrabber.CreateSepaQrCodeData(aAcct);
			Bitmap aBitmap = aWriter.Write(sData);
			return aBitmap;
		}

		/// <summary>
		/// Copy the IBAN, BIC, and account holder name to the clipboard.
		/// </summary>
		/// <param name="aContext">Context for clipboard and localized title.</param>
		/// <param name="aAcct">Account whose details to copy.</param>
		private static void _CopyAcctDetails(Context aContext, Acct aAcct)
		{
			ClipboardManager aClipboard = (ClipboardManager)aContext.GetSystemService(Context.ClipboardService);
			// If the clipboard service is unavailable, the user gets a toast and nothing is
			// copied.
			if (aClipboard == null)
			{
				Toast.MakeText(aContext, Resource.String.accthub_noclipboard, ToastLength.Short).Show();
				return;
			}

			string sClip = aAcct.GetClipboardText();
			// The clip label is a localized resource string, and the copied text is whatever
			// Acct.GetClipboardText returns.
			var aClip = ClipData.NewPlainText(aContext.GetString(Resource.String.accthub_cliplabel), sClip);
			aClipboard.PrimaryClip = aClip;
			Toast.MakeText(aContext, Resource.String.accthub_acctdetailscopied, ToastLength.Short).Show();
		}
		#region Members

		/// <summary>
		/// Null when the host activity lacks the interface, and between OnDetach and the next
		/// OnAttach.
		/// </summary>
		private IAcctHubHostActivity m_aHostActivity;
		/// <summary>
		/// Valid only between OnAttach and OnDetach. The click handlers use it without a null
		/// check.
		/// </summary>
		private PaymentsImpl m_aPayments;
		private Acct m_aAcct;
		#endregion
	}
}
