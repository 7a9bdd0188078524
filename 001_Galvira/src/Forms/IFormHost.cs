using Android.App;

namespace Galvira.Forms
{
    /// <summary>
    /// Shows forms: an activity that hosts forms, or a form that opens a form over itself.
    /// </summary>
    public interface IFormHost
    {
        void ShowForm(FormPanelImpl aPanel, object aObject, FormMode nMode);
    }

    /// <summary>
    /// A form host that runs in an activity.
    /// </summary>
    public interface IFormHostActivity
    {
        Activity Activity { get; }
    }
}
