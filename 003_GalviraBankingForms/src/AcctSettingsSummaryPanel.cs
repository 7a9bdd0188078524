/*
 * Edits an account's name, description, summary-display flags and group, working on two objects: a
 * clone shown live in a disabled account selector, and the real Acct written back on readout.
 * OnFormCreate builds the components and wires their events. OnFormFillIn clones the account and
 * copies its values into the components. The text-changed handlers mirror name and description
 * edits into the clone so the selector preview updates, and OnFormReadOut writes every value to
 * the passed Acct inside one BeginUpdate/EndUpdate bracket. The content check box and the group
 * selector exist only under certain conditions, so fill-in and readout test them for null.
 */
using System;
using Galvira.Forms;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
    /// <summary>
    /// A Form Panel that allows editing of the attributes of an Acct in the
    /// list of tabs
    /// </summary>
    public sealed class AcctSettingsSummaryPanel : BankingPanelImpl
    {
        /// <summary>
        /// Account type bits given at construction; OnFormCreate uses them only to decide whether
        /// the content check box is built.
        /// </summary>
        AcctTypes m_nAcctType;

        /// <summary>
        /// Clone of the edited account, made in OnFormFillIn; it receives live name and description
        /// edits for the selector preview, while readout writes to the passed account instead.
        /// </summary>
        Acct m_aTempAcct;
        AcctSelectorComponent m_aAcctSelectorComp;

        FormTextComponent m_aAcctNameTextComp;
        FormTextComponent m_aAcctDescriptionTextComp;

        FormCheckBoxComponent m_aSummaryHideAcctCheckBoxComp;
        FormCheckBoxComponent m_aSummaryIncludeBalCheckBoxComp;
        FormCheckBoxComponent m_aSummaryContentCheckBoxComp;
        FormSelectorComponent m_aSummaryGroupSelectorComp;

        public AcctSettingsSummaryPanel(Model aModel,
            AcctTypes nAcctType)
            : base(aModel)
        {
            this.FormIconName = ICONNAME_PREFSSUMMARY;
            this.FormTitle = BankingForms.Txt.Get("AcctSettingsSummaryPanel_TabTitle");
            m_nAcctType = nAcctType;
        }

        protected override void OnFormCreate()
        {
            // The control to select the account
            m_aAcctSelectorComp = AddAcctSelectorComponent(null);
            // The selector only displays the account being edited; disabling it keeps the user
            // from picking a different account here.
            m_aAcctSelectorComp.Enabled = false;

            this.AddSmallText(BankingForms.Txt.Get("AcctDetailsPanel_AcctDescriptionInfo"));

            // The edit control for the account nickname
            m_aAcctNameTextComp = this.AddTextComponent(
                BankingForms.Txt.Get("AcctDetailsPanel_AcctNameLabel"),
                FormTextInputMode.SmallText,
                FormAccessory.None);
            // The name is required and limited to 140 characters, the same limit as the
            // description below.
            m_aAcctNameTextComp.Mandatory = true;
            m_aAcctNameTextComp.MaxLength = 140;

            // The text box where the user can enter an account description
            m_aAcctDescriptionTextComp = this.AddTextComponent(
                BankingForms.Txt.Get("AcctDetailsPanel_AcctDescriptionLabel"),
                FormTextInputMode.Memo,
                FormAccessory.None);
            m_aAcctDescriptionTextComp.MaxLength = 140;

            this.AddHeader(BankingForms.Txt.Get("AcctSettingsSummaryPanel_Header"));
            this.AddSmallText(BankingForms.Txt.Get("AcctSettingsSummaryPanel_Info"));

            m_aSummaryHideAcctCheckBoxComp = this.AddCheckBoxComponent(string.Empty,
                BankingForms.Txt.Get("AcctSettingsSummaryPanel_HideAcctCheckBox"));
            // Hiding the account changes the include-balance box, so only the hide box needs a
            // CheckedChanged handler.
            m_aSummaryHideAcctCheckBoxComp.CheckedChanged +=
                new EventHandler(this.SummaryHideAcctCheckBoxComp_CheckedChanged);

            m_aSummaryIncludeBalCheckBoxComp = this.AddCheckBoxComponent(string.Empty,
                BankingForms.Txt.Get("AcctSettingsSummaryPanel_IncludeBalanceCheckBox"));

            // The content option is offered only when the account type shares a bit with any
            // balance type or PayPal; for other types m_aSummaryContentCheckBoxComp stays null.
            if (((m_nAcctType & (AcctTypes.ANY_Bal | AcctTypes.PayPal)) != AcctTypes.None))
            {
                this.AddSmallText(BankingForms.Txt.Get("AcctSettingsSummaryPanel_ContentInfo"));

                m_aSummaryContentCheckBoxComp = this.AddCheckBoxComponent(string.Empty,
                    BankingForms.Txt.Get("AcctSettingsSummaryPanel_ContentCheckBox"));
            }

            // Group selection is omitted when the model configuration has no groups, which leaves
            // m_aSummaryGroupSelectorComp null.
            if (!ModelOEM.NoGroups)
            {
                m_aSummaryGroupSelectorComp = this.AddSelectorComponent(
                    BankingForms.Txt.Get("AcctSettingsSummaryPanel_GroupSelectorLabel"));
                m_aSummaryGroupSelectorComp.SetObjects(this.Model.Groups.GetGroups());
            }

            // The text handlers are attached last, after all components exist; they write into
            // m_aTempAcct, so they rely on OnFormFillIn having set it.
            m_aAcctNameTextComp.TextChanged +=
                new EventHandler(this.AcctNameTextComp_TextChanged);
            m_aAcctDescriptionTextComp.TextChanged +=
                new EventHandler(this.AcctDescriptionTextComp_TextChanged);
        }

        protected override void OnFormFillIn(Object aObject)
        {
            Acct aAcct = (Acct)aObject;

            // Copy the acct so that we don't edit the real thing and still
            // have the final check box values

            m_aTempAcct = aAcct.Clone();

            // The selector shows the clone, so edits mirrored into it appear there without
            // touching aAcct before readout.
            m_aAcctSelectorComp.SelectedAcct = m_aTempAcct;

            m_aAcctNameTextComp.Text = aAcct.AcctName;
            m_aAcctDescriptionTextComp.Text = aAcct.AcctDescription;
            m_aAcctDescriptionTextComp.Hint = aAcct.DefaultAcctInfoDisplayString;

            m_aSummaryHideAcctCheckBoxComp.Checked =
                (aAcct.HasFlag(AcctFlags.HideAcct));
            // The box expresses inclusion while the flag expresses exclusion, hence the negation:
            // ExcludeBal set shows the box unchecked.
            m_aSummaryIncludeBalCheckBoxComp.Checked =
                (!aAcct.HasFlag(AcctFlags.ExcludeBal));
            if (m_aSummaryContentCheckBoxComp != null)
            {
                m_aSummaryContentCheckBoxComp.Checked =
                    (aAcct.HasFlag(AcctFlags.IncludeContent));
            }

            if (m_aSummaryGroupSelectorComp != null)
            {
                m_aSummaryGroupSelectorComp.SelectedObject = (Object)aAcct.Group;
            }
        }

        protected override void OnFormReadOut(Object aObject)
        {
            Acct aAcct = (Acct)aObject;
            // The bracket is opened on the real account, not the clone, and closed after the group
            // is set.
            aAcct.BeginUpdate();

            aAcct.AcctName = m_aAcctNameTextComp.Text;
            aAcct.AcctDescription = m_aAcctDescriptionTextComp.Text;

            // Flags are built in a local copy and assigned once. Example: HideAcct|ExcludeBal with
            // hide unchecked and include checked ends with both bits cleared and other bits
            // unchanged.
            AcctFlags flags = aAcct.Flags;

            if (m_aSummaryHideAcctCheckBoxComp.Checked)
            {
                flags |= AcctFlags.HideAcct;
            }
            else
            {
                flags &= ~AcctFlags.HideAcct;
            }

            if (m_aSummaryIncludeBalCheckBoxComp.Checked)
            {
                flags &= ~AcctFlags.ExcludeBal;
            }
            else
            {
                flags |= AcctFlags.ExcludeBal;
            }

            // When the content box was never built, IncludeContent is cleared rather than kept.
            if (m_aSummaryContentCheckBoxComp != null &&
                m_aSummaryContentCheckBoxComp.Checked)
            {
                flags |= AcctFlags.IncludeContent;
            }
            else
            {
                flags &= ~AcctFlags.IncludeContent;
            }

            aAcct.Flags = flags;

            // Set the group
            if (m_aSummaryGroupSelectorComp != null)
            {
                AcctGroup group = (AcctGroup)m_aSummaryGroupSelectorComp.SelectedObject;
                // No selected group stores an OID of 0.
                aAcct.GroupOID = group != null ? group.OID : 0;
            }

            aAcct.EndUpdate();
        }

        /// <summary>
        /// Updates the clone and refreshes the selector only when the text really differs, so
        /// assigning an unchanged value costs no refresh.
        /// </summary>
        void AcctDescriptionTextComp_TextChanged(object sender, EventArgs e)
        {
            if (m_aTempAcct.AcctDescription != m_aAcctDescriptionTextComp.Text)
            {
                m_aTempAcct.AcctDescription = m_aAcctDescriptionTextComp.Text;
                m_aAcctSelectorComp.Refresh();
            }
        }

        void AcctNameTextComp_TextChanged(object sender, EventArgs e)
        {
            if (m_aTempAcct.AcctName != m_aAcctNameTextComp.Text)
            {
                m_aTempAcct.AcctName = m_aAcctNameTextComp.Text;
                m_aAcctSelectorComp.Refresh();
            }
        }

        /// <summary>
        /// Hiding forces include-balance off and locks it; unhiding turns it back on and unlocks
        /// it, so an earlier unchecked choice is not restored.
        /// </summary>
        void SummaryHideAcctCheckBoxComp_CheckedChanged(object sender, EventArgs e)
        {
            if (m_aSummaryHideAcctCheckBoxComp.Checked)
            {
                m_aSummaryIncludeBalCheckBoxComp.Checked = false;
                m_aSummaryIncludeBalCheckBoxComp.Enabled = false;
            }
            else
            {
                m_aSummaryIncludeBalCheckBoxComp.Checked = true;
                m_aSummaryIncludeBalCheckBoxComp.Enabled = true;
            }
        }
    }
}
