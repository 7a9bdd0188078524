/*
 * Shows an array of online contacts, one reused row per contact with a security media icon, the
 * contact name and an ID line. GetItem returns null and every id is 0 and not stable, so callers
 * fetch contacts through GetContactAt, which returns null for positions outside the array. The
 * icon source is created lazily from the parent view's context on the first row that has an icon
 * view.
 */
using System;
using System.Collections.Generic;

using Android.Content;
using Android.Views;
using Android.Widget;

using Galvira.BotUtil;
using Galvira.FinModel;

namespace Galvira.BankingForms
{
/// <summary>
/// List adapter for a list of online contacts.
/// </summary>
public class ViewContactsListAdapter : global::Android.Widget.BaseAdapter
{
	#region Constructors

	public ViewContactsListAdapter(OnlineContact[] vContacts)
	{
		m_vContacts = vContacts;
	}

	#endregion
	#region List Adapter

	public OnlineContact GetContactAt(int nPosition)
	{
		if(nPosition < 0 || nPosition >= m_vContacts.Length) {
			return null;
		}
		return m_vContacts[nPosition];
	}

	public override int Count 
	{
		get { return m_vContacts.Length; }
	}

	public override Java.Lang.Object GetItem(int nPosition)
	{
		return null;
	}

	public override long GetItemId(int nPosition)
	{
		return 0;
	}

	public override bool HasStableIds
	{
		get { return false; }
	}

	public override global::Android.Views.View GetView(int nPosition, global::Android.Views.View aView, global::Android.Views.ViewGroup aParentView)
	{
		if(aView == null) {
			aView = Bot.Inflate(aParentView, Resource.Layout.modelobject_listitem);
		}

		OnlineContact aContact = GetContactAt(nPosition);

		var aIconBox = aView.FindViewById<ImageView>(global::Android.Resource.Id.Icon);
		var aNameBox = aView.FindViewById<TextView>(global::Android.Resource.Id.Text1);
		var aIdBox = aView.FindViewById<TextView>(global::Android.Resource.Id.Text2);

		if(aIconBox != null) {
			if(m_aSecurityIconSource == null) {
				m_aSecurityIconSource = new SecurityIconSource(aParentView.Context);
			}
			aIconBox.SetImageDrawable(m_aSecurityIconSource.GetIcon(aContact.SecurityMediaIcon));
			aIconBox.Visibility = ViewStates.Visible;
		}
		if(aNameBox != null) {
			aNameBox.Text = aContact.ContactName;
		}
		if(aIdBox != null) {
			// Joins BankCode and UserID with three spaces when both are present. For example, "X"
			// and "u" give "X   u", a null BankCode with "u" gives "u", and a null UserID leaves
			// BankCode alone.
			string sId = aContact.BankCode;
			if(aContact.UserID != null) {
				if(!string.IsNullOrEmpty(sId))
					sId += "   ";
				sId += aContact.UserID;
			}
			aIdBox.Text = sId;
		}
		return aView;
	}

	#endregion
	#region Data

	private OnlineContact[]     m_vContacts;
	private SecurityIconSource  m_aSecurityIconSource; //for icons

	#endregion
}
}
