/*
 * Lists payers using the same layout and PayeeListAdapter as the payee list, restricted to the
 * Payer type with ActionNone. Search text goes into the view's PayerFilter. A click on a position
 * whose action is ActionNew adds a payer, and any other click opens that payer for editing. The
 * model view is re-read into the adapter on each Changed event and disposed in teardown.
 */
using System;
using Android.App;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Galvira.BankingForms;
using Galvira.Forms;
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Printing;

namespace Galvira.Banking
{
	/// =========================================================================
	public sealed class ViewPayers : ViewBase
	{
		private PayersView m_aModelView;
		private PayeeListAdapter m_aAdapter;

		/// ========================================================================
		public ViewPayers(IMainActivityLegacy aMainActivity)
				: base(aMainActivity, ViewID.Payers, Resource.Layout.viewpayees)
		{ }

		/// =======================================================================
		protected override void OnSetup(ViewGroup aViewLayout)
		{
			m_aModelView = new PayersView(ModelSession.Singleton.Model);
			m_aModelView.Changed += new EventHandler<ModelCollectionChangedEventArgs>(ModelView_Changed);

			// Unlike the payee list, the adapter receives only PayeeTypes.Payer and ActionNone,
			// while the click handler still tests for ActionNew.
			m_aAdapter = new PayeeListAdapter(this.MainActivity.Payments,
						ModelSession.Singleton.Model.Payees, PayeeTypes.Payer, PayeeListAdapterFlags.ActionNone);

			SetListAdapter(m_aAdapter);
			_UpdateAdapter();

			EnableSearch(true);
			EnablePrint(true);
		}

		public override IModelObjectView ModelView
		{ get{ return m_aModelView; } }

		protected override void OnTeardown()
		{
			if (m_aModelView != null)
			{
				m_aModelView.Changed -= new EventHandler<ModelCollectionChangedEventArgs>(ModelView_Changed);
				m_aModelView.Dispose();
				m_aModelView = null;
			}

			m_aAdapter = null;
		}

		protected override ModelObject OnGetObject(int nPosition)
		{
			return m_aAdapter.GetPayeeAt(nPosition);
		}

		protected override void OnAdd()
		{
			// New payers are Payee objects created with PayeeTypes.Payer and opened in edit mode.
			MainActivity.Payments.ShowPayee(
					new Payee(m_aModelView.Model, PayeeTypes.Payer), FormMode.Edit);
		}

		protected override void OnDelete()
		{
			ModelObjectList aList = GetCheckedObjects();
			if (aList == null || aList.Count == 0)
			{
				return;
			}

			// The checked objects go to DeletePayers rather than DeletePayees, with a null second
			// argument.
			MainActivity.Payments.DeletePayers(aList, null);
		}

		protected override void OnListItemClick(int nPosition)
		{
			if (m_aAdapter.GetActionAt(nPosition) == PayeeListAdapterFlags.ActionNew)
			{
				OnAdd();
				return;
			}

			Payee aPayer = m_aAdapter.GetPayeeAt(nPosition);
			if (aPayer != null)
			{
				MainActivity.Payments.ShowPayee(aPayer, FormMode.Edit);
			}

		}

		protected override bool OnSearchTextChange(string sSearchText)
		{
			m_aModelView.PayerFilter = sSearchText;

			return true;
		}

		private void ModelView_Changed(object sender, EventArgs e)
		{
			_UpdateAdapter();
		}

		private void _UpdateAdapter()
		{
			// Called once at setup and again for each Changed event, which is also how filter
			// changes reach the list.
			m_aAdapter.SetPayees(m_aModelView.GetObjects());
			SetEmptyText(m_aModelView.EmptyText);
		}

	}
}
