/*
 * Passes FinTS docket messages on to an IOnlineDocket, translating the icon enum and dropping
 * entries that are not meant to be shown; trace text is forwarded unchanged.
 */
using Galvira.FinTS.Online;

namespace Galvira.FinModel
{
    /// <summary>
    /// Implements IFinDocket generic communication with stage-recordet, which
    /// unfortunately is UI-dependant.
    ///
    /// Forwards operations to IOnlineDocket, which typically
    /// is an instance of OnlineDocketForm.
    /// </summary>
    internal class OnlineDocketFinTS : IFinDocket
    {
        private IOnlineDocket   m_aDocket;

        public OnlineDocketFinTS(IOnlineDocket aDocket)
        {
            m_aDocket = aDocket;
        }

        public void Append(FinDocketIcon nIcon, string sText)
        {
            OnlineDocketIcon    nIcon1 = OnlineDocketIcon.None;

            // Each FinDocketIcon maps to the OnlineDocketIcon of the same name; any other value
            // stays None.
            switch (nIcon)
            {
                case FinDocketIcon.None:    nIcon1 = OnlineDocketIcon.None;  break;
                case FinDocketIcon.SendRecv:nIcon1 = OnlineDocketIcon.SendRecv;  break;
                case FinDocketIcon.Success: nIcon1 = OnlineDocketIcon.Success;  break;
                case FinDocketIcon.Info:    nIcon1 = OnlineDocketIcon.Info;  break;
                case FinDocketIcon.Error:   nIcon1 = OnlineDocketIcon.Error;  break;
                case FinDocketIcon.Fatal:   nIcon1 = OnlineDocketIcon.Fatal;  break;
            }

            // Entries with None or SendRecv are dropped, so only success, info, error and fatal
            // messages reach the docket.
            if (nIcon1 != OnlineDocketIcon.None && nIcon1 != OnlineDocketIcon.SendRecv)
            {
                m_aDocket.Append(nIcon1, sText);
            }
        }

        public void TraceAppend(string sText)
        {
            m_aDocket.TraceAppend(sText);
        }

        public void TraceAppendLine(string sText)
        {
            m_aDocket.TraceAppendLine(sText);
        }
    }
}
