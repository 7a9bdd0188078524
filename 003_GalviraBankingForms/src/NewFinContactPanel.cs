/*
 * Edits a FinTS contact's user ID, customer ID and communication address, then turns the wizard's
 * FinContact into a new online contact on read-out. Labels, advice text and customer-ID visibility
 * come from the bank info through _Adjust, which runs on fill-in and again whenever the bank
 * selector changes. The selector is shown only for one bank code; choosing an item replaces the
 * wizard's bank info and rewrites the bank code and address. OnFormValidate checks the address
 * format against the security media type before OnFormReadOut stores it.
 */
using System;

using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Sepa;
using Galvira.FinTS;

namespace Galvira.BankingForms {

internal sealed class NewFinContactPanel : BankingPanelImpl {

	private FormComponent m_aAdviceComp;
	private FormSelectorComponent m_aBank1822SelectorComp;
	private FormTextComponent m_aUserIDTextComp;
	private FormTextComponent m_aCustIDTextComp;
	private FormTextComponent m_aBankCodeTextComp;
	private FormTextComponent m_aCommAddressTextComp;

	public NewFinContactPanel(Model aModel)
		: base(aModel) {
	}

	protected override void OnFormCreate() {
		m_aAdviceComp = AddSmallText(Txt.Get("NewFinContactPanel_DefaultAdvice"));
		m_aBank1822SelectorComp = AddSelectorComponent(Txt.Get("NewFinContactPanel_Bank1822Label"));
		m_aBank1822SelectorComp.Mandatory = true;
		// Two labels paired with bank code strings; the selected object is the code string, which
		// Bank1822SelectorComp_ItemSelected reads.
		m_aBank1822SelectorComp.SetItems(
			new String[] {
				Txt.Get("NewFinContactPanel_Bank1822"),
				Txt.Get("NewFinContactPanel_BankFraSpa"),
			},
			new Object[] {
				"50050222",
				"50050201",
			}
		);
		m_aUserIDTextComp = AddTextComponent(Txt.Get("NewFinContactPanel_DefaultUserIDLabel"), FormTextInputMode.Default);
		m_aUserIDTextComp.Mandatory = true;
		m_aUserIDTextComp.MaxLength = 30;
		m_aCustIDTextComp = AddTextComponent(Txt.Get("NewFinContactPanel_DefaultCustIDLabel"), FormTextInputMode.Default);
		m_aCustIDTextComp.MaxLength = 30;
		AddHeader(Txt.Get("NewFinContactPanel_BankSubTitle"));
		// The bank code is display-only and is filled from the contact or from the selector, never
		// typed in.
		m_aBankCodeTextComp = AddTextComponent(Txt.Get("NewFinContactPanel_BankCodeLabel"), FormTextInputMode.NoEntry);
		m_aBankCodeTextComp.Enabled = false;
		m_aCommAddressTextComp = AddTextComponent(Txt.Get("NewFinContactPanel_CommAddressLabel"), FormTextInputMode.CommAddress);
		m_aCommAddressTextComp.Mandatory = true;
		// The handler is attached last, after every component it writes to has been created.
		m_aBank1822SelectorComp.ItemSelected += Bank1822SelectorComp_ItemSelected;
	}

	protected override void OnFormFillIn(Object aObject) {
		NewWizard aWiz = (NewWizard)aObject;
		aWiz.ClearPanelHistory();
		FinContact aContact = aWiz.FinContact;
		_Adjust(aWiz.BankInfo);
		// The selector appears only when the contact's bank code equals the second code offered in
		// the selector.
		m_aBank1822SelectorComp.Visible = (aContact.BankCode == "50050201");
		m_aUserIDTextComp.Text = aContact.UserID;
		m_aCustIDTextComp.Text = aContact.DefaultCustID;
		if (aWiz.ExpertMode) {
			m_aCommAddressTextComp.Enabled = true; // allow change
		}
		else {
			// Outside expert mode, the address field is editable only when the bank info has
			// neither an HTTP nor a TCP address. With BankInfo null, both values are null, so the
			// field stays editable.
			String sCommAddressHTTP = aWiz.BankInfo?.GetAttribute("FinCommAddressHTTP");
			String sCommAddressTCP = aWiz.BankInfo?.GetAttribute("FinCommAddressTCP");
			m_aCommAddressTextComp.Enabled = (String.IsNullOrEmpty(sCommAddressHTTP) && String.IsNullOrEmpty(sCommAddressTCP));
		}
		m_aBankCodeTextComp.Text = aContact.BankCode;
		m_aCommAddressTextComp.Text = aContact.CommAddress;
	}

	protected override void OnFormReadOut(Object aObject) {
		NewWizard aWiz = (NewWizard)aObject;
		FinContact aContact = aWiz.FinContact;
		aContact.UserID = Model.Trim(m_aUserIDTextComp.Text);
		// When _Adjust has hidden the customer ID field, null is stored instead of its old text.
		aContact.DefaultCustID = m_aCustIDTextComp.Visible ? Model.Trim(m_aCustIDTextComp.Text) : null;
		aContact.FinTSVersion = 300;
		// The address is written only when the field is editable; otherwise the contact keeps the
		// address set earlier, for example by the selector handler.
		if (m_aCommAddressTextComp.Enabled) {
			if (aContact.IsPinTan) {
				aContact.SetCommService(FinCommService.HTTPS, m_aCommAddressTextComp.Text);
				aContact.SetFilterFunction("MIM");
			}
			else {
				aContact.SetCommService(FinCommService.TCP, m_aCommAddressTextComp.Text);
				aContact.SetFilterFunction(null);
			}
		}
		// Stored as the string "True" or "False", depending on expert mode.
		aContact["_NoContactUpdate"] = (aWiz.ExpertMode ? Boolean.TrueString : Boolean.FalseString);
		OnlineContactFinTS aNewContact = Model.Contacts.FactoryFinTS.NewContact(aContact);
		aWiz.NewContact = aNewContact;
	}

	protected override String OnFormValidate(Object aObject) {
		NewWizard aWiz = (NewWizard)aObject;
		String sMessage = null;
		if (m_aCommAddressTextComp.Visible) {
			String sCommAddress = m_aCommAddressTextComp.Text;
			if (aWiz.FinSecMediaType != FinSecurityMediaType.PinTan) {
				UriHostNameType eType = Uri.CheckHostName(sCommAddress);
				if (eType == UriHostNameType.Unknown) {
					sMessage = Txt.Get("NewFinContactPanel_ErrorTCPAddress");
				}
			}
			else {
				Uri aUri = null;
				try {
					aUri = new Uri(sCommAddress);
				}
				catch {
				}
				String sScheme = aUri?.Scheme;
				if (sScheme != Uri.UriSchemeHttps)
					if (sScheme != Uri.UriSchemeHttp || (aUri?.Host != "localhost" && aUri?.Host != "127.0.0.1"))
						sMessage = Txt.Get("NewFinContactPanel_ErrorHTTPAddress");
			}
		}
		return sMessage;
	}

	/// <summary>
	/// Looks up German bank info for the chosen code and changes nothing if none is found.
	/// Otherwise it replaces the wizard's bank info, reapplies the labels, and sets the bank code
	/// and address on both the contact and the fields.
	/// </summary>
	private void Bank1822SelectorComp_ItemSelected(Object sender, EventArgs e) {
		NewWizard aWiz = (NewWizard)FormObject;
		FinContact aContact = aWiz.FinContact;
		String sBankCode = (String)m_aBank1822SelectorComp.SelectedObject;
		SepaBankInfo aBankInfo = Model.BankInfoService.FindBankInfo("DE", sBankCode);
		if (aBankInfo == null)
			return;
		aWiz.BankInfo = aBankInfo;
		_Adjust(aBankInfo);
		aContact.BankCode = sBankCode;
		m_aBankCodeTextComp.Text = sBankCode;
		// Mirrors OnFormReadOut: PIN/TAN contacts get the HTTPS address with filter "MIM", and
		// others get the TCP address with the filter cleared.
		if (aContact.IsPinTan) {
			String sCommAddressHTTP = aBankInfo.GetAttribute("FinCommAddressHTTP");
			aContact.SetCommService(FinCommService.HTTPS, sCommAddressHTTP);
			aContact.SetFilterFunction("MIM");
			m_aCommAddressTextComp.Text = sCommAddressHTTP;
		}
		else {
			String sCommAddressTCP = aBankInfo.GetAttribute("FinCommAddressTCP");
			aContact.SetCommService(FinCommService.TCP, sCommAddressTCP);
			aContact.SetFilterFunction(null);
			m_aCommAddressTextComp.Text = sCommAddressTCP;
		}
	}

	/// <summary>
	/// First resets every label to its default and makes the customer ID field visible again. This
	/// reset matters because _Adjust runs again after a selector change and must not keep the
	/// previous bank's overrides.
	/// </summary>
	private void _Adjust(SepaBankInfo aBankInfo) {
		m_aAdviceComp.Label = Txt.Get("NewFinContactPanel_DefaultAdvice");
		m_aUserIDTextComp.Label = Txt.Get("NewFinContactPanel_DefaultUserIDLabel");
		m_aCustIDTextComp.Label = Txt.Get("NewFinContactPanel_DefaultCustIDLabel");
		m_aCustIDTextComp.Visible = true;
		NewWizard aWiz = (NewWizard)FormObject;
		if (aWiz.FinSecMediaType == FinSecurityMediaType.PinTan && aBankInfo != null) {
			String sAdvice = aBankInfo.GetAttribute("FinAdvice");
			if (!String.IsNullOrEmpty(sAdvice))
				m_aAdviceComp.Label = sAdvice;
			String sUserLabel = aBankInfo.GetAttribute("FinUserLabel");
			if (!String.IsNullOrEmpty(sUserLabel))
				m_aUserIDTextComp.Label = sUserLabel;
			// If the bank gives no customer label, the field is hidden outside expert mode, and
			// OnFormReadOut then stores null.
			String sCustLabel = aBankInfo.GetAttribute("FinCustLabel");
			if (!String.IsNullOrEmpty(sCustLabel))
				m_aCustIDTextComp.Label = sCustLabel;
			else if (!aWiz.ExpertMode)
				m_aCustIDTextComp.Visible = false;
		}
	}
}

}
