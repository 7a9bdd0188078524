using System;
using System.Security;

namespace Galvira.FinTS
{
	/// <summary>
	/// Handles a trace event of the <see cref="FinMonitor"/>.
	/// </summary>
	public delegate void FinMonitorTraceEventHandler(object aSender, FinMonitorTraceEventArgs aEventArgs);

	/// <summary>
	/// Encapsulates the trace or debug information that is generated
	/// by the <see cref="FinMonitor"/>,
	/// </summary>
	public class FinMonitorTraceEventArgs : EventArgs
	{
		#region Public Properties

		/// <summary>
		/// Dialog that was being processed when the trace/debug event occurred.
		/// May be <b>null</b> if the event occurred outside the context of a
		/// dialog that was in progress.
		/// </summary>
		public FinDialog Dialog { get { return m_aDialog; } }

		/// <summary>
		/// Text of the trace event.
		/// </summary>
		public string TraceText { get { return m_sTraceText; } }
		
		#endregion Public Properties

		#region Private Methods

        /// <summary>
        /// Initializes a new instance of the instance.
        /// </summary>
        /// <param name="aDialog">Dialog that was in progress, or <b>null</b> is no dialog was current.</param>
        /// <param name="sTraceText">Text of the trace event.</param>
		internal FinMonitorTraceEventArgs(FinDialog aDialog, string sTraceText)
		{
			m_aDialog = aDialog;
			m_sTraceText = sTraceText;
		}
		
		#endregion Private Methods

		#region Private Fields

		private readonly FinDialog m_aDialog;
		private readonly string m_sTraceText;

		#endregion Private Fields
	}

	/// <summary>
	/// Provides trace and debugging capabilities in the <b>FinTS
	/// V3.0</b> library.
	/// </summary>
	public sealed class FinMonitor
	{
		#region Events

		/// <summary>
		/// A trace or debug event has occurred.
		/// </summary>
		public event FinMonitorTraceEventHandler MonitorTraceEvent;
		#endregion Eventss

		#region Public Properties

		/// <summary>
		/// Gets a reference to the singleton instance of the <see cref="FinMonitor"/>.
		/// </summary>
		public static FinMonitor Singleton { get { return g_aMonitor; } }
		
		#endregion Public Properties
		
		#region Internal Methods

		/// <summary>
		/// Generates an event to trace or debug information.
		/// </summary>
		/// <param name="aDialog">Dialog that was in progress, if applicable, or <b>null</b> if no dialog was current.</param>
		/// <param name="sTraceText">Trace or debug text.</param>
		internal void Trace(FinDialog aDialog, string sTraceText)
		{
			// The unlocked check avoids taking the lock when no one listens; the second check
			// under the lock repeats it before raising the event.
			if (this.MonitorTraceEvent != null)
			{
				// The lock serialises handler calls, so a slow handler delays every tracing
				// thread.
				lock (m_aMonitorTraceLock)
				{
					if (this.MonitorTraceEvent != null)
					{
						FinMonitorTraceEventArgs aArgs = new FinMonitorTraceEventArgs(aDialog, sTraceText);
						this.MonitorTraceEvent(this, aArgs);
					}
				}
			}
		}

		/// <summary>
		/// Traces the full contents of a FIN message buffer.
		/// </summary>
		/// <param name="aDialog">Dialog that was in progress, if applicable, or <b>null</b> if no dialog was current.</param>
		/// <param name="aMsgBuf">Message buffer whose contents are to be traced.</param>
		internal void TraceMsgBuf(FinDialog aDialog, FinMessageBuffer aMsgBuf)
		{
			if (this.MonitorTraceEvent != null)
			{
				// The separator, header, each segment and trailer are sent as separate trace
				// events.
				this.Trace(aDialog, "--------");

				this.Trace(aDialog, aMsgBuf.HeaderBuffer.ToString());

				foreach (FinSegmentBuffer aSegBuf in aMsgBuf.Buffers)
					this.Trace(aDialog, aSegBuf.ToString());

				this.Trace(aDialog, aMsgBuf.TrailerBuffer.ToString());
			}
		}

		#endregion Internal Methods
        
		#region Private Fields

		/// <summary>
		/// The single instance is created when the type is first used, and the private constructor
		/// prevents others.
		/// </summary>
		private static FinMonitor g_aMonitor = new FinMonitor();
		private object m_aMonitorTraceLock = new object();

		#endregion Private Fields
        
		#region Private Constructor

		private FinMonitor()
		{
		}

		#endregion Private Constructor
	}
}
