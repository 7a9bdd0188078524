/*
 * Shows outbox orders and sends them. An OutboxView on the session model supplies the orders,
 * which are rebuilt into list items for a ViewOutboxListAdapter on each Changed event. A send
 * command from that view drives the floating action button: its EnabledChanged event reruns FAB
 * setup, and a FAB click executes it. A separate toolbar send button sends only the checked
 * orders. That button is enabled only when at least one order is checked and every checked order
 * is ReadyToSend.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using Galvira.BankingForms;
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Printing;
using Android.Support.Design.Widget;

namespace Galvira.Banking
{
	/// =========================================================================
	public sealed class ViewOutbox : ViewBase
	{
		private OutboxView m_aModelView;
		/// <summary>
		/// Obtained from the model view for the banking controller. It is disposed in teardown
		/// together with its handler.
		/// </summary>
		private ICommand m_aSendReceiveCommand;

		private ViewOutboxListAdapter m_aOutboxListAdapter;

		private Button m_aSendButton;


		/// ========================================================================
		public ViewOutbox(IMainActivityLegacy aMainActivity)
				: base(aMainActivity, ViewID.Outbox, Resource.Layout.viewoutbox)
		{ }

		/// =======================================================================
		protected override void OnSetup(ViewGroup aViewLayout)
		{
			m_aModelView = new OutboxView(ModelSession.Singleton.Model);
			m_aModelView.Changed += new EventHandler<ModelCollectionChangedEventArgs>(ModelView_Changed);

			m_aSendReceiveCommand = m_aModelView.GetSendOrdersCommand(MainActivity.Banking);
			m_aSendReceiveCommand.EnabledChanged += new EventHandler(SendReceiveCommand_EnabledChanged);

			EnablePrint(true);

			m_aOutboxListAdapter = new ViewOutboxListAdapter();

			SetListAdapter(m_aOutboxListAdapter);
			_UpdateAdapter();

			// The layout passed to OnSetup must contain viewoutbox_sendbutton, or the cast result
			// is null and the Click subscription fails.
			m_aSendButton = (Button) aViewLayout.FindViewById(Resource.Id.viewoutbox_sendbutton);
			m_aSendButton.Click += SendButton_Click;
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
			if (m_aSendReceiveCommand != null)
			{
				m_aSendReceiveCommand.EnabledChanged -= new EventHandler(SendReceiveCommand_EnabledChanged);
				m_aSendReceiveCommand.Dispose();
				m_aSendReceiveCommand = null;
			}

			m_aOutboxListAdapter = null;

			if (m_aSendButton != null)
			{
				m_aSendButton.Click -= SendButton_Click;
				m_aSendButton = null;
			}
		}


		protected override ModelObject OnGetObject(int nPosition)
		{
			return m_aOutboxListAdapter.GetOrder(nPosition);
		}

		protected override void OnSetupFAB(FloatingActionButton aFAB)
		{
			// The FAB is shown or hidden from the command's current enabled state. This runs again
			// whenever that state changes.
			aFAB.Visibility = m_aSendReceiveCommand.Enabled
						? ViewStates.Visible : ViewStates.Gone;
		}

		protected override void OnFABClick()
		{
			m_aSendReceiveCommand.Execute();
		}

		protected override void OnListItemClick(int nPosition)
		{
			OutboxOrder aOrder = m_aOutboxListAdapter.GetOrder(nPosition);
			if (aOrder != null)
			{
				MainActivity.Payments.ShowOutboxOrder(aOrder, MainActivity.Banking);
			}

		}

		/// <summary>
		/// Example: with three checked orders where the second is not ReadyToSend, the loop
		/// disables the button at the second order and returns. With nothing checked, the button is
		/// disabled as well.
		/// </summary>
		protected override void OnUpdateSelectionContext()
		{
			ModelObjectList aList = GetCheckedObjects();
			if (aList == null || aList.Count == 0)
			{
				EnableToolbarButton(m_aSendButton, false);
				return;
			}

			for (int nObject = 0; nObject < aList.Count; ++nObject)
			{
				OutboxOrder aOrder = (OutboxOrder) aList[nObject];
				if (aOrder == null || aOrder.State != OutboxOrderState.ReadyToSend)
				{
					EnableToolbarButton(m_aSendButton, false);
					return;
				}
			}

			EnableToolbarButton(m_aSendButton, true);
		}

		private void ModelView_Changed(object sender, EventArgs e)
		{
			_UpdateAdapter();
		}

		private void SendReceiveCommand_EnabledChanged(object sender, EventArgs e)
		{
			SetupFAB();
		}

		private void SendButton_Click(object sender, EventArgs e)
		{
			_SendOutboxOrder();
		}

		private void _UpdateAdapter()
		{
			// Model objects are turned into list rows before they reach the adapter.
			ViewOutboxListItem[] aListItems = ViewOutboxListItem.BuildListItems(m_aModelView.GetObjects());
			m_aOutboxListAdapter.SetItems(aListItems);
			SetEmptyText(m_aModelView.EmptyText);
		}

		private void _SendOutboxOrder()
		{
			ModelObjectList aList = GetCheckedObjects();
			if (aList == null || aList.Count == 0)
			{
				return;
			}

			// Empty or missing selections have already returned, so SendOrders receives at least
			// one order.
			MainActivity.Banking.SendOrders(aList.ToTypedArray<OutboxOrder>());
		}

	}
}
