/*
 * Shows the outbox orders as one list, walking the outbox from its last index to its first and
 * placing a date separator row before each run of orders that share an entry date. OnSetup binds
 * the toolbar buttons and hooks their click handlers, and OnTeardown unhooks them and drops the
 * references. OnRefresh builds the flat row list and hands it to a ViewOutboxListAdapter, and
 * every list position is later resolved back to an order through that adapter. Each change to the
 * checked rows updates the count label and the toolbar. Send is enabled only while every checked
 * order is Failed or Active.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using System.Collections.Generic;
using System.Linq;

using Galvira.BotUtil;
using Galvira.Forms;
using Galvira.Swift;
using Galvira.FinModel;

namespace Galvira.Banking
{
	// ----------------------------------------------------------------------------
	/// <summary>
	/// View of the outbox.
	/// </summary>

	sealed internal class ViewOutbox : ViewBase
	{
		/// <summary>
		/// Taken from the model once, in the constructor. Unlike the view fields, it is not cleared
		/// in OnTeardown.
		/// </summary>
		Outbox m_aOutbox;
		/// <summary>
		/// Rebuilt on a full refresh, or whenever it is null. OnTeardown nulls it, so the first
		/// refresh after a new OnSetup always builds a fresh row list.
		/// </summary>
		ViewOutboxListAdapter m_aOutboxListAdapter;
		TextView m_aNumberOfElementsTextView;
		ImageButton m_aDeleteImageButton;
		ImageButton m_aPrintImageButton;
		Button m_aSendButton;

		// --------------------------------------------------------------------
		// Constructor
		//

		internal ViewOutbox(MainActivity aMainActivity)
			: base(aMainActivity, ViewID.Outbox, Resource.Layout.View_Outbox)
		{
			m_aOutbox = aMainActivity.Model.Outbox;
		}

		// --------------------------------------------------------------------
		// At show/hide
		//

		protected override void OnSetup(Acct aAcct, ViewGroup aViewLayout)
		{
			// All view references are looked up again on each OnSetup, because OnTeardown clears
			// them.
			m_aNumberOfElementsTextView = aViewLayout.FindViewById<TextView>(Resource.Id.listview_edit_element_text_view);
			m_aDeleteImageButton = aViewLayout.FindViewById<ImageButton>(Resource.Id.delete_image_button);
			// Every handler attached here must be removed in OnTeardown. A new EventHandler over
			// the same instance method compares equal to this one, so the later -= removes it.
			m_aDeleteImageButton.Click += new System.EventHandler(DeleteImageButton_Click);

			m_aPrintImageButton = aViewLayout.FindViewById<ImageButton>(Resource.Id.print_image_button);
			m_aPrintImageButton.Click += new System.EventHandler(PrintImageButton_Click);

			m_aSendButton = aViewLayout.FindViewById<Button>(Resource.Id.send_image_button);
			m_aSendButton.Click += new System.EventHandler(SendImageButton_Click);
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
			m_aOutboxListAdapter = null;
			m_aNumberOfElementsTextView = null;
			// The handler is unhooked before the field is cleared, because the button would
			// otherwise keep this view reachable through the delegate.
			m_aDeleteImageButton.Click -= new System.EventHandler(DeleteImageButton_Click);
			m_aDeleteImageButton = null;
			m_aPrintImageButton.Click -= new System.EventHandler(PrintImageButton_Click);
			m_aPrintImageButton = null;
			m_aSendButton.Click -= new System.EventHandler(SendImageButton_Click);
			m_aSendButton = null;
		}

		// ----------------------------------------------------------------------------

		protected override void OnRefresh(bool fFullRefresh)
		{
			// The row list is a snapshot taken at rebuild time. The else branch only redraws the
			// existing rows, so it picks up changed order states, but orders added to or removed
			// from the outbox show only after a full rebuild.
			if (fFullRefresh || m_aOutboxListAdapter == null)
			{
				// The capacity covers the worst case, one separator per order. For example, 5
				// orders with 5 different dates give 10 rows.
				var vItems = new List<ViewOutboxListItem>(m_aOutbox.Count * 2);
				// Starting from NullDate makes the first order open a separator, unless its
				// EntryDate equals NullDate.
				SwiftDate tCurrentDate = SwiftDate.NullDate;
				int cOrders = 0;
				// The walk runs backwards, so the outbox's last element becomes the top row.
				for (int i = m_aOutbox.Count - 1; i >= 0; i--)
				{
					OutboxOrder aOrder = m_aOutbox[i];

					// Mix in date separators.
					if (aOrder.EntryDate != tCurrentDate)
					{
						tCurrentDate = aOrder.EntryDate;
						vItems.Add(new ViewOutboxListItem(ViewOutboxListItemType.Separator, aOrder));
						// Resets the parity, so the first order after each separator has Alternate
						// false.
						cOrders = 0;
					}

					// Alternate follows parity within a date group. Three orders under one date
					// get false, true, false.
					var tItem = new ViewOutboxListItem(ViewOutboxListItemType.Object, aOrder, (cOrders & 1) != 0);
					vItems.Add(tItem);
					cOrders++;
				}

				m_aOutboxListAdapter = new ViewOutboxListAdapter(MainActivity, vItems);
				SetListAdapter(m_aOutboxListAdapter, null);
			}
			else
			{
				m_aOutboxListAdapter.NotifyDataSetChanged();
			}

			// Runs on both refresh paths. It enables send/receive while the outbox reports any
			// active orders.
			EnableSendReceiveButton(m_aOutbox.ActiveCount > 0);
		}

		// ----------------------------------------------------------------------------

		protected override ModelObject OnGetObject(int nPosition)
		{
			// Positions count separator rows too. A separator row carries the first order of its
			// group, so it resolves to that order rather than to null.
			return m_aOutboxListAdapter.GetOrder(nPosition);
		}

		// --------------------------------------------------------------------
		// Input
		//

		protected override void OnSendReceive()
		{
			// Sends the whole outbox, not just the checked rows.
			OnlineBanking.SendOutbox(MainActivity, m_aOutbox);
		}

		// ----------------------------------------------------------------------------
		/// <summary>
		/// Resolve click on listview item: show details of order.
		/// </summary>

		protected override void OnListItemClick(int nPosition)
		{
			// Null is returned for positions outside the row list.
			OutboxOrder aOrder = m_aOutboxListAdapter.GetOrder(nPosition);
			if (aOrder != null)
			{
				var aPanel = new OutboxOrderPanelImpl(MainActivity);

				MainActivity.ShowPrintableObject(
					 8,
					 aPanel,
					 aOrder,
					 GetString(Resource.String.OutboxOrder),
					 FormMode.Show,
					 0);
			}
		}

		// ----------------------------------------------------------------------------

		protected override void OnChoiceModeChanged(Android.Widget.ChoiceMode nChoiceMode)
		{
			// The selection bar and toolbar are refreshed only on entering multiple-choice mode.
			// Other modes leave them as they are.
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
			_DeleteOutboxOrder();
		}

		private void PrintImageButton_Click(object sender, System.EventArgs e)
		{
			PrintPDF(ViewID.Outbox);
		}

		private void SendImageButton_Click(object sender, System.EventArgs e)
		{
			_SendOutboxOrder();
		}

		// --------------------------------------------------------------------
		// Operations
		//

		private void _DeleteOutboxOrder()
		{
			// A null result means there is nothing to delete. The outbox is passed as the
			// container to remove the orders from, together with the confirmation text.
			ModelObjectList vOrders = GetCheckedObjects();

			if (vOrders != null)
			{
				MainActivity.DeleteObjects(MainActivity, m_aOutbox, vOrders, Resource.String.ConfirmDeleteObjects);
			}
		}

		private void _SendOutboxOrder()
		{
			List<int> vPositions = GetCheckedItemPositions();
			// Nothing is sent when no row is checked.
			if (vPositions == null || vPositions.Count == 0)
			{
				return;
			}

			var vOrders = new List<OutboxOrder>(vPositions.Count);

			for (int i = 0; i < vPositions.Count; i++)
			{
				OutboxOrder aOrder = m_aOutboxListAdapter.GetOrder(vPositions[i]);
				if (aOrder != null)
				{
					// If we check on a failed order, we auto-retry such orders.
					//
					if (aOrder.State == OutboxOrderState.Failed)
					{
						aOrder.RetryOrder();
					}

					vOrders.Add(aOrder);
				}
			}

			// Sends only the collected orders. The array is empty if no checked position resolved
			// to an order.
			OnlineBanking.SendOrders(MainActivity, vOrders.ToArray());

			// Refreshes the activity so that row state icons and the toolbar reflect the send.
			MainActivity.Refresh(MainActivity.RefreshReason.ModelObjectChanged);
		}

		// ----------------------------------------------------------------------------
		// Helpers
		//

		void _UpdateSelectionBar()
		{
			int cChecked = GetCheckedItemCount();
			// The count is passed twice: once to choose the plural form and once as the format
			// argument.
			m_aNumberOfElementsTextView.Text = MainActivity.Resources.GetQuantityString(Resource.String.NObjectsChecked, cChecked, cChecked);
		}

		void _UpdateContextToolbar()
		{
			List<int> vPositions = GetCheckedItemPositions();
			int cChecked = GetCheckedItemCount();

			// With nothing checked, all three buttons are disabled.
			if (vPositions == null || vPositions.Count == 0)
			{
				EnableToolbarButton(m_aDeleteImageButton, false, true);
				EnableToolbarButton(m_aPrintImageButton, false, true);
				EnableToolbarButton(m_aSendButton, false, true);
			}
			else
			{
				EnableToolbarButton(m_aDeleteImageButton, true, true);
				EnableToolbarButton(m_aPrintImageButton, true, true);

				for (int i = 0; i < vPositions.Count; i++)
				{
					OutboxOrder aOrder = m_aOutboxListAdapter.GetOrder(vPositions[i]);
					if (aOrder != null)
					{
						// The first checked order that is neither Failed nor Active disables Send
						// and ends the scan. Checked {Active, Succeeded} disables it, while
						// {Failed, Active} reaches the enable below.
						if (aOrder.State != OutboxOrderState.Failed && aOrder.State != OutboxOrderState.Active)
						{
							EnableToolbarButton(m_aSendButton, false, true);
							return;
						}
					}
				}

				// Reached only when no checked order ruled Send out.
				EnableToolbarButton(m_aSendButton, true, true);
			}
		}
	}
}
