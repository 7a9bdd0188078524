/*
 * Edits a scraper contact whose login fields depend on its authentication mode. API-key contacts
 * show only the API key field, and other contacts show the user ID plus the shared password block.
 * OnFormCreate adds every field, and fill-in then switches visibility and applies labels supplied
 * by the contact. Read-out writes both the API key and the user ID, and fill-in has already
 * cleared the hidden one. Validation runs the base checks first and then requires the internet
 * address to be an absolute https URI; the same test decides whether the link button opens the
 * page.
 */
using System;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.FinBanks;
using Galvira.Scraper;
using Galvira.AppBase;

namespace Galvira.BankingForms
{

internal sealed class ContactScraperPanel : ContactPanel
{
    //
    // Lifecycle
    //
    public ContactScraperPanel(Model aModel, OnlineBanking aParentBanking) : base(aModel, aParentBanking)
    {
    }

    //
    // ContactPanel Overrides
    //
    protected override void OnFormCreate()
    {
        AddContactNameComponent();
        
        // The header starts empty and gets the contact's Name as its label during fill-in.
        m_aHeader = AddHeader(String.Empty);
        AddSmallText(Txt.Get("ContactScraperPanel_InfoText"));

        m_aUserIDTextComp = AddTextComponent(Txt.Get("ContactScraperPanel_UserIDLabel"), FormTextInputMode.Normal);
        m_aUserIDTextComp.Squeeze = true;
        m_aUserIDTextComp.Mandatory = true;
        
        m_aApiKeyTextComp = AddTextComponent(Txt.Get("ContactScraperPanel_ApiKeyLabel"), FormTextInputMode.Normal);
        m_aApiKeyTextComp.Squeeze = true;
        m_aApiKeyTextComp.Mandatory = true;

        AddContactPasswordComponent();

        AddHeader(Txt.Get("ContactScraperPanel_InternetHeader"));
        m_aInternetTextBox = AddTextComponent(Txt.Get("ContactScraperPanel_InternetLabel"), FormTextInputMode.Url, FormAccessory.Link);
        m_aInternetTextBox.AccessoryButtonEnabledWhen = FormComponentEnable.Always;
        m_aInternetTextBox.AccessoryClick += InternetTextBox_AccessoryClick;
        
        AddSyncTool();
    }

    protected override void OnFormFillIn(object aObject)
    {
        base.OnFormFillIn(aObject);
        
        // If the object is not a scraper contact, only the base fill-in applies and the
        // mode-specific setup is skipped.
        OnlineContactScraper rOnlineContactScraper = aObject as OnlineContactScraper;
        if (rOnlineContactScraper != null)
        {
            m_aHeader.Label = rOnlineContactScraper.Name;
            m_aInternetTextBox.Text = rOnlineContactScraper.Internet;
            
            ScraperAuthentication eScraperAuthentication = rOnlineContactScraper.ScraperAuthentication;
            if (eScraperAuthentication == ScraperAuthentication.APIKey)
            {
                // The hidden field is cleared so that read-out, which writes both fields, stores
                // null for the unused credential.
                m_aUserIDTextComp.Text = null;
                m_aUserIDTextComp.Visible = false;

                m_aApiKeyTextComp.Label = rOnlineContactScraper.APIKeyLabel;
                m_aApiKeyTextComp.Text = rOnlineContactScraper.APIKey;
                m_aApiKeyTextComp.Visible = true;
                
                // API-key contacts do not use the shared password block, so it is hidden.
                ShowContactPasswordComponent(false);
            }
            else
            {
                m_aUserIDTextComp.Label = rOnlineContactScraper.UserIDLabel;
                m_aUserIDTextComp.Text = rOnlineContactScraper.UserID;
                m_aUserIDTextComp.Visible = true;

                m_aApiKeyTextComp.Text = null;
                m_aApiKeyTextComp.Visible = false;
                
                ShowContactPasswordComponent(true);
            }
        }
    }
    
    protected override void OnFormReadOut(object aObject)
    {
        OnlineContactScraper rOnlineContactScraper = (OnlineContactScraper)aObject;
        
        // Both values are written regardless of mode; fill-in has set the hidden one to null.
        rOnlineContactScraper.APIKey = m_aApiKeyTextComp.Text;
        rOnlineContactScraper.UserID = m_aUserIDTextComp.Text;
        rOnlineContactScraper.Internet = m_aInternetTextBox.Text;
            
        base.OnFormReadOut(aObject);
    }
    
    protected override string OnFormValidate(object aObject)
    {
        // Base errors take priority over the URL check.
        string sError = base.OnFormValidate(aObject);
        if (!String.IsNullOrEmpty(sError))
        {
            return sError;
        }
        
        string sURL = m_aInternetTextBox.Text;
        // An empty or missing address fails this check, so the internet field is effectively
        // required.
        if (!_ValidateURL(sURL))
        {
            return Txt.Get("ContactScraperPanel_InvalidURL");
        }

        return null;
    }

    //
    // Event Handlers
    //
    private void InternetTextBox_AccessoryClick(Object sender, EventArgs e)
    {
        string sURL = m_aInternetTextBox.Text;
        if (_ValidateURL(sURL))
        {
            // The page is only opened when the address passes the same https test that validation
            // uses; otherwise an info message is shown.
            App.Singleton.LaunchWebPage(sURL);
        }
        else
        {
            ShowInfo(null, Txt.Get("ContactScraperPanel_InvalidURL"), null);
        }
    }
    
    private static bool _ValidateURL(string sURL)
    {
        // A null address is rejected before parsing.
        if (sURL == null)
        {
            return false;
        }

        try
        {
            // The Uri constructor throws on empty, relative or malformed strings, and the catch
            // below turns that into false. A well-formed address with the http scheme parses but
            // fails the scheme test.
            Uri aURI = new Uri(sURL);
            if (aURI.Scheme != Uri.UriSchemeHttps)
            {
                return false;
            }
        }
        catch
        {
            return false;
        }
            
        return true;
    }
    
    //
    // Data
    //
    private FormComponent m_aHeader;
    private FormTextComponent m_aUserIDTextComp;
    private FormTextComponent m_aApiKeyTextComp;
    private FormTextComponent m_aInternetTextBox;
}

} // namespace Galvira.BankingForms
