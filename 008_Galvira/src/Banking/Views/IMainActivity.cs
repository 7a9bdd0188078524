/*
 * Declares what a host activity offers its views: banking state and objects, a title, plain and
 * search menu items, navigation between views, account-setup screens, payee QR capture and promo
 * views by position.
 */
namespace Galvira.Banking.Views
{
    using Android.Views;

    using Galvira.BankingForms;
    using Galvira.FinModel;

    public interface IMainActivity : IViewMenu
    {
        bool BankingInProgress();

        OnlineBanking Banking { get; }
        Payments Payments     { get; }

        void SetTitle(string sTitle);

        IMenuItem AddSearchMenuItem(string sTitle, int nItemId, int nIconResID);

        /// <summary>
        /// Takes the target view and a flag for whether to push it onto the back stack.
        /// </summary>
        void NavigateTo(ViewID nViewID, bool fPushBack);

        void ShowNewAcct();
        void ShowEditAccts();
        void ShowAddEbics();
        void ShowAddHbci();

        void CapturePayeeQRCode();

        int GetPromoViewCount();
        int GetPromoViewLayoutResID(int nPosition);
        void OnPromoViewClick(int nPosition);
    }
}
