/*
 * Internal contract for edit-accounts pages: checked-item count plus page-selection and menu-click
 * callbacks.
 */
namespace Galvira.BankingForms
{
    internal interface IEditAcctsFragment
    {
        int CheckedItemCount { get; }
        void OnPageSelected(EditAcctsActivity aActivity);
        void OnMenuItemClick(EditAcctsActivity aActivity, int nMenuItemID);
    }
}
