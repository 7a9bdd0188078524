/*
 * Declares one back-press hook for view fragments, answering with a bool.
 */
using Android.Views;

namespace Galvira.BotBanking.Views
{
    public interface IViewFragment
    {
        bool OnBackPressed();
    }
}
