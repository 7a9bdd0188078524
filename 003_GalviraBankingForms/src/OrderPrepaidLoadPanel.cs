/*
 * Edits a prepaid phone top-up order. The user picks an account, a provider from that account's
 * contact, a phone number and one of the provider's fixed amounts. The provider list is parsed
 * from the contact's "Providers" order parameter, and the amount list is rebuilt from the selected
 * provider. Account and provider change handlers rebuild these lists only outside FormFillingIn,
 * because OnFormFillIn rebuilds them itself in account, provider, amount order. Currency is fixed
 * to EUR with 2 decimals.
 */
using System;
using System.Collections.Generic;

using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
  /// <summary>
  /// Form panel for the OrderPrepaidLoad order dialog
  /// </summary>
  public class OrderPrepaidLoadPanel : BankingPanelImpl
  {
    Acct[] m_vOrderAccts;

    AcctSelectorComponent m_aAcctSelectorComp;
    FormSelectorComponent m_aProviderSelectorComp;
    FormTextComponent m_aPhoneNumberTextComp;
    FormSelectorComponent m_aAmountSelectorComp;
    CategoryComponent m_aCategoryComp;
    /// <summary>
    /// Fixed in the constructor; the currency code also serves as the label of the amount selector.
    /// </summary>
    string m_sCurrencyCode;
    int m_nCurrencyDecimals;

    public OrderPrepaidLoadPanel(Model aModel, Acct[] vOrderAccts) : base(aModel)
    {
      m_vOrderAccts = vOrderAccts;
      m_sCurrencyCode = "EUR";
      m_nCurrencyDecimals = 2;
    }

    protected override void OnFormCreate()
    {
      FormTitle = OutboxOrder.GetOrderTypeText(OutboxOrderType.PrepaidLoad);
      m_aAcctSelectorComp = AddAcctSelectorComponent();
      m_aAcctSelectorComp.Accts = m_vOrderAccts;
      m_aAcctSelectorComp.Mandatory = true;
      m_aAcctSelectorComp.SelectedAcctChanged += AcctSelectorComp_SelectedAcctChanged;

      {
        AddHeader(Txt.Get("OrderPrepaidLoadPanel_ProviderHeader"));
        m_aProviderSelectorComp = AddSelectorComponent(Txt.Get("OrderPrepaidLoadPanel_ProviderLabel"));
        m_aProviderSelectorComp.Mandatory = true;
        m_aProviderSelectorComp.ItemSelected += ProviderSelectorComp_ItemSelected;
        m_aPhoneNumberTextComp = AddTextComponent(Txt.Get("OrderPrepaidLoadPanel_PhoneNumberLabel"), FormTextInputMode.Phone);
        m_aPhoneNumberTextComp.Mandatory = true;
        m_aPhoneNumberTextComp.LostFocus += PhoneNumberTextComp_LostFocus;
      }
      {
        AddHeader(Txt.Get("OrderPrepaidLoadPanel_AmountHeader"));
        m_aAmountSelectorComp = AddSelectorComponent(m_sCurrencyCode);
        m_aAmountSelectorComp.Mandatory = true;
      }
      // The later null checks treat this category section as optional.
      m_aCategoryComp = AddCategorySection();
    }

    protected override void OnFormFillIn(object aObject)
    {
      OrderPrepaidLoad aOrder = (OrderPrepaidLoad)aObject;

      m_aAcctSelectorComp.SelectedAcct = aOrder.OrderingCustAcct;
      _UpdateProviders(aOrder.ProviderToken);

      m_aPhoneNumberTextComp.Text = aOrder.PhoneNumber;
      // Amounts are rebuilt after the providers so they belong to the provider just selected. The
      // order's amount is shown only when it is positive, formatted with the same decimals as the
      // list entries so the text can match one.
      _UpdateAmounts();
      if (aOrder.Amount > decimal.Zero)
      {
        m_aAmountSelectorComp.Text = ModelAmount.FormatAmount(aOrder.Amount, m_nCurrencyDecimals);
      }
      if (m_aCategoryComp != null)
      {
        m_aCategoryComp.Text = aOrder.Category;
      }
    }

    protected override void OnFormReadOut(object aObject)
    {
      OrderPrepaidLoad aOrder = (OrderPrepaidLoad)aObject;

      aOrder.OrderingCustAcct = m_aAcctSelectorComp.SelectedAcct;
      // Relies on a provider being selected, and takes the amount by selector index from the same
      // FixedLoadAmounts array the list was built from.
      PrepaidProvider aProvider = (PrepaidProvider)m_aProviderSelectorComp.SelectedObject;

      aOrder.ProviderID = aProvider.ProviderID;
      aOrder.Provider = aProvider;
      string sPhone = OrderPrepaidLoad.PackPhoneNumber(m_aPhoneNumberTextComp.Text);
      aOrder.PhoneNumber = sPhone;
      aOrder.Amount = aProvider.FixedLoadAmounts[m_aAmountSelectorComp.SelectedIndex];
      // The currency is always stored as EUR, whatever the order held before.
      aOrder.CurrencyCode = "EUR";
      if (m_aCategoryComp != null)
      {
        aOrder.Category = m_aCategoryComp.Text;
      }
    }

    protected override string OnFormValidate(object aObject)
    {
      string sErrorMessage = null;
      PrepaidProvider aProvider = (PrepaidProvider)m_aProviderSelectorComp.SelectedObject;
      // Checks run in order (provider, then phone number, then the provider's own amount check)
      // and only the first failure is returned.
      if (aProvider == null)
      {
        sErrorMessage = Txt.Get("OrderPrepaidLoadPanel_ErrorProviderRequired");
      }
      else
      {
        if (!OrderPrepaidLoad.ValidatePhoneNumber(m_aPhoneNumberTextComp.Text))
        {
          sErrorMessage = Txt.Get("OrderPrepaidLoadPanel_ErrorPhoneNumber");
        }
        else
        {
          int nAmountSelected = m_aAmountSelectorComp.SelectedIndex;
          decimal nAmount = aProvider.FixedLoadAmounts[nAmountSelected];
          sErrorMessage = aProvider.ValidateAmount(nAmount);
        }
      }
      return sErrorMessage;
    }

    private void AcctSelectorComp_SelectedAcctChanged(object sender, EventArgs e)
    {
      if (!FormFillingIn)
      {
        // Keeps the current provider's token so the same provider stays selected if the new
        // account's contact also offers it.
        string sSelectToken = null;
        PrepaidProvider aProvider = (PrepaidProvider)m_aProviderSelectorComp.SelectedObject;
        if (aProvider != null)
        {
          sSelectToken = aProvider.ProviderToken;
        }
        _UpdateProviders(sSelectToken);
        _UpdateAmounts();
      }
    }

    private void ProviderSelectorComp_ItemSelected(object sender, EventArgs e)
    {
      if (!FormFillingIn)
      {
        _UpdateAmounts();
      }
    }

    private void PhoneNumberTextComp_LostFocus(object sender, EventArgs e)
    {
      m_aPhoneNumberTextComp.Text = OrderPrepaidLoad.PackPhoneNumber(m_aPhoneNumberTextComp.Text);
    }

    private void _UpdateProviders(string sSelectProviderToken)
    {
      // Each line of the parameter describes one provider; a line whose parsing throws is skipped,
      // and the others are still listed. With no account, no contact or an empty parameter, the
      // selector gets an empty list.
      List<PrepaidProvider> vProviders = new List<PrepaidProvider>();
      int nSelectedPosition = -1;
      Acct aAcct = m_aAcctSelectorComp.SelectedAcct;
      if (aAcct != null)
      {
        OnlineContact aContact = aAcct.Contact;
        if (aContact != null)
        {
          string sParam = aContact.GetOrderParameter(OutboxOrderType.PrepaidLoad, "Providers");
          if (!String.IsNullOrEmpty(sParam))
          {
            string[] vLines = sParam.Split('\n');
            foreach (string sLine in vLines)
            {
              try
              {
                PrepaidProvider aProvider = new PrepaidProvider(sLine);
                vProviders.Add(aProvider);
                if (aProvider.ProviderToken == sSelectProviderToken)
                {
                  nSelectedPosition = vProviders.Count - 1;
                }
              }
              catch
              {
                // Just ignore invalid provider lines.
              }
            }
          }
        }
      }
      m_aProviderSelectorComp.SetObjects(vProviders.ToArray());
      // An index is set only when a provider's token matched the requested one.
      if (nSelectedPosition >= 0)
      {
        m_aProviderSelectorComp.SelectedIndex = nSelectedPosition;
      }
    }

    private void _UpdateAmounts()
    {
      PrepaidProvider aProvider = (PrepaidProvider)m_aProviderSelectorComp.SelectedObject;
      List<string> vAmounts = new List<string>();
      // Keeps the previously shown amount text so it can be restored if the new provider offers
      // the same amount.
      string sAmount = m_aAmountSelectorComp.Text;
      if (aProvider != null)
      {
        decimal[] vFixedAmounts = aProvider.FixedLoadAmounts;
        if (vFixedAmounts != null)
        {
          foreach (decimal aAmount in vFixedAmounts)
          {
            vAmounts.Add(ModelAmount.FormatAmount(aAmount, m_nCurrencyDecimals));
          }
        }
      }
      m_aAmountSelectorComp.SetStrings(vAmounts.ToArray());
      // If the previous amount is in the new list it stays selected; otherwise the first amount is
      // chosen, and an empty list leaves nothing selected.
      if (vAmounts.Contains(sAmount))
      {
        m_aAmountSelectorComp.Text = sAmount;
      }
      else if (vAmounts.Count > 0)
{
        m_aAmountSelectorComp.SelectedIndex = 0;
      }
    }

  }
}
