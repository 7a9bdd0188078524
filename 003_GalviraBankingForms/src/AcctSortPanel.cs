/*
 * Offers one-shot account organizing actions: automatic grouping by contact, account type, holder
 * name or PayPal, and sorting the model's accounts by name or number. OnFormCreate builds the
 * grouping commands and buttons only when the model configuration allows groups, and builds the
 * two sorting buttons in every case. Each click asks for confirmation through ShowConfirm. Only
 * inside the accepting callback does it run its command or sort, and then it leaves with
 * FormCancel. The panel edits no form object, so OnFormFillIn is empty, and OnFormDestroy disposes
 * the commands and detaches the click handlers before the base cleanup.
 */
using System;
using Galvira.AppBase;
using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
    /// <summary>
    /// A Form Panel that allows autogrouping of accts.
    /// </summary>
    public class AcctSortPanel : BankingPanelImpl
    {
        #region ************************* Static methods ************************

        /// <summary>
        /// Static, so a menu can offer this panel before any instance exists; each read builds a
        /// new item from the localized name and description.
        /// </summary>
        public static IBaseMenuItem MenuItem
        {
            get
            {
                return new BaseMenuItem(
                    BankingForms.Txt.Get("AcctSortPanel_MenuItem_Name"),
                    BankingForms.Txt.Get("AcctSortPanel_MenuItem_Description"),
                    null);
            }
        }

        #endregion ************************ Static methods ************************


        #region ************************* Instance Data **************************

        /// <summary>
        /// The grouping commands are created only when groups are allowed and stay null otherwise;
        /// OnFormDestroy disposes whichever exist.
        /// </summary>
        CommandGroupByContact
            m_aGroupByContactCommand;

        CommandGroupByAcctType
            m_aGroupByAcctTypeCommand;

        CommandGroupByHolderName
            m_aGroupByHolderNameCommand;

        CommandGroupPayPal
            m_aGroupPayPalCommand;

        /// <summary>
        /// Buttons are null until created: the grouping ones exist only with groups allowed, and
        /// the PayPal one also needs PayPal among the new account types, which is why each cleanup
        /// step checks for null.
        /// </summary>
        FormButtonComponent
            m_aAutoGroupContactButton,
            m_aAutoGroupAccountTypeButton,
            m_aAutoGroupAccountHolderButton,
            m_aAutoGroupPayPalButton,
            m_aAcctSortAlphaButton,
            m_aAcctSortNumberButton;

        #endregion ************************ Instance Data ***************************


        #region ************************* Constructors ***************************

        public AcctSortPanel(Model aModel)
            : base(aModel)
        {
        }

        #endregion ************************ Constructors ***************************


        /// <summary>
        /// Commands are constructed before the buttons because each grouping button takes its
        /// caption and initial enabled state from its command.
        /// </summary>
        protected override void OnFormCreate()
        {
            // Create the autogroup commands
            if (!ModelOEM.NoGroups)
            {
                m_aGroupByContactCommand = new CommandGroupByContact(this.Model);
                m_aGroupByAcctTypeCommand = new CommandGroupByAcctType(this.Model);
                m_aGroupByHolderNameCommand = new CommandGroupByHolderName(this.Model);
                m_aGroupPayPalCommand = new CommandGroupPayPal(this.Model);
            }

            // The title comes from the application caption rather than from a panel-specific text.
            FormTitle = App.Singleton.Caption;

            if (!ModelOEM.NoGroups)
            {
                // Adds the header
                this.AddHeader(BankingForms.Txt.Get("AcctSortPanel_GroupingHeader"));
                this.AddSmallText(BankingForms.Txt.Get("AcctSortPanel_GroupingText"));

                // Creates the button for autogrouping by contact
                m_aAutoGroupContactButton = this.AddButtonComponent(
                    string.Empty, m_aGroupByContactCommand.Name);
                // Enabled is copied from the command once at creation; nothing in this panel
                // updates it afterwards.
                m_aAutoGroupContactButton.Enabled = m_aGroupByContactCommand.Enabled;
                m_aAutoGroupContactButton.Click +=
                    new EventHandler(this.AutoGroupContactButton_Click);

                // Creates the button for autogroup by account type
                m_aAutoGroupAccountTypeButton = this.AddButtonComponent(
                    string.Empty, m_aGroupByAcctTypeCommand.Name);
                m_aAutoGroupAccountTypeButton.Enabled = m_aGroupByAcctTypeCommand.Enabled;
                m_aAutoGroupAccountTypeButton.Click +=
                    new EventHandler(this.AutoGroupAccountTypeButton_Click);

                // Creates the button for autogroup by account holder
                m_aAutoGroupAccountHolderButton = this.AddButtonComponent(
                    string.Empty, m_aGroupByHolderNameCommand.Name);
                m_aAutoGroupAccountHolderButton.Enabled = m_aGroupByHolderNameCommand.Enabled;
                m_aAutoGroupAccountHolderButton.Click +=
                    new EventHandler(this.AutoGroupAccountHolderButton_Click);

                // The PayPal button appears only when PayPal is among the account types offered
                // for new accounts; its command is created above either way and disposed the same
                // way.
                if (ModelOEM.NewAcctAcctTypes.HasFlag(AcctTypes.PayPal))
                {
                    // Creates the button for autogroup by PayPal account
                    m_aAutoGroupPayPalButton = this.AddButtonComponent(
                        string.Empty, m_aGroupPayPalCommand.Name);
                    m_aAutoGroupPayPalButton.Enabled = m_aGroupPayPalCommand.Enabled;
                    m_aAutoGroupPayPalButton.Click +=
                        new EventHandler(this.AutoGroupPayPalButton_Click);
                }
            }

            // Sorting
            this.AddHeader(BankingForms.Txt.Get("AcctSortPanel_SortingHeader"));

            m_aAcctSortAlphaButton = this.AddButtonComponent(
                string.Empty, BankingForms.Txt.Get("AcctSortPanel_SortAlphaButton"));
            // Both sort buttons start disabled when the model has no accounts; this state is set
            // only here.
            m_aAcctSortAlphaButton.Enabled = !Model.Accts.IsEmpty;
            m_aAcctSortAlphaButton.Click +=
                new EventHandler(this.AcctSortAlphaButton_Click);

            m_aAcctSortNumberButton = this.AddButtonComponent(
                string.Empty, BankingForms.Txt.Get("AcctSortPanel_SortNumberButton"));
            m_aAcctSortNumberButton.Enabled = !Model.Accts.IsEmpty;
            m_aAcctSortNumberButton.Click +=
                new EventHandler(this.AcctSortNumberButton_Click);
        }

        /// <summary>
        /// Nothing to fill in, because every action works on this.Model directly rather than on a
        /// form object.
        /// </summary>
        protected override void OnFormFillIn(Object aObject)
        {
        }

        /// <summary>
        /// Disposes and nulls the commands, then unhooks and nulls the buttons, and calls the base
        /// last so the base cleanup runs after this panel's own fields are cleared.
        /// </summary>
        protected override void OnFormDestroy()
        {
            if (m_aGroupByContactCommand != null)
            {
                m_aGroupByContactCommand.Dispose();
                m_aGroupByContactCommand = null;
            }

            if (m_aGroupByAcctTypeCommand != null)
            {
                m_aGroupByAcctTypeCommand.Dispose();
                m_aGroupByAcctTypeCommand = null;
            }

            if (m_aGroupByHolderNameCommand != null)
            {
                m_aGroupByHolderNameCommand.Dispose();
                m_aGroupByHolderNameCommand = null;
            }

            if (m_aGroupPayPalCommand != null)
            {
                m_aGroupPayPalCommand.Dispose();
                m_aGroupPayPalCommand = null;
            }

            if (m_aAutoGroupContactButton != null)
            {
                // Removing a newly created delegate still detaches the handler added in
                // OnFormCreate, because delegates with the same target and method compare equal.
                m_aAutoGroupContactButton.Click -=
                    new EventHandler(this.AutoGroupContactButton_Click);
                m_aAutoGroupContactButton = null;
            }

            if (m_aAutoGroupAccountTypeButton != null)
            {
                m_aAutoGroupAccountTypeButton.Click -=
                    new EventHandler(this.AutoGroupAccountTypeButton_Click);
                m_aAutoGroupAccountTypeButton = null;
            }

            if (m_aAutoGroupAccountHolderButton != null)
            {
                m_aAutoGroupAccountHolderButton.Click -=
                    new EventHandler(this.AutoGroupAccountHolderButton_Click);
                m_aAutoGroupAccountHolderButton = null;
            }

            if (m_aAutoGroupPayPalButton != null)
            {
                m_aAutoGroupPayPalButton.Click -=
                    new EventHandler(this.AutoGroupPayPalButton_Click);
                m_aAutoGroupPayPalButton = null;
            }

            if (m_aAcctSortAlphaButton != null)
            {
                m_aAcctSortAlphaButton.Click -=
                    new EventHandler(this.AcctSortAlphaButton_Click);
                m_aAcctSortAlphaButton = null;
            }

            if (m_aAcctSortNumberButton != null)
            {
                m_aAcctSortNumberButton.Click -=
                    new EventHandler(this.AcctSortNumberButton_Click);
                m_aAcctSortNumberButton = null;
            }

            base.OnFormDestroy();
        }

        /// <summary>
        /// Grouping changes the model, so the command runs only inside the callback handed to
        /// ShowConfirm; the grouping header also serves as the dialog title.
        /// </summary>
        void AutoGroupContactButton_Click(object sender, EventArgs e)
        {
            this.ShowConfirm(
                BankingForms.Txt.Get("AcctSortPanel_GroupingHeader"),
                BankingForms.Txt.Get("AcctSortPanel_ConfirmGroupContactMessage"),
                delegate
                {
                    // Run the execute
                    m_aGroupByContactCommand.Execute();
                    // The command has already changed the model, so the panel closes through
                    // FormCancel; there is no form object to read out.
                    this.FormCancel();
                },
                null);
        }

        /// <summary>
        /// Follows the contact grouping pattern, with the account type command and its own
        /// confirmation message.
        /// </summary>
        void AutoGroupAccountTypeButton_Click(object sender, EventArgs e)
        {
            this.ShowConfirm(
                BankingForms.Txt.Get("AcctSortPanel_GroupingHeader"),
                BankingForms.Txt.Get("AcctSortPanel_ConfirmGroupTypeMessage"),
                delegate
                {
                    // Run the execute
                    m_aGroupByAcctTypeCommand.Execute();
                    this.FormCancel();
                },
                null);
        }

        /// <summary>
        /// Follows the contact grouping pattern, with the holder name command and its own
        /// confirmation message.
        /// </summary>
        void AutoGroupAccountHolderButton_Click(object sender, EventArgs e)
        {
            this.ShowConfirm(
                BankingForms.Txt.Get("AcctSortPanel_GroupingHeader"),
                BankingForms.Txt.Get("AcctSortPanel_ConfirmGroupHolderMessage"),
                delegate
                {
                    // Run the execute
                    m_aGroupByHolderNameCommand.Execute();
                    this.FormCancel();
                },
                null);
        }

        /// <summary>
        /// Reachable only when the PayPal button was built, and that happens only after the PayPal
        /// command was created, so the command is set whenever this runs.
        /// </summary>
        void AutoGroupPayPalButton_Click(object sender, EventArgs e)
        {
            this.ShowConfirm(
                BankingForms.Txt.Get("AcctSortPanel_GroupingHeader"),
                BankingForms.Txt.Get("AcctSortPanel_ConfirmGroupPayPalMessage"),
                delegate
                {
                    // Run the execute
                    m_aGroupPayPalCommand.Execute();
                    this.FormCancel();
                },
                null);
        }

        void AcctSortAlphaButton_Click(object sender, EventArgs e)
        {
            this.ShowConfirm(
                BankingForms.Txt.Get("AcctSortPanel_SortingHeader"),
                BankingForms.Txt.Get("AcctSortPanel_ConfirmAcctSortAlphaMessage"),
                delegate
                {
                    // A fresh comparer for each sort; the sort is applied to the model's account
                    // collection directly, so closing with FormCancel loses nothing.
                    AcctNameComparer aAcctNameComparer = new AcctNameComparer();
                    this.Model.Accts.Sort(aAcctNameComparer);
                    this.FormCancel();
                },
                null);
        }

        void AcctSortNumberButton_Click(object sender, EventArgs e)
        {
            this.ShowConfirm(
                BankingForms.Txt.Get("AcctSortPanel_SortingHeader"),
                BankingForms.Txt.Get("AcctSortPanel_ConfirmAcctSortNumberMessage"),
                delegate
                {
                    // Same flow as the name sort, with the number comparer defining the order.
                    AcctNumberComparer aAcctNumberComparer = new AcctNumberComparer();
                    this.Model.Accts.Sort(aAcctNumberComparer);
                    this.FormCancel();
                },
                null);
        }
    }
}
