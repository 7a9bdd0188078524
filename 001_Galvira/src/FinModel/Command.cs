/*
 * Base for named commands that run only while enabled and announce enabled-state changes through a
 * caller-supplied UI invoker. Derived classes set Enabled, implement OnExecute and may override
 * Dispose(Boolean).
 */
using System;

namespace Galvira.FinModel
{
	public abstract class Command : ICommand, IDisposable
	{
		// private fields
		private	InvokeUI	m_fnInvokeUI;
		private String		m_sName;
		private String		m_sDescription;
        private String      m_sIconName;

		private	Boolean		m_fEnabled;
		private	Boolean		m_fDisposed;

		// constructor
        protected Command (InvokeUI fnInvokeUI, String sName, String sDescription, String sIconName)
        {
            m_fnInvokeUI     = fnInvokeUI;
            m_sName          = sName;
            m_sDescription   = sDescription;
            m_sIconName      = sIconName;
		}

		/// <summary>
		/// A command of a view: EnabledChanged is raised on the thread that changes Enabled.
		/// </summary>
		protected Command (String sName, String sDescription, String sIconName = null) : this (fnAction => fnAction (), sName, sDescription, sIconName)
		{
		}

		// destructor
        ~Command()
        {
			Dispose (false);
		}

        public void Dispose()
        {
			// Repeated Dispose calls do nothing; the flag is set after cleanup, so a throwing
			// override leaves it false.
			if (!m_fDisposed)
            {
				Dispose (true);
				GC.SuppressFinalize (this);
				m_fDisposed = true;
			}
		}

		// ICommand properties
		public String Name { get { return m_sName; } }
		public String Description { get { return m_sDescription; } }
        public String IconName { get { return m_sIconName; } }

		// ICommand event
		public event EventHandler EnabledChanged;

		// ICommand property
		public Boolean Enabled
        {
			get { return m_fEnabled;  }
            protected set
            {
				// Only a real change raises EnabledChanged; assigning the current value fires
				// nothing.
				if (value != m_fEnabled)
                {
					m_fEnabled = value;
					OnEnabledChanged (EventArgs.Empty);
				}
			}
		}

        protected virtual void OnEnabledChanged (EventArgs aArgs)
        {
			// The handler call is handed to m_fnInvokeUI, which chooses the thread; the default
			// invoker runs it at once.
			if (EnabledChanged != null)
				m_fnInvokeUI (() => EnabledChanged (this, aArgs));
		}

		public Boolean Execute()
		{
			// A disabled command returns false without calling OnExecute.
			return m_fEnabled && OnExecute ();
		}

		// abstract methods for derived classes
        protected abstract Boolean OnExecute ();
        protected virtual void Dispose (Boolean fDisposing) { }
	}
}
