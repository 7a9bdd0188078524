using Android.App;
using Galvira.BotUtil;

namespace Galvira.Forms
{
    /// <summary>
    /// A screen that hosts forms: it opens them over itself in a FormActivity, and locks like
    /// every BotSecureActivity.
    /// </summary>
    public class FormHostActivity : BotSecureActivity, IFormHost, IFormHostActivity
    {
        public void ShowForm(FormPanelImpl aPanel, object aObject, FormMode nMode)
        {
            FormActivity.ShowForm(this, 0, aPanel, aObject, null, nMode);
        }

        Activity IFormHostActivity.Activity
        {
            get { return this; }
        }
    }
}
