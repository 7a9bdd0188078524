using System;
using System.Collections.Generic;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Sepa;

namespace Galvira.BankingForms
{
	/// <summary>
	/// Settings / Online Banking (Acct) tab for an <see cref="Acct"/> object.</summary>
	public sealed class AcctSettingsBankingPanel : BankingPanelImpl
	{
		// Constructor methods

		/// <summary>
		/// Initialize a new instance of AcctSettingsBankingPanel.</summary>
		/// <param name="aModel">
		/// Data Model in which this panel is displayed.</param>
		public AcctSettingsBankingPanel (Model aModel) : base(aModel)
		{
			this.FormIconName = ICONNAME_PREFSBANKING;
			this.FormTitle = Txt.Get("AcctSettingsBankingPanel_TabTitle");
			// The names are read once here. The selector lists the contacts that existed when the
			// panel was built.
			m_vsContactNames = aModel.Contacts.GetAllContactNames();
		}

		// BankingPanelImpl methods

		/// <inheritdoc />
		protected override void OnFormCreate ()
		{
			// "Online Banking Settings"
			this.AddHeader(Txt.Get("AcctSettingsBankingPanel_Header"));

			this.AddSmallText(Txt.Get("AcctSettingsBankingPanel_Info"));

			// Online Banking Contact
			string fsAcctSetting_ContactLabel = null;
			m_aContactSelectorComp = AddSelectorComponent(fsAcctSetting_ContactLabel);
			m_aContactSelectorComp.NullChoiceText = Txt.Get("AcctSettingsBankingPanel_Offline");
			m_aContactSelectorComp.SetStrings(m_vsContactNames);
			m_aContactSelectorComp.ItemSelected += ContactSelectorComp_ItemSelected;

			m_aContactCheckBoxComp = AddCheckBoxComponent(string.Empty,
				Txt.Get("AcctSettingsBankingPanel_ContactCheckBox"));

			// The order-contact controls are not created in this method, and every later use
			// checks them for null.
			m_aOrderContactSelectorComp = null;
			m_aOrderContactCheckBoxComp = null;

			// The "Supported Orders" section is created only when both switches allow it. Code
			// touching these fields must allow for null.
			if (!ModelOEM.NoOrders && !ModelOEM.PayCheck)
				{
				// "Supported Orders"
				m_aSupportedOrdersHeader = AddHeader(Txt.Get("AcctSettingsBankingPanel_SupportedOrdersHeader"));

				m_aSupportedOrdersInfo = AddSmallText(Txt.Get("AcctSettingsBankingPanel_SupportedOrdersInfo"));

				m_aSupportedOrdersListBox = AddListBoxComponent(null);
				m_aSupportedOrdersListBox.Flags = FormSelectorComponentFlags.CenterSingleLine;
				}
		}

		/// <inheritdoc />
		protected override void OnFormFillIn (object aObject)
		{
			Acct aAcct = (Acct) aObject;

			m_aContactSelectorComp.Text = aAcct.ContactName;
			m_aContactCheckBoxComp.Checked = (aAcct.Flags & AcctFlags.NoSepaDirectDebitOrb) != 0;

			if (m_aOrderContactSelectorComp != null && m_aOrderContactSelectorComp != null)
				{
				if (aAcct.AcctType == AcctTypes.CurrentAcct)
					{
					m_aOrderContactSelectorComp.Visible = true;
					m_aOrderContactSelectorComp.Text = aAcct.OrderContactName;
					m_aOrderContactCheckBoxComp.Visible = true;
					m_aOrderContactCheckBoxComp.Checked = (aAcct.Flags & AcctFlags.NoOrderContactOrb) != 0;
					}
				else
					{
					m_aOrderContactSelectorComp.Visible = false;
					m_aOrderContactCheckBoxComp.Visible = false;
					}
				}

			// Refresh "Supported Orders".
			_FillSupportedOrdersListBox();
		}

		/// <inheritdoc />
		protected override void OnFormReadOut (object aObject)
		{
			Acct aAcct = (Acct) aObject;

			// Begin/EndUpdate bracket every write so the account sees the contact, flags and
			// download reset as one change.
			aAcct.BeginUpdate();

			// Flags are built in a local copy and written once, below, so unrelated bits stay as
			// they were.
			AcctFlags nFlagsNew = aAcct.Flags;

			aAcct.ContactName = m_aContactSelectorComp.Text;

			// The no-direct-debit flag is kept only while a contact is selected. Choosing offline
			// always clears it, whatever the check box shows.
			if (aAcct.ContactName != null && m_aContactCheckBoxComp.Checked)
				nFlagsNew |= AcctFlags.NoSepaDirectDebitOrb;
			else
				nFlagsNew &= ~AcctFlags.NoSepaDirectDebitOrb;

			if (m_aOrderContactSelectorComp != null && m_aOrderContactSelectorComp != null)
				{
				if (aAcct.AcctType == AcctTypes.CurrentAcct)
					{
					aAcct.OrderContactName = m_aOrderContactSelectorComp.Text;

					// Same rule as for the main contact: without an order contact, the flag is
					// cleared.
					if (aAcct.OrderContactName != null && m_aOrderContactCheckBoxComp.Checked)
						nFlagsNew |= AcctFlags.NoOrderContactOrb;
					else
						nFlagsNew &= ~AcctFlags.NoOrderContactOrb;
					}
				else
					{
					// Accounts that are not current accounts never keep an order contact or its
					// flag.
					aAcct.OrderContactName = null;
					nFlagsNew &= ~AcctFlags.NoOrderContactOrb;
					}
				}

			aAcct.Flags = nFlagsNew;

			// Force resend new account settings.
			aAcct.LastDownloadDate = DateTime.MinValue;
			aAcct.LastDownloadToken = null;

			aAcct.EndUpdate();
		}

		// Events methods

		/// <summary>
		/// Online Banking Contact selected in form.</summary>
		private void ContactSelectorComp_ItemSelected (object sender, EventArgs e)
		{
			string sContactName = m_aContactSelectorComp.Text;

			// A null text is the "offline" null choice. With no contact, the check box is
			// unchecked and locked.
			if (sContactName == null)
				{
				if (m_aOrderContactSelectorComp != null)
					{
					m_aOrderContactSelectorComp.Text = null;
					m_aOrderContactSelectorComp.Enabled = false;
					}

				m_aContactCheckBoxComp.Checked = false;
				m_aContactCheckBoxComp.Enabled = false;
				}
			else  // bank selected
				{
				// The main contact is copied only into a disabled order selector. An order contact
				// the user already picked survives a change of the main contact.
				if (m_aOrderContactSelectorComp != null && !m_aOrderContactSelectorComp.Enabled)
					{
					m_aOrderContactSelectorComp.Text = sContactName;
					m_aOrderContactSelectorComp.Enabled = true;
					}

				m_aContactCheckBoxComp.Enabled = true;
				}

			// Refresh "Supported Orders".
			_FillSupportedOrdersListBox();
		}

		/// <summary>
		/// Online Banking Order Contact selected in form.</summary>
		private void OrderContactSelectorComp_ItemSelected (object sender, EventArgs e)
		{
			string sOrderContactName = m_aOrderContactSelectorComp.Text;

			if (sOrderContactName == null)
				{
				m_aOrderContactCheckBoxComp.Checked = false;
				m_aOrderContactCheckBoxComp.Enabled = false;
				}
			else  // bank selected
				{
				m_aOrderContactCheckBoxComp.Enabled = true;
				}

			// Refresh "Supported Orders".
			_FillSupportedOrdersListBox();
		}

		// Support methods

		/// <summary>
		/// Get the currently selected online banking order contact.
		/// May return null (if not doing online banking).</summary>
		private OnlineContact _GetOrderContact()
		{
			Acct aAcct = (Acct) this.FormObject;

			// Orders are listed only for current accounts with a valid IBAN and BIC, and only when
			// orders are not switched off app-wide.
			if (ModelOEM.NoOrders ||
				!SepaIBAN.IsValid(aAcct.IBAN) ||
				!SepaBIC.IsValid(aAcct.BIC) ||
				aAcct.AcctType != AcctTypes.CurrentAcct)
				return null;  // no orders for this account/contact

			string sContactName;

			// Without a separate order selector, orders go through the main contact.
			if (m_aOrderContactSelectorComp != null)
				sContactName = m_aOrderContactSelectorComp.Text;  // order contact comp present

			else  // no separate order contact
				sContactName = m_aContactSelectorComp.Text;

			// An empty name counts as no contact, like null.
			if (String.IsNullOrEmpty(sContactName))
				return null;  // no contact selected

			return Model.Contacts.FindContact(sContactName);
		}

		/// <summary>
		/// Populate "Supported Orders" listview based on the current
		/// online banking contact. If no contact (e.g. PayPal), the
		/// component is hidden.</summary>
		private void _FillSupportedOrdersListBox()
		{
			// The list box exists only when orders and pay checks are both enabled. Otherwise
			// there is nothing to fill.
			if (m_aSupportedOrdersListBox == null)
				return;  // no controls

			Acct aAcct = (Acct) this.FormObject;
			List<FormSelectorItem> aItemList = new List<FormSelectorItem>();

			OnlineContact aOrderContact = _GetOrderContact();

			if (aOrderContact != null)
				{
				// List all order types supported by both the app and the contact.
				OutboxOrderType[] vTypes = OutboxOrderTypeConverter.GetAllOrderTypes();

				foreach (OutboxOrderType nType in vTypes)
					{
					// A type is listed only if both the app and the contact support it for this
					// account.
					if (ModelOEM.SupportsOrder(nType) && aOrderContact.SupportsOrder(aAcct, nType))
						{
						aItemList.Add(new FormSelectorItem(OutboxOrderTypeConverter.GetOrderTypeText(nType), null, null, null, null,
							FormSelectorItemFlags.CanCopy | FormSelectorItemFlags.CanConvert));
						}
					}

				// Show placeholder label when nothing to show.
				if (aItemList.Count == 0)
					{
					// "(No orders supported)"
					aItemList.Add(new FormSelectorItem(Txt.Get("AcctSettingsBankingPanel_NoOrderTypes"), null, null, null, null,
						FormSelectorItemFlags.CanCopy | FormSelectorItemFlags.CanConvert));
					}

				m_aSupportedOrdersHeader.Visible = true;
				m_aSupportedOrdersInfo.Visible = true;
				m_aSupportedOrdersListBox.Visible = true;
				}
			// PayPal account or no selected contact
			else
				{
				m_aSupportedOrdersHeader.Visible = false;
				m_aSupportedOrdersInfo.Visible = false;
				m_aSupportedOrdersListBox.Visible = false;
				}

			// Items are replaced even while hidden, so a stale list never shows when the section
			// reappears.
			m_aSupportedOrdersListBox.Items = aItemList.ToArray();
		}

		// Data

		private string[] m_vsContactNames;
		private FormSelectorComponent m_aContactSelectorComp;
		private FormCheckBoxComponent m_aContactCheckBoxComp;
		private FormSelectorComponent m_aOrderContactSelectorComp;
		private FormCheckBoxComponent m_aOrderContactCheckBoxComp;
		private FormComponent m_aSupportedOrdersHeader;
		private FormComponent m_aSupportedOrdersInfo;
		private FormListBoxComponent m_aSupportedOrdersListBox;
	}
}
