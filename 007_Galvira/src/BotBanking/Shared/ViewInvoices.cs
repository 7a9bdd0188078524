/*
 * Lists invoices from an InvoicesView and opens them for editing, deletes the checked ones and
 * creates new invoices through MainActivity.Payments. A checkable Show All menu item toggles the
 * model view's ShowAll flag. Changed events refill the items, the status line and the empty text.
 * OnTeardown unsubscribes and disposes the model view.
 */
using System;
using Android.Content;
using Android.Views;
using Android.Widget;
using Galvira.FinModel;
using Galvira.Forms;
using Galvira.BankingForms;
using Galvira.BankingViews;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;

namespace Galvira.BotBanking.Shared
{
	//---------------------------------------------------------------------------
	public sealed class ViewInvoices : ViewBase
	{
		#region Construction

		//-----------------------------------------------------------------------
		public ViewInvoices(IMainActivityLegacy aMainActivity)
			: base(aMainActivity, ViewID.Invoices, Resource.Layout.viewinvoices)
		{
		}

		#endregion

		#region Overrides

		//-----------------------------------------------------------------------
		public override IModelObjectView ModelView
		{
			get
			{
				return m_aModelView;
			}
		}

		//-----------------------------------------------------------------------
		protected override void OnSetup(ViewGroup aViewLayout)
		{
			ModelSession oSession = ModelSession.Singleton;

			m_aModelView = new InvoicesView(oSession.Model);
			m_aModelView.Changed += new EventHandler<EventArgs>(ModelView_Changed);

			// The adapter must exist before _UpdateAdapter fills it.
			m_aAdapter = new ModelObjectListAdapter();
			SetListAdapter(m_aAdapter, false);
			_UpdateAdapter();

			// Show All Menu Item
			m_aShowAllMenuItem = AddMenuItem(GetString(Resource.String.viewinvoices_showallmenuitem), (int)ViewMenuItemID.viewinvoices_showall, 0);
			// The check mark starts from the model view's ShowAll value, which stays the single
			// source of that state.
			m_aShowAllMenuItem.SetCheckable(true);
			m_aShowAllMenuItem.SetChecked(m_aModelView.ShowAll);

			// Delete starts with its enable flag false.
			EnableDeleteButton(true, false);
			this.EnablePrint(true);
		}

		//-----------------------------------------------------------------------
		protected override void OnTeardown()
		{
			if (m_aModelView != null)
			{
				m_aModelView.Changed -= new EventHandler<EventArgs>(ModelView_Changed);
				m_aModelView.Dispose();
				m_aModelView = null;
			}

			m_aAdapter = null;
			m_aShowAllMenuItem = null;
		}

		//-----------------------------------------------------------------------
		protected override ModelObject OnGetObject(int nPosition)
		{
			return m_aAdapter.GetObjectAt(nPosition);
		}

		//-----------------------------------------------------------------------
		protected override void OnAdd()
		{
			// A fresh Invoice of type Invoice is created over the model view's Model and opened in
			// a Change-mode form.
			Invoice oInvoice = new Invoice(m_aModelView.Model, InvoiceType.Invoice);
			MainActivity.Payments.ShowInvoice(oInvoice, FormMode.Change);
		}

		//-----------------------------------------------------------------------
		protected override void OnDelete()
		{
			ModelObjectList aModelObjectList = GetCheckedObjects();
			// Nothing checked means nothing to delete; unlike contacts, the checks are not cleared
			// before deleting.
			if (aModelObjectList == null || aModelObjectList.Count == 0)
			{
				return;
			}

			MainActivity.Payments.DeleteInvoices(aModelObjectList);
		}

		//-----------------------------------------------------------------------
		protected override void OnListItemClick(int nPosition)
		{
			// The cast assumes the adapter holds only Invoice objects; a null result opens
			// nothing.
			Invoice oInvoice = (Invoice)m_aAdapter.GetObjectAt(nPosition);
			if (oInvoice != null)
			{
				MainActivity.Payments.ShowInvoice(oInvoice, FormMode.Change);
			}
		}

		//-----------------------------------------------------------------------
		protected override void OnMenuItemClick(int nItemId)
		{
			if ((ViewMenuItemID)nItemId == ViewMenuItemID.viewinvoices_showall)
			{
				// The check mark is set from the value read back from the model view, so the menu
				// and the model view cannot drift apart.
				m_aModelView.ShowAll = !m_aModelView.ShowAll;
				m_aShowAllMenuItem.SetChecked(m_aModelView.ShowAll);
			}
			else
			{
				// Other IDs are passed on to the base class.
				base.OnMenuItemClick(nItemId);
			}
		}

		//-----------------------------------------------------------------------
		#endregion

		#region Model Events

		//-----------------------------------------------------------------------
		private void ModelView_Changed(object sender, EventArgs e)
		{
			_UpdateAdapter();
		}

		//-----------------------------------------------------------------------
		private void _UpdateAdapter()
		{
			m_aAdapter.SetItems(m_aModelView.GetObjects());
			// Status label and value are refreshed together with the items, so the status always
			// matches the list.
			m_aAdapter.SetStatus(m_aModelView.StatusLabel, m_aModelView.StatusValueDisplayString);
			SetEmptyText(m_aModelView.EmptyText);
		}

		//-----------------------------------------------------------------------
		#endregion

		#region Fields

		private InvoicesView				m_aModelView = null;
		private ModelObjectListAdapter		m_aAdapter = null;
		/// <summary>
		/// Kept so the toggle in OnMenuItemClick can update its check mark; it is nulled in
		/// OnTeardown.
		/// </summary>
		private IMenuItem					m_aShowAllMenuItem = null;

		#endregion
	}
}
