using System.Diagnostics;
using Galvira.FinTS.Online;

namespace Galvira.FinModel
{
    /// <summary>
    /// In order to get internal low level trace from FinTS
    /// and other sources available as well.
    /// </summary>
    internal class OnlineDocketTraceListener : TraceListener
    {
        private IOnlineDocket   m_aDocket;

        public OnlineDocketTraceListener(IOnlineDocket aDocket)
        {
            m_aDocket = aDocket;
        }

        public override void Write(string sMessage)
        {
            m_aDocket.TraceAppend(sMessage);
        }

        public override void WriteLine(string sMessage)
        {
            m_aDocket.TraceAppendLine(sMessage);
        }
    }
}
