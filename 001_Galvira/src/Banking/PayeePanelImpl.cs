/*
 * Android version of the payee panel. It adds an Order toolbar button that hands the current payee
 * to the main activity. It opens the IBAN helper as a separate form activity and keeps the helper
 * object until the result comes back. On OK, UpdateIban copies the helper's IBAN, BIC and bank
 * name into the fields and turns off the base class's auto-fill. The category picker dialog is
 * created on first use and reused after that.
 */
using System;
using Android.Content;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.Util;

namespace Galvira.Banking
{
	/// <summary>
	/// Implements the Add/Edit Payee panel.
	/// </summary>
	public class PayeePanelImpl : PayeePanelBase
	{
		//-----------------------------------------------------------
		//- Constructors
		//-----------------------------------------------------------
		#region Constructors

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="aModel">Data Model.</param>
		internal PayeePanelImpl(MainActivity aMainActivity, Model aModel)
            : base(aModel)
		{
			m_aMainActivity = aMainActivity;
			// The base class keeps its own model field private, so this class stores a second
			// reference for the dialogs it opens.
			m_aModel = aModel;
		}
		#endregion 

		//-----------------------------------------------------------
		//- Event handling
		//-----------------------------------------------------------
		#region Event handling
		/// <summary>
		/// See base class.
		/// </summary>
		protected override void OnFormCreate()
		{
			base.OnFormCreate();

			m_aOrderToolbarComponent = AddToolbarComponent(Txt.Get("PayeePanelImpl_Order"), "order");
			m_aOrderToolbarComponent.Click += OrderToolbarComponent_Click;
		}

		protected internal override int GetResourceID(string sImageName)
		{
			int    iResourceId = 0;
				switch(sImageName)
				{
				// "order" is the image name given to the toolbar button in OnFormCreate; any other
				// name is resolved by the base class.
				case "order":		iResourceId = Resource.Drawable.order;             break;
				default:         iResourceId = base.GetResourceID(sImageName);      break;
				}
			return iResourceId;
		}

		protected override void ShowIbanHelper(FormTextComponent aFormTextComponent, IbanHelperObject aIbanHelperObject)
		{
			// The same instance is passed to ShowForm and read back in OnActivityResult, where it
			// feeds UpdateIban.
			m_aIbanHelperObject = aIbanHelperObject;

			FormActivity.ShowForm(Activity,
				MainActivity.REQUESTCODE_IBANHELPERACTIVITY,
				new IbanHelperPanel(m_aModel),
				aIbanHelperObject, /*PayeePanelImpl_IbanHelperTitle*/Txt.Get("PayeePanelImpl_IbanHelperTitle"),
				FormMode.OkCancel,
				null,
				Resource.Layout.ibanhelper,
				Intent.ActionView);
		}

		protected override void ShowCategoryHelper(FormTextComponent aTextComponent, Model aModel)
		{
			// The dialog is built only once, so its CategorySelected handler keeps writing to the
			// component passed on the first call.
			if (m_aCategoryPickerDialog == null)
			{
				m_aCategoryPickerDialog = new CategoryPickerDialog(Activity, m_aModel.Categories, null, PseudoCategories.None);
				m_aCategoryPickerDialog.CategorySelected += (sender2, e2)=>{ aTextComponent.Text = e2.CategoryFullName;};
			}
			m_aCategoryPickerDialog.ShowPicker(aTextComponent.Text);
		}

		public override void OnActivityResult(int nRequestCode, Android.App.Result nResultCode, Intent aIntent)
		{
			switch (nRequestCode)
			{
			case MainActivity.REQUESTCODE_IBANHELPERACTIVITY:
				if (nResultCode == Android.App.Result.Ok)
				{
					if (m_aIbanHelperObject != null)
					{
						UpdateIban(m_aIbanHelperObject);
						m_aIbanHelperObject = null;
					}
				}
				// Cleared on every result for this request code, including Cancel, so an abandoned
				// helper object is never applied later.
				m_aIbanHelperObject = null;
				break;
			}
		}
		
		/// <summary>
		/// Called when the ORDER button is tapped.
		/// </summary>
		private void OrderToolbarComponent_Click(object sender, EventArgs e)
		{
			Payee aPayee = (Payee)FormObject;
		
			// handle order
			m_aMainActivity.CreateNewMenu(Activity, aPayee, aPayee.Caption);
		}
		#endregion

		//-----------------------------------------------------------
		//- Private members
		//-----------------------------------------------------------
		
		#region Private members

		/// <summary>
		/// The associated activity.
		/// </summary>
		private	MainActivity	m_aMainActivity;
		/// <summary>
		/// The associated model.
		/// </summary>
		private Model	m_aModel;


		private IbanHelperObject m_aIbanHelperObject;

		/// <summary>
		/// The ORDER button toolbar component used to order for the current Payee.
		/// </summary>
		private FormToolbarComponent	m_aOrderToolbarComponent;

		private CategoryPickerDialog	m_aCategoryPickerDialog;

		#endregion
	}
}
