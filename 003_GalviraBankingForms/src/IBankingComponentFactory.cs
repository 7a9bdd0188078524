/*
 * Factory contract for building banking form components. Each method gets the panel the component
 * is for and its label text, and returns a new component of the matching type. How the component
 * is built and placed on the panel is left to the implementation.
 */
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    public interface IBankingComponentFactory
    {
        AcctSelectorComponent AddAcctSelectorComponent(BankingPanel aPanel, string sLabel);
        PayeeComponent AddPayeeComponent(BankingPanel aPanel, string sLabel);
        IbanComponent AddIbanComponent(BankingPanel aPanel, string sLabel);
        CreditCardNoComponent AddCreditCardNoComponent(BankingPanel aPanel, string sLabel);
        CategoryComponent AddCategoryComponent(BankingPanel aPanel, string sLabel);
        CategoryIconSelectorComponent AddCategoryIconSelectorComponent(BankingPanel aPanel, string sLabel);
        FlagSelectorComponent AddFlagSelectorComponent(BankingPanel aPanel, string sLabel);
        PaymtHeaderComponent AddPaymtHeaderComponent(BankingPanel aPanel, string sLabel);
        PortfItemHeaderComponent AddPortfItemHeaderComponent(BankingPanel aPanel, string sLabel);
    }
}
