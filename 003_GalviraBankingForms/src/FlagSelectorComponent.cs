using System;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// A form component that represents, and lets the user pick, a flag of
    /// an <see cref="AcctStmtEntry"/> legal for transactions on a particular account.
    /// </summary>
    /// <seealso cref="Galvira.Forms.FormComponent" />
    public abstract class FlagSelectorComponent : FormComponentImpl
    {
        private Model m_aModel;
        private AcctStmtEntryFlag m_nSelectedFlag;
        private AcctStmtEntryFlagItem[] m_vAllFlagItems;


        /// <summary>
        /// Initializes a new instance of the <see cref="FlagSelectorComponent"/> class.
        /// </summary>
        /// <param name="aPanel">The <see cref="BankingPanel" /> of the component.</param>
        protected FlagSelectorComponent(BankingPanel aPanel)
            : base(aPanel)
        {
            m_aModel = aPanel.Model;
            // The default item list is built with a null extra-choice text; FilterPanel replaces
            // it with a list that includes an "ignore flag" choice.
            m_vAllFlagItems = AcctStmtEntryFlagConverter.GetAllFlagItems(m_aModel, null);
            m_nSelectedFlag = AcctStmtEntryFlag.None;
        }


        /// <summary>
        /// Gets or sets the list of flags to choose from.
        /// </summary>
        public AcctStmtEntryFlagItem[] AllFlagItems
        {
            get { return m_vAllFlagItems; }
            set
            {
                if (value != m_vAllFlagItems)
                {
                    m_vAllFlagItems = value;
                    if (_FindFlagItem(m_nSelectedFlag) == null)
                    {
                        // If the current flag is not among the new items, the selection is reset
                        // to -1, which means no flag is selected.
                        SelectedFlag = (AcctStmtEntryFlag)(-1);
                    }
                    OnAllFlagItemsChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected flag as component text.
        /// </summary>
        public override string Text
        {
            get
            {
                AcctStmtEntryFlagItem aFlagItem = _FindFlagItem(m_nSelectedFlag);
                return aFlagItem != null ? aFlagItem.Description : null;
            }

            set
            {
                // Matching is by description text; an unknown or null text selects -1, meaning no
                // flag.
                for (int i = 0; i < m_vAllFlagItems.Length; i++)
                {
                    if (m_vAllFlagItems[i].Description == value)
                    {
                        SelectedFlag = m_vAllFlagItems[i].Flag;
                        return;
                    }
                }
                SelectedFlag = (AcctStmtEntryFlag)(-1);
            }
        }


        /// <summary>
        /// Gets or sets the selected flag.
        /// </summary>
        public AcctStmtEntryFlag SelectedFlag
        {
            get { return m_nSelectedFlag; }
            set
            {
                AcctStmtEntryFlag nNewFlag = value;
                // Any flag not in the item list is stored as -1, so SelectedFlag always holds a
                // listed flag or -1.
                if (_FindFlagItem(nNewFlag) == null)
                {
                    nNewFlag = (AcctStmtEntryFlag)(-1);
                }
                // Events and the form notice fire only when the value really changes, which avoids
                // repeated change notices for equal values.
                if (nNewFlag != m_nSelectedFlag)
                {
                    m_nSelectedFlag = nNewFlag;
                    OnSelectedFlagChanged(EventArgs.Empty);
                    Form.FormComponentValueChanged(this);
                }
            }
        }


        /// <summary>
        /// Has the user pick the flag using a particular <see cref="FormToolbarComponent"/> as parent.
        /// </summary>
        /// <param name="aToolbarComponent">The toolbar component.</param>
        public void ToolPickFlag(FormToolbarComponent aToolbarComponent)
        {
            OnToolPickFlag(aToolbarComponent);
        }


        /// <summary>
        /// Occurs when SelectedFlag changes.
        /// </summary>
        public event EventHandler SelectedFlagChanged;

        /// <summary>
        /// Occurs when AllFlagItems changes.
        /// </summary>
        public event EventHandler AllFlagItemsChanged;

        /// <summary>
        /// Raises the <see cref="SelectedFlagChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected virtual void OnSelectedFlagChanged(EventArgs e)
        {
            if (SelectedFlagChanged != null)
            {
                SelectedFlagChanged(this, e);
            }
        }


        /// <summary>
        /// Raises the <see cref="AllFlagItemsChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        protected virtual void OnAllFlagItemsChanged(EventArgs e)
        {
            if (AllFlagItemsChanged != null)
            {
                AllFlagItemsChanged(this, e);
            }
        }


        private AcctStmtEntryFlagItem _FindFlagItem(AcctStmtEntryFlag nFlag)
        {
            for (int i = 0; i < m_vAllFlagItems.Length; i++)
            {
                if (m_vAllFlagItems[i].Flag == nFlag)
                {
                    return m_vAllFlagItems[i];
                }
            }
            return null;
        }

        /// <summary>
        /// When implemented in a derived class, has the user pick the flag using a particular <see cref="FormToolbarComponent"/> as parent.
        /// </summary>
        /// <param name="aToolbarComponent">The toolbar component.</param>
        protected abstract void OnToolPickFlag(FormToolbarComponent aToolbarComponent);
    }
}
