/*
 * Lists outbox orders from an OutboxView, turns its objects into list items with
 * ViewOutboxListItem.BuildListItems, and reloads them on every Changed event. Tapping an order
 * opens it through Payments together with Banking. In multi-select action mode a Send item is
 * added, enabled only while at least one order is checked and every checked order is Active, and
 * it sends the checked orders through Banking. m_aSendMenuItem exists only between
 * OnCreateActionMode and OnDestroyActionMode.
 */
namespace Galvira.BotBanking.Views
{
	using System;

	using Android.App;
	using Android.OS;
	using Android.Text;
	using Android.Util;
	using Android.Views;
	using Android.Widget;

	using Galvira.AppBase;
	using Galvira.BankingForms;
	using Galvira.BankingViews;
	using Galvira.Forms;
	using Galvira.FinModel;

	using AppCompatActivity = AndroidX.AppCompat.App.AppCompatActivity;
	using IModelObjectView = Galvira.BankingViews.IModelObjectView;
	using OutboxView = Galvira.BankingViews.OutboxView;


	// ************************************************************************
	//## --BEGIN CLASS--
	// ************************************************************************
	public class ViewOutboxFragment : ViewBaseFragment
	{
		// ========================================================================
		// Constants
		// ========================================================================

		private const int MENUID_ACTIONMODE_SEND = 100;


		// ========================================================================
		// Instance Variables
		// ========================================================================

		private OutboxView m_aModelView;
		/// <summary>
		/// Maps list positions back to orders with GetOrder, for both clicks and
		/// OnBankingGetObjectAt.
		/// </summary>
		private ListAdapters.ViewOutboxListAdapter m_aAdapter;

		/// <summary>
		/// Set in OnCreateActionMode and cleared in OnDestroyActionMode; _UpdateActionMode uses it,
		/// so it is valid only while an action mode is open.
		/// </summary>
		private IMenuItem m_aSendMenuItem;


		// ========================================================================
		// Constructors
		// ========================================================================

		// ------------------------------------------------------------------------
		//## --BEGIN CONSTRUCTOR--
		// ------------------------------------------------------------------------
		public ViewOutboxFragment() : base(Resource.Layout.viewoutbox_fragment)
		{
		}
		//## --END CONSTRUCTOR--


		// ========================================================================
		// Event Handlers
		// ========================================================================

		private void ModelView_Changed(object sender, EventArgs e)
		{
			// Each change rebuilds the whole list of items and the empty text.
			_UpdateAdapter();
		}


		// ========================================================================
		// Methods
		// ========================================================================

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		protected override IModelObjectView OnBankingCreateView(View aFragmentView, Bundle aSavedInstanceState)
		{
			// Built over the shared session model; OnBankingDestroyView removes this Changed
			// handler before it calls Dispose.
			m_aModelView = new OutboxView(ModelSession.Singleton.Model);
			m_aModelView.Changed += ModelView_Changed;

			m_aAdapter = new ListAdapters.ViewOutboxListAdapter();
			ListView.Adapter = m_aAdapter;
			// Fills the list once now rather than waiting for the first Changed event.
			_UpdateAdapter();

			EnableActionMode(true);

			return m_aModelView;
		}

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		protected override void OnBankingDestroyView()
		{
			// The null check lets a second destroy call pass without effect; the adapter needs
			// only its reference dropped.
			if (m_aModelView != null)
			{
				m_aModelView.Changed -= ModelView_Changed;
				m_aModelView.Dispose();
				m_aModelView = null;
			}
			m_aAdapter = null;
		}
		//## --END METHOD--

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		protected override void OnBankingListViewItemClick(int nPosition)
		{
			// Show details of item at the specified position
			OutboxOrder aOutboxOrder = m_aAdapter.GetOrder(nPosition);
            // When no order sits at this position, no form opens.
            if (aOutboxOrder != null)
            {
                // When Payments is null, the null-conditional call skips opening the order.
                Payments?.ShowOutboxOrder(aOutboxOrder, Banking);
            }
        }
		//## --END METHOD--

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		protected override ModelObject OnBankingGetObjectAt(int nPosition)
		{
			return m_aAdapter.GetOrder(nPosition);
		}
		//## --END METHOD--

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		public override bool OnCreateActionMode(ActionMode aActionMode, IMenu aMenu)
		{
			// Adds the item with group 0, ID MENUID_ACTIONMODE_SEND and order 100; it starts
			// disabled until a checked-state change runs _UpdateActionMode.
			m_aSendMenuItem = aMenu.Add(0, MENUID_ACTIONMODE_SEND, 100, Resource.String.viewoutbox_send);
			m_aSendMenuItem.SetIcon(Resource.Drawable.ic_tool_send);
			m_aSendMenuItem.SetShowAsAction(ShowAsAction.IfRoom);
			m_aSendMenuItem.SetEnabled(false);

			return base.OnCreateActionMode(aActionMode, aMenu);
		}
		//## --END METHOD--

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		public override void OnDestroyActionMode(ActionMode aActionMode)
		{
			// Dropping the reference keeps no menu item from an ended action mode.
			m_aSendMenuItem = null;

			base.OnDestroyActionMode(aActionMode);
		}
		//## --END METHOD--

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		public override void OnItemCheckedStateChanged(ActionMode aActionMode, int nPosition, long nID, bool fChecked)
		{
			// Every check or uncheck re-evaluates Send against the full set of checked orders, not
			// only this position.
			_UpdateActionMode();

			base.OnItemCheckedStateChanged(aActionMode, nPosition, nID, fChecked);
		}
		//## --END METHOD--

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		public override bool OnActionItemsClicked(ActionMode aActionMode, int[] vnItemPositions, int nMenuItemID)
		{
			// Only the Send ID is handled here; every other ID goes to the base class.
			if (nMenuItemID == MENUID_ACTIONMODE_SEND)
			{
				// Send orders
				ModelObjectList vOrders = GetObjects(vnItemPositions);
				// GetObjects turns the positions into orders and they are cast to OutboxOrder;
				// true is returned without finishing the action mode.
				Banking.SendOrders(vOrders.ToTypedArray<OutboxOrder>());
				return true;
			}

			return base.OnActionItemsClicked(aActionMode, vnItemPositions, nMenuItemID);
		}
		//## --END METHOD--


		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		private void _UpdateAdapter()
		{
			// The orders are wrapped by BuildListItems before they reach the adapter, and GetOrder
			// reads orders back from those built items.
			m_aAdapter.SetItems(ListAdapters.ViewOutboxListItem.BuildListItems(m_aModelView.GetObjects()));
			SetEmptyText(m_aModelView.EmptyText);
		}
		//## --END METHOD--

		// ------------------------------------------------------------------------
		//## --BEGIN METHOD--
		// ------------------------------------------------------------------------
		private void _UpdateActionMode()
		{
			// A null or empty checked list disables Send.
			ModelObjectList vOrders = GetCheckedObjects();
			if (vOrders == null || vOrders.Count == 0)
			{
				m_aSendMenuItem.SetEnabled(false);
				return;
			}

			// A single order that is not Active disables Send for the whole selection; for
			// example, two Active orders and one in another state give disabled, while three
			// Active orders give enabled.
			foreach (OutboxOrder aOrder in vOrders)
			{
				if (aOrder.State != OutboxOrderState.Active)
				{
					m_aSendMenuItem.SetEnabled(false);
					return;
				}
			}
			m_aSendMenuItem.SetEnabled(true);
		}
		//## --END METHOD--

	}
	// ************************************************************************
	//## --END CLASS--
	// ************************************************************************

}
