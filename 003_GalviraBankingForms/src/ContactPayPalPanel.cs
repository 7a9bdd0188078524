/*
 * Edits a PayPal contact. On top of the shared contact-name field and sync tool, it adds three
 * mandatory API credential fields. Fill-in lets the base class populate the shared fields first
 * and then copies in the stored credentials. Read-out trims and stores the credentials, copies the
 * API username into UserID and clears the stored PIN, and only then runs the base read-out, which
 * handles the name and fires the change notification.
 */
using System;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.FinBanks;

namespace Galvira.BankingForms
{

internal sealed class ContactPayPalPanel : ContactPanel
{
    //
    // Lifecycle
    //
    public ContactPayPalPanel(Model aModel, OnlineBanking aParentBanking) : base(aModel, aParentBanking)
    {
    }

    //
    // ContactPanel Overrides
    //
    protected override void OnFormCreate()
    {
        //
        // Create components
        //
        AddContactNameComponent();

        AddHeader(Txt.Get("ContactPayPalPanel_ApiSubtitle"));
        AddSmallText(Txt.Get("ContactPayPalPanel_ApiInfo"));
        
        //
        // User
        //
        m_aPayPalApiUsernameEditText = AddTextComponent(Txt.Get("ContactPayPalPanel_ApiUserLabel"), FormTextInputMode.Normal);
        m_aPayPalApiUsernameEditText.Mandatory = true;
        
        //
        // Password
        //
        m_aPayPalApiPasswordEditText = AddPasswordComponent(Txt.Get("ContactPayPalPanel_ApiPasswordLabel"));
        m_aPayPalApiPasswordEditText.Mandatory = true;

        //
        // Signature Key
        //
        m_aPayPalApiSignatureEditText = AddTextComponent(Txt.Get("ContactPayPalPanel_ApiSignatureLabel"), FormTextInputMode.Normal);
        m_aPayPalApiSignatureEditText.Mandatory = true;

        //
        // Toolbar
        //
        AddSyncTool();
    }

    //
    // ContactPanel Overrides
    //
    protected override void OnFormFillIn(object aObject)
    {
        base.OnFormFillIn(aObject);
        OnlineContactPayPal rContactPayPal = (OnlineContactPayPal)aObject;
        
        m_aPayPalApiUsernameEditText.Text = rContactPayPal.PayPalApiUsername;
        m_aPayPalApiPasswordEditText.Text = rContactPayPal.PayPalApiPassword;
        m_aPayPalApiSignatureEditText.Text = rContactPayPal.PayPalApiSignature;
    }
    
    protected override void OnFormReadOut(object aObject)
    {
        OnlineContactPayPal rContactPayPal = (OnlineContactPayPal)aObject;

        rContactPayPal.PayPalApiUsername = Model.Trim(m_aPayPalApiUsernameEditText.Text);
        rContactPayPal.PayPalApiPassword = Model.Trim(m_aPayPalApiPasswordEditText.Text);
        rContactPayPal.PayPalApiSignature = Model.Trim(m_aPayPalApiSignatureEditText.Text);

        // UserID is kept equal to the trimmed API username.
        rContactPayPal.UserID = rContactPayPal.PayPalApiUsername;
        // The panel adds no password component, so the base read-out stores no PIN afterwards and
        // the PIN stays cleared.
        rContactPayPal.ClearPin();

        // The base read-out runs last so its change notification follows the credential writes.
        base.OnFormReadOut(aObject);
    }

    //
    // Data
    //
    private FormTextComponent m_aPayPalApiUsernameEditText;
    private FormPasswordComponent m_aPayPalApiPasswordEditText;
    private FormTextComponent m_aPayPalApiSignatureEditText;
}

} // namespace Galvira.BankingForms
