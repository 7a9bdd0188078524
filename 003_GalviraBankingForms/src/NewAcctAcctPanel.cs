/*
 * Provides the shared account-details page of the new-account wizard. Derived panels call
 * OnFormCreate and then whichever Add…Component helpers they need, and the fill-in and read-out
 * overrides copy values between those components and the wizard's NewAcct. A component that was
 * never added stays null and is skipped, so a subclass can use only the currency selector or only
 * the name field. Read-out always replaces NewAcct with a fresh Acct of the panel's type and
 * resets the wizard's banking method to Disabled; a subclass overrides that afterwards.
 */
using System;

using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
    public class NewAcctAcctPanel : BankingPanelImpl
    {
        /// <summary>
        /// Account type fixed at construction; it chooses the header, the default name and the
        /// currencies offered.
        /// </summary>
        AcctTypes
        m_nAcctType;

        FormTextComponent
        m_aAcctNameTextComp;

        FormSelectorComponent
        m_aCurrencySelectorComp;

        public NewAcctAcctPanel(Model aModel, AcctTypes nAcctType)
            : base(aModel)
        {
            m_nAcctType = nAcctType;
        }

        protected void AddAcctNameComponent()
        {
            m_aAcctNameTextComp = AddTextComponent(Txt.Get("NewAcctAcctPanel_AcctNameLabel"),
                FormTextInputMode.Text);
            m_aAcctNameTextComp.Mandatory = true;
        }

        protected void SelectAcctName(string sAcctName)
        {
            m_aAcctNameTextComp.Text = sAcctName;
        }

        protected void AddAcctCurrencyComponent()
        {
            m_aCurrencySelectorComp = AddSelectorComponent(Txt.Get("NewAcctAcctPanel_CurrencyLabel"));
            // Only currencies valid for this panel's account type are offered.
            m_aCurrencySelectorComp.SetItems(GetCurrencyItems(AcctType.GetCurrencyTypes(m_nAcctType)));
            m_aCurrencySelectorComp.Mandatory = true;
        }

        protected void SelectCurrency(string sCurrencyCode)
        {
            AcctCurrencyInfo aCurrencyInfo = ModelRegionInfo.FindCurrency(sCurrencyCode);
            // An unknown code leaves the current selection unchanged.
            if (aCurrencyInfo != null)
            {
                m_aCurrencySelectorComp.SelectedObject = aCurrencyInfo;
            }
        }

        protected string GetSelectedCurrency()
        {
            AcctCurrencyInfo aCurrencyInfo = m_aCurrencySelectorComp.SelectedObject as AcctCurrencyInfo;
            // Falls back to the region's default currency code when nothing is selected or the
            // selection is not an AcctCurrencyInfo.
            return aCurrencyInfo?.Code ?? ModelRegionInfo.DefaultCurrencyCode;
        }

        protected override void OnFormCreate()
        {
            AddHeader(NewAcctWizard.GetAcctTypeName(m_nAcctType));
        }

        protected override void OnFormFillIn(Object aObject)
        {
            NewAcctWizard aWizard = (NewAcctWizard)aObject;
            Acct aAcct = aWizard.NewAcct;

            if (m_aAcctNameTextComp != null)
            {
                // With no account yet, the name defaults to the account type's name.
                string sAcctName = aAcct?.AcctName ?? AcctType.GetName(m_nAcctType);
                m_aAcctNameTextComp.Text = sAcctName;
            }

            if (m_aCurrencySelectorComp != null)
            {
                if (!string.IsNullOrEmpty(aAcct?.CurrencyCode))
                {
                    m_aCurrencySelectorComp.SelectedObject = ModelRegionInfo.FindCurrency(aAcct.CurrencyCode);
                }
                else
                {
                    m_aCurrencySelectorComp.SelectedObject = ModelRegionInfo.DefaultCurrency;
                }
            }
        }

        protected override void OnFormReadOut(Object aObject)
        {
            NewAcctWizard aWizard = (NewAcctWizard)aObject;

            Acct aAcct = new Acct(Model, m_nAcctType);
            aAcct.AcctName = m_aAcctNameTextComp?.Text;

            if (m_aCurrencySelectorComp != null)
            {
                aAcct.CurrencyCode = GetSelectedCurrency();
            }

            aWizard.NewAcct = aAcct;
            aWizard.BankingMethod = BankingMethods.Disabled;
        }
    }
}
