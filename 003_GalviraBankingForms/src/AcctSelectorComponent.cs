/*
 * Abstract base for components that pick one account from an optional list. The Text property maps
 * the selection to and from the account OID as a string. SelectedAcct and Accts keep the selection
 * consistent with the list, raise their change events and then ask the form to revalidate.
 * Subclasses supply the display through OnRefresh.
 */
using System;

using Galvira.AppBase;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    public abstract class AcctSelectorComponent : FormComponentImpl
    {
        // ----------------------------------------------------------------
        // Constructor
        protected AcctSelectorComponent(FormPanelImpl aPanel)
            : base(aPanel)
        {
        }

        // ----------------------------------------------------------------
        // Public Functions
        public void Refresh()
        {
            OnRefresh();
        }

        // ----------------------------------------------------------------
        // Public Properties

        public override string Text
        {
            get
            {
                // The selected account's OID as a string, or null when nothing is selected.
                string aOIDText = (m_aSelectedAcct != null ? m_aSelectedAcct.OID.ToString() : null);
                return aOIDText;
            }
            set
            {
                // Linear search by OID string; a null value or no match clears the selection.
                Acct aAcct = null;
                if (value != null)
                {
                    foreach (Acct a in Accts)
                    {
                        if (a.OID.ToString() == value)
                        {
                            aAcct = a;
                            break;
                        }
                    }
                }
                SelectedAcct = aAcct;
            }
        }

        public Acct SelectedAcct
        {
            get { return m_aSelectedAcct; }
            set
            {
                Acct aChoice = value;

                // A list filters the choice: an account not in it becomes null, so with Accts [A,
                // B], assigning C selects nothing. Without a list, any account is accepted.
                if (m_vAccts != null && Array.IndexOf(m_vAccts, aChoice) < 0)
                {
                    aChoice = null;
                }

                // Events and revalidation happen only when the selection actually changes.
                if (m_aSelectedAcct != aChoice)
                {
                    m_aSelectedAcct = aChoice;
                    OnSelectedAcctChanged(EventArgs.Empty);
                    Form.FormRevalidateComponents();
                }
            }
        }

        public Acct[] Accts
        {
            get { return m_vAccts; }
            set
            {
                if (m_vAccts != value)
                {
                    // A selection missing from the new list is cleared first, so
                    // SelectedAcctChanged fires before the list is replaced and before
                    // AcctsChanged.
                    if (m_vAccts != null && m_aSelectedAcct != null)
                    {
                        if (value == null || Array.IndexOf(value, m_aSelectedAcct) < 0)
                        {
                            SelectedAcct = null;
                        }
                    }
                    m_vAccts = value;
                    OnAcctsChanged(EventArgs.Empty);
                    Form.FormRevalidateComponents();
                }
            }
        }

        // ----------------------------------------------------------------
        // Protected Functions
        protected abstract void OnRefresh();

        protected virtual void OnSelectedAcctChanged(EventArgs e)
        {
            // The event is raised only if handlers are attached.
            if (SelectedAcctChanged != null)
            {
                SelectedAcctChanged(this, e);
            }
        }

        protected virtual void OnAcctsChanged(EventArgs e)
        {
            if (AcctsChanged != null)
            {
                AcctsChanged(this, e);
            }
        }

        /// <summary>Raised when the SelectedAcct is changed.</summary>
        public event EventHandler SelectedAcctChanged;

        /// <summary>Raised when the Accts are changed.</summary>
        public event EventHandler AcctsChanged;

        // ----------------------------------------------------------------
        // Private Fields
        private Acct[] m_vAccts;
        private Acct m_aSelectedAcct;
    }
}
