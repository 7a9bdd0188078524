/*
 * Edits a SEPA direct debit that collects the same amount and purpose from several payers, and
 * shows the total. The controls are grouped into per-payer details, a summary and batch-wide
 * settings. OnFormFillIn loads the order, clamping the schedule date to the payment limits and
 * falling back to the account's creditor ID and originator name. OnFormValidate checks the date,
 * creditor ID and initiator name charset. OnFormReadOut writes the values to both the order and
 * the selected account. Two flags record whether the user typed a creditor ID or initiator name,
 * so that changing the account refreshes only fields the user left alone.
 */
using System;

using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Sepa;

namespace Galvira.BankingForms
{
  public class OrderMultPayerDirDebPanel : BankingPanelImpl
  {
    Acct[] m_vOrderAccts;
    AcctSelectorComponent m_aAcctSelectorComp;
    FormComponent m_aInfo;
    FormTextComponent m_aPurposeText;
    FormCalcPadComponent m_aAmountPad;
    FormTextComponent m_aCountText;
    FormStaticComponent m_aSingleOrderWarning;
    FormTextComponent m_aTotalAmountText;
    FormDateComponent m_aScheduleDate;
    FormTextComponent m_aCreditorIdText;
    FormTextComponent m_aInitiatorNameText;
    FormSelectorComponent m_aBatchBookingSelector;

    /// <summary>
    /// Built once with a null first argument and the multi direct debit order type. It supplies the
    /// schedule date range and the date validation.
    /// </summary>
    PaymtLimits m_aLimits;
    /// <summary>
    /// True while the field holds user-typed text; a field the user cleared counts as untouched
    /// again and is refilled on the next account change.
    /// </summary>
    bool m_fUserChangedInitiatorName;
    bool m_fUserChangedCreditorId;

    public OrderMultPayerDirDebPanel(Model aModel, Acct[] vOrderAccts) : base(aModel)
    {
      m_vOrderAccts = vOrderAccts;
      m_aLimits = new PaymtLimits(null, OutboxOrderType.SepaMultDirDeb);
    }

    protected override void OnFormCreate()
    {
      FormTitle = Txt.Get("OrderMultPayerDirDebPanel_Title");
      m_aAcctSelectorComp = AddAcctSelectorComponent();
      m_aAcctSelectorComp.Mandatory = true;
      m_aAcctSelectorComp.Accts = m_vOrderAccts;
      m_aAcctSelectorComp.SelectedAcctChanged += AcctSelectorComp_SelectedAcctChanged;

      {
        AddHeader(Txt.Get("OrderMultPayerDirDebPanel_SingOrderSectionTitle"));
        m_aInfo = AddSmallText(String.Empty);
        m_aPurposeText = AddTextComponent(Txt.Get("OrderMultPayerDirDebPanel_PurposeLabel"));
        m_aPurposeText.Mandatory = true;
        m_aPurposeText.MaxLength = 70;
        m_aAmountPad = AddCalcPadComponent(Txt.Get("OrderMultPayerDirDebPanel_AmountLabel"));
        m_aAmountPad.Mandatory = true;
        m_aAmountPad.NonZero = true;
        // The amount is always shown in euros, matching the "EUR" used for the total.
        m_aAmountPad.CurrencySymbol = "€";
        m_aAmountPad.AmountChanged += AmountPad_AmountChanged;
      }
      {
        AddHeader(Txt.Get("OrderMultPayerDirDebPanel_SummarySectionTitle"));
        m_aCountText = AddTextComponent(Txt.Get("OrderMultPayerDirDebPanel_CountLabel"));
        m_aCountText.Enabled = false;
        // Shown by OnFormFillIn only when the order has exactly one payer.
        m_aSingleOrderWarning = AddStaticComponent(String.Empty, Txt.Get("OrderMultPayerDirDebPanel_SingleOrderWarning"));
        m_aSingleOrderWarning.IconName = "status_warn";
        m_aTotalAmountText = AddTextComponent(Txt.Get("OrderMultPayerDirDebPanel_TotalAmountLabel"));
        m_aTotalAmountText.Enabled = false;
      }
      {
        AddHeader(Txt.Get("OrderMultPayerDirDebPanel_MultOrderSectionTitle"));
        AddSmallText(Txt.Get("OrderMultPayerDirDebPanel_MultOrderInfo"));
        m_aScheduleDate = AddDatePickerComponent(Txt.Get("OrderMultPayerDirDebPanel_ScheduleLabel"));
        m_aScheduleDate.Mandatory = true;
        m_aCreditorIdText = AddTextComponent(Txt.Get("OrderMultPayerDirDebPanel_CreditorIDLabel"), FormTextInputMode.AlphaNumeric);
        m_aCreditorIdText.Mandatory = true;
        m_aCreditorIdText.TextChanged += CreditorIdText_TextChanged;
        m_aCreditorIdText.LostFocus += CreditorIdText_LostFocus;
        m_aInitiatorNameText = AddTextComponent(Txt.Get("OrderMultPayerDirDebPanel_InitiatorNameLabel"));
        m_aInitiatorNameText.MaxLength = 70;
        m_aInitiatorNameText.TextChanged += InitiatorNameText_TextChanged;
        m_aBatchBookingSelector = AddSelectorComponent(Txt.Get("OrderMultPayerDirDebPanel_BatchBookingLabel"));
        m_aBatchBookingSelector.Mandatory = true;
      }
      // OnFormFillIn and OnFormReadOut convert the selected index to and from SepaTriState with a
      // plain cast, so the description order must match the enum's numeric values.
      m_aBatchBookingSelector.SetStrings(SepaBatchBookingConverter.GetAllDescriptions());
    }

    protected override void OnFormFillIn(object aObject)
    {
      OrderMultPayerDirDeb aOrder = (OrderMultPayerDirDeb)aObject;
      int nCount = aOrder.Count;

      m_aAcctSelectorComp.SelectedAcct = aOrder.OrderingCustAcct;
      {
        m_aInfo.Label = Txt.Format("OrderMultPayerDirDebPanel_SingOrderInfo", aOrder.LocalInstrumentCode);
        m_aPurposeText.Text = aOrder.Purpose;
        m_aAmountPad.Amount = aOrder.Amount;
      }
      {
        m_aCountText.Text = nCount.ToString();
        m_aSingleOrderWarning.Visible = (nCount == 1);
      }
      {
        m_aScheduleDate.SetDateRange(m_aLimits.MinScheduleDate, m_aLimits.MaxScheduleDate);
        DateTime aScheduledDate = aOrder.ScheduledDate;
        // An unset date (DateTime.MinValue) is kept as is; any other date is pulled into the
        // allowed range, so a date before MinDate becomes MinDate.
        if (aScheduledDate > DateTime.MinValue)
        {
          if (aScheduledDate < m_aScheduleDate.MinDate)
          {
            aScheduledDate = m_aScheduleDate.MinDate;
          }
          if (aScheduledDate > m_aScheduleDate.MaxDate)
          {
            aScheduledDate = m_aScheduleDate.MaxDate;
          }
        }
        m_aScheduleDate.Date = aScheduledDate;
      }
      {
        // The order's own value wins, and the account's value fills in only when the order has
        // none.
        string sCreditorID = aOrder.CreditorId ?? aOrder.OrderingCustAcct?.CreditorID;
        m_aCreditorIdText.Text = SepaCreditorID.Format(sCreditorID);
        // Reset after filling the text, so prefilled values are not treated as user input and an
        // account change can still replace them.
        m_fUserChangedCreditorId = false;
        string sInitiatorName = aOrder.InitiatorName ?? aOrder.OrderingCustAcct?.AcctOriginatorName;
        m_aInitiatorNameText.Text = sInitiatorName;
        m_fUserChangedInitiatorName = false;
      }
      m_aBatchBookingSelector.SelectedIndex = (int)aOrder.BatchBooking;
    }

    protected override string OnFormValidate(object aObject)
    {
      string sMessage = null;
      // Checks run in order (schedule date, then creditor ID, then initiator charset) and only the
      // first failure is reported.
      sMessage = m_aLimits.ValidateSepaScheduleDate(m_aScheduleDate.Date, ((OrderMultPayerDirDeb)aObject).LocalInstrumentCode, null);
      if (null == sMessage)
      {
        string sCreditorId = SepaCreditorID.Capture(m_aCreditorIdText.Text);
        if (!SepaCreditorID.IsValid(sCreditorId))
        {
          sMessage = Txt.Get("OrderMultPayerDirDebPanel_BadCreditorId");
        }
        else
        {
          string sInitiator = m_aInitiatorNameText.Text;
          if (!SepaUtil.CheckCharset(sInitiator))
          {
            sMessage = Txt.Get("OrderMultPayerDirDebPanel_BadInitiatorName");
          }
        }
      }
      return sMessage;
    }

    protected override void OnFormReadOut(object aObject)
    {
      OrderMultPayerDirDeb aOrder = (OrderMultPayerDirDeb)aObject;

      aOrder.OrderingCustAcct = m_aAcctSelectorComp.SelectedAcct;
      aOrder.Purpose = m_aPurposeText.Text;
      aOrder.Amount = m_aAmountPad.Amount;
      {
        string sInitiator = m_aInitiatorNameText.Text;
        // Writes to the selected account as well as the order, so these become the account's
        // defaults for later orders. This also means an account must be selected here.
        aOrder.OrderingCustAcct.AcctOriginatorName = sInitiator;
        aOrder.InitiatorName = sInitiator;
        // The captured creditor ID is stored, not the formatted text shown in the field.
        string sCreditorId = SepaCreditorID.Capture(m_aCreditorIdText.Text);
        aOrder.OrderingCustAcct.CreditorID = sCreditorId;
        aOrder.CreditorId = sCreditorId;
      }
      aOrder.BatchBooking = (SepaTriState)m_aBatchBookingSelector.SelectedIndex;
      aOrder.ScheduledDate = m_aScheduleDate.Date;
    }

    private void AcctSelectorComp_SelectedAcctChanged(object sender, EventArgs e)
    {
      Acct aOrderingCustAcct = m_aAcctSelectorComp.SelectedAcct;
      if (aOrderingCustAcct != null)
      {
        // Replaces only fields the user has not filled in, so typed values survive switching
        // accounts.
        if (!m_fUserChangedInitiatorName)
        {
          m_aInitiatorNameText.Text = aOrderingCustAcct.AcctOriginatorName;
          m_fUserChangedInitiatorName = false;
        }
        if (!m_fUserChangedCreditorId)
        {
          m_aCreditorIdText.Text = SepaCreditorID.Format(aOrderingCustAcct.CreditorID);
          m_fUserChangedCreditorId = false;
        }
      }
    }

    private void AmountPad_AmountChanged(object sender, EventArgs e)
    {
      _UpdateTotalAmount();
    }

    private void InitiatorNameText_TextChanged(object sender, EventArgs e)
    {
      // A non-empty text counts as user-entered; clearing the field makes it eligible for
      // automatic refill.
      m_fUserChangedInitiatorName = (m_aInitiatorNameText.TextLength > 0);
    }

    private void CreditorIdText_TextChanged(object sender, EventArgs e)
    {
      m_fUserChangedCreditorId = (m_aCreditorIdText.TextLength > 0);
    }

    private void CreditorIdText_LostFocus(object sender, EventArgs e)
    {
      // Reformats a captured ID for display. The flag is saved and restored so the reformatting
      // does not change whether the value counts as user-entered.
      string sCreditorId = SepaCreditorID.Capture(m_aCreditorIdText.Text);
      if (sCreditorId != null)
      {
        bool fUserChangedCreditorId = m_fUserChangedCreditorId;
        m_aCreditorIdText.Text = SepaCreditorID.Format(sCreditorId);
        m_fUserChangedCreditorId = fUserChangedCreditorId;
      }
    }

    private void _UpdateTotalAmount()
    {
      // The payer count comes from the order itself and cannot be edited; for example, 12 payers
      // at 25.50 gives a total of 306.00 EUR.
      OrderMultPayerDirDeb aOrder = (OrderMultPayerDirDeb)FormObject;
      int nCount = aOrder.Count;
      decimal nAmount = m_aAmountPad.Amount;
      m_aTotalAmountText.Text = ModelAmount.FormatCurrency((nCount * nAmount), "EUR");
    }

  }
}
