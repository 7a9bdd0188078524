/*
 * Edits an AcctGroup. OnFormCreate lays out name and description boxes and three check boxes with
 * explanatory headers. OnFormFillIn copies the group into them, and OnFormReadOut copies them back
 * between BeginUpdate and EndUpdate. The anonymous check box controls the account-icon check box
 * through _EnableAcctIcon, which runs on each change of the anonymous box and at the end of
 * fill-in. OnFormAddObject adds only top-level groups to the model.
 */
using System;

using Galvira.FinModel;
using Galvira.Forms;

namespace Galvira.BankingForms
{
/// <summary>
/// Form panel for account groups.
/// </summary>

internal sealed class AcctGroupPanel: BankingPanelImpl
{
//______________________________________________________________________________

    private FormTextComponent m_aNameTextComponent;
    private FormTextComponent m_aDescriptionTextComponent;
    private FormCheckBoxComponent m_aAcctIconCheckBox;
    private FormCheckBoxComponent m_aAnonymousCheckBox;
    private FormCheckBoxComponent m_aIncludeTotalCheckBox;

//______________________________________________________________________________

    public AcctGroupPanel(Model aModel):
        base(aModel)
    {
    }

//______________________________________________________________________________

    protected override void OnFormCreate()
    {
        m_aNameTextComponent = AddTextComponent(Txt.Get("AcctGroupPanel_NameLabel"), FormTextInputMode.Name);
        m_aNameTextComponent.Mandatory = true;

        m_aDescriptionTextComponent = AddTextComponent(
            Txt.Get("AcctGroupPanel_DescriptionLabel"),
            FormTextInputMode.SentenceText);

        AddHeader(Txt.Get("AcctGroupPanel_AcctIconHeader"));
        AddSmallText(Txt.Get("AcctGroupPanel_AcctIconInfo"));

        // The label is empty and the text sits on the check box itself; the same pattern is used
        // for all three check boxes.
        m_aAcctIconCheckBox = AddCheckBoxComponent(string.Empty,
            Txt.Get("AcctGroupPanel_AcctIconCheckBox"));

        AddHeader(Txt.Get("AcctGroupPanel_AnonymousHeader"));
        AddSmallText(Txt.Get("AcctGroupPanel_AnonymousInfo"));

        m_aAnonymousCheckBox = AddCheckBoxComponent(string.Empty,
            Txt.Get("AcctGroupPanel_AnonymousCheckBox"));

        AddHeader(Txt.Get("AcctGroupPanel_IncludeTotalHeader"));

        m_aIncludeTotalCheckBox = AddCheckBoxComponent(string.Empty,
            Txt.Get("AcctGroupPanel_IncludeTotalCheckBox"));

        // Keeps the icon box consistent with the anonymous box whenever it changes.
        m_aAnonymousCheckBox.CheckedChanged +=
            delegate(object a, EventArgs e)
            {
                _EnableAcctIcon();
            };
    }

//______________________________________________________________________________

    protected override void OnFormFillIn(object aObject)
    {
        var aGroup = (AcctGroup)aObject;

        FormTitle = aGroup.Caption;

        m_aNameTextComponent.Text = aGroup.Name;
        m_aDescriptionTextComponent.Text = aGroup.Description;

        m_aAcctIconCheckBox.Checked = aGroup.ShowFirstAcctIcon;
        m_aAnonymousCheckBox.Checked = aGroup.AnonymousGroup;

        // Reverse the sense.
        m_aIncludeTotalCheckBox.Checked = !aGroup.ExcludeFromTotals;

        // Runs after both boxes are set, so an anonymous group starts with the icon box disabled
        // and cleared.
        _EnableAcctIcon();
    }

//______________________________________________________________________________

    protected override void OnFormReadOut(object aObject)
    {
        var aGroup = (AcctGroup)aObject;

        aGroup.BeginUpdate();

        aGroup.Name = m_aNameTextComponent.Text;
        aGroup.Description = m_aDescriptionTextComponent.Text;

        // For an anonymous group the icon box has been cleared, so ShowFirstAcctIcon is saved as
        // false.
        aGroup.ShowFirstAcctIcon = m_aAcctIconCheckBox.Checked;
        aGroup.AnonymousGroup = m_aAnonymousCheckBox.Checked;

        // Reverse the sense.
        aGroup.ExcludeFromTotals = !m_aIncludeTotalCheckBox.Checked;
               
        aGroup.EndUpdate();
    }

//______________________________________________________________________________

    protected override void OnFormAddObject(object aObject)
    {
        var aGroup = (AcctGroup)aObject;

        // Null objects and groups that have a Parent are skipped, so only top-level groups join
        // Model.Groups.
        if (aGroup != null && aGroup.Parent == null)
        {
            Model.Groups.Add (aGroup);
        }
    }

//______________________________________________________________________________

    private void _EnableAcctIcon()
    {
        // When the anonymous box is unchecked, the icon box is reloaded from the group's stored
        // value, not from its previous on-screen state. For example, with ShowFirstAcctIcon true,
        // checking and then unchecking anonymous shows the icon box checked again.
        if (m_aAnonymousCheckBox.Checked)
        {
            m_aAcctIconCheckBox.Enabled = false;
            m_aAcctIconCheckBox.Checked = false;
        }
        else
        {
            // Reads FormObject, so the panel's object must already be an AcctGroup when this runs.
            var aGroup = (AcctGroup)FormObject;

            m_aAcctIconCheckBox.Enabled = true;
            m_aAcctIconCheckBox.Checked = aGroup.ShowFirstAcctIcon;
        }
    }
}

} // end of namespace Galvira.BankingForms
