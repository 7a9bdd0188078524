/*
 * Carries one trace message as an immutable string for a trace event; only code in this assembly
 * can create one.
 */
using System;

namespace Galvira.Util
{
    public class HttpClientTraceEventArgs : EventArgs
    {
        internal HttpClientTraceEventArgs(string sTraceText)
        {
            m_sTraceText = sTraceText;
        }

        public string TraceText
        {
            get { return m_sTraceText; }
        }

        private readonly string m_sTraceText;
    }
}
