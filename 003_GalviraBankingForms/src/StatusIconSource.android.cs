using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Util;
using Android.Graphics.Drawables.Shapes;
using Galvira.FinModel;
using Galvira.BotUtil;

namespace Galvira.BankingForms
{
    /// <summary>
    /// This class is a source of static icons that indicate status.
    /// </summary>
    public class StatusIconSource
    {
        /// <summary>
        /// Each icon is created on first request and then reused, so every caller of one instance
        /// shares the same Drawable object.
        /// </summary>
        private Context m_aContext;
        private Drawable m_aSuccessIcon;
        private Drawable m_aInfoIcon;
        private Drawable m_aWarnIcon;
        private Drawable m_aFailIcon;

        public StatusIconSource (Context aContext)
        {
            m_aContext = aContext;
        }

        /// <summary>
        /// An info icon indicating sucess/green.
        /// </summary>
        public Drawable SuccessIcon
        {
            get
            {
                // Lazy creation: no Drawable is built until a caller asks for this status.
                if (m_aSuccessIcon == null)
                    m_aSuccessIcon = BotStatusIcon.CreateStatusSuccessDrawable(m_aContext);
                return m_aSuccessIcon;
            }//get
        }//SuccessIcon

        /// <summary>
        /// An info icon indicating state information.
        /// </summary>
        public Drawable InfoIcon
        {
            get
            {
                if (m_aInfoIcon == null)
                    m_aInfoIcon = BotStatusIcon.CreateStatusInfoDrawable(m_aContext);
                return m_aInfoIcon;
            }//get
        }//InfoIcon

        /// <summary>
        /// An info icon indicating warning/orange.
        /// </summary>
        public Drawable WarnIcon
        {
            get
            {
                if (m_aWarnIcon == null)
                    m_aWarnIcon = BotStatusIcon.CreateStatusWarnDrawable(m_aContext);
                return m_aWarnIcon;
            }//get
        }//WarnIcon

        /// <summary>
        /// An info icon indicating failure/red.
        /// </summary>
        public Drawable FailIcon
        {
            get
            {
                // Same lazy pattern as the other icons; a changed shared icon is seen by every
                // holder of it.
                if (m_aFailIcon == null)
                    m_aFailIcon = BotStatusIcon.CreateStatusFailDrawable(m_aContext);
                return m_aFailIcon;
            }//get
        }//FailIcon

        /// <summary>
        /// Retrieves an overlay icon for the specified icon status.
        /// </summary>
        /// <param name="nIcon">The icon to retrieve.</param>
        /// <returns>The Drawable resource, or null if no icon.</returns>
        public Drawable GetDocketIcon(OnlineDocketIcon nIcon)
        {
            // Stays null for any value not listed below, so callers must handle a missing overlay.
            Drawable aIcon = null;
            // Only Info, Success, Warn and Fail map to icons; any other enum value gives null.
            switch (nIcon)
            {
                case OnlineDocketIcon.Info:
                    aIcon = this.InfoIcon;
                    break;
                case OnlineDocketIcon.Success:
                    aIcon = this.SuccessIcon;
                    break;
                case OnlineDocketIcon.Warn:
                    aIcon = this.WarnIcon;
                    break;
                case OnlineDocketIcon.Fail:
                    aIcon = this.FailIcon;
                    break;
            }//switch
            return aIcon;
        }//GetDocketIcon()

    }//class StatusIconSource
}//ns
