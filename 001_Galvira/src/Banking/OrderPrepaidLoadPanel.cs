/*
 * Form for a prepaid top-up order: the user picks a provider, enters a phone number, chooses one
 * of that provider's fixed load amounts and may give a category. Providers come from the order
 * account's online contact, so changing the account rebuilds the providers and then the amounts,
 * and changing the provider rebuilds the amounts. During fill-in the FormFillingIn flag suppresses
 * those rebuilds, and OnFormFillIn performs them itself in dependency order before setting each
 * value. Read-out and validation map the selected amount back to a decimal by its index into the
 * provider's FixedLoadAmounts, and category picking is left to the subclass.
 */
using System;
using System.Collections.Generic;

using Galvira.Util;
using Galvira.AppBase;
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.Banking
{
    public abstract class OrderPrepaidLoadPanel : OrderPanelBase
    {
        //***********************************************************************
        // Constructor
        //***********************************************************************
        public OrderPrepaidLoadPanel(Acct[] vOrderAccts) : base(vOrderAccts)
        {
        }

        //***********************************************************************
        // Abstract Members
        //***********************************************************************
        protected abstract void ShowCategoryHelper(FormTextComponent aCategoryTextComp);

        //***********************************************************************
        // Event Handling
        //***********************************************************************
        protected override void OnFormCreate()
        {
            // The base form adds the order account components first, so the fields below come
            // after them.
            base.OnFormCreate();

            // providers
            m_aProviderSelectorComp = AddSelectorComponent(Txt.Get("OrderPrepaidLoadPanel_ProviderLabel"));
            m_aProviderSelectorComp.Mandatory = true;
            m_aProviderSelectorComp.ItemSelected += new EventHandler(ProviderSelectorComp_ItemSelected);

            // phone number
            m_aPhoneNumberTextComp = AddTextComponent(Txt.Get("OrderPrepaidLoadPanel_PhoneNumberLabel"), FormTextInputMode.Text, FormAccessory.None);
            m_aPhoneNumberTextComp.Mandatory = true;
            // The phone number is normalized when the field loses focus, and the same packing is
            // applied again on read-out.
            m_aPhoneNumberTextComp.LostFocus += new EventHandler(PhoneNumberTextComp_LostFocus);

            // amounts
            m_aAmountSelectorComp = AddSelectorComponent(Txt.Get("OrderPrepaidLoadPanel_AmountLabel"));
            m_aAmountSelectorComp.Mandatory = true;

            // category
            m_aCategoryTextComp = AddTextComponent(Txt.Get("OrderPrepaidLoadPanel_CategoryLabel"), FormTextInputMode.TextSentenceCase, FormAccessory.DropDown);
            // The dropdown accessory opens the subclass's category helper instead of a list of its
            // own.
            m_aCategoryTextComp.AccessoryClick += new EventHandler(CategoryTextComp_AccessoryClick);

        }

        protected override void OnFormFillIn(object aObject)
        {
            OrderPrepaidLoad aOrder = (OrderPrepaidLoad)aObject;

            // Order matters here: the account determines the providers, the provider list must
            // exist before the provider text can select one, and the amount list must be built
            // from that provider before the saved amount can be selected.
            FillInOrderAcct(aOrder.OrderingCustAcct);
            _UpdateProviders();
            m_aProviderSelectorComp.Text = aOrder.ProviderToken;
            m_aPhoneNumberTextComp.Text = aOrder.PhoneNumber;
            _UpdateAmounts();
            // The amount is selected by its formatted text, so it must be formatted the same way
            // _UpdateAmounts formats the list entries.
            m_aAmountSelectorComp.Text = Model.FormatAmount(aOrder.Amount, 2);
            m_aCategoryTextComp.Text = aOrder.Category;
        }

        protected override void OnFormReadOut(object aObject)
        {
            OrderPrepaidLoad aOrder = (OrderPrepaidLoad)aObject;

            aOrder.OrderingCustAcct = OrderAcct;
            PrepaidProvider aProvider = (PrepaidProvider)m_aProviderSelectorComp.SelectedItem;
            aOrder.ProviderID = aProvider.ProviderID;
            aOrder.Provider = aProvider;
            string sPhoneNumber = OrderPrepaidLoad.PackPhoneNumber(m_aPhoneNumberTextComp.Text);
            aOrder.PhoneNumber = sPhoneNumber;
            // The selector's items were built from FixedLoadAmounts in the same order, so the
            // selected index maps straight back to the decimal amount.
            aOrder.Amount = aProvider.FixedLoadAmounts[m_aAmountSelectorComp.SelectedIndex];
            // The currency code is set to EUR whatever the provider.
            aOrder.CurrencyCode = "EUR";
            string sCategory = Model.Trim(m_aCategoryTextComp.Text);
            aOrder.Category = sCategory;

        }

        protected override string OnFormValidate(object aObject)
        {
            // Null means valid. The checks run in order, and only the first failure is reported.
            string sErrorMsg = null;

            PrepaidProvider aProvider = (PrepaidProvider)m_aProviderSelectorComp.SelectedItem;
            if (aProvider == null) {
                sErrorMsg = Txt.Get("OrderPrepaidLoadPanel_ErrorProviderRequired");
            } else if (!OrderPrepaidLoad.ValidatePhoneNumber(m_aPhoneNumberTextComp.Text)) {
                sErrorMsg = Txt.Get("OrderPrepaidLoadPanel_ErrorPhoneNumber");
            } else if (aProvider != null) {
                int nSelAmountIndex = m_aAmountSelectorComp.SelectedIndex;
                decimal nAmount = aProvider.FixedLoadAmounts[nSelAmountIndex];
                // ValidateAmount returns an error message, or null when the amount is acceptable.
                if (aProvider.ValidateAmount(nAmount) != null) {
                    sErrorMsg = aProvider.ValidateAmount(nAmount);
                }
            }

            return sErrorMsg;
        }

        protected override void OnOrderAcctChanged(EventArgs e)
        {
            // Skipped during fill-in because OnFormFillIn rebuilds both lists itself and then
            // restores the saved values.
            if (!FormFillingIn) {
                _UpdateProviders();
                _UpdateAmounts();
            }
        }

        private void ProviderSelectorComp_ItemSelected(object sender, EventArgs e)
        {
            // This uses the same guard as above; outside fill-in, a different provider means a
            // different set of amounts.
            if (!FormFillingIn) {
                _UpdateAmounts();
            }
        }

        private void PhoneNumberTextComp_LostFocus(object sender, EventArgs e)
        {
            m_aPhoneNumberTextComp.Text = OrderPrepaidLoad.PackPhoneNumber(m_aPhoneNumberTextComp.Text);
        }

        private void CategoryTextComp_AccessoryClick(object sender, EventArgs e)
        {
            ShowCategoryHelper(m_aCategoryTextComp);
        }

        //***********************************************************************
        // Private
        //***********************************************************************
        private void _UpdateProviders()
        {
            // The list stays empty, and the selector is given no items, when there is no account,
            // no online contact or no Providers parameter.
            List<PrepaidProvider> vProviders = new List<PrepaidProvider>();

            Acct aAcct = OrderAcct;
            if (aAcct != null) {
                OnlineContact aOnlineContact = aAcct.Contact;
                if (aOnlineContact != null) {
                    string sProviders = aOnlineContact.GetOrderParameter(OutboxOrderType.PrepaidLoad, "Providers");
                    if (!string.IsNullOrEmpty(sProviders)) {
                        // Each newline-separated line describes one provider. A line that the
                        // PrepaidProvider constructor rejects with an exception is skipped, and
                        // the remaining lines are still listed.
                        string[] vProviderLines = sProviders.Split('\n');
                        foreach (string sProvider in vProviderLines) {
                            PrepaidProvider aPrepaidProvider;
                            try {
                                aPrepaidProvider = new PrepaidProvider(sProvider);
                                vProviders.Add(aPrepaidProvider);
                            } catch {
                            }
                        }
                    }
                }
            }

            m_aProviderSelectorComp.SetItems(vProviders.ToArray());
        }

        private void _UpdateAmounts()
        {
            PrepaidProvider aProvider = (PrepaidProvider)m_aProviderSelectorComp.SelectedItem;

            List<string> vAmounts = new List<string>();
            // The current amount text is kept so it can be selected again if the new provider
            // offers the same formatted amount; otherwise the selection is whatever SetItems
            // leaves.
            string sSelAmount = m_aAmountSelectorComp.Text;

            if (aProvider != null) {
                decimal[] vAmountValues = aProvider.FixedLoadAmounts;
                if (vAmountValues != null) {
                    foreach (decimal nAmount in vAmountValues) {
                        vAmounts.Add(Model.FormatAmount(nAmount, 2));
                    }
                }
            }

            m_aAmountSelectorComp.SetItems(vAmounts.ToArray());
            if (vAmounts.Contains(sSelAmount)) {
                m_aAmountSelectorComp.Text = sSelAmount;
            }
       }

        //***********************************************************************
        // Private
        //***********************************************************************
        private FormSelectorComponent m_aProviderSelectorComp;
        private FormTextComponent m_aPhoneNumberTextComp;
        private FormSelectorComponent m_aAmountSelectorComp;
        private FormTextComponent m_aCategoryTextComp;
    }
}
