#region NewWizardPostAction


namespace Galvira.BankingForms
{
    /// <summary>
    /// What the new-item wizard does with the contact after it has been created.
    /// </summary>
    public enum NewWizardPostAction
    {
        None,
        InitializeNewContact,
        SyncNewContact
    }
}

#endregion // NewWizardPostAction
