/*
 * OEM hook that supplies the main menu items and the menu title.
 */
using Galvira.AppBase;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    public interface IOEMForms
    {
        IMainMenuItem[] CreateMenuItems(Model aModel, OnlineBanking aOnlineBanking, Payments aPayments);
        string GetMenuTitle();
    }
}
