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
        SyncNewContact,

        // The names MainActivity's wizard result handler tests.
        StartOnboarding = InitializeNewContact,
        QuickSyncNewContact = SyncNewContact,
    }
}

#endregion // NewWizardPostAction
