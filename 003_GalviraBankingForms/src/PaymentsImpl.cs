/*
 * Android side of the Payments base, bound to one Activity. It opens forms, order screens and
 * settings, shows alert, info and confirm dialogs, and starts QR or photo grabbing activities.
 * Each launch carries its own request code, so the activity's result handling can tell which flow
 * has returned. Dialog callbacks are optional and are invoked only when given.
 */
using System;

using Android.App;
using Android.Content;
using Android.Graphics;

using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
	//=========================================================================
	// class PaymentsImpl
	//

	public class PaymentsImpl : Payments
	{
		public Activity Activity
		{
			get { return m_aActivity; }
		}

		#region Grab stuff

		/// <summary>
		/// Reports whatever GrabPaymt reports for QR grabbing.
		/// </summary>
		public override bool CanGrabQR
		{
			get { return GrabPaymt.CanGrabQR; }
		}

		/// <summary>
		/// The remittance and payee QR starts differ only in request code. If GrabPaymt has no
		/// grabber, the call quietly does nothing.
		/// </summary>
		public override void StartGrabQR()
		{
			var aQRCodeGrabber = GrabPaymt.QRCodeGrabber;
			aQRCodeGrabber?.StartGrab(m_aActivity, null, REQUESTCODE_GRABREMITTQR); // start other activity to actually grab something
		}

		public override void StartGrabPayeeQR()
		{
			var aQRCodeGrabber = GrabPaymt.QRCodeGrabber;
			aQRCodeGrabber?.StartGrab(m_aActivity, null, REQUESTCODE_GRABPAYEEQR); // start other activity to actually grab something
		}

		public override bool CanGrabPhoto
		{
			get { return GrabPaymt.CanGrabPhoto; }
		}

		/// <summary>
		/// As with QR, the remittance and payee photo starts are separated only by request code.
		/// </summary>
		public override void StartGrabPhoto()
		{
			var aPhotoGrabber = GrabPaymt.PhotoGrabber;
			aPhotoGrabber?.StartGrab(m_aActivity, null, REQUESTCODE_GRABREMITTPHOTO); // start other activity to actually grab something
		}

		public override void StartGrabPayeePhoto()
		{
			var aPhotoGrabber = GrabPaymt.PhotoGrabber;
			aPhotoGrabber?.StartGrab(m_aActivity, null, REQUESTCODE_GRABPAYEEPHOTO); // start other activity to actually grab something
		}

		#endregion

		/// <summary>
		/// Quick orders open the direct order fragment, which takes no initial mode. Every other
		/// mode opens OrderFragment with that mode.
		/// </summary>
		public override void ShowOrderForm(BankingPanel aForm, ISubmitOrder aOrder, OutboxOrderType nOrderType, OrderFormMode nInitialState)
		{
			if (nInitialState == OrderFormMode.QuickOrder)
			{
				OrderDirectFragment.ShowOrder(m_aActivity, REQUESTCODE_BANKINGORDER, aForm, aOrder, nOrderType);
			}
			else
			{
				OrderFragment.ShowOrder(m_aActivity, REQUESTCODE_BANKINGORDER, aForm, aOrder, nOrderType, nInitialState);
			}
		}

		public override void ShowForm(BankingPanel aForm, object aObject, FormMode nInitialMode)
		{
			FormActivity.ShowForm(m_aActivity, REQUESTCODE_BANKINGFORM, aForm, aObject, nInitialMode);
		}

		/// <summary>
		/// Split children, or a call without a list, fall back to the base single-entry view.
		/// Otherwise the form receives the whole array and the entry's index, so the user can
		/// scroll between entries.
		/// </summary>
		public override void ShowStmtEntry(AcctStmtEntry aStmtEntry, FormMode nInitialMode, AcctStmtEntry[] vStmtEntries)
		{
			if ((vStmtEntries == null) || (aStmtEntry.Split == AcctStmtEntrySplit.SplitSlave))
			{
				// split children cannot be scrolled
				base.ShowStmtEntry(aStmtEntry, nInitialMode, null);
				return;
			}

			var aForm = new StmtEntryPanel(aStmtEntry, this);
			int nInitialPosition = Array.IndexOf(vStmtEntries, aStmtEntry);

			FormActivity.ShowForm(m_aActivity, REQUESTCODE_BANKINGFORM, aForm, vStmtEntries, nInitialPosition, nInitialMode);
		}

		public override void ShowSettingsForm(BankingPanel[] vPanels, string sCaption, object aObject)
		{
			FormActivity.ShowSettings(vPanels, sCaption, aObject, m_aActivity, REQUESTCODE_BANKINGSETTINGS);
		}

		/// <summary>
		/// BotDialogs.Alert takes the message before the title. The sender and event arguments of
		/// the handler are ignored.
		/// </summary>
		public override void ShowAlert(string sTitle, string sMessage, Action fnOK = null)
		{
			BotDialogs.Alert(m_aActivity, sMessage, sTitle, (a, e) =>
			{
				fnOK?.Invoke();
			});
		}

		public override void ShowInfo(string sTitle, string sMessage, Action fnOK = null)
		{
			BotDialogs.Info(m_aActivity, sMessage, sTitle, (a, e) =>
			{
				fnOK?.Invoke();
			});
		}

		/// <summary>
		/// Unlike Alert and Info, BotDialogs.Confirm takes the title before the message.
		/// </summary>
		public override void ShowConfirm(string sTitle, string sMessage, Action fnConfirmed, Action fnCancelled = null)
		{
			BotDialogs.Confirm(m_aActivity, sTitle, sMessage, (a, e) =>
			{
				fnConfirmed?.Invoke();
			}, (a, e) =>
			{
				fnCancelled?.Invoke();
			});
		}

		/// <summary>
		/// These request codes (2000 to 2006) must stay distinct so each result reaches the right
		/// flow.
		/// </summary>
		public const int REQUESTCODE_BANKINGFORM = 2000;
		public const int REQUESTCODE_BANKINGORDER = 2001;
		public const int REQUESTCODE_BANKINGSETTINGS = 2002;
		public const int REQUESTCODE_GRABREMITTQR = 2003;
		public const int REQUESTCODE_GRABREMITTPHOTO = 2004;
		public const int REQUESTCODE_GRABPAYEEQR = 2005;
		public const int REQUESTCODE_GRABPAYEEPHOTO = 2006;

		public PaymentsImpl(Model aModel, Activity aActivity) : base(aModel)
		{
			m_aActivity = aActivity;
		}

		private Activity m_aActivity;
	}
}
