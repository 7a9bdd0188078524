/*
 * Lists the model's online traces: an OnlineTracesView supplies the items, its Changed event
 * reloads the adapter and the empty text, and tapping a row opens that trace. One menu item,
 * always shown in the action bar, runs the banking test.
 */
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Galvira.AndroidControls;
using Galvira.BankingForms;
using Galvira.FinModel;

namespace Galvira.Banking
{
	public sealed class ViewTraces : ViewBase
	{
		public ViewTraces(IMainActivityLegacy aMainActivity)
			: base(aMainActivity, ViewID.SYSTEM_TRACES, Resource.Layout.viewtraces) { }

        protected override void OnSetup(ViewGroup aViewLayout)
		{
			m_aModelView = new OnlineTracesView(ModelSession.Singleton.Model);
			m_aModelView.Changed += ModelView_Changed;
			m_aAdapter = new ViewTracesListAdapter();
			// Loads the current traces now, since later reloads happen only on Changed.
			m_aAdapter.SetItems(m_aModelView.GetObjects());
			SetListAdapter(m_aAdapter);
			SetEmptyText(m_aModelView.EmptyText);

			// Test
			IMenuItem aIdMenuItem = AddMenuItem(GetString(Resource.String.viewtraces_testmenuitem), MENUID_TEST);
			aIdMenuItem.SetIcon(Resource.Drawable.ic_empty);
			aIdMenuItem.SetShowAsAction(ShowAsAction.Always);
		}

		public override IModelObjectView ModelView
		{
			get { return (m_aModelView); }
		}

		protected override void OnTeardown()
		{
			// Unhooks and disposes the traces view so its changes no longer reload this list.
			if (m_aModelView != null) { m_aModelView.Changed -= ModelView_Changed; m_aModelView.Dispose(); m_aModelView = null; }
			m_aAdapter = null;
		}

        protected override ModelObject OnGetObject(int nPosition)
        {
			// Rows map to trace objects through the adapter.
			return (m_aAdapter.GetTraceAt(nPosition));
        }

		protected override void OnListItemClick(int nPosition)
		{
			OnlineTrace aTrace = m_aAdapter.GetTraceAt(nPosition);
			if (aTrace != null) { MainActivity.ShowTrace(aTrace); }
		}

		protected override void OnMenuItemClick(int nItemId)
		{
			// Only one menu item is added, so any item ID runs the test.
			MainActivity.Banking.Test();
		}

		private void ModelView_Changed(object sender, System.EventArgs e)
		{
			m_aAdapter.SetItems(m_aModelView.GetObjects());
			SetEmptyText(m_aModelView.EmptyText);
		}

		// Private members
		private OnlineTracesView m_aModelView;
		private ViewTracesListAdapter m_aAdapter;
	}
}
