/*
 * Lists the model's mandates. A MandatesView built on the session model feeds a
 * ViewMandatesListAdapter. Each Changed event from that view pushes the objects, the status label
 * and value, and the empty text into the adapter again. Tapping a row opens that mandate for
 * editing, and teardown unsubscribes from and disposes the model view.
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
using Galvira.Printing;
using Galvira.FinModel;

namespace Galvira.Banking
{
	/// =========================================================================
	public sealed class ViewMandates : ViewBase
	{
		private MandatesView m_aModelView;
		private ViewMandatesListAdapter m_aAdapter;

		/// ========================================================================
		public ViewMandates(IMainActivityLegacy aMainActivity)
				: base(aMainActivity, ViewID.Mandates, Resource.Layout.viewmandates)
		{ }

		/// =======================================================================
		protected override void OnSetup(ViewGroup aViewLayout)
		{
			Model aModel = ModelSession.Singleton.Model;

			m_aModelView = new MandatesView(aModel);
			// Subscribed before the first _UpdateAdapter call, so every later model change
			// refreshes the list.
			m_aModelView.Changed += new EventHandler<ModelCollectionChangedEventArgs>(ModelView_Changed);

			m_aAdapter = new ViewMandatesListAdapter();

			SetListAdapter(m_aAdapter);
			_UpdateAdapter();

			// Deletion stays disabled for this list.
			EnableDeleteButton(false);
		}

		public override IModelObjectView ModelView
		{ get{ return m_aModelView; } }

		protected override void OnTeardown()
		{
			if (m_aModelView != null)
			{
				// A fresh delegate instance still removes the earlier subscription, because
				// delegates compare by target and method.
				m_aModelView.Changed -= new EventHandler<ModelCollectionChangedEventArgs>(ModelView_Changed);
				m_aModelView.Dispose();
				m_aModelView = null;
			}
			m_aAdapter = null;
		}

		protected override ModelObject OnGetObject(int nPosition)
		{
			return m_aAdapter.GetObjectAt(nPosition);
		}

		protected override void OnListItemClick(int nPosition)
		{
			Mandate aMandate = (Mandate) m_aAdapter.GetObjectAt(nPosition);
			// A position with no object yields null, and nothing opens.
			if (aMandate != null)
			{
				MainActivity.Payments.ShowMandate(aMandate, FormMode.Edit);
			}
		}

		private void ModelView_Changed(object sender, EventArgs e)
		{
			_UpdateAdapter();
		}

		private void _UpdateAdapter()
		{
			m_aAdapter.SetItems(m_aModelView.GetObjects());
			m_aAdapter.SetStatus(m_aModelView.StatusLabel, m_aModelView.StatusValueDisplayString);
			SetEmptyText(m_aModelView.EmptyText);
		}

	}
}
