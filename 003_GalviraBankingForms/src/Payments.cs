/*
 * Routes banking user-interface requests to the right form panel and puts a confirmation in front
 * of every destructive change. Public methods build or receive a model object such as a payment,
 * standing order, account, payee, file or contact, choose a BankingPanel subclass and a FormMode
 * or OrderFormMode, and pass both to the abstract ShowForm, ShowOrderForm or ShowSettingsForm that
 * a platform subclass implements. Order paths first settle the ordering account through the
 * _ChooseDefault helpers or _OpensOrder and _SupportsOrder. They then pass through _ShowOrderForm,
 * which applies the OEM switches for batch and direct debit orders. Delete, discard, hide and key
 * management methods change the model only inside the ShowConfirm callback and then run an
 * optional completion callback. The model and its account list, captured by the constructor, are
 * the shared state.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Galvira.FinTS;
using Galvira.FinModel;
using Galvira.Sepa;
using Galvira.Swift;
using Galvira.Supa;

using Galvira.Forms;
using Galvira.AppBase;
using Android.OS;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.Provider;
using Android.Database;
using Android.Renderscripts;
using Android.Widget;
using TableLayout = Galvira.FinModel.TableLayout;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Subclasses supply the platform side: starting QR or photo capture, presenting panels and
	/// showing alert, info and confirm dialogs. The rest of the class builds on these abstract
	/// hooks.
	/// </summary>
	public abstract class Payments : IFormMessageBox
	{
		/// <summary>
		/// Model that every panel here is created against; it is set once by the constructor and
		/// exposed read-only through Model.
		/// </summary>
		private Model m_aModel = null;
		/// <summary>
		/// Account list read from the model at construction and kept in this field. Default-account
		/// choice and the lists of order-capable accounts use it, while a few methods such as
		/// ShowFile and DeleteStmtEntries go through the model's Accts instead.
		/// </summary>
		private Accts m_vAccts = null;

		/// <summary>
		/// The capture starters return nothing. To turn a scanned code or a grab into a form, this
		/// class offers NewSepaRemittFromQRCode, NewShinyRemittFromQRCode, NewGrabbedRemitt and
		/// NewGrabbedPayee.
		/// </summary>
		public abstract bool CanGrabQR { get; }
		public abstract void StartGrabQR();
		public abstract void StartGrabPayeeQR();

		public abstract bool CanGrabPhoto { get; }
		public abstract void StartGrabPhoto();
		public abstract void StartGrabPayeePhoto();
		
		/// <summary>
		/// ShowOrderForm receives panels that submit an ISubmitOrder under an OrderFormMode,
		/// ShowForm receives plain panels with a FormMode, and ShowSettingsForm receives a panel
		/// set with a caption and an object that may be null.
		/// </summary>
		public abstract void ShowOrderForm(BankingPanel aForm, ISubmitOrder aOrder, OutboxOrderType nOrderType, OrderFormMode nInitialState);
		public abstract void ShowForm(BankingPanel aForm, object aObject, FormMode nInitialMode);
		public abstract void ShowSettingsForm(BankingPanel[] vPanels, string sCaption, object aObject);

		/// <summary>
		/// Work that follows a dialog can run only through these callbacks. That is why every
		/// delete method below places its model changes inside the fnConfirmed lambda. fnOK and
		/// fnCancelled default to null.
		/// </summary>
		public abstract void ShowAlert(string sTitle, string sMessage, Action fnOK = null);
		public abstract void ShowInfo(string sTitle, string sMessage, Action fnOK = null);
		public abstract void ShowConfirm(string sTitle, string sMessage, Action fnConfirmed, Action fnCancelled = null);

		/// <summary>
		/// A static constructor runs once, before the first instance is created or any static
		/// member is used, so amount fields take the model's current number format from then on.
		/// </summary>
		static Payments()
		{
			FormAmount.NumberFormat = ModelAmount.CurrentNumberFormatInfo;
		}
        
		public Payments(Model aModel)
		{
			m_aModel = aModel;
			// aModel must not be null, because its Accts property is read here at once.
			m_vAccts = aModel.Accts;
		}

		public Model Model => m_aModel;

		/// <summary>
		/// The base version shows only aStmtEntry. Because statement entries take the plain
		/// ShowForm branch in _ShowPaymt, OrderFormMode.Null has no effect there. Subclasses may
		/// override this method.
		/// </summary>
		public virtual void ShowStmtEntry(AcctStmtEntry aStmtEntry, FormMode nInitialMode, AcctStmtEntry[] vStmtEntries)
		{
			_ShowPaymt(aStmtEntry, nInitialMode, OrderFormMode.Null);
		}
		
		public void ShowAcctDetails(Acct aAcct, FormMode nMode = FormMode.Step)
		{
			// The panel variant depends on the account's AcctType. The form object is the account
			// itself, and nMode defaults to Step.
			BankingPanel aForm = new AcctDetailsPanel(aAcct.Model, aAcct.AcctType);
			ShowForm(aForm, aAcct, nMode);
		}

		/// <summary>
		/// Only the Request and Import actions are handled. Any other action is ignored without a
		/// message.
		/// </summary>
		public void ShowUrlRequest(SupaUrlRequest aSupaUrlRequest)
		{
			switch (aSupaUrlRequest.Action)
			{
				case SupaRecordUriAction.Request:
					_ShowSupaRequestRemitt(aSupaUrlRequest);
					break;

				case SupaRecordUriAction.Import:
					_ShowSupaRequestImport(aSupaUrlRequest);
					break;
			}
		}

		public void ShowAcctBalance(Acct aAcct, FormMode nMode = FormMode.Step)
		{
			BankingPanel aForm = new AcctBalancePanel(aAcct.Model, aAcct.AcctType);
			ShowForm(aForm, aAcct, nMode);
		}

		public void ShowAcctInfo(Acct aAcct)
		{
			// The info panel receives this instance so it can call back into these methods. It
			// always opens as a dialog, whatever the caller wants.
			BankingPanel aForm = new AcctInfoPanel(aAcct.Model, this);
			ShowForm(aForm, aAcct, FormMode.Dialog);
		}

		public void ShowAcctReplenish(Acct aAcct)
		{
			BankingPanel aForm = new ReplenishPanel(aAcct.Model);
			ShowForm(aForm, aAcct, FormMode.Dialog);
		}

		/// <summary>
		/// The grab is turned into a new Payee of type Payee. If that payee has no Parent,
		/// ShowPayeeAsPayee opens it in New mode rather than Step.
		/// </summary>
		public void NewGrabbedPayee(PaymtGrab aPaymtGrab)
		{
			Payee aPayee = new Payee(m_aModel, aPaymtGrab, PayeeTypes.Payee);
			ShowPayeeAsPayee(aPayee, FormMode.Step);
		}

		public virtual void ShowPayeeAsPayee(Payee aPayee, FormMode nMode = FormMode.Step)
		{
			// An object without a Parent opens in New mode whatever mode the caller asked for.
			// ShowPayeeAsPayer, ShowCategory, ShowGroup, ShowAsset, ShowPortfItem, ShowFile and
			// ShowInvoice follow the same rule.
			if (aPayee.Parent == null)
				nMode = FormMode.New;
			
			BankingPanel aForm;
			// The SHINYPAYEE OEM option swaps in a different payee panel. Both panels receive the
			// same payee and mode.
			if (ModelOEM.HasOEMOption("SHINYPAYEE"))
				aForm = new ShinyPayeePanel(m_aModel);
			else
				aForm = new PayeePanel(m_aModel, this);

			ShowForm(aForm, aPayee, nMode);
		}

		/// <summary>
		/// Payers share the Payee type with payees. Only the panel differs from ShowPayeeAsPayee,
		/// and no OEM alternative is offered.
		/// </summary>
		public virtual void ShowPayeeAsPayer(Payee aPayer, FormMode nMode = FormMode.Step)
		{
			if (aPayer.Parent == null)
				nMode = FormMode.New;
			
			BankingPanel aForm = new PayerPanel(m_aModel, this);
			ShowForm(aForm, aPayer, nMode);
		}

		public void ShowCategory(Category aCategory, FormMode nMode = FormMode.Step)
		{
			if (aCategory.Parent == null)
				nMode = FormMode.New;

			BankingPanel aForm = new CategoryPanel(m_aModel);
			ShowForm(aForm, aCategory, nMode);
		}
        
		public void ShowGroup(AcctGroup aGroup, FormMode nMode = FormMode.Step)
		{
			if (aGroup.Parent == null)
				nMode = FormMode.New;
			
			BankingPanel aForm = new AcctGroupPanel(m_aModel);
			ShowForm(aForm, aGroup, nMode);
		}

		public void ShowAsset(AcctAsset aAsset, FormMode nMode = FormMode.Step)
		{
			// The order of tests matters. A new asset is New even on an online account, whereas an
			// existing asset on an online account is forced to Browsable.
			if (aAsset.Parent == null)
				nMode = FormMode.New;
			else if (aAsset.Acct.IsOnlineAccount)
				nMode = FormMode.Browsable;
			
			BankingPanel aPanel = new AssetPanel(m_aModel);
			ShowForm(aPanel, aAsset, nMode);
		}
        
		public void ShowPortfItem(AcctPortfItem aPortfItem, FormMode nMode = FormMode.Step)
		{
			if (aPortfItem.Parent == null)
				nMode = FormMode.New;
			
			PortItemPanelState nPanelState;
			// New mode or a missing account gives NewItem; otherwise the account's online flag
			// picks OnlineEdit or OfflineEdit. Example: an existing item on an offline account
			// with nMode Step gives OfflineEdit, and the form still opens in Step.
			if (nMode == FormMode.New || aPortfItem.Acct == null)
				nPanelState = PortItemPanelState.NewItem;
			else
				nPanelState = aPortfItem.Acct.IsOnlineAccount ? PortItemPanelState.OnlineEdit : PortItemPanelState.OfflineEdit;
			
			BankingPanel aPanel = new PortfItemPanel(m_aModel, nPanelState);
			ShowForm(aPanel, aPortfItem, nMode);
		}
        
		public void ShowFile(AcctFile aFile, FormMode nMode = FormMode.Step)
		{
			if (aFile.Parent == null)
				nMode = FormMode.New;
			
			Acct[] vAccts = m_aModel.Accts.GetAccts(AcctTypes.All, true, true);
			// The file is marked as read before its form appears. The panel is offered every
			// account from AcctTypes.All.
			aFile.ReadStatus = true;

			BankingPanel aForm = new AcctFilePanel(m_aModel, vAccts);
			ShowForm(aForm, aFile, nMode);
		}
        
		public void ShowFileRequest(AcctFile aFile)
		{
			// Unlike ShowFile, an existing file request always opens Editable, and only the
			// accounts returned by GetFileRequestAccts are offered.
			FormMode nMode = (aFile.Parent == null) ? FormMode.New : FormMode.Editable;
			Acct[] vAccts = m_aModel.Accts.GetFileRequestAccts();
			aFile.ReadStatus = true;

			BankingPanel aForm = new AcctFilePanel(m_aModel, vAccts);
			ShowForm(aForm, aFile, nMode);
		}
	    
		public void ShowMandate(Mandate aMandate, FormMode nMode = FormMode.Step)
		{
			BankingPanel aForm = new MandatePanel(m_aModel);
			ShowForm(aForm, aMandate, nMode);
		}
        
		public void ShowInvoice(Invoice aInvoice, FormMode nMode = FormMode.Step)
		{
			if (aInvoice.Parent == null)
				nMode = FormMode.New;

			// The invoice type chooses the panel variant.
			BankingPanel aForm = new InvoicePanel(m_aModel, aInvoice.InvoiceType);
			ShowForm(aForm, aInvoice, nMode);
		}

		public void DeleteInvoice(Invoice aInvoice, Action fnDeleted = null)
		{
			string sMessage = Txt.Get("Payments_ConfirmDeleteInvoice");

			// The invoice name titles the dialog. Removal and fnDeleted run only if the user
			// confirms.
			ShowConfirm(aInvoice.Name, sMessage, () =>
			{
				m_aModel.Invoices.Remove(aInvoice);
				if (fnDeleted != null)
					fnDeleted();
			});
		}

		public void DeleteInvoices(IList vInvoices, Action fnDeleted = null)
		{
			// With no invoices nothing happens. One invoice goes to DeleteInvoice, so its name
			// becomes the dialog title. Several invoices get a counted message (for example, 3
			// invoices pass 3 to the format) and one RemoveList call.
			int nNumInvoices = vInvoices.Count;
			if (nNumInvoices == 0)
				return;

			if (nNumInvoices == 1)
			{
				DeleteInvoice((Invoice)vInvoices[0], fnDeleted);
				return;
			}

			string sMessage = Txt.Format("Payments_ConfirmDeleteInvoices", nNumInvoices);

			ShowConfirm(null, sMessage, () =>
			{
				m_aModel.Invoices.RemoveList(vInvoices);
				if (fnDeleted != null)
					fnDeleted();
			});
		}

		public void ShowExchangeRate(ExchangeRate aExchangeRate, FormMode nMode = FormMode.Step)
		{
			// The Parent test comes first, so a new rate opens New even if it is Fixed. Existing
			// fixed rates open Browsable.
			if (aExchangeRate.Parent == null)
				nMode = FormMode.New;
			else if (aExchangeRate.Fixed)
				nMode = FormMode.Browsable;

			BankingPanel aForm = new ExchangeRatePanel(m_aModel);
			ShowForm(aForm, aExchangeRate, nMode);
		}

		public void DeleteExchangeRates(ModelObjectList vSelection, Action fnDeleted = null)
		{
			// A null or empty selection does nothing. Every element is cast to ExchangeRate.
			if (vSelection == null || vSelection.Count == 0)
				return;

			foreach (ExchangeRate aExchangeRate in vSelection)
			{
				// One fixed rate ends the whole method before any dialog appears, so a mixed
				// selection deletes nothing.
				if (aExchangeRate.Fixed)
					return;
			}

			ShowConfirm(null, Txt.Get("Payments_ConfirmDeleteExchangeRates"), () =>
			{
				Model.ExchangeRates.RemoveList(vSelection);
				if (fnDeleted != null)
					fnDeleted();
			});
		}

		public void ShowOutboxOrder(OutboxOrder aOutboxOrder, OnlineBanking aBanking)
		{
			BankingPanel aPanel = new OutboxOrderPanel(m_aModel, aBanking);
			// Outbox orders always open Browsable. The banking session is handed to the panel.
			ShowForm(aPanel, aOutboxOrder, FormMode.Browsable);
		}

		public void ShowContact(OnlineContact aContact, OnlineBanking aBanking, FormMode nMode = FormMode.Step)
		{
			// ContactPanel decides how many panels the contact needs. Null or zero panels show
			// nothing, one panel opens as a plain form in nMode, and more than one open together
			// in the settings form under a fixed caption.
			BankingPanel[] vPanels = ContactPanel.CreatePanels(aContact, aBanking);
			if (vPanels != null)
			{
				if (vPanels.Length == 1)
				{
					ShowForm(vPanels[0], aContact, nMode);
				}
				else if (vPanels.Length > 1)
				{
					ShowSettingsForm(vPanels, Txt.Get("Payments_ContactSettingsTitle"), aContact);
				}
			}
		}
        
		public void ShowExport(Acct aCurrentAcct = null, FormMode nMode = FormMode.Dialog)
		{
			BankingPanel aFormPanel = new ExportPanel(m_aModel);
			// aCurrentAcct may be null and is passed unchanged as the form object. ShowImport
			// works the same way.
			ShowForm(aFormPanel, aCurrentAcct, nMode);
		}

		public void ShowImport(Acct aCurrentAcct = null, FormMode nMode = FormMode.Dialog)
		{
			BankingPanel aFormPanel = new ImportPanel(m_aModel);
			ShowForm(aFormPanel, aCurrentAcct, nMode);
		}

		public void ShowExportStmts(Acct aCurrentAcct = null)
		{
			// With no account given, the session's first account is used. The form always opens
			// Editable.
			if (aCurrentAcct == null)
				aCurrentAcct = ModelSession.Singleton.FirstAcct;
			
			BankingPanel aFormPanel = new ExportStmtsPanel(m_aModel);
			ShowForm(aFormPanel, aCurrentAcct, FormMode.Editable);
		}

		public void ExportToCSV(TableLayout aLayout, ModelObjectList vModelObjects)
		{
			BankingPanel aFormPanel = new ExportToCSVPanel(Model, aLayout);
			// The list of objects to export, not a single object, becomes the form object, shown
			// as a dialog.
			ShowForm(aFormPanel, vModelObjects, FormMode.Dialog);
		}

		public bool BankingInProgress(OnlineBanking aOnlineBanking)
		{
			// Returns true and shows an alert when the session is busy; otherwise it returns false
			// without any message.
			if (aOnlineBanking.InProgress)
			{
				string sMessage = Txt.Get("Payments_BankingInProgress");
				ShowAlert(null, sMessage);
				return true;
			}

			return false;
		}

		public void OpenOrder(Paymt aPaymt, OutboxOrderType nOrderType, OrderFormMode nInitialState)
		{
			// With orders switched off by the OEM nothing opens, even for callers such as
			// _ShowPaymt.
			if (ModelOEM.NoOrders)
				return;

			BankingPanel aFormPanel = null;

			// Maps the order type to its order panel. Types in the last group, and any type not
			// listed, return without showing anything.
			switch (nOrderType)
			{
				case OutboxOrderType.SepaSingRemitt:
				case OutboxOrderType.IntRemitt:
				case OutboxOrderType.SepaSingDirDeb:
				case OutboxOrderType.InstPaymt:
				case OutboxOrderType.SwissCH01:
				case OutboxOrderType.SwissCH02:
				case OutboxOrderType.SwissCH03:
					aFormPanel = new PaymtPanel(m_aModel, nOrderType);
					break;

				case OutboxOrderType.SepaMultRemitt:
				case OutboxOrderType.SepaMultDirDeb:
					// The multi panels get the default flags, the same value used by
					// NewSepaMultRemitt and _ShowPaymt.
					SepaMultRemittPanelFlags nFlags = SepaMultRemittPanelFlags.Default;
					aFormPanel = new SepaMultRemittPanel(m_aModel, nOrderType, nFlags);
					break;

				case OutboxOrderType.MultIntRemitt:
					aFormPanel = new MultIntRemittPanel(m_aModel);
					break;

				case OutboxOrderType.SepaSetupStandingOrder:
				case OutboxOrderType.SepaSetupStandingDirDeb:
					aFormPanel = new StandingOrderPanel(m_aModel, nOrderType);
					break;

				case OutboxOrderType.SepaModifyStandingDirDeb:
				case OutboxOrderType.SepaCancelStandingDirDeb:
				case OutboxOrderType.CustMsg:
				case OutboxOrderType.PrepaidLoad:
				case OutboxOrderType.SepaReclassification:
				default:
					// Order types not supported
					return;
			}

			// The payment must implement ISubmitOrder for this cast. _ShowOrderForm may still
			// refuse batch or direct debit types under OEM switches.
			_ShowOrderForm(aFormPanel, (ISubmitOrder)aPaymt, nOrderType, nInitialState);
		}

		public void NewReclass(Acct aCurrentAcct)
		{
			// The source account comes from OrderReclass's default choice among all accounts and
			// the current one. If no account qualifies, the user sees an info message with the
			// clue text appended and nothing opens.
			Acct aReclassAcct = OrderReclass.ChooseDefaultReclassAcct(m_vAccts, aCurrentAcct);
			if (aReclassAcct == null)
			{
				ShowInfo(null, Txt.Get("Payments_NoReclassAccts") + Txt.Get("Payments_Clue"));
				return;
			}
			
			OrderReclass aOrder = new OrderReclass();
			aOrder.SourceAcct = aReclassAcct;

			ReclassPanel aFormPanel = new ReclassPanel(m_aModel);
			_ShowOrderForm(aFormPanel, aOrder, OutboxOrderType.SepaReclassification, OrderFormMode.NewOrder);
		}

		public void NewSepaRemitt(Acct aCurrentAcct)
		{
			// Builds a fresh local SEPA credit transfer in EUR on the debit side of the current
			// account. _NewPaymtOrder then settles the account and opens the order form in
			// NewOrder mode.
			AcctPaymt aAcctPaymt = new AcctPaymt(m_aModel, AcctPaymtState.Local);
			aAcctPaymt.Class = PaymtClass.SEPA;
			aAcctPaymt.CurrencyCode = "EUR";
			aAcctPaymt.Debit = true;
			aAcctPaymt.Acct = aCurrentAcct;
			
			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.SepaSingRemitt, OrderFormMode.NewOrder);
		}

		public void NewSwissCH01Remitt(Acct aCurrentAcct)
		{
			// The three Swiss variants differ from NewSepaRemitt only in the CHF currency and the
			// order type. All of them keep PaymtClass.SEPA.
			AcctPaymt aAcctPaymt = new AcctPaymt(m_aModel, AcctPaymtState.Local);
			aAcctPaymt.Class = PaymtClass.SEPA;
			aAcctPaymt.CurrencyCode = "CHF";
			aAcctPaymt.Debit = true;
			aAcctPaymt.Acct = aCurrentAcct;
			
			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.SwissCH01, OrderFormMode.NewOrder);
		}

		public void NewSwissCH02Remitt(Acct aCurrentAcct)
		{
			AcctPaymt aAcctPaymt = new AcctPaymt(m_aModel, AcctPaymtState.Local);
			aAcctPaymt.Class = PaymtClass.SEPA;
			aAcctPaymt.CurrencyCode = "CHF";
			aAcctPaymt.Debit = true;
			aAcctPaymt.Acct = aCurrentAcct;
			
			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.SwissCH02, OrderFormMode.NewOrder);
		}

		public void NewSwissCH03Remitt(Acct aCurrentAcct)
		{
			AcctPaymt aAcctPaymt = new AcctPaymt(m_aModel, AcctPaymtState.Local);
			aAcctPaymt.Class = PaymtClass.SEPA;
			aAcctPaymt.CurrencyCode = "CHF";
			aAcctPaymt.Debit = true;
			aAcctPaymt.Acct = aCurrentAcct;
			
			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.SwissCH03, OrderFormMode.NewOrder);
		}
		
		/// <summary>
		/// This overload takes an existing payment and defaults to ConfirmOrder instead of
		/// NewOrder.
		/// </summary>
		public void NewSepaRemitt(AcctPaymt aAcctPaymt, OrderFormMode nOrderFormMode = OrderFormMode.ConfirmOrder)
		{
			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.SepaSingRemitt, nOrderFormMode);
		}
        
		public void NewSepaRemitt(IPaymtTemplate aTemplate)
		{
			AcctPaymt aAcctPaymt = new AcctPaymt(aTemplate, PaymtClass.SEPA, true);
			// A payment built from a template has its scheduled date reset to SwiftDate.NullDate,
			// so the new order carries no date over from the template.
			aAcctPaymt.ScheduledDate = SwiftDate.NullDate;
			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.SepaSingRemitt, OrderFormMode.NewOrder);
		}

		public void NewInstPaymt(Acct aCurrentAcct)
		{
			AcctPaymt aAcctPaymt = new AcctPaymt(m_aModel, AcctPaymtState.Local);
			aAcctPaymt.Class = PaymtClass.SEPA;
			aAcctPaymt.CurrencyCode = "EUR";
			aAcctPaymt.Debit = true;
			aAcctPaymt.Acct = aCurrentAcct;
			// An instant payment has the same setup as a SEPA remittance plus the local instrument
			// code INST, and it is sent under the InstPaymt order type.
			aAcctPaymt.LocalInstrumentCode = "INST";
			
			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.InstPaymt, OrderFormMode.NewOrder);
		}

		public void NewInstPaymt(AcctPaymt aAcctPaymt, OrderFormMode nOrderFormMode = OrderFormMode.ConfirmOrder)
		{
			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.InstPaymt, nOrderFormMode);
		}
        
		public void NewInstPaymt(IPaymtTemplate aTemplate)
		{
			AcctPaymt aAcctPaymt = new AcctPaymt(aTemplate, PaymtClass.SEPA, true);
			aAcctPaymt.ScheduledDate = SwiftDate.NullDate;
			aAcctPaymt.LocalInstrumentCode = "INST";
			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.InstPaymt, OrderFormMode.NewOrder);
		}

		public void NewShinyRemitt(Acct aCurrentAcct)
		{
			OrderShinyRemitt aShinyRemitt = new OrderShinyRemitt();
			// Only the ordering account is preset. _NewShinyRemittOrder falls back to the
			// session's single account and then to a default account.
			aShinyRemitt.OrderingCustAcct = aCurrentAcct;
			
			_NewShinyRemittOrder(aShinyRemitt);
		}
        
		public void NewShinyRemitt(IPaymtTemplate aTemplate)
		{
			OrderShinyRemitt aShinyRemitt = new OrderShinyRemitt(aTemplate);
			_NewShinyRemittOrder(aShinyRemitt);
		}

		public void NewShinyRemitt(Payee aPayee)
		{
			// The payee is not written into the order. It reaches the panel as its preselected
			// payee.
			_NewShinyRemittOrder(new OrderShinyRemitt(), aPayee);
		}
		
		public void NewGrabbedRemitt(PaymtGrab aGrab)
		{
			// The shiny path needs a Shiny, non-Business OEM, and a grab with neither a BIC nor an
			// EndToEndId. Example: a grab that has a BIC still goes to NewSepaRemitt on a Shiny
			// build.
			bool fShinyRemitt = ModelOEM.Shiny && !ModelOEM.Business;
			if (!string.IsNullOrEmpty(aGrab.BIC))
				fShinyRemitt = false;
			if (!string.IsNullOrEmpty(aGrab.EndToEndId))
				fShinyRemitt = false;
			
			if (fShinyRemitt)
			{
				OrderShinyRemitt aShinyRemitt = new OrderShinyRemitt((IPaymtTemplate)aGrab);
				_NewShinyRemittOrder(aShinyRemitt);
			}
			else
			{
				NewSepaRemitt((IPaymtTemplate)aGrab);
			}
		}
		
		public void NewSepaDirDeb(Acct aCurrentAcct)
		{
			AcctPaymt aAcctPaymt = new AcctPaymt(m_aModel, AcctPaymtState.Local);
			aAcctPaymt.Class = PaymtClass.SEPA;
			aAcctPaymt.CurrencyCode = "EUR";
			// A direct debit sets Debit to false; the other defaults match NewSepaRemitt.
			aAcctPaymt.Debit = false;
			aAcctPaymt.Acct = aCurrentAcct;
			
			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.SepaSingDirDeb, OrderFormMode.NewOrder);
		}

		public void NewSepaDirDeb(AcctPaymt aAcctPaymt, OrderFormMode nOrderFormMode = OrderFormMode.ConfirmOrder)
		{
			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.SepaSingDirDeb, nOrderFormMode);
		}
        
		public void NewSepaDirDeb(IPaymtTemplate aTemplate)
		{
			AcctPaymt aAcctPaymt = new AcctPaymt(aTemplate, PaymtClass.SEPA, false);
			aAcctPaymt.ScheduledDate = SwiftDate.NullDate;
			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.SepaSingDirDeb, OrderFormMode.NewOrder);
		}

		public void SetupStandingOrder(Acct aCurrentAcct)
		{
			// Builds a new SEPA standing order on the debit side of the current account.
			// _NewSetupStandingOrder checks or replaces the account.
			AcctSto aAcctSto = new AcctSto(m_aModel);
			aAcctSto.Acct = aCurrentAcct;
			aAcctSto.Class = PaymtClass.SEPA;
			aAcctSto.Debit = true;
			
			_NewSetupStandingOrder(aAcctSto, OutboxOrderType.SepaSetupStandingOrder, OrderFormMode.NewOrder);
		}

		public void SetupStandingOrder(AcctSto aAcctSto, OrderFormMode nOrderFormMode = OrderFormMode.ConfirmOrder)
		{
			_NewSetupStandingOrder(aAcctSto, OutboxOrderType.SepaSetupStandingOrder, nOrderFormMode);
		}
        
		public void SetupStandingOrder(IPaymtTemplate aTemplate)
		{
			AcctSto aAcctSto = new AcctSto(aTemplate, PaymtClass.SEPA, true);
			_NewSetupStandingOrder(aAcctSto, OutboxOrderType.SepaSetupStandingOrder, OrderFormMode.NewOrder);
		}

		public void ModifyStandingOrder(AcctSto aAcctSto)
		{
			// Only a SEPA standing order maps to a modify type. For any other class the value None
			// goes into _SupportsOrder.
			OutboxOrderType nOrderType = GetModifyStandingOrderType(aAcctSto);
			if (!_SupportsOrder(aAcctSto.Acct, nOrderType))
				return;
			
			// Only monthly orders with a period length of 1, 2, 3, 6 or 12 pass. Example: an order
			// every 4 months stops here with an info message. Every early return leaves the
			// standing order untouched.
			if (aAcctSto.TimeUnit != AcctStoTimeUnit.Month || !_IsSupportedPeriodLen(aAcctSto.PeriodLen))
			{
				ShowInfo(null, Txt.Get("Payments_NoModifyStoTimeUnit"));
				return;
			}

			// A modify order needs the bank's order ID. Without it the user is informed and
			// nothing opens.
			if (aAcctSto.OrderID == null)
			{
				ShowInfo(null, Txt.Get("Payments_NoModifyStoOrderID"));
				return;
			}

			BankingPanel aFormPanel = new StandingOrderPanel(m_aModel, nOrderType);
			_ShowOrderForm(aFormPanel, aAcctSto, nOrderType, OrderFormMode.NewOrder);
		}

		/// <summary>
		/// SEPA debit orders map to SepaModifyStandingOrder and SEPA credit orders to
		/// SepaModifyStandingDirDeb. Every other class yields None.
		/// </summary>
		public static OutboxOrderType GetModifyStandingOrderType(AcctSto aAcctSto)
		{
			OutboxOrderType nOrderType = OutboxOrderType.None;
			
			PaymtClass nPaymtClass = aAcctSto.Class;
			if (nPaymtClass == PaymtClass.SEPA)
				nOrderType = aAcctSto.Debit ? OutboxOrderType.SepaModifyStandingOrder : OutboxOrderType.SepaModifyStandingDirDeb;

			return nOrderType;
		}

		public void CancelStandingOrder(AcctSto aAcctSto)
		{
			OutboxOrderType nOrderType = GetCancelStandingOrderType(aAcctSto);
			// A non-SEPA order has no cancel type, so only the local copy is removed, with no
			// dialog.
			if (nOrderType == OutboxOrderType.None)
			{
				aAcctSto.Remove();
				return;
			}
			
			// If the account cannot send the cancel order, the user is told and the local copy is
			// still removed.
			if (!aAcctSto.Acct.SupportsOrder(nOrderType))
			{
				ShowInfo(null, Txt.Get("Payments_NoCancelSto"));
				aAcctSto.Remove();
				return;
			}

			// A missing OrderID only informs the user and keeps the standing order. Otherwise the
			// form opens in CancelOrder mode.
			if (aAcctSto.OrderID == null)
			{
				ShowInfo(null, Txt.Get("Payments_NoCancelStoOrderID"));
				return;
			}

			BankingPanel aFormPanel = new StandingOrderPanel(m_aModel, nOrderType);
			_ShowOrderForm(aFormPanel, aAcctSto, nOrderType, OrderFormMode.CancelOrder);
		}

		public static OutboxOrderType GetCancelStandingOrderType(AcctSto aAcctSto)
		{
			OutboxOrderType nOrderType = OutboxOrderType.None;
			
			PaymtClass nPaymtClass = aAcctSto.Class;
			if (nPaymtClass == PaymtClass.SEPA)
				nOrderType = aAcctSto.Debit ? OutboxOrderType.SepaCancelStandingOrder : OutboxOrderType.SepaCancelStandingDirDeb;

			return nOrderType;
		}
        
		public void SetupStandingDirDeb(Acct aCurrentAcct)
		{
			AcctSto aAcctSto = new AcctSto(m_aModel);
			aAcctSto.Acct = aCurrentAcct;
			aAcctSto.Class = PaymtClass.SEPA;
			aAcctSto.Debit = false;
			
			_NewSetupStandingOrder(aAcctSto, OutboxOrderType.SepaSetupStandingDirDeb, OrderFormMode.NewOrder);
		}

		public void SetupStandingDirDeb(AcctSto aAcctSto, OrderFormMode nOrderFormMode = OrderFormMode.ConfirmOrder)
		{
			_NewSetupStandingOrder(aAcctSto, OutboxOrderType.SepaSetupStandingDirDeb, nOrderFormMode);
		}
        
		public void SetupStandingDirDeb(IPaymtTemplate aTemplate)
		{
			AcctSto aAcctSto = new AcctSto(aTemplate, PaymtClass.SEPA, false);
			_NewSetupStandingOrder(aAcctSto, OutboxOrderType.SepaSetupStandingDirDeb, OrderFormMode.NewOrder);
		}
        
		public void CancelPostdatedSingRemitt(AcctPaymt aPaymt)
		{
			OutboxOrderType nOrderType;
			PaymtClass nPaymtClass = aPaymt.Class;
			// Same shape as CancelStandingOrder. Non-SEPA payments are removed locally at once.
			// When the cancel type is unsupported, _SupportsOrder shows its message and then the
			// payment is removed. A missing OrderID leaves the payment in place.
			if (nPaymtClass == PaymtClass.SEPA)
				nOrderType = aPaymt.Debit ? OutboxOrderType.SepaCancelPostdatedSingRemitt : OutboxOrderType.SepaCancelPostdatedSingDirDeb;
			else
			{
				aPaymt.Remove();
				return;
			}
			
			if (!_SupportsOrder(aPaymt.Acct, nOrderType))
			{
				aPaymt.Remove();
				return;
			}

			if (aPaymt.OrderID == null)
			{
				ShowInfo(null, Txt.Get("Payments_NoPaymtOrderID"));
				return;
			}
			
			BankingPanel aFormPanel = new PaymtPanel(m_aModel, nOrderType);
			_ShowOrderForm(aFormPanel, aPaymt, nOrderType, OrderFormMode.CancelOrder);
		}

		public void NewIntRemitt(Acct aCurrentAcct)
		{
			AcctPaymt aAcctPaymt = new AcctPaymt(m_aModel, AcctPaymtState.Local);
			aAcctPaymt.Class = PaymtClass.DTAZV;
			aAcctPaymt.Debit = true;
			// A foreign remittance uses the DTAZV class and starts with no country or currency
			// set.
			aAcctPaymt.PayeePayerCountryCode = null;
			aAcctPaymt.CurrencyCode = null;
			aAcctPaymt.Acct = aCurrentAcct;
			
			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.IntRemitt, OrderFormMode.NewOrder);
		}

		public void NewIntRemitt(AcctPaymt aAcctPaymt, OrderFormMode nOrderFormMode = OrderFormMode.ConfirmOrder)
		{
			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.IntRemitt, nOrderFormMode);
		}
        
		public void NewIntRemitt(IPaymtTemplate aTemplate)
		{
			AcctPaymt aAcctPaymt = new AcctPaymt(aTemplate, PaymtClass.DTAZV, true);
			aAcctPaymt.ScheduledDate = SwiftDate.NullDate;
			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.IntRemitt, OrderFormMode.NewOrder);
		}
        
		public void NewCustMsg(Acct aCurrentAcct)
		{
			// If no account can send customer messages, _ChooseDefaultOrderAcct has already shown
			// its info message and this method simply stops. Otherwise the panel receives every
			// capable account, with the default one preset on the order. NewPrepaidLoad follows
			// the same pattern.
			Acct aOrderAcct = _ChooseDefaultOrderAcct(aCurrentAcct, OutboxOrderType.CustMsg);
			if (aOrderAcct == null)
				return;
			
			Acct[] vOrderAccts = m_vAccts.GetOrderAccts(OutboxOrderType.CustMsg);
			OrderCustMsg aOrder = new OrderCustMsg();
			aOrder.OrderingCustAcct = aOrderAcct;
			
			OrderCustMsgPanel aFormPanel = new OrderCustMsgPanel(m_aModel, vOrderAccts);
			_ShowOrderForm(aFormPanel, aOrder, OutboxOrderType.CustMsg, OrderFormMode.NewOrder);
		}

		public void NewPrepaidLoad(Acct aCurrentAcct)
		{
			Acct aOrderAcct = _ChooseDefaultOrderAcct(aCurrentAcct, OutboxOrderType.PrepaidLoad);
			if (aOrderAcct == null)
				return;
			
			Acct[] vOrderAccts = m_vAccts.GetOrderAccts(OutboxOrderType.PrepaidLoad);
			OrderPrepaidLoad aOrder = new OrderPrepaidLoad(m_aModel);
			aOrder.OrderingCustAcct = aOrderAcct;
			
			OrderPrepaidLoadPanel aFormPanel = new OrderPrepaidLoadPanel(m_aModel, vOrderAccts);
			_ShowOrderForm(aFormPanel, aOrder, OutboxOrderType.PrepaidLoad, OrderFormMode.NewOrder);
		}
        
		public void NewSepaMultRemitt(AcctPaymt aMasterPaymt)
		{
			// A batch order keeps its master payment's own account, so that account is checked
			// with _OpensOrder rather than replaced by a default. NewSepaMultDirDeb and
			// NewMultIntRemitt do the same.
			if (!_OpensOrder(aMasterPaymt.Acct, OutboxOrderType.SepaMultRemitt))
				return;
			
			SepaMultRemittPanelFlags nFlags = SepaMultRemittPanelFlags.Default;
			BankingPanel aPanel = new SepaMultRemittPanel(m_aModel, OutboxOrderType.SepaMultRemitt, nFlags);
			_ShowOrderForm(aPanel, aMasterPaymt, OutboxOrderType.SepaMultRemitt, OrderFormMode.NewOrder);
		}
        
		public void NewSepaMultDirDeb(AcctPaymt aMasterPaymt)
		{
			if (!_OpensOrder(aMasterPaymt.Acct, OutboxOrderType.SepaMultDirDeb))
				return;
			
			SepaMultRemittPanelFlags nFlags = SepaMultRemittPanelFlags.Default;
			BankingPanel aPanel = new SepaMultRemittPanel(m_aModel, OutboxOrderType.SepaMultDirDeb, nFlags);
			_ShowOrderForm(aPanel, aMasterPaymt, OutboxOrderType.SepaMultDirDeb, OrderFormMode.NewOrder);
		}

		public void NewSepaMultDirDeb(IList vPayers, Acct aCurrentAcct)
		{
			// Builds a multi-payer direct debit from a list of payers. Account defaulting works as
			// in NewCustMsg.
			Acct aOrderAcct = _ChooseDefaultOrderAcct(aCurrentAcct, OutboxOrderType.SepaMultDirDeb);
			if (aOrderAcct == null)
				return;
			
			Acct[] vOrderAccts = m_vAccts.GetOrderAccts(OutboxOrderType.SepaMultDirDeb);
			OrderMultPayerDirDeb aOrder = new OrderMultPayerDirDeb(vPayers);
			aOrder.OrderingCustAcct = aOrderAcct;
			
			OrderMultPayerDirDebPanel aFormPanel = new OrderMultPayerDirDebPanel(m_aModel, vOrderAccts);
			_ShowOrderForm(aFormPanel, aOrder, OutboxOrderType.SepaMultDirDeb, OrderFormMode.NewOrder);
		}

		public void NewMultIntRemitt(AcctPaymt aMasterPaymt)
		{
			if (!_OpensOrder(aMasterPaymt.Acct, OutboxOrderType.MultIntRemitt))
				return;
			
			BankingPanel aPanel = new MultIntRemittPanel(m_aModel);
			_ShowOrderForm(aPanel, aMasterPaymt, OutboxOrderType.MultIntRemitt, OrderFormMode.NewOrder);
		}
		
		public void SignPayCheck(AcctPayCheck aPayCheck, OutboxOrderType nOrderType)
		{
			// The account must support the given order type. The pay check panel then opens in
			// CancelOrder mode.
			if (!_SupportsOrder(aPayCheck.Acct, nOrderType))
				return;
			
			BankingPanel aPanel = new AcctPayCheckPanel(m_aModel, this, nOrderType);
			_ShowOrderForm(aPanel, aPayCheck, nOrderType, OrderFormMode.CancelOrder);
		}

		public void ShowPayCheck(AcctPayCheck aPayCheck)
		{
			// This view passes the order type None and opens Browsable.
			BankingPanel aPanel = new AcctPayCheckPanel(m_aModel, this, OutboxOrderType.None);
			ShowForm(aPanel, aPayCheck, FormMode.Browsable);
		}

		public void ShowSettings()
		{
			// Settings panels come from the factory singleton. Global settings have no form
			// object; account settings use the account and its display name in the caption.
			ShowSettingsForm(BankingPanelFactory.Singleton.GetSettingsPanels(this), Txt.Get("Payments_SettingsTitle"), null);
		}

		public void ShowAcctSettings(Acct aAcct)
		{
			ShowSettingsForm(BankingPanelFactory.Singleton.GetAcctSettingsPanels(aAcct), Txt.Format("Payments_AcctSettingsTitle", aAcct.AcctDisplayName), aAcct);
		}
		
		public void ReconcilePaymt(AcctStmtEntry aStmtEntry)
		{
			BankingPanel aPanel = new ReconcilePanel(m_aModel);
			// Reconciliation of a statement entry always opens Editable.
			ShowForm(aPanel, aStmtEntry, FormMode.Editable);
		}
      
		public void ShowPaymtIconHelp(ViewID nViewID, PaymtIcon[] vnPaymtIcons)
		{
			BankingPanel aPanel = new PaymtIconHelpPanel(m_aModel, nViewID, vnPaymtIcons);
			ShowForm(aPanel, null, FormMode.Browsable);
		}

		public bool SupportsRemitt()
		{
			// True only when some bank account can open a single SEPA remittance.
			return SupportsOrder(OutboxOrderType.SepaSingRemitt);
		}

		public bool SupportsOrder(OutboxOrderType nOrderType)
		{
			// The tests run in this order: the global NoOrders switch, the OEM's support for the
			// type, then the first bank account that opens it. With no bank accounts the result is
			// false.
			if (ModelOEM.NoOrders)
				return false;

			if (!ModelOEM.SupportsOrder(nOrderType))
				return false;

			foreach (Acct aAcct in m_vAccts.GetAccts(AcctTypes.Bank, true, true))
			{
				if (aAcct.OpensOrder(nOrderType))
					return true;
			}

			return false;
		}

		public void HelpSaveTrace(OnlineTrace aTrace, Action<AppEmailAttachment> fnSaveTrace)
		{
			AppEmailAttachment aAttachment = SupportEmail.CreateTraceAttachment(aTrace);
			// The attachment is built before the question, so its IsEncrypted flag picks the
			// warning text. fnSaveTrace receives that same attachment only after confirmation.
			string sMessage = aAttachment.IsEncrypted  ? Txt.Get("Payments_ConfirmEncryptedSave") : Txt.Get("Payments_ConfirmPlainTextSave");

			ShowConfirm(null, sMessage, () =>
			{
				fnSaveTrace(aAttachment);
			});
		}

		public void HelpSendTraceByEMail(OnlineTrace aTrace)
		{
			AppEmail aEmail = SupportEmail.CreateTraceEmail(aTrace);
			// A null email returns without a message. Otherwise the warning depends on encrypted
			// attachments, and SendEMail runs only after confirmation.
			if (aEmail == null)
				return;

			string sMessage = aEmail.HasEncryptedAttachments ? Txt.Get("Payments_ConfirmEncryptedAttachment") : Txt.Get("Payments_ConfirmPlainTextAttachment");

			ShowConfirm(null, sMessage, () =>
			{
				SendEMail(aEmail);
			});
		}

		public void HelpSendSupportEMail(string sBodyText)
		{
			// A support email is sent without any confirmation.
			AppEmail aEmail = SupportEmail.CreateSupportEmail(sBodyText);
			if (aEmail != null)
				SendEMail(aEmail);
		}

		protected virtual void SendEMail(AppEmail aEmail)
		{
			// If the platform cannot launch an email, the support address from the app manifest is
			// shown instead, titled with the app's full name. The method is virtual, so a subclass
			// can replace the sending step.
			bool fLaunched = App.Singleton.LaunchEMail(aEmail);
			if (!fLaunched)
			{
				string sEMail = App.Singleton.Manifest.AppSupportEMail;
				string sMessage = Txt.Format("Payments_SendEMailFailed", sEMail);
				
				ShowInfo(App.Singleton.Manifest.AppFullName, sMessage);
			}
		}

		public void ShowPaymt(Paymt aPaymt)
		{
			if (aPaymt == null)
				return;
			
			// Opens in Step mode with ShowOrder. That order mode matters only when _ShowPaymt
			// routes a local payment into OpenOrder.
			_ShowPaymt(aPaymt, FormMode.Step, OrderFormMode.ShowOrder);
		}
        
		public void EditPaymt(Paymt aPaymt)
		{
			if (aPaymt == null)
				return;

			var aAcctPaymt = aPaymt as AcctPaymt;
			if (aAcctPaymt != null)
			{
				// Only a failed outbox remittance is changed here; any other payment is shown as
				// it is.
				if (aAcctPaymt.IsFailedOutboxRemitt)
				{
					// The outbox order has failed, change the payment back to a local payment
					AcctPaymtState nExtraFlags = aAcctPaymt.State & AcctPaymtState.Flags;
					// Only the bits in AcctPaymtState.Flags survive from the old state, joined
					// with Local, and the outbox link is reset to 0. BeginUpdate and EndUpdate
					// bracket both writes.
					aAcctPaymt.BeginUpdate();
					aAcctPaymt.State = AcctPaymtState.Local | nExtraFlags;
					aAcctPaymt.OutboxOID = 0;
					aAcctPaymt.EndUpdate();
				}
			}
			
			// A local payment whose account opens its order type goes on to an order form in
			// EditOrder mode. Other payments open in Editable mode.
			_ShowPaymt(aPaymt, FormMode.Editable, OrderFormMode.EditOrder);
		}

		public bool NewPaymt(Paymt aPaymt)
		{
			if (aPaymt == null)
				return false;
			
			// Returns false for null input, when no suitable or supporting account exists (the
			// helpers have already informed the user), or when the type has no panel. Returns true
			// once the form is shown in New mode.
			if (!_ChooseDefaultPaymtAcct(aPaymt, aPaymt.Type))
				return false;

			BankingPanel aFormPanel = _CreatePaymtForm(aPaymt);
			if (aFormPanel == null)
				return false;

			ShowForm(aFormPanel, aPaymt, FormMode.New);
			return true;
		}
		
		public bool NewSepaRemittFromQRCode(string sQRCode)
		{
			// Success opens a SEPA remittance from the grabbed payment. InvalidData shows the
			// grabber's error text. Any other result code returns false without a message.
			// NewShinyRemittFromQRCode repeats this for the shiny form.
			PaymtGrabResult aGrabResult = PaymtGrabber.GrabQrCode(sQRCode);

			if (aGrabResult.ResultCode == PaymtGrabResultCode.Success)
			{
				NewSepaRemitt((IPaymtTemplate)aGrabResult.ResultPaymt);
				return true;
			}

			if (aGrabResult.ResultCode == PaymtGrabResultCode.InvalidData)
			{
				ShowInfo(null, aGrabResult.ErrorMessage);
				return false;
			}

			return false;
		}

		public bool NewShinyRemittFromQRCode(string sQRCode)
		{
			PaymtGrabResult aGrabResult = PaymtGrabber.GrabQrCode(sQRCode);

			if (aGrabResult.ResultCode == PaymtGrabResultCode.Success)
			{
				NewShinyRemitt((IPaymtTemplate)aGrabResult.ResultPaymt);
				return true;
			}
			
			if (aGrabResult.ResultCode == PaymtGrabResultCode.InvalidData)
			{
				ShowInfo(null, aGrabResult.ErrorMessage);
				return false;
			}

			return false;
		}
        
		public bool NewStmtEntry(Acct aAcct, bool fDebit)
		{
			// This constructor and the New helpers below only build the object; NewPaymt does the
			// account choice and picks the panel.
			AcctStmtEntry aStmtEntry = new AcctStmtEntry(aAcct, fDebit);
			return NewPaymt(aStmtEntry);
		}

		public bool NewStmtEntry(IPaymtTemplate aTemplate)
		{
			AcctStmtEntry aStmtEntry = new AcctStmtEntry(aTemplate, aTemplate.Acct);
			return NewPaymt(aStmtEntry);
		}
		
		public bool NewAcctPaymt(Acct aAcct, bool fDebit)
		{
			AcctPaymt aAcctPaymt = new AcctPaymt(aAcct, fDebit);
			return NewPaymt(aAcctPaymt);
		}
        
		public bool NewAcctPaymt(IPaymtTemplate aTemplate, PaymtClass nClass, bool fDebit)
		{
			AcctPaymt aAcctPaymt = new AcctPaymt(aTemplate, nClass, fDebit);
			return NewPaymt(aAcctPaymt);
		}

		public bool NewAcctSto(Acct aAcct, bool fDebit)
		{
			AcctSto aAcctSto = new AcctSto(aAcct, fDebit);
			return NewPaymt(aAcctSto);
		}
        
		public bool NewAcctSto(IPaymtTemplate aTemplate, PaymtClass nClass, bool fDebit)
		{
			AcctSto aAcctSto = new AcctSto(aTemplate, nClass, fDebit);
			return NewPaymt(aAcctSto);
		}
        
		public bool CanEditPaymt(Paymt aPaymt)
		{
			if (aPaymt == null)
				return false;
			
			// Expense and Income are editable when local, and also when they are failed outbox
			// remittances. Standing orders are editable only when local, and the cast assumes they
			// are AcctSto. Statement entries are always editable, and other types never are.
			switch (aPaymt.Type)
			{
				case PaymtType.Expense:
				case PaymtType.Income:
				{
					var aAcctPaymt = aPaymt as AcctPaymt;
					if (aAcctPaymt != null)
					{
						if (aAcctPaymt.IsFailedOutboxRemitt)
							return true; // Failed online payments may be edited to convert them to a local payment
					}
					
					return aPaymt.IsLocal;
				}
				
				case PaymtType.StandingExpense:
				case PaymtType.StandingIncome:
				{
					AcctSto aAcctSto = (AcctSto)aPaymt;
					return aAcctSto.IsLocal;
				}
				
				case PaymtType.StatementEntry:
					return true;
				
				default:
					return false;
			}
		}

		public void EditSplit(AcctStmtEntry aSplitEntry)
		{
			if (aSplitEntry == null)
				return;
			
			AcctStmtEntrySplitSlaves aSplitParent = new AcctStmtEntrySplitSlaves(aSplitEntry);
			// The entry is wrapped in its split set. The panel flag is true when the master entry
			// is not split yet, that is when Split is None.
			SplitPanel aSplitPanel = new SplitPanel(m_aModel, this, aSplitParent.MasterEntry.Split == AcctStmtEntrySplit.None);
			ShowForm(aSplitPanel, aSplitParent, FormMode.Editable);
		}

		public void ShowSplitSlave(AcctStmtEntrySplitSlave aSplitSlave, FormMode nMode = FormMode.Editable)
		{
			BankingPanel aFormPanel = new SplitSlavePanel(m_aModel);
			ShowForm(aFormPanel, aSplitSlave, nMode);
		}
        
		public void CopyIbanToClipboard(Acct aAcct = null)
		{
			// Falls back to the session's single account. Nothing happens without an account or an
			// IBAN, and the confirmation shows only if the clipboard write reports success.
			// CopyBicToClipboard does the same for the BIC.
			if (aAcct == null)
				aAcct = ModelSession.Singleton.SingleAcct;

			if ((aAcct != null) && (!string.IsNullOrEmpty(aAcct.IBAN)))
			{
				if (App.Singleton.Clipboard.SetText(aAcct.IBAN))
				{
					string sMessage = Txt.Format("Payments_IbanCopiedToClipboard", aAcct.IBAN);
					ShowInfo(null, sMessage);
				}
			}
		}
		
		public void CopyBicToClipboard(Acct aAcct = null)
		{
			if (aAcct == null)
				aAcct = ModelSession.Singleton.SingleAcct;
			
			if ((aAcct != null) && (!string.IsNullOrEmpty(aAcct.BIC)))
			{
				if (App.Singleton.Clipboard.SetText(aAcct.BIC))
				{
					string sMessage = Txt.Format("Payments_BicCopiedToClipboard", aAcct.BIC);
					ShowInfo(null, sMessage);
				}
			}
		}
		
		public AcctPaymt SendBatch(ModelObjectList vPaymts)
		{
			// ObtainBatchOrder is called with false here and with true in ExportBatch. A null
			// master shows an alert and returns null.
			AcctPaymt aMasterPaymt = BatchOrders.ObtainBatchOrder(vPaymts, false);
			if (aMasterPaymt == null)
			{
				string sMessage = Txt.Get("Payments_CannotCreateBatch");
				ShowAlert(null, sMessage);
				return null;
			}

			// The master's derived order type picks the batch form. For any other type no form
			// opens, but the master is still returned.
			switch (aMasterPaymt.DeriveOrderType())
			{
				case OutboxOrderType.SepaMultDirDeb:
					NewSepaMultDirDeb(aMasterPaymt);
					break;
				case OutboxOrderType.SepaMultRemitt:
					NewSepaMultRemitt(aMasterPaymt);
					break;
				case OutboxOrderType.MultIntRemitt:
					NewMultIntRemitt(aMasterPaymt);
					break;
			}

			return aMasterPaymt;
		}
		
		public AcctPaymt ExportBatch(ModelObjectList vPaymts)
		{
			AcctPaymt aMasterPaymt = BatchOrders.ObtainBatchOrder(vPaymts, true);
			if (aMasterPaymt == null)
			{
				string sMessage = Txt.Get("Payments_CannotCreateBatch");
				ShowAlert(null, sMessage);
				return null;
			}

			ExportBatch(aMasterPaymt);

			return aMasterPaymt;
		}
		
		public void ExportBatch(AcctPaymt aMasterPaymt)
		{
			BankingPanel aExportPanel = null;

			// A SEPA export panel is told whether the master is a credit, which is true when Debit
			// is false. DTAZV gets its own panel, and other classes show nothing.
			switch (aMasterPaymt.Class)
			{
				case PaymtClass.SEPA:
					aExportPanel = new SepaExportPanel(m_aModel, !aMasterPaymt.Debit);
					break;
				
				case PaymtClass.DTAZV:
					aExportPanel = new DtazvExportPanel(m_aModel);
					break;
			}
			
			if (aExportPanel != null)
				ShowForm(aExportPanel, aMasterPaymt, FormMode.Editable);
		}

		public void BatchUndo(AcctStmtEntry aBatchMaster)
		{
			if (aBatchMaster == null)
				return;
			
			string sMessage = Txt.Get("Payments_ConfirmBatchUndoWarning");
			// After a warning, the batch is undone through the statement's SplitDelete. A null
			// master is ignored.
			ShowConfirm(null, sMessage, () =>
			{
				aBatchMaster.Stmt.SplitDelete(aBatchMaster);
			});
		}

		public void MakeBatches(ICollection vPaymts, Action<ModelObjectList> fnOnCompletion)
		{
			// Batches are made only after the user confirms. fnOnCompletion is called without a
			// null check.
			ShowConfirm(null, Txt.Get("Payments_MakeBatchesConfirm"), () =>
			{
				var vBatchMasters = BatchOrders.MakeBatches(vPaymts, false);
				// If MakeBatches returns as many entries as it received, nothing was combined; for
				// example 4 payments in and 4 out. The alert then leads to fnOnCompletion(null);
				// otherwise the callback gets the batch masters.
				if (vBatchMasters.Count == vPaymts.Count)
				{
					// Notify user that no batches could be made
					ShowAlert(null, Txt.Get("Payments_MakeBatchesInvalid"), () =>
					{
						fnOnCompletion(null);
					});
					return;
				}

				fnOnCompletion(vBatchMasters);
			});
		}

		public void BreakBatch(ModelObjectList vBatchPaymts, Action<ModelObjectList> fnAfter)
		{
			// Nothing happens if the batch cannot be broken. Every element is cast to AcctPaymt.
			if (!BatchOrders.CanBreakBatch(vBatchPaymts))
				return;
			
			bool fOffline = false;
			foreach (AcctPaymt aPaymt in vBatchPaymts)
			{
				// Masking to the low 16 bits drops the higher state bits before the comparison
				// with Local. A single non-local payment is enough to require confirmation, while
				// an all-local batch is broken at once. fnAfter gets the new masters either way
				// and may be null.
				if (((int)aPaymt.State & 0xFFFF) != (int)AcctPaymtState.Local)
				{
					fOffline = true;
					break;
				}
			}
			
			if (fOffline)
			{
				ShowConfirm(null, Txt.Get("Payments_ConfirmBreakBatch"), () =>
				{
					ModelObjectList vBreakMasters = BatchOrders.BreakBatch(vBatchPaymts);
					if (fnAfter != null)
						fnAfter(vBreakMasters);
				});
			}
			else
			{
				ModelObjectList vBreakMasters = BatchOrders.BreakBatch(vBatchPaymts);
				if (fnAfter != null)
					fnAfter(vBreakMasters);
			}
		}

		public void BulkSubmit(ICollection vPaymts, OnlineBanking aBanking)
		{
			int nCount = vPaymts.Count;
			int nSubmitters = 0;
			decimal cTotal = 0;
			Acct aLastAcct = null;
			string sCurrencyCode = ModelRegionInfo.DefaultCurrencyCode;
			foreach (AcctPaymt aPaymt in vPaymts)
			{
				// Absolute values converted to the default currency are summed, so a debit of -50
				// and a credit of 20 give 70.
				cTotal += Math.Abs(aPaymt.DecValueInCurrency(sCurrencyCode));
				// Submitters are counted as changes of account between consecutive payments.
				// Accounts A, A, B give 2, but A, B, A give 3.
				if (aPaymt.Acct != aLastAcct)
				{
					nSubmitters++;
					aLastAcct = aPaymt.Acct;
				}
			}

			string sMessage;
			
			// One payment uses the singular text. Several payments from a single account use the
			// multi text, and several accounts add the submitter count.
			if (nCount == 1)
			{
				sMessage = Txt.Format("Payments_ConfirmBulkSubmitSingle", cTotal, sCurrencyCode);
			}
			else if (nSubmitters == 1)
			{
				sMessage = Txt.Format("Payments_ConfirmBulkSubmitMulti", nCount, cTotal, sCurrencyCode);
			}
			else
			{
				sMessage = Txt.Format("Payments_ConfirmBulkSubmitMultiAcct", nCount, nSubmitters, cTotal, sCurrencyCode);
			}

			ShowConfirm(Txt.Get("Payments_ConfirmBulkSubmitTitle"), sMessage, () =>
			{
				// The orders are built and sent only after confirmation, through one SendOrders
				// call on the given session.
				OutboxOrder[] vConfirmedOrders = BulkOrders.BulkSubmitOrder(m_aModel, vPaymts);
				aBanking.SendOrders(vConfirmedOrders);
			});
		}

		public void BulkMakePaymts(ICollection vStos = null)
		{
			// Without an explicit list, the standing orders due for notification on the selected
			// accounts are used. A null or empty result returns with no dialog, and a single item
			// gets the singular text.
			if (vStos == null)
				vStos = AcctOrdersNotification.GetAllAcctStosForNotification(m_aModel, ModelSession.Singleton.SelectedAccts);
			
			if (vStos == null || vStos.Count == 0)
				return;

			string sMessage;
			int nCount = vStos.Count;
			if (nCount == 1)
				sMessage = Txt.Get("Payments_ConfirmBulkMakePaymtsOne");
			else
				sMessage = Txt.Format("Payments_ConfirmBulkMakePaymtsMany", vStos.Count);

			ShowConfirm(Txt.Get("Payments_ConfirmBulkMakePaymtsTitle"), sMessage, () =>
			{
				AcctStos.MakePaymts(vStos, false);
			});
		}

		public void DeleteStmtEntry(AcctStmtEntry aStmtEntry, Action fnDeleted = null)
		{
			// A single entry goes through the list version so that it shares the partial split
			// check and the messages. DeleteAsset, DeletePortfItem and DeleteFile use the same
			// pattern.
			var vStmtEntries = new ModelObjectList(1);
			vStmtEntries.Add(aStmtEntry);
			DeleteStmtEntries(vStmtEntries, fnDeleted);
		}
        
		public void DeleteStmtEntries(ModelObjectList vStmtEntries, Action fnDeleted = null)
		{
			int nNumEntries = vStmtEntries.Count;

			AcctStmtEntrySplit nSplit;
			// A selection with partial splits is refused with an alert before any confirmation.
			// ContainsPartialSplits also reports which split flags the selection contains.
			bool fPartialSplits = AcctStmt.ContainsPartialSplits(vStmtEntries, out nSplit);
			if (fPartialSplits)
			{
				string sMessage = Txt.Get("Payments_ErrorDeletePartialSplit");
				ShowAlert(null, sMessage);
				return;
			}
			
			string sConfirm;
			if (nNumEntries == 1)
				sConfirm = Txt.Get("Payments_ConfirmDeleteStmtEntry");
			else
				sConfirm = Txt.Format("Payments_ConfirmDeleteStmtEntries", nNumEntries);

			// Split slaves add a sentence to the confirmation, and split masters add a separate
			// paragraph after a blank line.
			if ((nSplit & AcctStmtEntrySplit.SplitSlave) != 0)
				sConfirm += " " + Txt.Get("Payments_ConfirmDeleteSplitSlaves");

			if ((nSplit & AcctStmtEntrySplit.SplitMaster) != 0)
				sConfirm += "\r\n\r\n" + Txt.Get("Payments_ConfirmDeleteBatchSlaves");
			
			ShowConfirm(null, sConfirm, () =>
			{
				// Collect stmt entries for removal for each account (they must belong to the same account)
				foreach (Acct aAcct in Model.Accts)
				{
					// Accounts without a statement are skipped. Each statement gets one
					// RemoveStmtEntries call for its own entries, and an entry whose Stmt matches
					// no account's statement stays in place.
					AcctStmt aAcctStmt = aAcct.Stmt;
					if (aAcctStmt != null)
					{
						var vRemoveList = new ModelObjectList();
						foreach (AcctStmtEntry aStmtEntry in vStmtEntries)
						{
							if (aStmtEntry.Stmt == aAcctStmt)
								vRemoveList.Add(aStmtEntry);
						}

						if (vRemoveList.Count > 0)
							aAcctStmt.RemoveStmtEntries(vRemoveList);
					}
				}

				if (fnDeleted != null)
					fnDeleted();
			});
		}

		public void DeleteStandingOrder(AcctSto aSto, Action fnDeleted = null)
		{
			// Only the bits in AcctStoState.All choose the message. Any state not listed keeps
			// the local-deletion text set just below.
			AcctStoState nAcctStoState = aSto.State & AcctStoState.All;
			string sMessage = Txt.Get("Payments_ConfirmDeleteLocalSto");
			switch (nAcctStoState)
			{
				case AcctStoState.Local:
				case AcctStoState.Null:
					break;

				case AcctStoState.OutboxSetupSto:
				case AcctStoState.OutboxModifySto:
				case AcctStoState.Bank:
				case AcctStoState.OutboxCancelSto:
					sMessage = Txt.Get("Payments_ConfirmDeleteOnlineSto");
					break;

				case AcctStoState._QuatetecFuzzy:
					sMessage = Txt.Get("Payments_ConfirmDeleteAutoSto");
					break;
			}

			// The standing order's Caption titles the dialog. Removal and fnDeleted run only after
			// confirmation.
			ShowConfirm(aSto.Caption, sMessage, () =>
			{
				aSto.Remove();
				if (fnDeleted != null)
					fnDeleted();
			});
		}
        
		public void DeleteStandingOrders(ModelObjectList vObjectList, Action fnDeleted = null)
		{
			int nCount = vObjectList.Count;
			if (nCount == 0)
				return;
			
			if (nCount == 1)
			{
				DeleteStandingOrder((AcctSto)vObjectList[0], fnDeleted);
				return;
			}
			
			string sMessage = Txt.Format("Payments_ConfirmDeleteLocalStos", nCount);
			foreach (AcctSto aSto in vObjectList)
			{
				// With several orders the local text is used unless some order has neither the
				// Local nor the _QuatetecFuzzy bit set; that order switches the text to the online
				// version. Removal goes through Util.RemoveList.
				if ((aSto.State & (AcctStoState.Local | AcctStoState._QuatetecFuzzy)) == 0)
				{
					sMessage = Txt.Format("Payments_ConfirmDeleteOnlineStos", nCount);
					break;
				}
			}
			
			ShowConfirm(null, sMessage, () =>
			{
				Util.RemoveList(vObjectList);
				if (fnDeleted != null)
					fnDeleted();
			});
		}
		
		public void DeleteAsset(AcctAsset aAsset, Action fnDeleted = null)
		{
			var vAssets = new ModelObjectList(1);
			vAssets.Add(aAsset);
			DeleteAssets(vAssets, fnDeleted);
		}
		
		public void DeleteAssets(ModelObjectList vAssets, Action fnDeleted = null)
		{
			int nCount = vAssets.Count;
			if (nCount == 0)
				return;
			
			// One asset on an online account is enough for the online wording. The count picks the
			// singular or the counted text, and DeleteObjects then shows the dialog, titled with
			// the caption for a single asset. DeletePortfItems mirrors this.
			bool fAnyOnline = false;
			foreach (AcctAsset aAsset in vAssets)
			{
				if (aAsset.Acct.IsOnlineAccount)
				{
					fAnyOnline = true;
					break;
				}
			}
			
			string sMessage;
			if (nCount == 1)
				sMessage = fAnyOnline ? Txt.Get("Payments_ConfirmDeleteAssetOnline") : Txt.Get("Payments_ConfirmDeleteAssetOffline");
			else
				sMessage = fAnyOnline ? Txt.Format("Payments_ConfirmDeleteAssetsOnline", nCount) : Txt.Format("Payments_ConfirmDeleteAssetsOffline", nCount);

			DeleteObjects(vAssets, sMessage, fnDeleted);
		}
		
		public void DeletePortfItem(AcctPortfItem aPortfItem, Action fnDeleted = null)
		{
			var vPortfItems = new ModelObjectList(1);
			vPortfItems.Add(aPortfItem);
			DeletePortfItems(vPortfItems, fnDeleted);
		}
		
		public void DeletePortfItems(ModelObjectList vPortfItems, Action fnDeleted = null)
		{
			int nCount = vPortfItems.Count;
			if (nCount == 0)
				return;
			
			bool fAnyOnline = false;
			foreach (AcctPortfItem aPortfItem in vPortfItems)
			{
				if (aPortfItem.Acct.IsOnlineAccount)
				{
					fAnyOnline = true;
					break;
				}
			}
			
			string sMessage;
			if (nCount == 1)
				sMessage = fAnyOnline ? Txt.Get("Payments_ConfirmDeletePortfItemOnline") : Txt.Get("Payments_ConfirmDeletePortfItemOffline");
			else
				sMessage = fAnyOnline ? Txt.Format("Payments_ConfirmDeletePortfItemsOnline", nCount) : Txt.Format("Payments_ConfirmDeletePortfItemsOffline", nCount);

			DeleteObjects(vPortfItems, sMessage, fnDeleted);
		}

		public void DeleteContact(OnlineContact aContact, Action fnDeleted = null)
		{
			// Contacts that use a key file get a different warning text.
			bool fKeyFile = aContact.SecurityMediaType == OnlineContactSecurityMediaType.KeyFile;
			string sMessage = fKeyFile ? Txt.Get("Payments_ConfirmDeleteContactWithKeyFile") : Txt.Get("Payments_ConfirmDeleteContact");

			ShowConfirm(aContact.ContactName, sMessage, () =>
			{
				Model.Contacts.Remove(aContact);
				if (fnDeleted != null)
					fnDeleted();
			});
		}
        
		public void DeleteContacts(IList<OnlineContact> vContacts, Action fnDeleted = null)
		{
			int nNumContacts = vContacts.Count;
			if (nNumContacts == 0)
				return;

			if (nNumContacts == 1)
			{
				DeleteContact(vContacts[0], fnDeleted);
				return;
			}
			
			string sMessage = Txt.Format("Payments_ConfirmDeleteContacts", nNumContacts);

			ShowConfirm(null, sMessage, () =>
			{
				// Contacts are removed one by one inside the confirmation.
				foreach (OnlineContact aContact in vContacts)
				{
					Model.Contacts.Remove(aContact);
				}
				
				if (fnDeleted != null)
					fnDeleted();
			});
		}
        
		public void DeleteAcct(Acct aAcct, Action fnDeleted = null)
		{
			string sMessage = Txt.Get("Payments_ConfirmDeleteAcct");

			// Extra text is added when the model may add accounts automatically (DoNotAutoAddAccts
			// is false) and the account has a contact.
			bool fExtraInfo = !m_aModel.DoNotAutoAddAccts && aAcct.Contact != null;
			if (fExtraInfo)
				sMessage += Txt.Get("Payments_ConfirmDeleteAcctExtraInfo");
			
			ShowConfirm(aAcct.Caption, sMessage, () =>
			{
				aAcct.Remove();
				if (fnDeleted != null)
					fnDeleted();
			});
		}
        
		public void DeleteAccts(IList vAccts, Action fnDeleted = null)
		{
			int nNumAccts = vAccts.Count;
			if (nNumAccts == 0)
				return;

			if (nNumAccts == 1)
			{
				DeleteAcct((Acct)vAccts[0], fnDeleted);
				return;
			}
			
			// Several accounts share one fixed message with no count, and removal is handed to the
			// account list.
			ShowConfirm(null, Txt.Get("Payments_ConfirmDeleteAccts"), () =>
			{
				m_vAccts.DeleteAccts(vAccts);
				if (fnDeleted != null)
					fnDeleted();
			});
		}
		
		public void HideAcct(Acct aAcct, Action fnHidden = null)
		{
			string sMessage = Txt.Format("Payments_ConfirmHideAcct", aAcct.AcctDisplayName);
			
			// Hiding is confirmed like a delete. HideAcct(true) runs only after confirmation.
			ShowConfirm(aAcct.Caption, sMessage, () =>
			{
				aAcct.HideAcct(true);
				if (fnHidden != null)
					fnHidden();
			});
		}

		public void DeleteAcctGroup(AcctGroup aAcctGroup, Action fnDeleted = null)
		{
			ShowConfirm(null, Txt.Get("Payments_ConfirmDeleteGroup"), () =>
			{
				m_aModel.Groups.Remove(aAcctGroup);
				if (fnDeleted != null)
					fnDeleted();
			});
		}
		
		public void DeleteAcctGroups(IEnumerable vAcctGroups, Action fnDeleted = null)
		{
			// There is no empty check, so an empty sequence still shows the confirmation.
			ShowConfirm(null, Txt.Get("Payments_ConfirmDeleteGroups"), () =>
			{
				m_aModel.Groups.RemoveList(vAcctGroups);
				if (fnDeleted != null)
					fnDeleted();
			});
		}

		public void DeleteAcctChoices(IEnumerable vAcctChoices, Action fnDeleted = null)
		{
			// The choices are split into accounts and other choices.
			var vAccts = new List<Acct>();
			var vNonAccts = new List<AcctChoice>();
			foreach (AcctChoice aAcctChoice in vAcctChoices)
			{
				if (aAcctChoice.ChoiceType == AcctChoiceType.Acct)
					vAccts.Add((Acct)aAcctChoice);
				else
					vNonAccts.Add(aAcctChoice);
			}
			
			// Accounts only, including an empty input, go to DeleteAccts, which handles zero, one
			// or many accounts.
			bool fDeleteOnlyAccts = vNonAccts.Count == 0;
			if (fDeleteOnlyAccts)
			{
				DeleteAccts(vAccts, fnDeleted);
				return;
			}
			
			ShowConfirm(null, Txt.Get("Payments_ConfirmDeleteAcctChoices"), () =>
			{
				// A mixed selection gets one confirmation, and every removal happens between
				// BeginUpdate and EndUpdate on the account list.
				m_vAccts.BeginUpdate();
				m_vAccts.DeleteAccts(vAccts);
				foreach (AcctChoice aAcctChoice in vNonAccts)
				{
					aAcctChoice.Remove();
				}
				m_vAccts.EndUpdate();
				
				if (fnDeleted != null)
					fnDeleted();
			});
		}
		
		public void DeletePayments(ModelObjectList vObjectList)
		{
			string sMessage = Txt.Get("Payments_ConfirmDeleteLocalPaymts");
			// Every element must be an AcctPaymt. One non-local payment switches the text to the
			// online wording. No completion callback is offered.
			foreach (AcctPaymt aPaymt in vObjectList)
			{
				if (!aPaymt.IsLocal)
				{
					sMessage = Txt.Get("Payments_ConfirmDeleteOnlinePaymts");
					break;
				}
			}
			
			DeleteObjects(vObjectList, sMessage);
		}
		
		public void DeletePayee(Payee aPayee, Action fnDeleted = null)
		{
			string sMessage = Txt.Get("Payments_ConfirmDeletePayee");
			// The mandate warning is added only when payers are enabled and this payee has a
			// mandate ID.
			if (!ModelOEM.NoPayers && !string.IsNullOrEmpty(aPayee.MandateId))
				sMessage += " " + Txt.Get("Payments_ConfirmDeletePayeeMandate");
			
			ShowConfirm(aPayee.Name, sMessage, () =>
			{
				m_aModel.Payees.Remove(aPayee);
				if (fnDeleted != null)
					fnDeleted();
			});
		}
		
		public void DeletePayees(IList vPayees, Action fnDeleted = null)
		{
			int nNumPayees = vPayees.Count;
			if (nNumPayees == 0)
				return;
			
			if (nNumPayees == 1)
			{
				DeletePayee((Payee)vPayees[0], fnDeleted);
				return;
			}
			
			string sMessage = Txt.Format("Payments_ConfirmDeletePayees", nNumPayees);
			// Unlike DeletePayee, deleting several payees adds the mandate warning whenever payers
			// are enabled, without looking at the payees.
			if (!ModelOEM.NoPayers)
				sMessage += " " + Txt.Get("Payments_ConfirmDeletePayeesMandate");
			
			ShowConfirm(null, sMessage, () =>
			{
				m_aModel.Payees.RemoveList(vPayees);
				if (fnDeleted != null)
					fnDeleted();
			});
		}

		public void DeletePayer(Payee aPayer, Action fnDeleted = null)
		{
			string sMessage = Txt.Get("Payments_ConfirmDeletePayer");

			ShowConfirm(aPayer.Name, sMessage, () =>
			{
				// Deleting a payer removes only its mandate through DeleteMandate; the Payee
				// object stays in the model's payee list.
				aPayer.DeleteMandate();
				if (fnDeleted != null)
					fnDeleted();
			});
		}
		
		public void DeletePayers(IList vPayers, Action fnDeleted = null)
		{
			int nNumPayers = vPayers.Count;
			if (nNumPayers == 0)
				return;
			
			if (nNumPayers == 1)
			{
				DeletePayer((Payee)vPayers[0], fnDeleted);
				return;
			}
			
			string sMessage = Txt.Format("Payments_ConfirmDeletePayers", nNumPayers);

			ShowConfirm(null, sMessage, () =>
			{
				// The mandates are deleted inside BeginUpdate and EndUpdate on the payee list.
				m_aModel.Payees.BeginUpdate();
				foreach (Payee aPayee in vPayers)
				{
					aPayee.DeleteMandate();
				}
				m_aModel.Payees.EndUpdate();
				
				if (fnDeleted != null)
					fnDeleted();
			});
		}

		public void DeleteCategories(IList<Category> vCats, Action fnDeleted = null)
		{
			int nNumCats = vCats.Count;
			// An empty list does nothing. Categories are deleted one by one inside an update
			// bracket, and then fnDeleted runs if it was given.
			if (nNumCats == 0)
				return;

			string sMessage = Txt.Get("Payments_ConfirmDeleteCategories");
			ShowConfirm(null, sMessage, () =>
			{
				Categories aModelCategories = m_aModel.Categories;
				aModelCategories.BeginUpdate();
				foreach (Category aCat in vCats)
				{
					aModelCategories.DeleteCategory(aCat);
				}
				aModelCategories.EndUpdate();
				fnDeleted?.Invoke();
			});
		}

		public void DeleteAllCategories()
		{
			Categories aModelCategories = m_aModel.Categories;
			// A null or empty category set returns without a dialog. ApplyCategories has the same
			// guard before recategorizing everything.
			if (aModelCategories == null || aModelCategories.Count == 0)
				return;

			string sMessage = Txt.Get("Payments_ConfirmDeleteAllCategories");
			ShowConfirm(null, sMessage, () =>
			{
				aModelCategories.Clear();
			});
		}

		public void ApplyCategories()
		{
			Categories aModelCategories = m_aModel.Categories;
			if (aModelCategories == null || aModelCategories.Count == 0)
				return;

			string sMessage = Txt.Get("Payments_ConfirmApplyCategories");
			ShowConfirm(null, sMessage, () =>
			{
				m_aModel.CategorizeAll();
			});
		}

		public void ResetCategories()
		{
			Categories aModelCategories = m_aModel.Categories;
			if (aModelCategories == null)
				return;

			// With existing categories the reset needs confirmation; with none it runs at once.
			if (aModelCategories.Count > 0)
			{
				string sMessage = Txt.Get("Payments_ConfirmResetCategories");
				ShowConfirm(null, sMessage, () =>
				{
					aModelCategories.ResetStandardCatalog();
				});
			}
			else
				aModelCategories.ResetStandardCatalog();
		}

		public void DeleteFile(AcctFile aFile, Action fnDeleted = null)
		{
			var vFiles = new ModelObjectList(1);
			vFiles.Add(aFile);
			DeleteFiles(vFiles, fnDeleted);
		}
		
		public void DeleteFiles(ModelObjectList vFiles, Action fnDeleted = null)
		{
			int nNumFiles = vFiles.Count;
			if (nNumFiles == 0)
				return;
			
			bool fAnyOnline = false;
			foreach (AcctFile aFile in vFiles)
			{
				// Any file whose type is not User counts as online for the choice of message.
				if (aFile.FileType != AcctFileType.User)
				{
					fAnyOnline = true;
					break;
				}
			}
			
			string sMessage;
			if (nNumFiles == 1)
				sMessage = fAnyOnline ? Txt.Get("Payments_ConfirmDeleteFileOnline") : Txt.Get("Payments_ConfirmDeleteFileOffline");
			else
				sMessage = fAnyOnline ? Txt.Format("Payments_ConfirmDeleteFilesOnline", nNumFiles) : Txt.Format("Payments_ConfirmDeleteFilesOffline", nNumFiles);

			DeleteObjects(vFiles, sMessage, fnDeleted);
		}

		public void DeleteOutboxOrder(OutboxOrder aOutboxOrder, Action fnDeleted = null)
		{
			ShowConfirm(aOutboxOrder.Caption, Txt.Get("Payments_ConfirmDeleteOutboxOrder"), () =>
			{
				aOutboxOrder.Outbox.DeleteOrder(aOutboxOrder);
				if (fnDeleted != null)
					fnDeleted();
			});
		}
		
		public void DeleteOutboxOrders(ModelObjectList vOutboxOrders, Action fnDeleted = null)
		{
			int nNumFiles = vOutboxOrders.Count;
			if (nNumFiles == 0)
				return;
			
			if (nNumFiles == 1)
			{
				// A single order is deleted through its own Outbox, several orders through the
				// model's outbox.
				DeleteOutboxOrder((OutboxOrder)vOutboxOrders[0], fnDeleted);
				return;
			}
			
			string sMessage = Txt.Format("Payments_ConfirmDeleteOutboxOrders", nNumFiles);

			ShowConfirm(null, sMessage, () =>
			{
				m_aModel.Outbox.DeleteOrders(vOutboxOrders);
				if (fnDeleted != null)
					fnDeleted();
			});
		}

		public void DiscardDownload(AcctFile aFile, Action fnDiscarded = null)
		{
			// Files that cannot discard their download are skipped without a message.
			if (!aFile.CanDiscardDownload)
				return;

			string sMessage = Txt.Get("Payments_ConfirmDiscardDownload");
			ShowConfirm(aFile.FileTitle, sMessage, () =>
			{
				aFile.DiscardDownload();
				if (fnDiscarded != null)
					fnDiscarded();
			});
		}

		public void DiscardDownloads(ModelObjectList vObjectList, Action fnDeleted = null)
		{
			int nNumFiles = vObjectList.Count;
			if (nNumFiles == 0)
				return;
			
			if (nNumFiles == 1)
			{
				DiscardDownload((AcctFile)vObjectList[0], fnDeleted);
				return;
			}
			
			// Discarding several files asks once with a fixed text, then discards each file in
			// turn.
			ShowConfirm(null, Txt.Get("Payments_ConfirmDiscardDownloads"), () =>
			{
				foreach (ModelObject aModelObject in vObjectList)
				{
					AcctFile aFile = aModelObject as AcctFile;
					aFile.DiscardDownload();
				}

				if (fnDeleted != null)
					fnDeleted();
			});
		}

		public void DeleteFilter(string sFilterName, Action fnDeleted = null)
		{
			// Filters that cannot be deleted return without a message. fnDeleted runs only if
			// DeleteFilter reports that the filter was removed.
			if (!Model.Filters.CanDeleteFilter(sFilterName))
				return;
			
			ShowConfirm(null, Txt.Format("Payments_ConfirmDeleteFilter", sFilterName), () =>
			{
				bool fFilterRemoved = Model.Filters.DeleteFilter(sFilterName);
				if (fFilterRemoved && fnDeleted != null)
					fnDeleted();
			});
		}

		public void DeleteObject(ModelObject aObject, string sConfirmMessage, Action fnDeleted = null)
		{
			// Generic delete used by the typed helpers. A null object does nothing, a null message
			// gets the generic text, and the object's Caption titles the dialog.
			if (aObject == null)
				return;
			
			if (sConfirmMessage == null)
				sConfirmMessage = Txt.Get("Payments_ConfirmDeleteObject");
			
			ShowConfirm(aObject.Caption, sConfirmMessage, () =>
			{
				aObject.Remove();
				if (fnDeleted != null)
					fnDeleted();
			});
		}
		
		public void DeleteObjects(IList<ModelObject> vObjectList, string sConfirmMessage, Action fnDeleted = null)
		{
			int nCount = vObjectList.Count;
			if (nCount == 0)
				return;
			
			if (nCount == 1)
			{
				DeleteObject(vObjectList[0], sConfirmMessage, fnDeleted);
				return;
			}
			
			// A null message becomes the counted generic text for several objects. A single object
			// gets its default from DeleteObject instead.
			if (sConfirmMessage == null)
				sConfirmMessage = Txt.Format("Payments_ConfirmDeleteObjects", nCount);
			
			ShowConfirm(null, sConfirmMessage, () =>
			{
				Util.RemoveList(vObjectList);
				if (fnDeleted != null)
					fnDeleted();
			});
		}

		private void _NewPaymtOrder(AcctPaymt aAcctPaymt, OutboxOrderType nOrderType, OrderFormMode nMode = OrderFormMode.NewOrder)
		{
			// Shared path for single payments: settle the account, then open PaymtPanel for the
			// order type. The default mode is NewOrder.
			if (!_ChooseDefaultOrderAcct(aAcctPaymt, nOrderType))
				return;
			
			BankingPanel aFormPanel = new PaymtPanel(m_aModel, nOrderType);
			_ShowOrderForm(aFormPanel, aAcctPaymt, nOrderType, nMode);
		}

		private void _NewShinyRemittOrder(OrderShinyRemitt aShinyRemitt, Payee aSelectPayee = null)
		{
			Acct aAcct = aShinyRemitt.OrderingCustAcct;
			// The account is taken from the order, else from the session's single account, and
			// then passed to OrderShinyRemitt's default choice. If nothing matches, an info
			// message with the clue is shown and nothing opens.
			if (aAcct == null)
				aAcct = ModelSession.Singleton.SingleAcct;

			Acct aOrderAcct = OrderShinyRemitt.ChooseDefaultOrderAcct(m_vAccts, aAcct);
			if (aOrderAcct == null)
			{
				ShowInfo(null, Txt.Get("Payments_NoShinyRemittAccts") + Txt.Get("Payments_Clue"));
				return;
			}
			
			aShinyRemitt.OrderingCustAcct = aOrderAcct;

			BankingPanel aFormPanel = new ShinyRemittPanel(m_aModel, aSelectPayee);
			OrderFormMode nInitialState = OrderFormMode.NewOrder;
			
			// For the GLSLIGHT OEM product the panel is replaced and the form opens in QuickOrder
			// mode.
			if (ModelOEM.OEMProduct == "GLSLIGHT")
			{
				aFormPanel = new BRIRODORShinyRemittPanel(m_aModel, aSelectPayee);
				nInitialState = OrderFormMode.QuickOrder;
			}
				
			// Shiny remittances are submitted under the SepaSingRemitt order type.
			_ShowOrderForm(aFormPanel, aShinyRemitt, OutboxOrderType.SepaSingRemitt, nInitialState);
		}

		private void _NewSetupStandingOrder(AcctSto aAcctSto, OutboxOrderType nOrderType, OrderFormMode nMode = OrderFormMode.NewOrder)
		{
			if (!_ChooseDefaultOrderAcct(aAcctSto, nOrderType))
				return;
			
			BankingPanel aFormPanel = new StandingOrderPanel(m_aModel, nOrderType);
			_ShowOrderForm(aFormPanel, aAcctSto, nOrderType, nMode);
		}
		
		private bool _ChooseDefaultPaymtAcct(Paymt aPaymt, PaymtType nPaymtType)
		{
			// An object without a Parent gets a default account. An existing object keeps its
			// account, which must support the payment type. Either helper shows the message on
			// failure.
			bool fDefaulting = aPaymt.Parent == null;
			
			if (fDefaulting)
			{
				Acct aAcct = _ChooseDefaultPaymtAcct(aPaymt.Acct, nPaymtType);
				if (aAcct == null)
					return false;
				aPaymt.Acct = aAcct;
			}
			else
			{
				if (!_SupportsPaymtType(aPaymt.Acct, nPaymtType))
					return false;
			}
			
			return true;
		}
		
		private Acct _ChooseDefaultPaymtAcct(Acct aCurrentAcct, PaymtType nPaymtType)
		{
			// aCurrentAcct may be null
			
			if (aCurrentAcct == null)
				aCurrentAcct = ModelSession.Singleton.SingleAcct;

			// The account list picks a suitable account for the payment type, given the current
			// one. If there is none, a generic error is shown and null is returned.
			Acct aSuitableAcct = m_vAccts.ChooseDefaultPaymtAcct(nPaymtType, aCurrentAcct);
			if (aSuitableAcct == null)
				ShowInfo(null, Txt.Get("Payments_ErrorNoPaymtAccts"));
			
			return aSuitableAcct;
		}
		
		private bool _SupportsPaymtType(Acct aAcct, PaymtType nPaymtType)
		{
			bool fSupports = false;
			
			if (aAcct != null)
			{
				// Expense and Income need a payment list, standing types need a standing order
				// list, and statement entries need a statement on an offline account. A null
				// account or any other type fails with an info message.
				switch (nPaymtType)
				{
					case PaymtType.Expense: case PaymtType.Income:
						fSupports = aAcct.Paymts != null;
						break;

					case PaymtType.StandingExpense: case PaymtType.StandingIncome:
						fSupports = aAcct.Stos != null;
						break;

					case PaymtType.StatementEntry:
						fSupports = aAcct.Stmt != null && aAcct.IsOfflineAccount;
						break;
				}
			}
				
			if (!fSupports)
				ShowInfo(null, Txt.Get("Payments_ErrorPaymtTypeNotSupported"));
			
			return fSupports;
		}
		
		private bool _ChooseDefaultOrderAcct(Paymt aPaymt, OutboxOrderType nOrderType)
		{
			// This is the order version of _ChooseDefaultPaymtAcct. A new object gets a default
			// ordering account, while an existing one must be able to open the order type.
			bool fDefaulting = aPaymt.Parent == null;
			
			if (fDefaulting)
			{
				Acct aAcct = _ChooseDefaultOrderAcct(aPaymt.Acct, nOrderType);
				if (aAcct == null)
					return false;
				aPaymt.Acct = aAcct;
			}
			else
			{
				if (!_OpensOrder(aPaymt.Acct, nOrderType))
					return false;
			}
			
			return true;
		}
		
		private Acct _ChooseDefaultOrderAcct(Acct aCurrentAcct, OutboxOrderType nOrderType)
		{
			// aCurrentAcct may be null
			
			if (aCurrentAcct == null)
				aCurrentAcct = ModelSession.Singleton.SingleAcct;

			Acct aSuitableAcct = m_vAccts.ChooseDefaultOrderAcct(nOrderType, aCurrentAcct);
			if (aSuitableAcct == null)
			{
				// The info text names the order type and has the clue text appended.
				string sMessage = Txt.Format("Payments_ErrorNoOrderAccts", OutboxOrder.GetOrderTypeText(nOrderType)) + Txt.Get("Payments_Clue");
				ShowInfo(null, sMessage);
			}
			
			return aSuitableAcct;
		}

		private bool _OpensOrder(Acct aAcct, OutboxOrderType nOrderType)
		{
			// _OpensOrder and _SupportsOrder differ only in which Acct method they call. Both show
			// the same unsupported message, and both fail for a null account.
			if (aAcct != null && aAcct.OpensOrder(nOrderType))
				return true;

			string sMessage = Txt.Format("Payments_ErrorOrderTypeNotSupported", OutboxOrder.GetOrderTypeText(nOrderType)) + Txt.Get("Payments_Clue");
			ShowInfo(null, sMessage);
			return false;
		}

		private bool _SupportsOrder(Acct aAcct, OutboxOrderType nOrderType)
		{
			if (aAcct != null && aAcct.SupportsOrder(nOrderType))
				return true;

			string sMessage = Txt.Format("Payments_ErrorOrderTypeNotSupported", OutboxOrder.GetOrderTypeText(nOrderType)) + Txt.Get("Payments_Clue");
			ShowInfo(null, sMessage);
			return false;
		}
        
		private void _ShowOrderForm(BankingPanel aForm, ISubmitOrder aOrder, OutboxOrderType nOrderType, OrderFormMode nInitialState)
		{
			// Last gate before ShowOrderForm: batch types stop under NoBatch and direct debit
			// types under NoDirDeb. Other types pass unchanged.
			switch (nOrderType)
			{
				case OutboxOrderType.SepaMultRemitt:
				{
					if (ModelOEM.NoBatch)
					{
						ShowInfo(null, Txt.Get("Payments_NoBatchOrders"));
						return;
					}
					break;
				}
				
				case OutboxOrderType.SepaMultDirDeb:
				{
					// NoBatch is tested first, so the batch message wins when both switches are
					// set.
					if (ModelOEM.NoBatch)
					{
						ShowInfo(null, Txt.Get("Payments_NoBatchOrders"));
						return;
					}
					
					if (ModelOEM.NoDirDeb)
					{
						ShowInfo(null, Txt.Get("Payments_NoDirDebOrders"));
						return;
					}
					break;
				}
				
				case OutboxOrderType.SepaSingDirDeb:
				case OutboxOrderType.SepaSetupStandingDirDeb:
				case OutboxOrderType.SepaModifyStandingDirDeb:
				case OutboxOrderType.SepaCancelStandingDirDeb:
				{
					if (ModelOEM.NoDirDeb)
					{
						ShowInfo(null, Txt.Get("Payments_NoDirDebOrders"));
						return;
					}
					break;
				}
			}
			
			ShowOrderForm(aForm, aOrder, nOrderType, nInitialState);
		}

		private void _ShowPaymt(Paymt aPaymt, FormMode nMode, OrderFormMode nOrderMode)
		{
			// Statement entries, standing orders and payments that are not routed elsewhere end in
			// _CreatePaymtForm below.
			switch (aPaymt.Type)
			{
				case PaymtType.Expense:
				case PaymtType.Income:
				{
					AcctPaymt aAcctPaymt = (AcctPaymt)aPaymt;
					OutboxOrderType nOrderType = aAcctPaymt.DeriveOrderType();
					// A local payment whose account opens its derived type goes to OpenOrder when
					// orders are enabled. If OpenOrder has no panel for that type, it returns
					// without showing anything, and this method returns too.
					if (aAcctPaymt.IsLocal && aAcctPaymt.Acct.OpensOrder(nOrderType) && !ModelOEM.NoOrders)
					{
						OpenOrder(aAcctPaymt, nOrderType, nOrderMode);
						return;
					}

					// Payments that are not local open Browsable. Batch types then get their multi
					// panels instead of the single payment panel.
					if (!aAcctPaymt.IsLocal)
						nMode = FormMode.Browsable;

					if (nOrderType == OutboxOrderType.SepaMultRemitt || nOrderType == OutboxOrderType.SepaMultDirDeb)
					{
						BankingPanel aMultPanel = new SepaMultRemittPanel(m_aModel, nOrderType, SepaMultRemittPanelFlags.Default);
						ShowForm(aMultPanel, aAcctPaymt, nMode);
						return;
					}

					if (nOrderType == OutboxOrderType.MultIntRemitt)
					{
						BankingPanel aMultIntPanel = new MultIntRemittPanel(m_aModel);
						ShowForm(aMultIntPanel, aAcctPaymt, nMode);
						return;
					}
					break;
				}

				case PaymtType.StandingExpense:
				case PaymtType.StandingIncome:
				{
					AcctSto aAcctSto = (AcctSto)aPaymt;
					// Standing orders that are not local open Browsable.
					if (!aAcctSto.IsLocal)
						nMode = FormMode.Browsable;
					break;
				}

				case PaymtType.StatementEntry:
				{
					AcctStmtEntry aStmtEntry = (AcctStmtEntry)aPaymt;
					// This is an equality test, not a bit test: only an entry that is exactly a
					// split slave goes to EditSplit.
					if (aStmtEntry.Split == AcctStmtEntrySplit.SplitSlave)
					{
						EditSplit(aStmtEntry);
						return;
					}

					// Any entry with the master bit opens Browsable.
					if ((aStmtEntry.Split & AcctStmtEntrySplit.SplitMaster) != 0)
						nMode = FormMode.Browsable;
					break;
				}
			}

			BankingPanel aFormPanel = _CreatePaymtForm(aPaymt);
			ShowForm(aFormPanel, aPaymt, nMode);
		}

		private BankingPanel _CreatePaymtForm(Paymt aPaymt)
		{
			BankingPanel aFormPanel = null;

			switch (aPaymt.Type)
			{
				case PaymtType.Expense:
				case PaymtType.Income:
				{
					AcctPaymt aAcctPaymt = (AcctPaymt)aPaymt;
					// Payments with the AdvisedPaymt bit get the advised direct debit panel. Types
					// outside the three groups yield null, which NewPaymt treats as failure.
					if ((aAcctPaymt.State & AcctPaymtState.AdvisedPaymt) != 0)
						aFormPanel = new AdvisedDirDebPanel(m_aModel);
					else
						aFormPanel = new PaymtPanel(aAcctPaymt, this);
					break;
				}

				case PaymtType.StandingExpense:
				case PaymtType.StandingIncome:
					aFormPanel = new StandingOrderPanel((AcctSto)aPaymt, this);
					break;

				case PaymtType.StatementEntry:
					aFormPanel = new StmtEntryPanel((AcctStmtEntry)aPaymt, this);
					break;
			}

			return aFormPanel;
		}

		private bool _IsSupportedPeriodLen(int nPeriod)
		{
			// Allowed monthly period lengths are 1, 2, 3, 6 and 12; for example 4 returns false.
			switch (nPeriod)
			{
				case 1:
				case 2:
				case 3:
				case 6:
				case 12:
					return true;

				default:
					return false;
			}
		}
		
		private void _ShowSupaRequestRemitt(SupaUrlRequest aSupaUrlRequest)
		{
			AcctPaymt aAcctPaymt =  aSupaUrlRequest.GetPaymt(Model);
			// A request that yields no payment is dropped.
			if (aAcctPaymt == null)
				return;

			// Shiny, non-Business builds use the shiny remittance. All others open a SEPA
			// remittance in ConfirmOrder mode.
			if (ModelOEM.Shiny && !ModelOEM.Business)
			{
				NewShinyRemitt((IPaymtTemplate)aAcctPaymt);
				return;
			}	
			
			NewSepaRemitt(aAcctPaymt, OrderFormMode.ConfirmOrder);
		}

		private void _ShowSupaRequestImport(SupaUrlRequest aSupaUrlRequest)
		{
			// Each record type builds its object and opens the matching form. A null result or any
			// other record type does nothing.
			switch (aSupaUrlRequest.RecordType)
			{
				case SupaRecordType.Payee:
					Payee aPayee = aSupaUrlRequest.GetPayee(m_aModel);
					if (aPayee != null)
					{
						// A payee whose type is Payer opens the payer panel; all others open the
						// payee panel.
						if (aPayee.PayeeType == PayeeTypes.Payer)
							ShowPayeeAsPayer(aPayee);
						else
							ShowPayeeAsPayee(aPayee);
					}
					break;
				
				case SupaRecordType.StmtEntry:
					AcctStmtEntry aStmtEntry = aSupaUrlRequest.GetStmtEntry(m_aModel);
					if (aStmtEntry != null)
					{
						NewPaymt(aStmtEntry);
					}
					break;
				
				case SupaRecordType.Remitt:
					Paymt aPaymt = aSupaUrlRequest.GetPaymt(m_aModel);
					if (aPaymt != null)
					{
						NewPaymt(aPaymt);
					}
					break;
				
				case SupaRecordType.InvoiceSale:
					Invoice aInvoice = aSupaUrlRequest.GetInvoice(m_aModel);
					if (aInvoice != null)
					{
						ShowInvoice(aInvoice);
					}
					break;
			}
		}

        public void KeyBlock(OnlineBanking aOnlineBanking, OnlineContact aContact)
        {
            string sMessage = null;
            // FinTS and EBICS2 contacts get their own wording, and other protocols the generic
            // one. KeyChange and KeyUpgrade follow the same scheme.
            switch (aContact.Protocol)
            {
                case OnlineContactProtocol.FinTS:
                    sMessage = Txt.Get("Payments_KeyManagement_ConfirmKeyBlockFinTS");
                    break;
                
                case OnlineContactProtocol.EBICS2:
                    sMessage = Txt.Get("Payments_KeyManagement_ConfirmKeyBlockEBICS");
                    break;
                
                default:
                    sMessage = Txt.Get("Payments_KeyManagement_ConfirmKeyBlock");
                    break;
            }
            
        	// The contact name titles the dialog. The key action runs on the banking session only
        	// after confirmation.
        	ShowConfirm(aContact.ContactName, sMessage, () =>
        	{
        		aOnlineBanking.KeyManagement(aContact, OnlineKeyManagementAction.KeyBlock);
        	});
        }

        public void KeyChange(OnlineBanking aOnlineBanking, OnlineContact aContact)
        {
            string sMessage = null;
            switch (aContact.Protocol)
            {
                case OnlineContactProtocol.FinTS:
                    sMessage = Txt.Get("Payments_KeyManagement_ConfirmKeyChangeFinTS");
                    break;
                
                case OnlineContactProtocol.EBICS2:
                    sMessage = Txt.Get("Payments_KeyManagement_ConfirmKeyChangeEBICS");
                    break;
                
                default:
                    sMessage = Txt.Get("Payments_KeyManagement_ConfirmKeyChange");
                    break;
            }
            
            ShowConfirm(aContact.ContactName, sMessage, () =>
            {
                aOnlineBanking.KeyManagement(aContact, OnlineKeyManagementAction.KeyChange);
            });
        }

        public void KeyUpgrade(OnlineBanking aOnlineBanking, OnlineContact aContact)
        {
            string sMessage = null;
            switch (aContact.Protocol)
            {
                case OnlineContactProtocol.FinTS:
                    sMessage = Txt.Get("Payments_KeyManagement_ConfirmKeyUpgradeFinTS");
                    break;
                
                case OnlineContactProtocol.EBICS2:
                    sMessage = Txt.Get("Payments_KeyManagement_ConfirmKeyUpgradeEBICS");
                    break;
                
                default:
                    sMessage = Txt.Get("Payments_KeyManagement_ConfirmKeyUpgrade");
                    break;
            }
            
            ShowConfirm(aContact.ContactName, sMessage, () =>
            {
                aOnlineBanking.KeyManagement(aContact, OnlineKeyManagementAction.KeyUpgrade);
            });
        }
	}
}
