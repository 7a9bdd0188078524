/*
 * Edit form for a Payee, with an optional avatar, a name field that suggests the model's payees,
 * IBAN, e-mail and category. OnFormFillIn copies the payee into the fields and keeps the loaded
 * avatar bytes. OnFormReadOut writes the fields back between BeginUpdate and EndUpdate, and
 * OnFormAddObject registers a new payee with Model.Payees. Picking a suggested payee copies its
 * name, e-mail and IBAN into the fields.
 */
using System;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.Sepa;

namespace Galvira.BankingForms
{
	public class ShinyPayeePanel: BankingPanelImpl
		{
		private byte[] m_vbAvatarImageData;

		private FormAvatarComponent m_aAvatar;
		private PayeeComponent m_aPayeeNameComp;
		private FormTextComponent m_aPayeeEMailTextComp;
		private IbanComponent m_aIbanComp;
		private CategoryComponent m_aCategoryComp;

		internal ShinyPayeePanel(global::Galvira.FinModel.Model aModel)
			: base(aModel)
			{
			}

		protected override void OnFormCreate()
			{
			if (!ModelOEM.NoAvatar)
				{
				m_aAvatar = AddAvatarComponent();
				}
			m_aPayeeNameComp = AddPayeeComponent();
			m_aPayeeNameComp.Payees = Model.Payees;
			m_aPayeeNameComp.PayeeTypes = PayeeTypes.Other;
			m_aPayeeNameComp.NoPayeeAvatar = true;
			m_aPayeeNameComp.Hint = Txt.Get("ShinyPayeePanel_NameLabel");
			m_aPayeeNameComp.Mandatory = true;
			m_aPayeeNameComp.MaxLength = 70;
			m_aPayeeNameComp.TextChanged += PayeeNameTextComp_TextChanged;
			m_aPayeeNameComp.PayeeSelected += PayeeNameTextComp_PayeeSelected;
			m_aIbanComp = AddIbanComponent(Txt.Get("ShinyPayeePanel_IbanLabel"));
			m_aPayeeEMailTextComp = AddTextComponent(Txt.Get("ShinyPayeePanel_EMailLabel"), FormTextInputMode.Email);
			m_aCategoryComp = AddCategorySection();
			}

		protected override void OnFormDestroy()
			{
			m_aPayeeNameComp.TextChanged -= PayeeNameTextComp_TextChanged;

			base.OnFormDestroy();
			}

		protected override void OnFormFillIn(object aObject)
			{
			Payee aPayee = (Payee)aObject;
			FormTitle = aPayee.Caption;

			if (m_aAvatar != null)
				{
				// The loaded array is kept so that OnFormReadOut can tell whether the avatar
				// component now holds a different image.
				m_vbAvatarImageData = Model.Avatars.LoadImageData(aPayee);
				m_aAvatar.ImageData = m_vbAvatarImageData;
				m_aAvatar.PlaceholderText = aPayee.Initials;
				}
			m_aPayeeNameComp.Text = aPayee.Name;
			m_aPayeeEMailTextComp.Text = aPayee.EMail;
			m_aIbanComp.Text = aPayee.IBAN;
			if (m_aCategoryComp != null)
				{
				m_aCategoryComp.Text = aPayee.UserCategory;
				}
			}

		protected override void OnFormReadOut(object aObject)
			{
			Payee aPayee = (Payee)aObject;
			aPayee.BeginUpdate();
			// Reading out always sets the entry's type to Payee, whatever type it had before.
			aPayee.PayeeType = PayeeTypes.Payee;
			// Compares array references, not contents: the image is saved only when the
			// component's ImageData is no longer the array loaded in OnFormFillIn.
			if (m_aAvatar != null && m_vbAvatarImageData != m_aAvatar.ImageData)
				{
				Model.Avatars.SaveImageData(aPayee, m_aAvatar.ImageData);
				}
			aPayee.Name = m_aPayeeNameComp.Text;
			aPayee.EMail = m_aPayeeEMailTextComp.Text;
			// The IBAN text is passed through SepaIBAN.Capture rather than stored as typed.
			aPayee.IBAN = SepaIBAN.Capture(m_aIbanComp.Text);
			if (m_aCategoryComp != null)
				{
				aPayee.UserCategory = m_aCategoryComp.Text;
				}
			aPayee.EndUpdate();
			}

		protected override void OnFormAddObject(object aObject)
			{
			Model.Payees?.AddPayeeFromForm(aObject as Payee);
			}

		private void PayeeNameTextComp_TextChanged(object sender, EventArgs e)
			{
			// Keeps the avatar initials in step with typing, but not while OnFormFillIn sets the
			// name, because there the payee's own Initials are used.
			if (!FormFillingIn && m_aAvatar != null)
				{
				m_aAvatar.PlaceholderText = Payee.GetInitals(m_aPayeeNameComp.Text);
				}
			}

		private void PayeeNameTextComp_PayeeSelected(object sender, PayeeEventArgs e)
			{
			Payee aPayee = e.Payee;
			if (aPayee != null)
				{
				m_aPayeeNameComp.Text = aPayee.Name;
				m_aPayeeEMailTextComp.Text = aPayee.EMail;
				m_aIbanComp.Text = aPayee.IBAN;
				}
			}
		}
	}
