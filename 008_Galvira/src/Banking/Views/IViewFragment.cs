/*
 * Contract for a fragment to handle a back-button press itself.
 */
namespace Galvira.Banking.Views
{
    public interface IViewFragment
    {
        bool OnBackPressed();
    }
}
