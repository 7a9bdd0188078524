/*
 * Drives the account-type page of the new-account wizard: it shows or hides fields by account
 * type, looks up the bank for a typed bank code, and offers the online access methods that bank's
 * server supports. OnFormFillIn copies the NewAcctWizard into the controls, the change handlers
 * keep visibility, bank name and online options current, OnFormValidate checks the input and
 * builds the security contact, and OnFormReadOut writes everything back into the wizard. Bank
 * lookups first use local data and then start an asynchronous FinBanksRequest, whose result is
 * applied only if the bank code field still holds the same code. The support flags that
 * _UpdateOnlineBank sets are read afterwards by _UpdatePasswordVisibility, so those two must run
 * in that order.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Galvira.Forms;
using Galvira.Util;
using Galvira.Crypto;
using Galvira.FinBanks;
using Galvira.FinModel;
using Galvira.FinTS;
using Galvira.Swift;



namespace Galvira.Banking
{
  /// <summary>
  /// Class representing the Create New Account dialog panel.
  /// </summary>
  public class NewAcctAcctPanel : FormPanelImpl
  {
    /// <summary>
    /// Source of the region's currencies, the local bank lookup and the FinTS contact factory.
    /// </summary>
    Model              m_aModel;
    /// <summary>
    /// The bank lookup in flight, if any; it is cancelled before a new one starts and disposed once
    /// it completes.
    /// </summary>
    FinBanksRequest    m_aFinBanksRequest;
    /// <summary>
    /// Built by OnFormValidate for online bank accounts and copied into the wizard by
    /// OnFormReadOut; it stays null when the TAN option is chosen.
    /// </summary>
    OnlineContactFinTS m_aSecurityMediaContact;

    // form components
    //
    FormSelectorComponent m_aAcctTypeSelectorComp;
    FormTextComponent     m_aEMailTextComp;
    FormTextComponent     m_aBankCodeTextComp;
    FormStaticComponent   m_aBankNameStaticComp;
    FormTextComponent     m_aAcctNoTextComp;
    FormTextComponent     m_aAcctNameTextComp;
    FormSelectorComponent m_aCurrencySelectorComp;
    FormCheckBoxComponent m_aOnlineCheckBoxComp;
    FormDateComponent     m_aOpeningDateComp;
    FormSelectorComponent m_aOnlineSecuritySelectorComp;
    FormFilePickerComponent m_aOnlineKeyFilePickerComp;
    FormPasswordComponent m_aOnlinePasswordTextComp;
    FormPasswordComponent m_aOnlinePasswordRepeatTextComp;
    FormComponent         m_aOnlineInfoComp;


    // support status
    //
    bool m_fSupportsSmartCards  = false;
    /// <summary>
    /// True when the bank's server has an HTTP address, which gives the TAN option.
    /// </summary>
    bool m_fBankSupportsTAN     = false;
    /// <summary>
    /// True when the server has a TCP address that Model.KeyFilesNotSupported does not reject,
    /// which gives the new and existing key file options.
    /// </summary>
    bool m_fBankSupportsKeyFiles= false;
    /// <summary>
    /// Requires m_fSupportsSmartCards as well, so it stays false while that field is false.
    /// </summary>
    bool m_fBankSupportsCards   = false;


    /// <summary>
    /// Construct a the Create New Account dialog panel.
    /// </summary>
    public NewAcctAcctPanel(Model aModel)
    {
      // The model must be set here, before OnFormCreate reads its currencies.
      m_aModel = aModel;

      // This is to disable smart cards always, independent of the FinTS support of smart cards
      //
      m_fSupportsSmartCards = false;
    }


    /// <summary>
    /// Builds every control once; the visibility and content of most are set later by
    /// _UpdateAcctType and _UpdateOnline.
    /// </summary>
    protected override void OnFormCreate()
    {
      //
      // Create user interface
      //

      m_aAcctTypeSelectorComp = AddSelectorComponent(Txt.Get("NewAcctAcctPanel_AcctTypeLabel"));
      m_aAcctTypeSelectorComp.Mandatory = true;
      // The order of these items fixes the selector indexes that _SetSelectedAcctType and
      // _GetSelectedAcctType translate, so all three must change together.
      m_aAcctTypeSelectorComp.SetItems(new string[] {
        Txt.Get("NewAcctAcctPanel_AcctType_Bank"),
        Txt.Get("NewAcctAcctPanel_AcctType_Cash"),
        Txt.Get("NewAcctAcctPanel_AcctType_CreditCard"),
        Txt.Get("NewAcctAcctPanel_AcctType_PayPal"),
        Txt.Get("NewAcctAcctPanel_AcctType_Asset"),
        Txt.Get("NewAcctAcctPanel_AcctType_Portfolio"),
        Txt.Get("NewAcctAcctPanel_AcctType_Bitcoin")
      });
      m_aAcctTypeSelectorComp.ItemSelected += AcctTypeSelectorComp_ItemSelected;

      m_aEMailTextComp = AddTextComponent(Txt.Get("NewAcctAcctPanel_EMailLabel"), FormTextInputMode.EMail, FormAccessory.None);
      m_aEMailTextComp.Mandatory = true;

      m_aBankCodeTextComp = AddTextComponent(Txt.Get("NewAcctAcctPanel_BankCodeLabel"), FormTextInputMode.Digits, FormAccessory.None);
      m_aBankCodeTextComp.Mandatory = true;
      // Each edit of the bank code can start a new bank lookup through this handler.
      m_aBankCodeTextComp.TextChanged += BankCodeTextComp_TextChanged;

      m_aBankNameStaticComp = AddStaticComponent(Txt.Get("NewAcctAcctPanel_BankNameLabel"), null);

      m_aAcctNoTextComp = AddTextComponent(Txt.Get("NewAcctAcctPanel_AcctNoLabel"), FormTextInputMode.Digits, FormAccessory.None);
      m_aAcctNoTextComp.Mandatory = true;
      m_aAcctNoTextComp.Squeeze = true;
      // For credit cards, edits to the number update the account name and the online checkbox.
      m_aAcctNoTextComp.TextChanged += AcctNoTextComp_TextChanged;

      m_aAcctNameTextComp = AddTextComponent(Txt.Get("NewAcctAcctPanel_AcctNameLabel"), FormTextInputMode.TextSentenceCase, FormAccessory.None);
      m_aAcctNameTextComp.Mandatory = true;

      m_aCurrencySelectorComp = AddSelectorComponent(Txt.Get("NewAcctAcctPanel_CurrencyLabel"));
      // Only currencies marked Active are offered; OnFormFillIn selects the wizard's currency
      // among them.
      m_aCurrencySelectorComp.SetItems(m_aModel.RegionInfo.GetCurrencies(AcctCurrencyTypes.Active));
      m_aCurrencySelectorComp.Mandatory = true;

      m_aOnlineCheckBoxComp = AddCheckBoxComponent(null, Txt.Get("NewAcctAcctPanel_OnlineCheckBox"));
      m_aOnlineCheckBoxComp.CheckedChanged += OnlineCheckBoxComp_CheckedChanged;

      m_aOpeningDateComp = AddDatePickerComponent(Txt.Get("NewAcctAcctPanel_OpeningDateLabel"));

      m_aOnlineSecuritySelectorComp = AddSelectorComponent(Txt.Get("NewAcctAcctPanel_OnlineSecurityLabel"));
      m_aOnlineSecuritySelectorComp.Mandatory = true;
      m_aOnlineSecuritySelectorComp.ItemSelected += OnlineSecuritySelectorComp_ItemSelected;

      m_aOnlineKeyFilePickerComp = AddFilePickerComponent(Txt.Get("NewAcctAcctPanel_OnlineKeyFileLabel"));
      // Limits the picker to the file types that KeyFiles lists for key files.
      m_aOnlineKeyFilePickerComp.AllowedFileTypes = KeyFiles.KeyFileSuffixes;
      m_aOnlineKeyFilePickerComp.Mandatory = true;

      // This label is swapped by _UpdatePasswordVisibility for the chosen security method.
      m_aOnlinePasswordTextComp = AddPasswordComponent(Txt.Get("NewAcctAcctPanel_OnlinePasswordVoidLabel"));
      m_aOnlinePasswordRepeatTextComp = AddPasswordComponent(Txt.Get("NewAcctAcctPanel_OnlinePasswordRepeatLabel"));

      // Starts empty; its Label is later set to hints about online availability or the chosen
      // security method.
      m_aOnlineInfoComp = AddSmallText("");

      SetDefaultComponent(m_aBankCodeTextComp);
    }


    protected override void OnFormFillIn(Object aObject)
    {
      // The form object is always the NewAcctWizard; this page reads and writes its fields
      // directly.
      NewAcctWizard aWizard = (NewAcctWizard)aObject;

      m_aEMailTextComp.Text         = aWizard.EMail;
      m_aBankCodeTextComp.Text      = aWizard.BankCode;

      FinBanksInfo aBanksData = aWizard.BanksInfo;
      if (aBanksData != null)
      {
        String sBankIcon = null;
        // The icon shows where the bank name came from: a warning for the local banks file,
        // success for a completed online request. For any other source the icon is null.
        switch (aBanksData.Source)
        {
          case FinBanksInfoSource.FinBanksFile:
            sBankIcon = "status_warn";
            break;

          case FinBanksInfoSource.FinBanksRequest:
            sBankIcon = "status_success";
            break;
        }
        m_aBankNameStaticComp.IconName  = sBankIcon;
        m_aBankNameStaticComp.Text      = aBanksData.BankName;
      }
      else if (Model.IsValidGermanBankCode(aWizard.BankCode))
      {
        m_aBankNameStaticComp.IconName  = "status_warn";
        m_aBankNameStaticComp.Text      = Txt.Get("NewAcctAcctPanel_BankCodeUnknown");
      }
      else if (aWizard.BankCode != null)
      {
        m_aBankNameStaticComp.IconName  = "status_fail";
        m_aBankNameStaticComp.Text      = Txt.Get("NewAcctAcctPanel_BankCodeInvalid");
      }

      m_aAcctNoTextComp.Text        = aWizard.AcctNo;
      m_aCurrencySelectorComp.SelectedItem = m_aModel.RegionInfo.FindCurrency(aWizard.AcctCurrency);
      m_aOnlineCheckBoxComp.Checked = aWizard.Online;
      m_aOpeningDateComp.Date       = aWizard.OpeningDate;

      // The type is selected first so that _UpdateAcctType builds visibility and online options
      // for it.
      _SetSelectedAcctType(aWizard.AcctType);
      _UpdateAcctType();

      // With a locked bank code, the user cannot change the code or the account type, and the
      // lookup starts at once because no text change will trigger it.
      if (aWizard.BankCodeLock)
      {
        m_aBankCodeTextComp.Enabled = false;

        m_aAcctTypeSelectorComp.Enabled = false;

        _StartBanksRequest(aWizard, aWizard.BankCode);
      }

    }


    protected override void OnFormReadOut(Object aObject)
    {
      // cancel existing request
      //
      if (m_aFinBanksRequest != null)
      {
        // A lookup still running must not fire after the page has been left.
        m_aFinBanksRequest.CancelRequest();
      }

      //
      // Data is valid, read data from UI
      //
      NewAcctWizard aWizard = (NewAcctWizard)aObject;


      // Each value is taken only from a visible control; hidden ones give null, false or
      // DateTime.MinValue, so data from an earlier type choice does not leak through.
      aWizard.AcctType              = _GetSelectedAcctType();
      aWizard.EMail                 = (m_aEMailTextComp.Visible)  ? Model.Trim(m_aEMailTextComp.Text) : null;
      aWizard.BankCode              = (m_aBankCodeTextComp.Visible) ? Model.Squeeze(m_aBankCodeTextComp.Text) : null;
      aWizard.AcctNo                = (m_aAcctNoTextComp.Visible) ? Model.Squeeze(m_aAcctNoTextComp.Text) : null;
      aWizard.AcctName              = (m_aAcctNameTextComp.Visible) ? Model.Trim(m_aAcctNameTextComp.Text) : null;
      // This cast requires a selected currency whenever the selector is visible; the selector is
      // mandatory.
      aWizard.AcctCurrency          = (m_aCurrencySelectorComp.Visible) ? ((AcctCurrencyInfo)m_aCurrencySelectorComp.SelectedItem).Code : null;
      aWizard.Online                = (m_aOnlineCheckBoxComp.Visible) ? m_aOnlineCheckBoxComp.Checked : false;
      aWizard.OpeningDate           = (m_aOpeningDateComp.Visible)  ? m_aOpeningDateComp.Date : DateTime.MinValue;
      aWizard.SecurityMediaContact  = m_aSecurityMediaContact;
      // The contact built by OnFormValidate supplies the user, customer, protocol version and
      // address; for bank accounts with server data, the code below overrides the protocol and
      // address.
      if (m_aSecurityMediaContact != null)
      {
        aWizard.UserID      = m_aSecurityMediaContact.UserID;
        aWizard.CustID      = m_aSecurityMediaContact.CustomerID;
        aWizard.Protocol    = m_aSecurityMediaContact.Version;
        aWizard.CommAddress = m_aSecurityMediaContact.Internet;
      }

      // By default the bank is contacted under its own code; a server entry may redirect it to
      // another code.
      aWizard.ContactBankCode = aWizard.BankCode;
      if (aWizard.AcctType == AcctTypes.Bank)
      {
        FinBanksServer aServer = (aWizard.BanksInfo != null) ? aWizard.BanksInfo.Server : null;
        if (aServer != null)
        {
          if (aServer.UseBankCode != null)
          {
            aWizard.ContactBankCode = aServer.UseBankCode;
          }

          // A security contact means the key file path, which uses the server's TCP address;
          // without one the TAN path is used, which uses the HTTP address.
          aWizard.Protocol = aServer.Version;
          if (m_aSecurityMediaContact != null)
          {
            aWizard.CommAddress = aServer.TcpCommAddress;
          }
          else
          {
            aWizard.CommAddress = aServer.HttpCommAddress;
          }
        }
      }

      if (aWizard.AcctType == AcctTypes.Bitcoin)
      {
        // The currency selector is hidden for Bitcoin, so AcctCurrency would otherwise be null
        // here; a fixed code is set instead.
        aWizard.AcctCurrency = "XBT";
      }
    }


    /// <summary>
    /// Returns the first error message found, or null when the page may be left. For online bank
    /// accounts, it also builds m_aSecurityMediaContact as a side effect, so it has to run before
    /// OnFormReadOut.
    /// </summary>
    protected override String OnFormValidate(Object aObject)
    {
      String sError = null;

      // validate data
      //

      AcctTypes nAcctType = _GetSelectedAcctType();

      if (m_aBankCodeTextComp.Visible)
      {
        string sBankCode = Model.Squeeze(m_aBankCodeTextComp.Text);
        // A blank field gives null after Squeeze and is left to the Mandatory check instead of
        // reporting a format error.
        if ((sBankCode != null) && !Model.IsValidGermanBankCode(sBankCode))
        {
          sError = Txt.Get("NewAcctAcctPanel_ErrorBankCode");
          return sError;
        }
      }

      if (m_aAcctNoTextComp.Visible)
      {
        string sAcctNo = Model.Squeeze(m_aAcctNoTextComp.Text);
        // Only bank account numbers are checked against the German format; credit card numbers in
        // the same field are not.
        if ((nAcctType == AcctTypes.Bank) && (sAcctNo != null) && !Model.IsValidGermanAcctNo(sAcctNo))
        {
          sError = Txt.Get("NewAcctAcctPanel_ErrorAcctNo");
          return sError;
        }
      }

      // validate online data
      //
      if (nAcctType == AcctTypes.Bank)
      {
        if (m_aOnlineCheckBoxComp.Visible && m_aOnlineCheckBoxComp.Checked)
        {
          NewAcctWizard aWizard = (NewAcctWizard)aObject;

          FinBanksInfo aBankInfo = aWizard.BanksInfo;
          // The checkbox is disabled and unchecked while BanksInfo is null, so reaching this
          // branch is not expected.
          if (aBankInfo == null)
          {
            // control should prevent this error
            //
            sError = Txt.Get("NewAcctAcctPanel_BankCodeUnknown");
          }
          else
          {
            String sKeyFile   = m_aOnlineKeyFilePickerComp.FilePath;
            String sPassword  = m_aOnlinePasswordTextComp.Text;
            FinSecurityMediaType nSecurityMediaType;

            nSecurityMediaType = _GetSecurityMediaType();
            switch (nSecurityMediaType)
            {
              case FinSecurityMediaType.None:
                m_aSecurityMediaContact = null;
                break;

              case FinSecurityMediaType.KeyFile:
                // On failure the factory reports its message through sError, which is returned
                // below.
                m_aSecurityMediaContact = m_aModel.Contacts.FactoryFinTS.GetContactFromKeyFile(sKeyFile, sPassword, 0, out sError);
                break;

              // The "Void" selector value maps to this case; here a new RDH contact is created
              // from the bank code and the password, so the password must be typed twice.
              case FinSecurityMediaType.ExistingPassword:

                // if no key file exists, create a new key file
                //
                if (sPassword != m_aOnlinePasswordRepeatTextComp.Text)
                {
                  // After a mismatch, both fields are cleared so the user types them again from
                  // the start.
                  m_aOnlinePasswordTextComp.Text = null;
                  m_aOnlinePasswordRepeatTextComp.Text = null;
                  sError = Txt.Get("NewAcctAcctPanel_ErrorPasswordMismatch");
                }
                else if (String.IsNullOrEmpty(sPassword))
                {
                  sError = Txt.Get("NewAcctAcctPanel_ErrorPasswordRequired");
                }
                else
                {
                  m_aSecurityMediaContact = m_aModel.Contacts.FactoryFinTS.NewContactRDH(Model.Squeeze(m_aBankCodeTextComp.Text), sPassword);
                }
                break;
            }

          }
        }
      }

      return sError;
    }

    /// <summary>
    /// The left button always cancels the wizard.
    /// </summary>
    public override FormWizardButton FormWizardLeftButton
    {
      get
      {
        return FormWizardButton.Cancel;
      }
    }

    /// <summary>
    /// Only an online bank account needs another page; every other combination finishes here.
    /// Example: a bank with online unchecked shows Finish, the same bank with online checked shows
    /// Next.
    /// </summary>
    public override FormWizardButton FormWizardRightButton
    {
      get
      {
        AcctTypes nAcctType = _GetSelectedAcctType();
        if (nAcctType == AcctTypes.Bank)
        {
          bool fOnline = m_aOnlineCheckBoxComp.Visible && m_aOnlineCheckBoxComp.Checked;
          if (!fOnline)
          {
            return FormWizardButton.Finish;
          }
          else
          {
            return FormWizardButton.Next;
          }
        }
        else
        {
          return FormWizardButton.Finish;
        }
      }
    }


    //
    // event handling
    //
    void AcctTypeSelectorComp_ItemSelected(object sender, EventArgs e)
    {
      _UpdateAcctType();
    }

    /// <summary>
    /// A new lookup starts only if the squeezed code differs from the bank data already held, so
    /// edits that leave the code unchanged, such as spaces, do nothing.
    /// </summary>
    void BankCodeTextComp_TextChanged(object sender, EventArgs e)
    {
      NewAcctWizard aWizard               = (NewAcctWizard)FormObject;
      String        sBankCode             = Model.Squeeze(m_aBankCodeTextComp.Text);

      if ((aWizard.BanksInfo == null) || (aWizard.BanksInfo.BankCode != sBankCode))
      {
        _StartBanksRequest(aWizard, sBankCode);

        // Run after the lookup starts so the online options reflect the cleared or locally found
        // bank data.
        _UpdateOnline();
      }
    }

    void AcctNoTextComp_TextChanged(object sender, EventArgs e)
    {
      AcctTypes nAcctType = _GetSelectedAcctType();
      if (nAcctType == AcctTypes.CreditCard)
      {
        _UpdateOnlineCreditCardChecked();
      }
    }

    /// <summary>
    /// Ticking online can reveal the opening date (PayPal and credit card) and the security fields
    /// (bank).
    /// </summary>
    void OnlineCheckBoxComp_CheckedChanged(object sender, EventArgs e)
    {
      _UpdateOpeningDateVisibility(_GetSelectedAcctType());
      _UpdatePasswordVisibility();
    }

    void OnlineSecuritySelectorComp_ItemSelected(object sender, EventArgs e)
    {
      _UpdatePasswordVisibility();
    }


    /// <summary>
    /// Raised by the request; the handling goes through FormInvokeUI instead of touching the
    /// controls directly from this callback.
    /// </summary>
    void BanksRequest_RequestCompleted(object aSender, FinBanksRequestEventArgs e)
    {
      FormInvokeUI(() => _BanksRequestCompleted(e));
    }


    /// <summary>
    /// Resets the bank data and bank name display, then fills them from local data and, for a valid
    /// code, starts an online lookup whose result later replaces them.
    /// </summary>
    private void _StartBanksRequest(NewAcctWizard aWizard, String sBankCode)
    {
      if (m_aFinBanksRequest != null)
      {
        m_aFinBanksRequest.CancelRequest();
      }

      aWizard.BanksInfo                     = null;
      m_aBankNameStaticComp.IconName  = null;
      m_aBankNameStaticComp.Text      = null;

      // For a valid code, the local result shows at once with a warning icon (or as unknown with
      // failure), and the online request then runs to confirm it.
      if (Model.IsValidGermanBankCode(sBankCode))
      {
        aWizard.BanksInfo =  m_aModel.FindBankInfo(sBankCode);
        if (aWizard.BanksInfo != null)
        {
          m_aBankNameStaticComp.IconName= "status_warn";
          m_aBankNameStaticComp.Text = aWizard.BanksInfo.BankName;
        }
        else
        {
          m_aBankNameStaticComp.IconName  = "status_fail";
          m_aBankNameStaticComp.Text      = Txt.Get("NewAcctAcctPanel_BankCodeUnknown");
        }

        m_aFinBanksRequest = new FinBanksRequest();
        m_aFinBanksRequest.RequestCompleted += BanksRequest_RequestCompleted;
        m_aFinBanksRequest.BeginRequest(sBankCode);
      }
      else if (sBankCode != null)
      {
        // An incomplete code gives no message while typing; only non-digits or more than 8
        // characters count as invalid. Example: "1234" shows nothing, "12a4" or "123456789" shows
        // the invalid message.
        if (!SwiftCharset.IsNumeric(sBankCode) || (sBankCode.Length > 8))
        {
          m_aBankNameStaticComp.IconName  = "status_fail";
          m_aBankNameStaticComp.Text      = Txt.Get("NewAcctAcctPanel_BankCodeInvalid");
        }
      }
    }


    /// <summary>
    /// Applies a completed lookup on the UI side and always releases the request object, even when
    /// the result is ignored.
    /// </summary>
    private void _BanksRequestCompleted(FinBanksRequestEventArgs e)
    {
      NewAcctWizard aWizard = (NewAcctWizard)FormObject;

      if (e.BanksInfo != null)
      {
        // ignore obsolete responses
        //
        String sBankCode = Model.Squeeze(m_aBankCodeTextComp.Text);
        // The response is kept only if the field still holds the code it was requested for; an
        // answer for an older code is dropped after the user has typed on.
        if (sBankCode == e.BankCode)
        {
          aWizard.BanksInfo = e.BanksInfo;
          m_aBankNameStaticComp.IconName = "status_success";
          m_aBankNameStaticComp.Text = aWizard.BanksInfo.BankName;

          // The server data may differ from the local data, so the online options are rebuilt.
          _UpdateOnline();
        }
      }

      if (m_aFinBanksRequest != null)
      {
        m_aFinBanksRequest.Dispose();
        m_aFinBanksRequest = null;
      }
    }


    /// <summary>
    /// Sets the visible fields for the selected type, resets the account name to the type's default
    /// name and then rebuilds the online options. Any name the user typed is overwritten when the
    /// type changes.
    /// </summary>
    void _UpdateAcctType()
    {
      AcctTypes nAcctType             = _GetSelectedAcctType();

      switch (nAcctType)
      {
      case AcctTypes.Bank:
        // For bank accounts, the name field is hidden, so OnFormReadOut gives a null AcctName.
        m_aEMailTextComp.Visible        = false;
        m_aBankCodeTextComp.Visible     = true;
        m_aBankNameStaticComp.Visible   = true;
        m_aAcctNoTextComp.Visible       = true;
        m_aAcctNameTextComp.Visible     = false;
        m_aCurrencySelectorComp.Visible = true;
        // The number field is shared; its label switches between account number and credit card
        // number.
        m_aAcctNoTextComp.Label         = Txt.Get("NewAcctAcctPanel_AcctNoLabel");
        break;

      case AcctTypes.Cash:
        m_aEMailTextComp.Visible        = false;
        m_aBankCodeTextComp.Visible     = false;
        m_aBankNameStaticComp.Visible   = false;
        m_aAcctNoTextComp.Visible       = false;
        m_aAcctNameTextComp.Visible     = true;
        m_aCurrencySelectorComp.Visible = true;
        break;

      case AcctTypes.CreditCard:
        m_aEMailTextComp.Visible        = false;
        m_aBankCodeTextComp.Visible     = false;
        m_aBankNameStaticComp.Visible   = false;
        m_aAcctNoTextComp.Visible       = true;
        m_aAcctNameTextComp.Visible     = true;
        m_aCurrencySelectorComp.Visible = true;
        m_aAcctNoTextComp.Label         = Txt.Get("NewAcctAcctPanel_CreditCardNoLabel");
        break;

      case AcctTypes.PayPal:
        m_aEMailTextComp.Visible        = true;
        m_aBankCodeTextComp.Visible     = false;
        m_aBankNameStaticComp.Visible   = false;
        m_aAcctNoTextComp.Visible       = false;
        m_aAcctNameTextComp.Visible     = true;
        m_aCurrencySelectorComp.Visible = true;
        break;

      case AcctTypes.Asset:
        m_aEMailTextComp.Visible        = false;
        m_aBankCodeTextComp.Visible     = false;
        m_aBankNameStaticComp.Visible   = false;
        m_aAcctNoTextComp.Visible       = false;
        m_aAcctNameTextComp.Visible     = true;
        m_aCurrencySelectorComp.Visible = true;
        break;

      case AcctTypes.Portfolio:
        m_aEMailTextComp.Visible        = false;
        m_aBankCodeTextComp.Visible     = false;
        m_aBankNameStaticComp.Visible   = false;
        m_aAcctNoTextComp.Visible       = false;
        m_aAcctNameTextComp.Visible     = true;
        m_aCurrencySelectorComp.Visible = false;
        break;

      case AcctTypes.Bitcoin:
        m_aEMailTextComp.Visible = false;
        m_aBankCodeTextComp.Visible = false;
        m_aBankNameStaticComp.Visible = false;
        m_aAcctNoTextComp.Visible = false;
        m_aAcctNameTextComp.Visible = true;
        m_aCurrencySelectorComp.Visible = false;
        break;
      }

      // The default name comes from AcctType.GetName; for credit cards it is replaced again by
      // _UpdateOnlineCreditCardChecked.
      m_aAcctNameTextComp.Text        = AcctType.GetName(nAcctType);

      _UpdateOnline();
    }

    /// <summary>
    /// Resets the bank support flags and then configures the online checkbox per type; only the
    /// bank case sets the flags again through _UpdateOnlineBank.
    /// </summary>
    void _UpdateOnline()
    {
      m_fBankSupportsTAN      = false;
      m_fBankSupportsKeyFiles = false;
      m_fBankSupportsCards    = false;

      AcctTypes nAcctType   = _GetSelectedAcctType();

      switch (nAcctType)
      {
        case AcctTypes.Bank:
          m_aOnlineCheckBoxComp.Visible = true;
          _UpdateOpeningDateVisibility(nAcctType);
          _UpdateOnlineBank();
          break;

        case AcctTypes.Cash:
        case AcctTypes.Portfolio:
        case AcctTypes.Asset:
        case AcctTypes.Bitcoin:
          m_aOnlineCheckBoxComp.Visible = false;
          m_aOnlineSecuritySelectorComp.Visible = false;
          m_aOnlineKeyFilePickerComp.Visible = false;
          m_aOnlinePasswordTextComp.Visible = false;
          m_aOnlinePasswordRepeatTextComp.Visible = false;
          // For these types online is switched off as well as hidden, so no stale checked state is
          // read.
          m_aOnlineCheckBoxComp.Checked = false;
          m_aOnlineInfoComp.Label = "";
          _UpdateOpeningDateVisibility(nAcctType);
          break;

        case AcctTypes.CreditCard:
          m_aOnlineCheckBoxComp.Visible = true;
          m_aOnlineCheckBoxComp.Enabled = true;
          m_aOnlineSecuritySelectorComp.Visible = false;
          m_aOnlineKeyFilePickerComp.Visible = false;
          m_aOnlinePasswordTextComp.Visible = false;
          m_aOnlinePasswordRepeatTextComp.Visible = false;
          _UpdateOpeningDateVisibility(nAcctType);
          // Online for credit cards follows the card number rather than a user choice.
          _UpdateOnlineCreditCardChecked();
          m_aOnlineInfoComp.Label = Txt.Get("NewAcctAcctPanel_OnlineCreditCardInfo");
          break;

        case AcctTypes.PayPal:
          m_aOnlineCheckBoxComp.Visible = true;
          m_aOnlineCheckBoxComp.Enabled = true;
          m_aOnlineSecuritySelectorComp.Visible = false;
          m_aOnlineKeyFilePickerComp.Visible = false;
          m_aOnlinePasswordTextComp.Visible = false;
          m_aOnlinePasswordRepeatTextComp.Visible = false;
          // PayPal accounts start with online checked.
          m_aOnlineCheckBoxComp.Checked = true;
          m_aOnlineInfoComp.Label = "";
          _UpdateOpeningDateVisibility(nAcctType);
          break;
      }
    }

    /// <summary>
    /// Derives the account name from the card number and ticks online only when
    /// OnlineContactLbb.GetCreditCardAcctName returns a name for that number.
    /// </summary>
    void _UpdateOnlineCreditCardChecked()
    {
      string sAcctNo                = Model.Squeeze(m_aAcctNoTextComp.Text);

      string sCreditCardAcctName    = OnlineContactLbb.GetCreditCardAcctName(sAcctNo);

      m_aAcctNameTextComp.Text      = NewAcctWizard.GetCreditCardName(sAcctNo);
      m_aOnlineCheckBoxComp.Checked = (sCreditCardAcctName != null);
    }

    /// <summary>
    /// The opening date is shown only for PayPal and credit cards, and only while online is
    /// checked. Example: PayPal with online checked shows it, a bank account never does.
    /// </summary>
    void _UpdateOpeningDateVisibility(AcctTypes nAcctType)
    {
      bool fOnline = m_aOnlineCheckBoxComp.Visible && m_aOnlineCheckBoxComp.Checked;

      m_aOpeningDateComp.Visible=
        (nAcctType != AcctTypes.PayPal) &&
        (nAcctType != AcctTypes.CreditCard) ?
        false : fOnline;
    }

    /// <summary>
    /// Works out from the server entry which access methods the bank offers, sets the checkbox and
    /// hint to match, and fills the security selector. Its first entry is selected by default.
    /// </summary>
    void _UpdateOnlineBank()
    {
      NewAcctWizard aWizard   = (NewAcctWizard)FormObject;

      m_fBankSupportsTAN      = false;
      m_fBankSupportsKeyFiles = false;
      m_fBankSupportsCards    = false;

      List<string> aNames     = new List<string>();
      List<string> aValues    = new List<string>();

      if (aWizard.BanksInfo != null)
      {
        FinBanksServer aServer  = aWizard.BanksInfo.Server;
        if (aServer != null)
        {
          // An empty address counts as missing, the same as null.
          m_fBankSupportsTAN = !String.IsNullOrEmpty(aServer.HttpCommAddress);
          m_fBankSupportsKeyFiles = !String.IsNullOrEmpty(aServer.TcpCommAddress) &&
                                     !Model.KeyFilesNotSupported(aServer.TcpCommAddress);
          m_fBankSupportsCards    = (!String.IsNullOrEmpty(aServer.TcpCommAddress)) && m_fSupportsSmartCards;
        }
      }

      // With no bank data, online is unchecked and disabled; with data but no supported method it
      // is disabled as well; otherwise it starts checked.
      if (aWizard.BanksInfo == null)
      {
        m_aOnlineCheckBoxComp.Checked     = false;
        m_aOnlineCheckBoxComp.Enabled     = false;
        m_aOnlineInfoComp.Label           = Txt.Get("NewAcctAcctPanel_OnlineNotKnown");
      }
      else if (!m_fBankSupportsTAN && !m_fBankSupportsKeyFiles && !m_fBankSupportsCards)
      {
        m_aOnlineCheckBoxComp.Checked     = false;
        m_aOnlineCheckBoxComp.Enabled     = false;
        m_aOnlineInfoComp.Label           = Txt.Get("NewAcctAcctPanel_OnlineNotAvailable");
      }
      else
      {
        m_aOnlineCheckBoxComp.Checked     = true;
        m_aOnlineCheckBoxComp.Enabled     = true;
        m_aOnlineInfoComp.Label           = String.Empty;
      }

      // Values are fixed strings that _GetSecurityMediaType maps back, while the names are the
      // visible text. Example: a server with both addresses gives TAN, new key file and existing
      // key file, with TAN selected; only a TCP address gives the two key file entries, with new
      // key file selected.
      if (m_fBankSupportsTAN)
      {
        aValues.Add("None");
        aNames.Add(Txt.Get("NewAcctAcctPanel_OnlineSecurityTanProcedure"));
      }

      if (m_fBankSupportsKeyFiles)
      {
        aValues.Add("Void");
        aNames.Add(Txt.Get("NewAcctAcctPanel_OnlineSecurityNewKeyFile"));

        aValues.Add("KeyFile");
        aNames.Add(Txt.Get("NewAcctAcctPanel_OnlineSecurityExistingKeyFile"));
      }

      if (m_fBankSupportsCards)
      {
        aValues.Add("SmartCard");
        aNames.Add(Txt.Get("NewAcctAcctPanel_OnlineSecuritySmartCard"));
      }

      // Called even when the lists are empty, so options from a previous bank are cleared.
      m_aOnlineSecuritySelectorComp.SetItems(aNames.ToArray(), aValues.ToArray());

      if (aNames.Count > 0)
      {
        m_aOnlineSecuritySelectorComp.SelectedIndex = 0;
      }

      // Needs the support flags set above, since visibility depends on them.
      _UpdatePasswordVisibility();
    }

    /// <summary>
    /// Maps the selector's string value to a media type; no selection or an unknown value counts as
    /// None.
    /// </summary>
    FinSecurityMediaType _GetSecurityMediaType()
    {
      switch ((string)m_aOnlineSecuritySelectorComp.SelectedItem)
      {
        case "None":
          return FinSecurityMediaType.None;

        case "Void":
          return FinSecurityMediaType.ExistingPassword;

        case "KeyFile":
          return FinSecurityMediaType.KeyFile;

        case "SmartCard":
          return FinSecurityMediaType.SmartCard;
      }
      return FinSecurityMediaType.None;
    }

    /// <summary>
    /// Shows the security controls only when key files or cards are possible; a TAN-only bank has a
    /// single method, so nothing needs choosing and all are hidden.
    /// </summary>
    void _UpdatePasswordVisibility()
    {
      if (m_fBankSupportsKeyFiles || m_fBankSupportsCards)
      {
        bool fOnline    = m_aOnlineCheckBoxComp.Visible && m_aOnlineCheckBoxComp.Checked;
        FinSecurityMediaType nSecurityMediaType  = _GetSecurityMediaType();

        m_aOnlineSecuritySelectorComp.Visible = fOnline && 
                                                (m_fBankSupportsKeyFiles || m_fBankSupportsCards);

        m_aOnlineKeyFilePickerComp.Visible = fOnline && 
                                              (nSecurityMediaType == FinSecurityMediaType.KeyFile);

        // Every method except TAN needs a password: to open an existing key file, for a card, or
        // for a new key file.
        m_aOnlinePasswordTextComp.Visible = fOnline && 
                                             (nSecurityMediaType != FinSecurityMediaType.None);

        // The repeat field appears only for a new key file, matching the comparison in
        // OnFormValidate.
        m_aOnlinePasswordRepeatTextComp.Visible = fOnline &&
                                                   (nSecurityMediaType == FinSecurityMediaType.ExistingPassword);


        switch (nSecurityMediaType)
        {
          case FinSecurityMediaType.None:
            m_aOnlineInfoComp.Label = "";
            break;

          case FinSecurityMediaType.ExistingPassword:
            m_aOnlinePasswordTextComp.Label = Txt.Get("NewAcctAcctPanel_OnlinePasswordVoidLabel");
            // Without TAN, a new key file is the only way to go online, so a different hint is
            // shown.
            if (!m_fBankSupportsTAN)
            {
              m_aOnlineInfoComp.Label = Txt.Get("NewAcctAcctPanel_OnlineKeyFileRequired");
            }
            else
            {
              m_aOnlineInfoComp.Label = Txt.Get("NewAcctAcctPanel_NewKeys");
            }
            break;

          case FinSecurityMediaType.KeyFile:
            m_aOnlinePasswordTextComp.Label = Txt.Get("NewAcctAcctPanel_OnlinePasswordKeyFileLabel");
            m_aOnlineInfoComp.Label         = Txt.Get("NewAcctAcctPanel_OnlineKeyFileInfo");
            break;

          case FinSecurityMediaType.SmartCard:
            m_aOnlinePasswordTextComp.Label = Txt.Get("NewAcctAcctPanel_OnlinePasswordSmartCardLabel");
            m_aOnlineInfoComp.Label         = Txt.Get("NewAcctAcctPanel_OnlineSmartCardInfo");
            break;
        }

      }
      else
      {
        m_aOnlineSecuritySelectorComp.Visible = false;
        m_aOnlineKeyFilePickerComp.Visible = false;
        m_aOnlinePasswordTextComp.Visible = false;
        m_aOnlinePasswordRepeatTextComp.Visible = false;
      }
    }

    /// <summary>
    /// An unknown type, including None, selects index 0, which is Bank.
    /// </summary>
    void _SetSelectedAcctType(AcctTypes nAcctType)
    {
      int nSelectedIndex = 0;
      switch (nAcctType)
      {
      case AcctTypes.Bank:
        nSelectedIndex = 0;
        break;
      case AcctTypes.Cash:
        nSelectedIndex = 1;
        break;
      case AcctTypes.CreditCard:
        nSelectedIndex = 2;
        break;
      case AcctTypes.PayPal:
        nSelectedIndex = 3;
        break;
      case AcctTypes.Asset:
        nSelectedIndex = 4;
        break;
      case AcctTypes.Portfolio:
        nSelectedIndex = 5;
        break;
      case AcctTypes.Bitcoin:
        nSelectedIndex = 6;
        break;
      }

      m_aAcctTypeSelectorComp.SelectedIndex = nSelectedIndex;
    }

    /// <summary>
    /// Index -1 or anything past the seven items gives AcctTypes.None.
    /// </summary>
    AcctTypes _GetSelectedAcctType()
    {
      switch (m_aAcctTypeSelectorComp.SelectedIndex)
      {
        case 0:
          return AcctTypes.Bank;

        case 1:
          return AcctTypes.Cash;

        case 2:
          return AcctTypes.CreditCard;

        case 3:
          return AcctTypes.PayPal;

        case 4:
          return AcctTypes.Asset;

        case 5:
          return AcctTypes.Portfolio;

        case 6:
          return AcctTypes.Bitcoin;

        default:
          return AcctTypes.None;
      }
    }

  }
}
