using System;

namespace Galvira.Forms
{
	public abstract class FormToolbarComponent : IDisposable
	{
		private		FormPanelImpl				m_aForm;
		private		bool						m_fDisposed;
		private		bool						m_fEnabled;
		private		bool						m_fVisible;

		public FormToolbarComponent(FormPanelImpl aForm)
		{
			m_aForm		= aForm;
			// Starts enabled and visible without raising the change events.
			m_fEnabled	= true;
			m_fVisible	= true;
		}

		~FormToolbarComponent()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			// Repeated calls do nothing, and SuppressFinalize stops the finalizer from running
			// afterwards.
			if (!m_fDisposed)
			{
				Dispose(true);
				GC.SuppressFinalize(this);
				m_fDisposed	= true;
			}
		}

		/// <summary>
		/// Called with true once from Dispose(), or with false from the finalizer if Dispose()
		/// never ran.
		/// </summary>
		protected virtual void Dispose(bool		fDisposing)
		{
		}

		public FormPanelImpl						Form
		{
			get	{ return m_aForm; }
		}

		public abstract string			Label { get; }

		private		string						m_sCaption;
		private		string						m_sImageName;
		private		string						m_sHelpText;

		/// <summary>
		/// The text shown on the button.
		/// </summary>
		public string							Caption
		{
			get	{ return m_sCaption; }
			set
			{
				if (value != m_sCaption)
				{
					m_sCaption		= value;
					OnAppearanceChanged();
				}
			}
		}

		/// <summary>
		/// What the button does, for the user who asks (an image button's description).
		/// </summary>
		public string							HelpText
		{
			get	{ return m_sHelpText; }
			set
			{
				m_sHelpText		= value;
				OnAppearanceChanged();
			}
		}

		/// <summary>
		/// The name of the button's image (see FormPanelImpl.GetDrawable).
		/// </summary>
		public string							ImageName
		{
			get	{ return m_sImageName; }
			set
			{
				if (value != m_sImageName)
				{
					m_sImageName	= value;
					OnAppearanceChanged();
				}
			}
		}

		/// <summary>
		/// Caption, ImageName or HelpText changed.
		/// </summary>
		protected virtual void OnAppearanceChanged()
		{
		}

		public bool								Enabled
		{
			get	{ return m_fEnabled; }
			set
			{
				// Events fire only on a real change, so assigning the current value raises
				// nothing.
				if (value != m_fEnabled)
				{
					m_fEnabled		= value;
					OnEnabledChanged(EventArgs.Empty);
				}
			}
		}

		public bool								Visible
		{
			get	{ return m_fVisible; }
			set
			{
				if (value != m_fVisible)
				{
					m_fVisible		= value;
					OnVisibleChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// The component was selected (touched...) by the user
		/// </summary>
		public event	EventHandler			Click;
		protected virtual void OnClick(EventArgs e)
		{
			if (Click != null)
				Click(this, e);
		}

		public event	EventHandler			EnabledChanged;
		protected virtual void OnEnabledChanged(EventArgs e)
		{
			if (EnabledChanged != null)
				EnabledChanged(this, e);
		}

		public event	EventHandler			VisibleChanged;
		protected virtual void OnVisibleChanged(EventArgs e)
		{
			if (VisibleChanged != null)
				VisibleChanged(this, e);
		}
	}
}
