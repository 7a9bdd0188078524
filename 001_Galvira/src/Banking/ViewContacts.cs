/*
 * Shows the model's top-level online contacts in a list and lets the user open them, select
 * several and delete them. OnSetup wires the layout controls. OnRefresh builds a new
 * ViewContactsListAdapter over a fresh list holding only contacts without a parent. List positions
 * from the base view are resolved through that adapter's list, not through the model collection.
 * Selection changes update a plural count label, and the delete button is enabled only while
 * something is checked. Deleting goes through a confirmation dialog, removes the chosen contacts
 * from the model and then asks the main activity to refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Java.Lang;
using Android.App;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Galvira.AppBase;
using Galvira.BotUtil;
using Galvira.FinModel;

namespace Galvira.Banking
{
	/////////////////////////////////////////////////////////////////////////////
	// ViewContacts

	/// <summary>ViewContacts is the view that displays Contacts list.</summary>
	internal sealed class ViewContacts : ViewBase
	{
		/////////////////////////////////////////////////////////////////////////

		private /*volatile*/ OnlineContacts m_vContacts;

		/// <summary>
		/// Rebuilt on every refresh, so clicked and checked positions index into the filtered list
		/// the adapter holds, not into m_vContacts.
		/// </summary>
		private ViewContactsListAdapter m_aAdapter;


		private TextView m_aNumberOfElementsTextView;

		private ImageButton m_aDeleteImageButton;


		/// <summary>ViewContacts is the view that displays Contacts list.</summary>
		internal ViewContacts(MainActivity aMainActivity)
			: base(aMainActivity, ViewID.Contacts, Resource.Layout.ContactsView)
		{
			m_vContacts = aMainActivity.Model.Contacts;
		}

		protected override void OnSetup(Acct aAcct, ViewGroup aViewLayout)
		{
			m_aNumberOfElementsTextView = aViewLayout.FindViewById<TextView>(Resource.Id.NumberOfElementsTextView);

			m_aDeleteImageButton = aViewLayout.FindViewById<ImageButton>(Resource.Id.DeleteImageButton);
			// Paired with the unsubscription in OnTeardown, so a torn-down view no longer reacts
			// to this button.
			m_aDeleteImageButton.Click += DeleteImageButton_Click;
		}

		protected override void OnTeardown()
		{
			m_aAdapter = null;

			m_aNumberOfElementsTextView = null;

			m_aDeleteImageButton.Click -= DeleteImageButton_Click;
			m_aDeleteImageButton = null;
		}

		protected override void OnRefresh(bool fFullRefresh)
		{
			// Only contacts whose ParentContact is null are listed. For example, a model holding
			// A, B and a child of A shows two rows, A and B.
			List<OnlineContact> vContacts = new List<OnlineContact>();
			foreach (OnlineContact aContact in m_vContacts)
			{
				if (aContact.ParentContact == null)
					vContacts.Add(aContact);
			}

			// Refresh view controls
			m_aAdapter = new ViewContactsListAdapter(this, vContacts);
			this.SetListAdapter(m_aAdapter, null);
		}

		protected override ModelObject OnGetObject(int nPosition)
		{
			return null;	// not supported
		}

		protected override void OnListItemClick(int nPosition)
		{
			// GetContactAt returns null for an out-of-range position, so a stale position opens
			// nothing.
			OnlineContact aContact = m_aAdapter.GetContactAt(nPosition);
			if (aContact != null)
				MainActivity.ShowContact(aContact);
		}

		protected override void OnChoiceModeChanged(ChoiceMode nChoiceMode)
		{
			// The label and toolbar are refreshed only when switching into multiple choice; other
			// modes leave them unchanged.
			if (nChoiceMode == ChoiceMode.Multiple) {
				_UpdateSelectionBar();
				_UpdateContextToolbar();
			}
		}

		protected override void OnCheckedItemChanged(int nPosition)
		{
			_UpdateSelectionBar();
			_UpdateContextToolbar();
		}


		private void DeleteImageButton_Click(object sender, EventArgs e)
		{
			_DeleteContacts();
		}

		private void SyncImageButton_Click(object sender, EventArgs e)
		{
			_SyncContact();
		}


		private void _DeleteContacts()
		{
			BotDialogs.Confirm(MainActivity, Resource.String.Title_Question_Delete_Contact,
				delegate(object param0, DialogClickEventArgs param1)
				{
					// Positions are read when the user confirms, not when the dialog opens, so the
					// checked set at that moment is deleted.
					var vPositions = GetCheckedItemPositions();
					if (vPositions == null || vPositions.Count == 0)
						return;

					// Delete contacts
					var nCount = vPositions.Count;
					// Removing contacts from the model does not shift these indices, because the
					// adapter holds its own list built in OnRefresh.
					for (int n = 0; n < nCount; ++n) {
						OnlineContact aContact = m_aAdapter.GetContactAt(vPositions[n]);
						if (aContact != null)
							m_vContacts.Remove(aContact);
					}

					MainActivity.Refresh(MainActivity.RefreshReason.ModelCollectionChanged);
				});
		}

		private void _SyncContact()
		{
			// Only the first checked position is used even when several are checked; with nothing
			// checked the method returns without syncing.
			var vPositions = GetCheckedItemPositions();
			if (vPositions == null || vPositions.Count == 0)
				return;

			// Sync contact
			OnlineContact aContact = m_aAdapter.GetContactAt(vPositions[0]);
			if (aContact != null)
				OnlineBanking.SyncContact(MainActivity, aContact);
		}

		private void _UpdateSelectionBar()
		{
			var vPositions = GetCheckedItemPositions();

			// Count number of selections in selection bar
			int nCount = 0;
			// A null position collection counts as zero selections. The count is passed both as
			// the plural quantity and as the boxed Java integer that fills the format.
			if (vPositions != null)
				nCount = vPositions.Count;
			Resources aResources = MainActivity.Resources;
			string sSelection = aResources.GetQuantityString(Resource.Plurals.P_Number_Of_Contacts_Format, nCount,
				new Java.Lang.Object[]{ new Java.Lang.Integer(nCount) });

			m_aNumberOfElementsTextView.Text = sSelection;
		}

		private void _UpdateContextToolbar()
		{
			int nCount = GetCheckedItemCount();
			bool fEnable = (nCount > 0);

			EnableToolbarButton(m_aDeleteImageButton, fEnable, true);
		}
	}


	/// <summary>ViewContactsListAdapter is an Android list adapter that makes
	/// Contacts available in an Android list view.</summary>
	internal class ViewContactsListAdapter
		: BaseAdapter
	{
		private Activity m_aContext;
		private LayoutInflater m_aInflater;

		/// <summary>
		/// The list passed in by ViewContacts, stored without copying; Count and all positions come
		/// from it.
		/// </summary>
		private IList<OnlineContact> m_vContacts;


		/// <summary>Creates a list adapter for the given contacts.</summary>
		public ViewContactsListAdapter(ViewContacts aViewContacts,
			IList<OnlineContact> vContacts)
		{
			m_aContext = aViewContacts.MainActivity;
			m_aInflater = m_aContext.LayoutInflater;

			m_vContacts = vContacts;
		}

		/// <summary>Returns the item at the specified position in the list.</summary>
		public OnlineContact GetContactAt(int nPosition)
		{
			// Out-of-range positions yield null instead of throwing. With three contacts,
			// positions 0 to 2 return contacts, while 3 or -1 return null.
			return (nPosition >= 0 && nPosition < m_vContacts.Count) ? m_vContacts[nPosition] : null;
		}
			

		// BaseAdapter overrides

		public override int Count
		{
			get { return m_vContacts.Count; }
		}

		public override Java.Lang.Object GetItem(int nPosition)
		{
			return null;	// Not supported
		}
		
		public override long GetItemId(int nPosition)
		{
			return 0L;		// Not supported
		}

		public override bool HasStableIds
		{
			get { return false; }
		}

		public override View GetView (int nPosition, View aView, ViewGroup aParentView)
		{
			// A recycled row view is reused as is. Only a missing one is inflated, without
			// attaching it to the parent, since the list view adds rows itself.
			if (aView == null)
				aView = m_aInflater.Inflate(Resource.Layout.ContactView, aParentView, false);

			OnlineContact aContact = GetContactAt(nPosition);

			ImageView aImageView = aView.FindViewById<ImageView>(Resource.Id.ContactImageView);
			TextView aContactNameTextView = aView.FindViewById<TextView>(Android.Resource.Id.Text1);
			TextView aBankCodeTextView = aView.FindViewById<TextView>(Android.Resource.Id.Text2);

			aImageView.SetImageResource(_GetImageResource(aContact));

			aContactNameTextView.Text = aContact.ContactName;

			// Joins bank code and user ID with three spaces, e.g. code 100 and ID ab give "100
			// ab". With a null or empty code only the ID shows, because C# concatenation treats
			// null as empty. A null ID leaves just the code.
			string sCodeAndID = aContact.BankCode;
			if (aContact.UserID != null) {
				if (sCodeAndID != null && sCodeAndID != "")
					sCodeAndID += "   ";
				sCodeAndID += aContact.UserID;
			}
			aBankCodeTextView.Text = sCodeAndID;

			return aView;
		}

		private static int _GetImageResource(OnlineContact aContact)
		{
			string sSecurityMediaIconName = aContact.SecurityMediaIconName;
			// The password icon is the default for any name not matched below, including null,
			// which matches no case.
			int nImageResourceId = Resource.Drawable.ic_security_password;
			switch (sSecurityMediaIconName) {
				case "SecurityPayPal" :
					nImageResourceId = Resource.Drawable.ic_security_paypal;
					break;
				case "SecurityMobileTan" :
					nImageResourceId = Resource.Drawable.ic_security_mobile_tan;
					break;
				case "SecurityChipTan" :
					nImageResourceId = Resource.Drawable.ic_security_chip_tan;
					break;
				case "SecurityUsb" :
					nImageResourceId = Resource.Drawable.ic_security_usb;
					break;
				case "SecurityTanList" :
					nImageResourceId = Resource.Drawable.ic_security_tan_list;
					break;
				case "SecurityKeyFile" :
					nImageResourceId = Resource.Drawable.ic_security_key_file;
					break;
				case "SecuritySmartCard" :
					nImageResourceId = Resource.Drawable.ic_security_smart_card;
					break;
			}
			return nImageResourceId;
		}
	}
}
