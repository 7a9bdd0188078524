/*
 * Lists online traces from the session model in a list adapter and opens the tapped trace. The
 * adapter is refilled, and the empty text reset, each time the traces view raises Changed. A
 * single menu item runs a banking test against the traces view's model.
 */
using System;

using Android.Views;
using Java.Lang;

using Galvira.BankingViews;
using Galvira.BotBanking.ListAdapters;
using Galvira.FinModel;
using IModelObjectView = Galvira.BankingViews.IModelObjectView;

namespace Galvira.BotBanking.Shared
{
	public sealed class ViewTraces : ViewBase
	{
		#region Fields

		private OnlineTracesView m_aModelView;
		private ViewTracesListAdapter m_aAdapter;


		#endregion


		#region Construction

		public ViewTraces(IMainActivityLegacy aMainActivity)
			: base(aMainActivity, ViewID.Traces, Resource.Layout.viewtraces)
		{
		}


		protected override void OnSetup(ViewGroup aViewLayout)
		{
			m_aModelView = new OnlineTracesView(ModelSession.Singleton.Model);
			m_aModelView.Changed += ModelView_Changed;

			m_aAdapter = new ViewTracesListAdapter();
			// Seeds the adapter and empty text once here; later updates arrive through
			// ModelView_Changed.
			m_aAdapter.SetItems(m_aModelView.GetObjects());
			SetListAdapter(m_aAdapter, false);
			SetEmptyText(m_aModelView.EmptyText);

			IMenuItem menuItem = AddMenuItem(GetString(Resource.String.viewtraces_testmenuitem), MENUID_TEST);
			menuItem.SetIcon(Resource.Drawable.ic_empty);
			// Requests that the test item always appear in the action bar rather than in the
			// overflow menu.
			menuItem.SetShowAsAction(ShowAsAction.Always);
		}


		public override IModelObjectView ModelView => m_aModelView;


		/// <summary>
		/// Unsubscribing before disposing ensures Changed no longer refills an adapter that is
		/// being released.
		/// </summary>
		protected override void OnTeardown()
		{
			if (m_aModelView != null) {
				m_aModelView.Changed -= ModelView_Changed;
				m_aModelView.Dispose();
				m_aModelView = null;
			}

			m_aAdapter = null;
		}

		#endregion


		#region ViewBase methods

		protected override ModelObject OnGetObject(int nPosition)
		{
			return m_aAdapter.GetTraceAt(nPosition);
		}


		protected override void OnListItemClick(int nPosition)
		{
			OnlineTrace aTrace = m_aAdapter.GetTraceAt(nPosition);
			if (aTrace != null) {
				MainActivity.ShowTrace(aTrace);
			}
		}


		protected override void OnMenuItemClick(int nItemId)
		{
			MainActivity.Banking.Test(m_aModelView.Model);
		}


		private void ModelView_Changed(object sender, EventArgs e)
		{
			m_aAdapter.SetItems(m_aModelView.GetObjects());
			SetEmptyText(m_aModelView.EmptyText);
		}

		#endregion
	}
}
