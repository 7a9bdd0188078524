/*
 * Builds the editing panels for online banking contacts. A static factory picks a concrete
 * subclass from the contact's protocol. The base class supplies shared form components and tool
 * buttons that subclasses add while creating their form. Each Add method stores its component in a
 * field that otherwise stays null, so fill-in, read-out and validation only touch components a
 * subclass actually added. Fill-in copies contact data in and enables tools by security media
 * type, read-out writes the PIN, alpha-PIN flag and a renamed name back before firing the
 * contacts' change notification, and validation checks the name's format and uniqueness.
 */
using System;

using Galvira.AppBase;
using Galvira.EBICS;
using Galvira.Forms;
using Galvira.FinBanks;
using Galvira.FinModel;
using Galvira.Json;
using Galvira.Scraper;

namespace Galvira.BankingForms
{
internal abstract class ContactPanel : BankingPanelImpl
{
    //
    // Concrete panel factory
    //
    public static BankingPanel[] CreatePanels(OnlineContact aContact, OnlineBanking aParentBanking)
    {
        // Every case below either assigns a panel or returns, so rPanel is non-null when the array
        // is built.
        ContactPanel rPanel = null;

        // An unrecognized protocol yields null instead of an array, so callers must handle a null
        // result.
        switch (aContact.Protocol)
        {
        case OnlineContactProtocol.FinTS:
            rPanel = new ContactFinTSPanel(aContact.Model, aContact.SecurityMediaType, aParentBanking);
            break;

        case OnlineContactProtocol.PayPal:
            rPanel = new ContactPayPalPanel(aContact.Model, aParentBanking);
            break;
            
        case OnlineContactProtocol.Scraper:
            rPanel = new ContactScraperPanel(aContact.Model, aParentBanking);
            break;

        case OnlineContactProtocol.Ebics:
            // The EBICS panel takes its security medium type from the nested EbicsContact rather
            // than from aContact.SecurityMediaType, which needs this downcast; a contact of
            // another type would throw InvalidCastException here.
            OnlineContactEbics rContactEbics = (OnlineContactEbics)aContact;
            rPanel = new ContactEbicsPanel(aContact.Model, rContactEbics.EbicsContact.SecurityMediumType, aParentBanking);
            break;
            
        case OnlineContactProtocol.SpoolerFolder:
            rPanel = new ContactSpoolerFolderPanel(aContact.Model, aParentBanking);
            break;

        default:
            return null;
        }

        // The result always holds exactly one panel.
        return new BankingPanel[] { rPanel };
    }

    //
    // Lifecyle
    //
    public ContactPanel(Model aModel, OnlineBanking aParentBanking) : base(aModel)
    {
        m_aParentBanking = aParentBanking;

        FormIconName = ICONNAME_PREFSBANKING;
    }

    protected void AddContactNameComponent()
    {
        m_aContactNameTextComp = AddTextComponent(Txt.Get("ContactPanel_ContactNameLabel"), FormTextInputMode.Normal);
        m_aContactNameTextComp.Mandatory = true;
    }

    protected void AddContactPasswordComponent()
    {
        m_aPasswordHeaderComp = AddHeader(Txt.Get("ContactPanel_PasswordHeader"));
        // The info text depends on whether the model has a password, matching the enabled state
        // given to the password box just below.
        m_aPasswordInfoComp = AddSmallText(Model.HasPassword ? Txt.Get("ContactPanel_PasswordBodyText") : Txt.Get("ContactPanel_PasswordRequired"));

        // The text box is added by its own method so a subclass can add only the box without the
        // header, info text and alpha-PIN checkbox, as the spooler folder panel does.
        AddContactPasswordTextBox();

        m_aAlphaPINCheckBoxComp = AddCheckBoxComponent(null, Txt.Get("ContactPanel_AlphaPinLabel"));
    }

    protected void AddContactPasswordTextBox()
    {
        m_aPasswordComp = AddPasswordComponent(Txt.Get("ContactPanel_PasswordLabel"));
        // The PIN box can only be edited when the model has a password.
        m_aPasswordComp.Enabled = Model.HasPassword;
    }

    /// <summary>
    /// Toggles the whole password block; each component is null-checked because a subclass may have
    /// added only some of them, or none at all.
    /// </summary>
    protected void ShowContactPasswordComponent(bool fVisible)
    {
        if (m_aPasswordHeaderComp != null)
        {
            m_aPasswordHeaderComp.Visible = fVisible;
        }
        
        if (m_aPasswordInfoComp != null)
        {
            m_aPasswordInfoComp.Visible = fVisible;
        }
        
        if (m_aPasswordComp != null)
        {
            m_aPasswordComp.Visible = fVisible;
        }

        if (m_aAlphaPINCheckBoxComp != null)
        {
            m_aAlphaPINCheckBoxComp.Visible = fVisible;
        }
    }

    protected void AddInlineToolsHeader()
    {
        // Only the first inline tool adds the shared header; the flag keeps later tools from
        // adding it again.
        if (!m_fHaveInlineTools)
        {
            AddHeader(Txt.Get("ContactPanel_InlineToolsHeader"));
            m_fHaveInlineTools = true;
        }
    }

    protected void AddSyncTool()
    {
        // The sync tool is a toolbar component, not an inline button, so it does not add the
        // inline tools header.
        m_aSyncTool = AddToolbarComponent(FormButtonKind.Inline);
        m_aSyncTool.Caption = Txt.Get("ContactPanel_SyncTool");
        // The handler reads the contact from FormObject at click time, so it acts on whatever
        // contact the panel was last filled with.
        m_aSyncTool.Click += delegate(Object a, EventArgs e)
        {
            //
            // Close our own panel
            //
            FormCancel();

            //
            // Synchronize with server
            //
            OnlineContact rContact = (OnlineContact)FormObject;
            m_aParentBanking.SyncContact(rContact, false, null);
        };
    }
    
    protected void AddChangePasswordTool()
    {
        AddInlineToolsHeader();

        m_aChangePasswordTool = AddButtonComponent(null, Txt.Get("ContactPanel_ChangePasswordTool"));
        // Each inline button gets EnabledWhen set to Always, while its Enabled state is set per
        // contact in OnFormFillIn.
        m_aChangePasswordTool.EnabledWhen = FormComponentEnable.Always;
        m_aChangePasswordTool.Click += delegate(Object a, EventArgs e)
        {
            OnlineContact rContact = (OnlineContact)FormObject;
            // The password change runs in a separate panel, with this panel passed as its parent.
            ContactChangePasswordPanel.ChangePassword(this, rContact);
        };
    }
    
    protected void AddInitTool()
    {
        AddInlineToolsHeader();

        m_aInitTool = AddButtonComponent(null, Txt.Get("ContactPanel_InitTool"));
        m_aInitTool.EnabledWhen = FormComponentEnable.Always;
        m_aInitTool.Click += delegate(Object a, EventArgs e)
        {
            //
            // Close our own panel
            //
            FormCancel();
            
            //
            // Initialize contact
            //
            OnlineContact rContact = (OnlineContact)FormObject;
            m_aParentBanking.Initialize(rContact, false);
        };
    }
    
    protected void AddIniLetterTool()
    {
        AddInlineToolsHeader();

        m_aIniLetterTool = AddButtonComponent(null, Txt.Get("ContactPanel_IniLetterTool"));
        m_aIniLetterTool.EnabledWhen = FormComponentEnable.Always;
        m_aIniLetterTool.Click += delegate(Object a, EventArgs e)
        {
            OnlineContact rContact = (OnlineContact)FormObject;
            Banking.ShowIniLetter(rContact);
        };
    }
    
    protected void AddExportKeysTool()
    {
        AddInlineToolsHeader();

        m_aExportKeysTool = AddButtonComponent(null, Txt.Get("ContactPanel_ExportKeysTool"));
        m_aExportKeysTool.EnabledWhen = FormComponentEnable.Always;
        m_aExportKeysTool.Click += delegate(Object a, EventArgs e)
        {
            OnlineContact rContact = (OnlineContact)FormObject;
            ContactExternalizeKeyFilePanel.ExternalizeKeyFile(this, rContact);
        };
    }
    
    //
    // FormPanelImpl Overrides
    //
    protected override void OnFormFillIn(object aObject)
    {
        OnlineContact rContact = (OnlineContact)aObject;
        // The title follows the contact's caption, and PinLabel below labels both the password
        // header and the password box.
        FormTitle = rContact.Caption;
       
        if (m_aContactNameTextComp != null)
        {
            m_aContactNameTextComp.Text = rContact.ContactName;
        }
       
        if (m_aPasswordHeaderComp != null)
        {
            m_aPasswordHeaderComp.Label = rContact.PinLabel;
        }

        if (m_aPasswordComp != null)
        {
            m_aPasswordComp.Text = rContact.GetStoredPin();
            m_aPasswordComp.Label = rContact.PinLabel;
        }

        if (m_aAlphaPINCheckBoxComp != null)
        {
            m_aAlphaPINCheckBoxComp.Checked = rContact.ForceAlphaPIN;
        }
        
        // Tool states depend on the security medium. Unsecure and any unlisted type only enable
        // sync. Basic and RDH set all five tools from the contact's capability flags. RDHAuto
        // leaves change-password and export-keys untouched. For key-based types sync is disabled
        // once the contact is Closed. For example, a Closed RDH contact with CanChangePassword
        // true gets sync disabled but change-password enabled.
        switch (rContact.SecurityMediaType)
        {
        case OnlineContactSecurityMediaType.Unsecure:
            if (m_aSyncTool != null)
            {
                m_aSyncTool.Enabled = true;
            }
            break;
        
        case OnlineContactSecurityMediaType.Basic:
        case OnlineContactSecurityMediaType.RDH:
            if (m_aSyncTool != null)
            {
                m_aSyncTool.Enabled = (rContact.Status != OnlineContactStatus.Closed);
            }

            if (m_aChangePasswordTool != null)
            {
                m_aChangePasswordTool.Enabled = rContact.CanChangePassword;
            }

            if (m_aInitTool != null)
            {
                m_aInitTool.Enabled = true;
            }

            if (m_aIniLetterTool != null)
            {
                m_aIniLetterTool.Enabled = rContact.CanCreateIniLetter;
            }

            if (m_aExportKeysTool != null)
            {
                m_aExportKeysTool.Enabled = rContact.CanExternalizeKeyFile;
            }
            break;
        
        case OnlineContactSecurityMediaType.RDHAuto:
            if (m_aSyncTool != null)
            {
                m_aSyncTool.Enabled = (rContact.Status != OnlineContactStatus.Closed);
            }
            
            if (m_aInitTool != null)
            {
                m_aInitTool.Enabled = true;
            }

            if (m_aIniLetterTool != null)
            {
                m_aIniLetterTool.Enabled = rContact.CanCreateIniLetter;
            }
            break;
        
        default:
            if (m_aSyncTool != null)
            {
                m_aSyncTool.Enabled = true;
            }
            break;
        }
    }
    
    protected override void OnFormReadOut(object aObject)
    {
        OnlineContact rContact = (OnlineContact)aObject;
        // The PIN and alpha-PIN flag are only written when this panel added those components.
        if (m_aPasswordComp != null)
        {
            rContact.StorePin(m_aPasswordComp.Text);    
        }

        if (m_aAlphaPINCheckBoxComp != null)
        {
            rContact.ForceAlphaPIN = m_aAlphaPINCheckBoxComp.Checked;
        }
        
        if (m_aContactNameTextComp != null)
        {
            string sNewContactName = m_aContactNameTextComp.Text;
            // A rename is only done when the text differs from the current name.
            if (rContact.ContactName != sNewContactName)
            {
                // The model is told about the rename while ContactName still holds the old name,
                // so it receives both the old and the new value; the property is updated only
                // afterwards.
                rContact.Model.RenameContact(rContact.ContactName, sNewContactName);
        
                rContact.ContactName = sNewContactName;
            }
        }

        // This fires even when nothing changed. Subclasses call this base method after writing
        // their own fields, so one notification covers those writes too.
        rContact.Model.Contacts.FireChanged();
    }

    /// <summary>
    /// Returns the first error text, or null when the input is valid or the panel has no name
    /// component.
    /// </summary>
    protected override string OnFormValidate(object aObject)
    {
        OnlineContact rContact = (OnlineContact)aObject;
        
        //
        // Check contact name.
        //
        string sError = null;
        if (m_aContactNameTextComp != null)
        {
            string sNewContactName = m_aContactNameTextComp.Text;
            // CheckContactName returns an error string or null; the duplicate lookup only runs
            // when the format is acceptable.
            sError = OnlineContact.CheckContactName(sNewContactName);
            
            if (sError == null)
            {
                OnlineContact rFoundContact = Model.Contacts.FindContact(sNewContactName);

                // Finding the edited contact itself is allowed, so saving with the name unchanged
                // passes. Renaming to a name held by a different contact gives the duplicate
                // error.
                if ((rFoundContact != null) && (rFoundContact != rContact))
                {
                    sError = Txt.Get("ContactPanel_ErrorDupeContact");
                }
            }
        }

        return sError;
    }

    //
    // Data
    //
    private OnlineBanking m_aParentBanking;

    private FormTextComponent m_aContactNameTextComp = null;
    private FormComponent m_aPasswordHeaderComp = null;
    private FormComponent m_aPasswordInfoComp = null;
    private FormPasswordComponent m_aPasswordComp = null;
    private FormCheckBoxComponent m_aAlphaPINCheckBoxComp = null;
    private FormToolbarComponent m_aSyncTool = null;
    private FormButtonComponent m_aChangePasswordTool = null;
    private FormButtonComponent m_aInitTool = null;
    private FormButtonComponent m_aIniLetterTool = null;
    private FormButtonComponent m_aExportKeysTool = null;
    /// <summary>
    /// Set once the inline tools header exists, so several tools share a single header.
    /// </summary>
    private bool m_fHaveInlineTools = false;
}

} // namespace Galvira.BankingForms
