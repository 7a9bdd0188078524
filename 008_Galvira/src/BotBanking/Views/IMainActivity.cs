/*
 * Declares what view fragments can ask of the hosting activity: menu items and authentication
 * callbacks through the inherited interfaces, the banking and payments objects, the title, a
 * search menu item, and navigation to other views, wizards and traces.
 */
using Android.Views;
using Galvira.AuthUI;
using Galvira.BankingForms;
using Galvira.FinModel;

namespace Galvira.BotBanking.Views
{
    public interface IMainActivity : IViewMenu, IAuthCallback
    {
        bool BankingInProgress();

        OnlineBanking Banking { get; }
        Payments Payments { get; }

        void SetTitle(string sTitle);

        IMenuItem AddSearchMenuItem(string sTitle, int nItemId, int nIconResID);

        //--------------------------------------------------
        void NavigateTo(ViewID nViewID, bool fPushBack);
        void ShowNewAcct();
        void ShowEditAccts();
        void ShowNewEbicsWizard();
        void ShowNewFinWizard();
        void ShowOnboarding();
        void ShowTrace(OnlineTrace aTrace);
    }
}
