/*
 * Starts each kind of banking order from the main activity. Each public method builds or takes an
 * order object, checks that an ordering account exists and supports the order type, creates the
 * matching form panel, and passes both to _ShowOrderForm. That method stores them in static
 * OrderActivity parameters and starts that activity for a result. Failed account choice or support
 * checks show an info message and end the flow without an exception. The cancel flows remove the
 * item from the model and refresh the main activity when the order type is not supported.
 */
using System;
using Android.App;
using Galvira.Util;
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.AppBase;
using Galvira.Forms;

namespace Galvira.Banking
	{
	class Payments
	{
		#region Private fields

		MainActivity m_aMainActivity;
		Model m_aModel;
		Accts m_vAccts;
		
		#endregion
 
 
		#region Constructors

		public Payments(MainActivity aMainActivity)
		{
		m_aMainActivity = aMainActivity;
		m_aModel = aMainActivity.Model;
		m_vAccts = m_aModel.Accts;
		}
			
		#endregion
		
		#region Methods
			
		/// <summary>
		/// Reopens an existing payment in a form, where the order type picks both the panel and the
		/// order object. The two multiple types wrap the payment in a new OrderSepaMultRemitt,
		/// while the other types use the payment itself as the order. Any other order type leaves
		/// both null, so the method returns without showing anything.
		/// </summary>
		public void OpenOrder(Paymt aPaymt, OutboxOrderType nOrderType, OrderFormMode nInitialState)
			{
			FormPanelImpl aForm = null;
			ISubmitOrder aOrder = null;

			switch (nOrderType)
				{
				case OutboxOrderType.SepaSingRemitt:
				case OutboxOrderType.IntRemitt:
				case OutboxOrderType.SepaSingDirDeb:
					// The casts need an AcctPaymt for these types and an AcctSto for the standing
					// order types; a mismatched object throws InvalidCastException.
					aForm = new PaymtOrderPanel((AcctPaymt)aPaymt, nOrderType);
					aOrder = (AcctPaymt)aPaymt;
					break;
					
				case OutboxOrderType.SepaMultRemitt:
				case OutboxOrderType.SepaMultDirDeb:
					aOrder = new OrderSepaMultRemitt((AcctPaymt)aPaymt);
					aForm = new SepaMultRemittPanel(m_aModel, nOrderType);
					break;
					
				case OutboxOrderType.SepaSetupStandingOrder:
				case OutboxOrderType.SepaSetupStandingDirDeb:
					aForm = new StandingOrderPanel((AcctSto)aPaymt, nOrderType);
					aOrder = (AcctSto)aPaymt;
					break;
				}
				
			if (aForm == null || aOrder == null) return;

			_ShowOrderForm(aForm, aOrder, nOrderType, nInitialState);
			}
			
		/// <summary>
		/// The source account defaults from the current account, and if none qualifies the user is
		/// told and no form opens. The form receives the list from OrderReclass.GetReclassAccts so
		/// the user can switch accounts.
		/// </summary>
		public void NewReclass(Acct aCurrentAcct)
			{
			Acct aSourceAcct = OrderReclass.ChooseDefaultReclassAcct(m_vAccts, aCurrentAcct);
			if (aSourceAcct == null) { MsgBox.ShowInfo(Resource.String.Banking_NoSepaReclassificationAccts); return; }
			Acct[] vReclassAccts = OrderReclass.GetReclassAccts(m_vAccts);
			
			OrderReclass aOrder = new OrderReclass();
			aOrder.SourceAcct = aSourceAcct;
			
			ReclassPanel aForm = new ReclassPanel(m_aModel, vReclassAccts);
			
			_ShowOrderForm(aForm, aOrder, OutboxOrderType.SepaReclassification, OrderFormMode.NewOrder);			
			}

			
		public void NewSepaRemitt(Acct aCurrentAcct)
			{
			AcctPaymt aAcctPaymt = new AcctPaymt(m_aModel, AcctPaymtState.Local);
			aAcctPaymt.Class = PaymtClass.SEPA;
			aAcctPaymt.Debit = true;
			aAcctPaymt.Acct = aCurrentAcct;
			
			NewSepaRemitt(aAcctPaymt);
			}
			
		public void NewSepaRemitt(AcctPaymt aAcctPaymt)
			{
			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.SepaSingRemitt);
			}
			
		public void NewSepaDirDeb(Acct aCurrentAcct)
			{
			AcctPaymt aAcctPaymt = new AcctPaymt(m_aModel, AcctPaymtState.Local);
			aAcctPaymt.Class = PaymtClass.SEPA;
			aAcctPaymt.Debit = false;
			aAcctPaymt.Acct = aCurrentAcct;
			
			NewSepaDirDeb(aAcctPaymt);
			}
			
		public void NewSepaDirDeb(AcctPaymt aAcctPaymt)
			{
			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.SepaSingDirDeb);
			}
			
		public void SetupStandingOrder(Acct aCurrentAcct)
			{
			AcctSto aAcctSto = new AcctSto(m_aModel);
			aAcctSto.Acct = aCurrentAcct;
			aAcctSto.Class = PaymtClass.SEPA;
			aAcctSto.Debit = true;
			
			SetupStandingOrder(aAcctSto);
			}
			
		public void SetupStandingOrder(AcctSto aAcctSto)
			{
			_NewSetupStandingOrder(aAcctSto, OutboxOrderType.SepaSetupStandingOrder);
			}
			
		/// <summary>
		/// Modifying needs an OrderID, so a standing order without one gets a message instead of a
		/// form. The form opens in NewOrder mode, unlike the cancel flow.
		/// </summary>
		public void ModifyStandingOrder(AcctSto aAcctSto)
			{
			OutboxOrderType nOrderType = OutboxOrderType.SepaModifyStandingOrder;
			if (!_SupportsOrderType(aAcctSto.Acct, nOrderType)) return;

			if (aAcctSto.OrderID == null) 
				{
				MsgBox.ShowInfo(Resource.String.Banking_HBCI_NotSetupYet);
				return;
				}
			
			StandingOrderPanel aForm = new StandingOrderPanel(aAcctSto, nOrderType);

			_ShowOrderForm(aForm, aAcctSto, nOrderType, OrderFormMode.NewOrder);
			}			
			
		public void CancelStandingOrder(AcctSto aAcctSto)
			{
			// Only SEPA standing orders map to a real cancel type, and other classes get the
			// _UNSUPPORTED_ type. When the account does not support the chosen type, the standing
			// order is only removed from the model and the main activity refreshed.
			// _SupportsOrderType has already shown its message if the account is set.
			OutboxOrderType nOrderType = aAcctSto.Class==PaymtClass.SEPA ? OutboxOrderType.SepaCancelStandingOrder : OutboxOrderType._UNSUPPORTED_CancelStandingOrder;
			if (!_SupportsOrderType(aAcctSto.Acct, nOrderType)) { aAcctSto.Remove(); m_aMainActivity.Refresh(MainActivity.RefreshReason.ModelCollectionChanged); return; }

			if (aAcctSto.OrderID == null) 
				{
				MsgBox.ShowInfo(Resource.String.Banking_HBCI_NotSetupWontCancel);
				return;
				}
			
			StandingOrderPanel aForm = new StandingOrderPanel(aAcctSto, nOrderType);

			_ShowOrderForm(aForm, aAcctSto, nOrderType, OrderFormMode.CancelOrder);
			}
			
		public void SetupStandingDirDeb(Acct aCurrentAcct)
			{
			AcctSto aAcctSto = new AcctSto(m_aModel);
			aAcctSto.Acct = aCurrentAcct;
			aAcctSto.Class = PaymtClass.SEPA;
			aAcctSto.Debit = false;
			
			SetupStandingDirDeb(aAcctSto);
			}
			
		public void SetupStandingDirDeb(AcctSto aAcctSto)
			{
			_NewSetupStandingOrder(aAcctSto, OutboxOrderType.SepaSetupStandingDirDeb);
			}
			
		
		/// <summary>
		/// The cancel type depends on the payment class: DTAUS maps to CancelPostdatedSingRemitt,
		/// and SEPA maps to the direct debit or remittance cancel depending on Debit. Any other
		/// class is removed locally. A payment without an OrderID is reported as an error and kept.
		/// </summary>
		public void CancelPostdatedSingRemitt(AcctPaymt aPaymt)
			{
			OutboxOrderType nOrderType;
			switch (aPaymt.Class)
				{
				case PaymtClass.DTAUS: nOrderType = OutboxOrderType.CancelPostdatedSingRemitt; break;
				case PaymtClass.SEPA: nOrderType = aPaymt.Debit ? OutboxOrderType.SepaCancelSingDirDeb : OutboxOrderType.SepaCancelSingRemitt; break;
				default: aPaymt.Remove(); m_aMainActivity.Refresh(MainActivity.RefreshReason.ModelCollectionChanged); return;
				}
			
			if (!_SupportsOrderType(aPaymt.Acct, nOrderType)) { aPaymt.Remove(); m_aMainActivity.Refresh(MainActivity.RefreshReason.ModelCollectionChanged); return; }

			if (aPaymt.OrderID == null) 
				{
				MsgBox.ShowError(Resource.String.Banking_HBCI_NotSubmittedYet);
				return;
				}
			
			PaymtSchemaPanelBase aForm = new PaymtOrderPanel(aPaymt, nOrderType);

			_ShowOrderForm(aForm, aPaymt, nOrderType, OrderFormMode.CancelOrder);
			}
			
		public void NewIntRemitt(Acct aCurrentAcct)
			{
			AcctPaymt aAcctPaymt = new AcctPaymt(m_aModel, AcctPaymtState.Local);
			aAcctPaymt.Class = PaymtClass.DTAZV;
			aAcctPaymt.Debit = true;
			aAcctPaymt.Acct = aCurrentAcct;
			
			NewIntRemitt(aAcctPaymt);
			}
			
		public void NewIntRemitt(AcctPaymt aAcctPaymt)
			{
			_NewPaymtOrder(aAcctPaymt, OutboxOrderType.IntRemitt);
			}
			
		public void NewCustMsg(Acct aCurrentAcct)
			{
			Acct aOrderingCustAcct = _ChooseDefaultOrderAcct(aCurrentAcct, OutboxOrderType.CustMsg);
			if (aOrderingCustAcct == null) return;

			// The ordering account comes from the default chooser, while the form offers the bank
			// accounts that GetAccts returns for CustMsg.
			Acct[] vBankAccts = m_vAccts.GetAccts(AcctTypes.Bank, true, false, OutboxOrderType.CustMsg);
			
			OrderCustMsg aOrder = new OrderCustMsg();
			aOrder.OrderingCustAcct = aOrderingCustAcct;
			
			OrderCustMsgPanel aForm = new OrderCustMsgPanel(vBankAccts);
			
			_ShowOrderForm(aForm, aOrder, OutboxOrderType.CustMsg, OrderFormMode.NewOrder);
			}
			
		public void NewPrepaidLoad(Acct aCurrentAcct)
			{
			Acct aOrderingCustAcct = _ChooseDefaultOrderAcct(aCurrentAcct, OutboxOrderType.PrepaidLoad);
			if (aOrderingCustAcct == null) return;

			Acct[] vBankAccts = m_vAccts.GetAccts(AcctTypes.Bank, true, false, OutboxOrderType.PrepaidLoad);
			
			OrderPrepaidLoad aOrder = new OrderPrepaidLoad(m_aModel);
			aOrder.OrderingCustAcct = aOrderingCustAcct;
			
			// The panel is built from the ordering account's own Model, not from the cached
			// m_aModel.
			OrderPrepaidLoadPanel aForm = new OrderPrepaidLoadPanelImpl(aOrderingCustAcct.Model, vBankAccts);
			
			_ShowOrderForm(aForm, aOrder, OutboxOrderType.PrepaidLoad, OrderFormMode.NewOrder);
			}
			
		/// <summary>
		/// The master payment's account must support the multiple order type; unlike single
		/// payments, no default account is chosen here.
		/// </summary>
		public void NewSepaMultRemitt(AcctPaymt aMasterPaymt)
			{
			if (!_SupportsOrderType(aMasterPaymt.Acct, OutboxOrderType.SepaMultRemitt)) return;
			
			OrderSepaMultRemitt aOrder = new OrderSepaMultRemitt(aMasterPaymt);

			SepaMultRemittPanel aForm = new SepaMultRemittPanel(m_aModel, OutboxOrderType.SepaMultRemitt);
			
			_ShowOrderForm(aForm, aOrder, OutboxOrderType.SepaMultRemitt, OrderFormMode.NewOrder);
			}
			
		public void NewSepaMultDirDeb(AcctPaymt aMasterPaymt)
			{
			if (!_SupportsOrderType(aMasterPaymt.Acct, OutboxOrderType.SepaMultDirDeb)) return;
			
			OrderSepaMultRemitt aOrder = new OrderSepaMultRemitt(aMasterPaymt);

			SepaMultRemittPanel aForm = new SepaMultRemittPanel(m_aModel, OutboxOrderType.SepaMultDirDeb);
			
			_ShowOrderForm(aForm, aOrder, OutboxOrderType.SepaMultDirDeb, OrderFormMode.NewOrder);
			}

			
		#endregion

			
		#region Private methods

		/// <summary>
		/// A payment without a Parent has its account replaced by the default ordering account, and
		/// that choice can stop the flow with a message. A payment with a Parent keeps its account
		/// and only has to support the order type.
		/// </summary>
		private void _NewPaymtOrder(AcctPaymt aAcctPaymt, OutboxOrderType nOrderType)
			{
			if (aAcctPaymt.Parent == null)
				{
				Acct aOrderingCustAcct = _ChooseDefaultOrderAcct(aAcctPaymt.Acct, nOrderType);
				if (aOrderingCustAcct == null) return;

				aAcctPaymt.Acct = aOrderingCustAcct;
				}
			else
				{
				if (!_SupportsOrderType(aAcctPaymt.Acct, nOrderType)) return;
				}

			PaymtSchemaPanelBase aForm = new PaymtOrderPanel(aAcctPaymt, nOrderType);
			
			_ShowOrderForm(aForm, aAcctPaymt, nOrderType, OrderFormMode.NewOrder);
			}

			
		/// <summary>
		/// Same account rule as _NewPaymtOrder, applied to standing orders.
		/// </summary>
		private void _NewSetupStandingOrder(AcctSto aAcctSto, OutboxOrderType nOrderType)
			{
			if (aAcctSto.Parent == null)
				{
				Acct aOrderingCustAcct = _ChooseDefaultOrderAcct(aAcctSto.Acct, nOrderType);
				if (aOrderingCustAcct == null) return;

				aAcctSto.Acct = aOrderingCustAcct;
				}
			else
				{
				if (!_SupportsOrderType(aAcctSto.Acct, nOrderType)) return;
				}

			StandingOrderPanel aForm = new StandingOrderPanel(aAcctSto, nOrderType);
			
			_ShowOrderForm(aForm, aAcctSto, nOrderType, OrderFormMode.NewOrder);
			}
			
			
		/// <summary>
		/// Parameters travel through static OrderActivity members, so all of them must be set
		/// before the activity starts. A second call made before OrderActivity reads them would
		/// overwrite them.
		/// </summary>
		private void _ShowOrderForm(FormPanelImpl aForm, ISubmitOrder aOrder, OutboxOrderType nOrderType, OrderFormMode nInitialState)
			{
			OrderActivity.FormParam = aForm;
			OrderActivity.TitleParam = OutboxOrder.GetOrderTypeText(nOrderType);
			OrderActivity.OutboxParam = m_aModel.Outbox;
			
			OrderActivity.OrderParam = aOrder;
			OrderActivity.OrderTypeParam = nOrderType;
			OrderActivity.StateParam = nInitialState;

			m_aMainActivity.StartActivityForResult(typeof(OrderActivity), 7);
			}
			
		/// <summary>
		/// Returns null in two cases, each after an info message: no account supports the order
		/// type, or the default differs from a non-null current account. For example, with current
		/// account A and default B the user gets the Banking_ChosenAcctForOrderType message and
		/// null comes back, so the caller stops. With no current account the default is returned
		/// without a message.
		/// </summary>
		private Acct _ChooseDefaultOrderAcct(Acct aCurrentAcct, OutboxOrderType nOrderType)
			{
			Acct aOrderingCustAcct = m_vAccts.ChooseDefaultOrderAcct(nOrderType, aCurrentAcct);
			
			string sInfoText = null;
			if (aOrderingCustAcct == null) sInfoText = string.Format(m_aMainActivity.GetString(Resource.String.Banking_NoAcctsForOrderType), OutboxOrder.GetOrderTypeText(nOrderType)) + m_aMainActivity.GetString(Resource.String.Banking_IntroduceMeToYourBank);
			else if (aCurrentAcct != null && aOrderingCustAcct != aCurrentAcct) sInfoText = string.Format(m_aMainActivity.GetString(Resource.String.Banking_ChosenAcctForOrderType), OutboxOrder.GetOrderTypeText(nOrderType)) + m_aMainActivity.GetString(Resource.String.Banking_IntroduceMeToYourBank);
			
			if (sInfoText != null)
				{
				MsgBox.ShowInfo(sInfoText);
				return null;
				}
				
			return aOrderingCustAcct;
			}
		
		/// <summary>
		/// A null account returns false with no message. Otherwise a direct match wins, then the
		/// two standing order fallbacks are tried, and the not-applicable message is shown only
		/// when all of them fail.
		/// </summary>
		private bool _SupportsOrderType(Acct aAcct, OutboxOrderType nOrderType)
			{
			if (aAcct != null)
				{
				if (aAcct.SupportsOrder(nOrderType)) return true;
				
				// Fallback: a standing order or standing direct debit may be
				// set up whenever the account supports the matching single
				// transfer or single direct debit.
				
				if (nOrderType == OutboxOrderType.SepaSetupStandingOrder && aAcct.SupportsOrder(OutboxOrderType.SepaSingRemitt)) return true;
				if (nOrderType == OutboxOrderType.SepaSetupStandingDirDeb && aAcct.SupportsOrder(OutboxOrderType.SepaSingDirDeb)) return true;
				
				string sInfoText = string.Format(m_aMainActivity.GetString(Resource.String.Banking_NotApplicableForAcct), OutboxOrder.GetOrderTypeText(nOrderType)) + m_aMainActivity.GetString(Resource.String.Banking_IntroduceMeToYourBank);
				MsgBox.ShowInfo(sInfoText);
				}

			return false;
			}
				
		#endregion
		}
	}
