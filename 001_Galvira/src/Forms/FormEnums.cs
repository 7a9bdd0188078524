namespace Galvira.Forms
{
    /// <summary>
    /// Data type that should be picked by the user for this text field.
    /// </summary>
    public enum FormTextInputMode
    {
        /// <summary>
        /// Text is 0, so a field given no mode accepts free text.
        /// </summary>
        Text = 0,
        TextUpperCase,
        TextTitleCase,
        TextSentenceCase,
        Digits,
        URL,
        EMail,
        Phone,

        // The callers' other names for these modes.
        String = Text,
        Default = Text,
        DefaultText = Text,
        Normal = Text,
        Ordinary = Text,
        Any = Text,
        AnyCase = Text,
        NoCaps = Text,
        LowerCase = Text,
        SingleLine = Text,
        SmallText = Text,
        Alphabet = Text,
        Alphanumeric = Text,
        AlphaNumeric = Text,
        AlNum = Text,
        Codes = Text,
        Purpose = Text,
        MessageLine = Text,
        CommAddress = Text,
        Send = Text,
        Lines = Text,
        Memo = Text,
        Multiline = Text,
        MultiLineText = Text,
        NoEdit = Text,
        NoEntry = Text,
        InfoOnly = Text,
        UpperCase = TextUpperCase,
        BIC = TextUpperCase,
        Name = TextTitleCase,
        CapWords = TextTitleCase,
        CapSentences = TextSentenceCase,
        Sentences = TextSentenceCase,
        SentenceText = TextSentenceCase,
        Numeric = Digits,
        Number = Digits,
        NumberText = Digits,
        Decimal = Digits,
        DecimalNumber = Digits,
        Url = URL,
        Email = EMail,
    }

    /// <summary>
    /// The text size used for a form field.
    /// </summary>
    public enum FormTextSize
    {
        Normal,
        Small,
        Medium,
        Smaller = Small,
    }

    /// <summary>
    /// Indicate mode in which the form can be edited or closed.
    /// </summary>
    public enum FormMode
    {
        /// <summary>
        /// OkCancel is 0 and so the default when no mode is given.
        /// </summary>
        OkCancel = 0,
        Done,
        Show,
        EditDone,
        EditOkCancel,
        New,
        Settings,
        /// <summary>
        /// A page shown inside a wizard, whose bar uses FormWizardButton values.
        /// </summary>
        WizardPage,
        /// <summary>
        /// Enabled on start like New, Done and Settings.
        /// </summary>
        All,

        // The callers' names for these modes: showing an object read-only (Show), browsing it
        // with an edit button (EditDone), editing it (EditOkCancel), adding a new one (New), and a
        // dialog that is submitted or cancelled (OkCancel).
        Browsable = Show,
        Readonly = Show,
        Read = Show,
        ViewRequest = Show,
        Step = EditDone,
        View = EditDone,
        Detail = EditDone,
        Default = EditDone,
        Normal = EditDone,
        Edit = EditOkCancel,
        Editable = EditOkCancel,
        Change = EditOkCancel,
        Modify = EditOkCancel,
        Editing = EditOkCancel,
        EditExisting = EditOkCancel,
        Input = EditOkCancel,
        Add = New,
        Insert = New,
        Dialog = OkCancel,
        Modal = OkCancel,
        Execute = OkCancel,
        Destructive = OkCancel,
    }

    /// <summary>
    /// A button that can be rendered in a form wizard button bar.
    /// </summary>
    public enum FormWizardButton
    {
        /// <summary>
        /// Null is 0 and stands for no button.
        /// </summary>
        Null = 0,
        Cancel,
        Back,
        Next,
        Finish,

        // The callers' other names for these buttons.
        None = Null,
        NextButton = Next,
        Weiter = Next,
        Help = Next,
        AddButton = Finish,
    }

    /// <summary>
    /// When a component (or its accessory button) can be used. FormEnabled, the default, follows
    /// the form's enabled state; the others also keep it usable in a form that is only shown.
    /// </summary>
    public enum FormComponentEnable
    {
        FormEnabled = 0,
        Always,
        HaveFormObject,
        IsNotNew,
        Online,
    }

    /// <summary>
    /// The horizontal alignment of a static text.
    /// </summary>
    public enum FormTextAlignment
    {
        Left = 0,
        Center,
        Right,
    }

    /// <summary>
    /// The look of a button or toolbar button.
    /// </summary>
    public enum FormButtonKind
    {
        Normal = 0,
        DefaultButton,
        Submit,
        Cancel,
        Discard,
        Inline,
        Menu,
        Section,
        Text,
        RoundPlain,
        SquarePlain,
        SecondaryIconText,
        DeleteIconText,
        EmojiOfficeBuilding,
    }

    /// <summary>
    /// A component that can deliver messages to a form controller.
    /// </summary>
    public interface IFormController
    {
        /// <summary>
        /// The form has changed and its buttons should be updated.
        /// </summary>
        void FormUpdateButtons();

        /// <summary>
        /// The from wants to submit itself to the controller.
        /// Actually, the form has already been submitted.
        /// FormSubmitted calls are used mostly in dialog forms.
        /// The form is expected to call EndDialog in FormSubmitted().
        /// </summary>
        void FormSubmitted();

        /// <summary>
        /// The from wants to cancel itself.
        /// Actually, the form has already been canceled.
        /// FormSubmitted calls are used mostly in dialog forms.
        /// The form is expected to call EndDialog in FormCancelled().
        /// </summary>
        void FormCancelled();

        /// <summary>
        /// The form has produced a message that should be shown to the user.
        /// </summary>
        void FormShowMessage(string sText, string sCaption);
    }

    /// <summary>
    /// Shows a form's messages to the user; the actions follow the user's answer.
    /// </summary>
    public interface IFormMessageBox
    {
        void ShowAlert(string sTitle, string sMessage, System.Action fnOK = null);
        void ShowInfo(string sTitle, string sMessage, System.Action fnOK = null);
        void ShowConfirm(string sTitle, string sMessage, System.Action fnConfirmed, System.Action fnCancelled = null);
    }
}
