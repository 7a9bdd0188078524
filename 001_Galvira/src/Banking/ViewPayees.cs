/*
 * Lists the model's payees and lets the user add, open, delete, print or convert them. OnSetup
 * enables the add button, binds the toolbar and hooks its handlers, and OnTeardown unhooks them
 * and clears the fields. The add button and the plus item both open a form in New mode for a fresh
 * Payee. Clicking a row opens that payee in EditDone mode. The conversion action asks for
 * confirmation, then calls SepaConvert on each checked payee and reports how many succeeded.
 * Delete, print and convert are enabled exactly when at least one row is checked.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Views;
using Android.Widget;
using Java.Lang;

using Galvira.BotUtil;
using Galvira.Forms;
using Galvira.FinModel;
using Android.Content.PM;

namespace Galvira.Banking
{
	// ----------------------------------------------------------------------------
	/// <summary>
	/// View of the payees.
	/// </summary>

	sealed internal class ViewPayees : ViewBase
	{
		/// <summary>
		/// The payee collection is taken from the model once, at construction, and kept through
		/// teardown.
		/// </summary>
		Payees m_vPayees;
		PayeeListAdapter m_aAdapter;
		TextView m_aNumberOfElementsTextView;
		ImageButton m_aDeleteImageButton;
		ImageButton m_aPrintImageButton;
		Button m_aSepaButton;

		// --------------------------------------------------------------------
		// Constructor
		//

		internal ViewPayees(MainActivity aMainActivity)
			: base(aMainActivity, ViewID.Payees, Resource.Layout.View_Payees)
		{
			m_vPayees = aMainActivity.Model.Payees;
		}

		// --------------------------------------------------------------------
		// At show/hide
		//

		protected override void OnSetup(Acct aAcct, ViewGroup aViewLayout)
		{
			// Adding is always allowed in this view.
			EnableAddButton(true);

			m_aNumberOfElementsTextView = aViewLayout.FindViewById<TextView>(Resource.Id.listview_edit_element_text_view);
			m_aDeleteImageButton = aViewLayout.FindViewById<ImageButton>(Resource.Id.payees_delete_image_button);
			// Each handler hooked here is removed in OnTeardown with an equal delegate over the
			// same method.
			m_aDeleteImageButton.Click += new System.EventHandler(DeleteImageButton_Click);

			m_aPrintImageButton = aViewLayout.FindViewById<ImageButton>(Resource.Id.payees_print_image_button);
			m_aPrintImageButton.Click += new System.EventHandler(PrintImageButton_Click);

			m_aSepaButton = aViewLayout.FindViewById<Button>(Resource.Id.sepa_button);
			m_aSepaButton.Click += new System.EventHandler(SepaButton_Click);
		}

		// ----------------------------------------------------------------------------
		/// <summary>
		/// Remove views, set variables null to ensure garbage collection on all views.
		/// </summary>
		/// <remarks>
		/// Views that have event handlers will lead to memory leaks, due to closure.
		/// We want to ensure garbage collection now, so we explicitly null those
		/// variables here in our views.
		/// Never null view variables in the base class, children have special handling
		/// outside of the scope of our generic base view scheme. And the base class
		/// variables shouldn't survive to the next view.
		/// </remarks>

		protected override void OnTeardown()
		{
			m_aAdapter = null;
			m_aNumberOfElementsTextView = null;

			// The handler is unhooked before the field is nulled, so the button no longer
			// references this view.
			m_aDeleteImageButton.Click -= new System.EventHandler(DeleteImageButton_Click);
			m_aDeleteImageButton = null;

			m_aPrintImageButton.Click -= new System.EventHandler(PrintImageButton_Click);
			m_aPrintImageButton = null;

			m_aSepaButton.Click -= new System.EventHandler(SepaButton_Click);
			m_aSepaButton = null;
		}

		// ----------------------------------------------------------------------------

		protected override void OnRefresh(bool fFullRefresh)
		{
			if (fFullRefresh || m_aAdapter == null)
			{
				// The adapter reads the payee collection directly and uses the given row layout.
				// It is rebuilt on a full refresh or after OnTeardown nulled it.
				m_aAdapter = new PayeeListAdapter(MainActivity.LayoutInflater, m_vPayees, Resource.Layout.ViewPayeeListItem);
				SetListAdapter(m_aAdapter, null);
			}
			else
			{
				// Otherwise the existing adapter just redraws from the same collection.
				m_aAdapter.NotifyDataSetChanged();
			}
		}

		// ----------------------------------------------------------------------------

		protected override ModelObject OnGetObject(int nPosition)
		{
			return m_aAdapter.GetPayeeAt(nPosition);
		}

		// --------------------------------------------------------------------
		// Input
		//

		protected override void OnAdd()
		{
			_AddPayee();
		}

		protected override void OnPlusItemClick()
		{
			_AddPayee();
		}

		protected override void OnListItemClick(int nPosition)
		{
			// The row position is resolved to a payee, which is opened in a form built on that
			// payee's model.
			Payee aPayee = m_aAdapter.GetPayeeAt(nPosition);

			var aPanel = new PayeePanelImpl(MainActivity, aPayee.Model);

			MainActivity.ShowPrintableObject(
				 6,
				 aPanel,
				 aPayee,
				 GetString(Resource.String.Payee),
				 FormMode.EditDone,
				 0);
		}

		// ----------------------------------------------------------------------------

		protected override void OnChoiceModeChanged(Android.Widget.ChoiceMode nChoiceMode)
		{
			if (nChoiceMode == ChoiceMode.Multiple)
			{
				_UpdateSelectionBar();
				_UpdateContextToolbar();
			}
		}

		// ----------------------------------------------------------------------------

		protected override void OnCheckedItemChanged(int nPosition)
		{
			_UpdateSelectionBar();
			_UpdateContextToolbar();
		}

		// --------------------------------------------------------------------
		// Input events
		//

		private void DeleteImageButton_Click(object sender, System.EventArgs e)
		{
			_DeletePayees();
		}

		private void PrintImageButton_Click(object sender, System.EventArgs e)
		{
			PrintPDF(ViewID.Payees);
		}

		private void SepaButton_Click(object sender, System.EventArgs e)
		{
			_SepaConversion();
		}

		// --------------------------------------------------------------------
		// Operations
		//

		private void _AddPayee()
		{
			// The new payee is built against the collection's model and handed to the form. This
			// method does not add it to m_vPayees itself.
			var aPayee = new Payee(m_vPayees.Model);

			var aPanel = new PayeePanelImpl(MainActivity, aPayee.Model);

			MainActivity.ShowPrintableObject(
				 5,
				 aPanel,
				 aPayee,
				 GetString(Resource.String.NewPayee),
				 FormMode.New,
				 0);
		}

		// ----------------------------------------------------------------------------

		private void _DeletePayees()
		{
			ModelObjectList vModelObjectList = GetCheckedObjects();
			// A null list means nothing is checked, so no delete dialog is shown.
			if (vModelObjectList == null)
			{
				return;
			}

			MainActivity.DeleteObjects(MainActivity, m_vPayees, vModelObjectList, Resource.String.ConfirmDeleteObjects);
		}

		// ----------------------------------------------------------------------------

		private void _SepaConversion()
		{
			ModelObjectList vModelObjectList = GetCheckedObjects();
			if (vModelObjectList == null)
			{
				return;
			}

			// The checked list is captured when the dialog opens. The callback converts exactly
			// that selection once the user confirms.
			BotDialogs.Confirm(MainActivity, null, Resource.String.ConfirmConvertBetalprofilePayee, (sender, args) =>
			{
				int cConvertedSepa = 0;

				foreach (Payee aPayee in vModelObjectList)
				{
					// Only payees whose SepaConvert returns true are counted. With 3 checked and 2
					// converted, the message reports 2.
					if (aPayee.SepaConvert())
						cConvertedSepa += 1;
				}

				// The activity is refreshed before the summary is shown, so the list already
				// reflects the converted payees.
				MainActivity.Refresh(MainActivity.RefreshReason.ModelObjectChanged);
				// The count serves both as the plural selector and as the format argument.
				BotDialogs.Info(MainActivity, MainActivity.Resources.GetQuantityString(Resource.String.SepaPayeesConvert, cConvertedSepa, cConvertedSepa), null);
			});
		}

		// ----------------------------------------------------------------------------
		// Helpers
		//

		void _UpdateSelectionBar()
		{
			int cChecked = GetCheckedItemCount();
			m_aNumberOfElementsTextView.Text = MainActivity.Resources.GetQuantityString(Resource.String.NObjectsChecked, cChecked, cChecked);
		}

		void _UpdateContextToolbar()
		{
			// Delete, print and SEPA conversion share the same rule: they are enabled for one or
			// more checked rows.
			int cChecked = GetCheckedItemCount();

			EnableToolbarButton(m_aDeleteImageButton, cChecked > 0, true);
			EnableToolbarButton(m_aPrintImageButton, cChecked > 0, true);
			EnableToolbarButton(m_aSepaButton, cChecked > 0, true);
		}

	}
}
