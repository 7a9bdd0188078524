/*
 * Base for the payment, standing-order and statement-entry forms, supplying the helper dialogs the
 * schema panel asks for: an IBAN helper form, a category picker and a payee picker. The IBAN
 * helper runs as a separate form activity under request code 16. OnActivityResult matches that
 * code and applies the stored helper object through UpdateIban. Each picker dialog is built on
 * first use and reused afterwards, and it writes its selection back into the form.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Android.Graphics;
using Android.Util;

using Galvira.Util;
using Galvira.Swift;
using Galvira.Sepa;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.BotUtil;

namespace Galvira.Banking
{
	internal class PaymtSchemaPanelImpl : PaymtSchemaPanelBase
	{
		private Model m_aModel;
		/// <summary>
		/// Null until ShowIbanHelper stores the object, and cleared again once a result for request
		/// code 16 arrives.
		/// </summary>
		private IbanHelperObject m_aIbanHelperObject;
		private PayeePickerDialog m_aPayeePickerDialog;
		private CategoryPickerDialog m_aCategoryPickerDialog;

		//-------------------------------------------------------------------
		protected PaymtSchemaPanelImpl(Model aModel, PaymtSchema aSchema, Acct[] vOrderAccts, PaymtType nPaymtType)
			: base(aModel, aSchema, vOrderAccts, nPaymtType)
		{
			m_aModel = aModel;
		}

		//-------------------------------------------------------------------
		protected PaymtSchemaPanelImpl(Model aModel, PaymtSchema aSchema, Acct[] vOrderAccts, OutboxOrderType nOrderType)
			: base(aModel, aSchema, vOrderAccts, nOrderType)
		{
			m_aModel = aModel;
		}
		
		//-------------------------------------------------------------------
		protected override void ShowIbanHelper(FormTextComponent aFormTextComponent, IbanHelperObject aIbanHelperObject)
		{
			m_aIbanHelperObject = aIbanHelperObject;
			FormActivity.ShowForm(Activity, 16, new IbanHelperPanel(m_aModel), aIbanHelperObject, Txt.Get("PaymtSchemaPanelImpl_IbanHelperTitle"), FormMode.OkCancel, null, 2130903077, Android.Content.Intent.ActionView);
		}

		//-------------------------------------------------------------------
		public override void OnActivityResult(int nRequestCode, Result nResultCode, Intent aIntent)
		{
			// 16 is the request code ShowIbanHelper passes to ShowForm; results carrying any other
			// code are ignored here.
			if (nRequestCode == 16)
			{
				// The IBAN is updated only when the helper form ended with Ok; otherwise the
				// stored object is dropped without being applied.
				if (nResultCode == Result.Ok && m_aIbanHelperObject != null)
				{
					UpdateIban(m_aIbanHelperObject);
					m_aIbanHelperObject = null;
				}
				m_aIbanHelperObject = null;
			}
		}

		//-------------------------------------------------------------------
		protected override void ShowCategoryHelper(FormTextComponent aCategoryTextComp, Model aModel, Paymt aPaymt)
		{
			// The dialog is created on the first call only, so its event handler keeps writing to
			// the text component and using the suggested category given at that first call.
			if (m_aCategoryPickerDialog == null)
			{
				m_aCategoryPickerDialog = new CategoryPickerDialog(Activity, m_aModel.Categories, aPaymt.SuggestedCategory, PseudoCategories.Auto | PseudoCategories.Omit);
				m_aCategoryPickerDialog.CategorySelected += (object sender, CategorySelectedEventArgs e) =>
				{
					aCategoryTextComp.Text = e.CategoryFullName;
				};
			}
			m_aCategoryPickerDialog.ShowPicker(aCategoryTextComp.Text);
		}

		//-------------------------------------------------------------------
		protected override void ShowPayeeHelper(FormTextComponent aPayeeNameTextComp, Model aModel)
		{
			// The payee dialog is built once as well, and each selection is passed to SelectPayee
			// rather than written straight into the name field.
			if (m_aPayeePickerDialog == null)
			{
				m_aPayeePickerDialog = new PayeePickerDialog(Activity, m_aModel.Payees);
				m_aPayeePickerDialog.PayeeSelected += (object sender, PayeeSelectedEventArgs e) =>
				{
					SelectPayee(e.Payee);
				};
			}
			m_aPayeePickerDialog.ShowPicker(aPayeeNameTextComp.Text);
		}
	}
}
