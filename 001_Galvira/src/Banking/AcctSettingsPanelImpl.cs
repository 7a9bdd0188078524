/*
 * Android subclass of the account settings panel that passes contact display on to the main
 * activity.
 */
using Android.App;
using Android.Content;
using Android.OS;

using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.Banking
{
    class AcctSettingsPanelImpl : AcctSettingsPanel
    {
        public AcctSettingsPanelImpl(MainActivity aMainActivity, Model aModel, AcctTypes nAcctType) :
            base(aModel, nAcctType)
        {
            m_aMainActivity = aMainActivity;
        }

        protected override void ShowContact(OnlineContact aContact)
        {
            m_aMainActivity.ShowContact(aContact);
        }

        /// <summary>
        /// An Ok result reloads the contact selector through UpdateContacts; any other result
        /// changes nothing.
        /// </summary>
        public override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            if (resultCode == Result.Ok)
            {
                UpdateContacts();
            }
        }

        private MainActivity m_aMainActivity;
    }
}
