/*
 * Lists payees with search, printing, add and delete. A PayeesView on the session model supplies
 * the payees, which are set into a PayeeListAdapter again on every Changed event. Search text goes
 * into the view's PayeeFilter. A click first checks whether the position holds an action (new
 * payee, capture QR code, capture photo) before falling back to opening the payee for editing.
 */
using System;
using Android.App;
using Android.Content;
using Android.Database;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Net;
using Galvira.BankingForms;
using Galvira.Forms;
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Printing;

namespace Galvira.Banking
{
	/// =========================================================================
	public sealed class ViewPayees : ViewBase
	{
		private PayeesView m_aModelView;
		private PayeeListAdapter m_aAdapter;

		/// ========================================================================
		public ViewPayees(IMainActivityLegacy aMainActivity)
				: base(aMainActivity, ViewID.Payees, Resource.Layout.viewpayees)
		{ }

		/// =======================================================================
		protected override void OnSetup(ViewGroup aViewLayout)
		{
			m_aModelView = new PayeesView(ModelSession.Singleton.Model);
			m_aModelView.Changed += new EventHandler<ModelCollectionChangedEventArgs>(ModelView_Changed);

			// The adapter gets the Payments controller, the model's payee collection, the view's
			// payee types and ActionsAll. The click handler tests against that flag set.
			m_aAdapter = new PayeeListAdapter(this.MainActivity.Payments,
					ModelSession.Singleton.Model.Payees, m_aModelView.PayeeTypes, PayeeListAdapterFlags.ActionsAll);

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
			// Opens a newly constructed payee of type Payee in edit mode.
			MainActivity.Payments.ShowPayee(
					new Payee(m_aModelView.Model, PayeeTypes.Payee), FormMode.Edit);
		}

		protected override void OnDelete()
		{
			ModelObjectList aList = GetCheckedObjects();
			if (aList == null || aList.Count == 0)
			{
				return;
			}

			MainActivity.Payments.DeletePayees(aList, null);
		}

		protected override void OnListItemClick(int nPosition)
		{
			// Each of the three actions returns before the payee lookup, so an action row never
			// opens a payee form.
			PayeeListAdapterFlags nAction = m_aAdapter.GetActionAt(nPosition);
			if (nAction == PayeeListAdapterFlags.ActionNew)
			{
				OnAdd();
				return;
			}
			if (nAction == PayeeListAdapterFlags.ActionCaptureQRCode)
			{
				MainActivity.CapturePayeeQRCode();
				return;
			}
			if (nAction == PayeeListAdapterFlags.ActionCapturePhoto)
			{
				MainActivity.CapturePayeePhoto();
				return;
			}

			Payee aPayee = m_aAdapter.GetPayeeAt(nPosition);
			if (aPayee != null)
			{
				MainActivity.Payments.ShowPayee(aPayee, FormMode.Edit);
			}
		}

		protected override bool OnSearchTextChange(string sSearchText)
		{
			// Only the filter is set here. The list itself is refreshed solely through the model
			// view's Changed handler, and returning true reports the text as handled.
			m_aModelView.PayeeFilter = sSearchText;

			return true;
		}

		private void ModelView_Changed(object sender, EventArgs e)
		{
			_UpdateAdapter();
		}

		private void _UpdateAdapter()
		{
			m_aAdapter.SetPayees(m_aModelView.GetObjects());
			SetEmptyText(m_aModelView.EmptyText);
		}

	}
}
