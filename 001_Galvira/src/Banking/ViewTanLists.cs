/*
 * Shows the model's TAN lists in a list screen and turns list clicks, the add button and context
 * menu choices into form launches or model changes. The view takes the model's TanLists collection
 * at construction and, on the first or a full refresh, builds a ViewTanListsListAdapter over it;
 * other refreshes only tell the existing adapter to redraw. Every command finds its list through
 * the adapter's position lookup. Changes made directly here, a status toggle or a delete, end with
 * a MainActivity.Refresh call. Adding a list requires that the model has a password.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;

using Galvira;
using Galvira.Forms;
using Galvira.FinModel;
using Galvira.BotUtil;
using Galvira.Util;

namespace Galvira.Banking {
	using RefreshReason = MainActivity.RefreshReason;

	internal sealed class ViewTanLists : ViewBase
	{
		/// <summary>
		/// Built lazily in OnRefresh and cleared in OnTeardown, so the first refresh after a
		/// teardown creates a new adapter.
		/// </summary>
		private ViewTanListsListAdapter m_aAdapter;
		private TanLists m_aTanLists;

		internal ViewTanLists(MainActivity aMainActivity)
			:base(aMainActivity, ViewID.TanLists, Resource.Layout.view_tanlists)
		{
			m_aTanLists = aMainActivity.Model.TanLists;
		}

		protected override void OnSetup(Acct aAcct, ViewGroup aViewLayout)
		{
			EnableAddButton(true);
		}

		protected override void OnTeardown()
		{
			m_aAdapter = null;
		}

		protected override void OnRefresh(bool fFullRefresh)
		{
			// A full refresh, or no adapter yet, builds a new adapter and binds it. Otherwise the
			// same adapter is only notified, which is enough because it reads the live TanLists
			// collection on every call.
			if (fFullRefresh || (m_aAdapter == null)){
				m_aAdapter = new ViewTanListsListAdapter(MainActivity,
					MainActivity.LayoutInflater,
					m_aTanLists);
				SetListAdapter(m_aAdapter, null);
			}
			else {
				m_aAdapter.NotifyDataSetChanged();
			}
		}

		protected override ModelObject OnGetObject(int nPosition)
		{
			return null;
		}

		protected override void OnAdd()
		{
			_AddTanList();
		}

		protected override void OnPlusItemClick()
		{
			_AddTanList();
		}

		/// <summary>
		/// A click on a row opens the TAN number form for that list, the same action as the context
		/// menu's numbers item.
		/// </summary>
		protected override void OnListItemClick(int nPosition)
		{
			TanList aTanList = m_aAdapter.GetTanListAt(nPosition);
			_EditTanNumbers(aTanList);
		}

		protected override int OnGetContextMenuResourceID(int nPosition)
		{
			return Resource.Menu.viewTanLists_context;
		}

		protected override void OnOpenContextMenu(IContextMenu aMenu, int nPosition)
		{
			// For a position with no list, the menu keeps its default header and status item text.
			TanList aTanList = m_aAdapter.GetTanListAt(nPosition);
			if (aTanList != null) {
				aMenu.SetHeaderTitle(aTanList.Number);

				IMenuItem aMenuItemStatus = aMenu.FindItem(Resource.Id.action_tanList_status);
				// The status item is labelled with the opposite action: deactivate for an active
				// list, activate for any other status.
				aMenuItemStatus.SetTitle (
					(aTanList.Status == TanListStatus.Active 
						? Resource.String.action_tanList_deactivate 
						: Resource.String.action_tanList_activate));
			}
		}

		protected override bool OnContextItemSelected(IMenuItem aMenuItem, int nPosition)
		{
			TanList aTanList = m_aAdapter.GetTanListAt(nPosition);
			if (aTanList == null) return false;

			bool fHandled = false;
			// The status is read before the switch so the status case can toggle it: Active
			// becomes Inactive, and any other status becomes Active.
			TanListStatus nStatus = aTanList.Status;

			switch (aMenuItem.ItemId){
			case Resource.Id.action_tanList_edit:
				_EditTanList(aTanList);
				fHandled = true; break;

			case Resource.Id.action_tanList_numbers:
				_EditTanNumbers(aTanList);
				fHandled = true; break;

			case Resource.Id.action_tanList_status:
				_SetTanListStatus(aTanList, (nStatus == TanListStatus.Active)
					? TanListStatus.Inactive
					: TanListStatus.Active);
				fHandled = true; break;

			case Resource.Id.action_tanList_delete:
				_DeleteTanList(aTanList);
				fHandled = true; break;
			}

			// A menu id not matched above returns false, so the selection is not reported as
			// handled.
			return fHandled;
		}

		// ----- Tan List Commands -----

		private void _AddTanList()
		{
			// While the model has no password, a new TAN list is refused with an error message and
			// no form opens.
			if (!MainActivity.Model.HasPassword){
				MsgBox.ShowError(Resource.String.msg_addTanList_noPassword);
				return;
			}

			TanList aTanList = new TanList(MainActivity.Model);
			// The list is created unsaved and passed to the form in New mode; what happens on
			// cancel is left to the form.
			TanListFragment aForm = new TanListFragment(MainActivity, aTanList, true);
			MainActivity.ShowForm(MainActivity.REQUESTCODE_TANLISTACTIVITY,
				aForm, aTanList, GetString(Resource.String.tanList_new), FormMode.New,
				Resource.Layout.form_okcancel);
		}

		private void _SetTanListStatus(TanList aTanList, TanListStatus nStatus)
		{
			// Setting the status a list already has does nothing, so no update and no refresh
			// happen. A real change is wrapped in BeginUpdate and EndUpdate before the screen is
			// refreshed.
			if (aTanList.Status != nStatus){
				aTanList.BeginUpdate();
				aTanList.Status = nStatus;
				aTanList.EndUpdate();
				MainActivity.Refresh(RefreshReason.ModelObjectChanged);
			}
		}

		private void _EditTanList(TanList aTanList)
		{
			TanListFragment aForm = new TanListFragment(MainActivity, aTanList, false);
			MainActivity.ShowForm(MainActivity.REQUESTCODE_TANLISTACTIVITY,
				aForm, aTanList, GetString(Resource.String.tanList_edit), FormMode.OkCancel,
				Resource.Layout.form_okcancel);
		}

		private void _EditTanNumbers(TanList aTanList)
		{
			TanListNumberFragment aForm = new TanListNumberFragment(MainActivity, aTanList);
			MainActivity.ShowForm(MainActivity.REQUESTCODE_TANLISTACTIVITY,
				aForm, aTanList, GetString(Resource.String.tanList_numbers), FormMode.Done,
				Resource.Layout.form_done);
		}

		private void _DeleteTanList(TanList aTanList)
		{
			// The delete and the collection refresh run only inside the callback passed to
			// Confirm, not when this method is called.
			BotDialogs.Confirm(MainActivity, aTanList.Number, Resource.String.deleteTanList_confirm,
				(s,e) => {
					aTanList.Model.TanLists.DeleteTanList(aTanList);
					MainActivity.Refresh(RefreshReason.ModelCollectionChanged);
				});
		}
	}
}
