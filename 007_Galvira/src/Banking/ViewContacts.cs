/*
 * Lists the model's visible online contacts and lets the user open one for editing, delete the
 * checked ones, or start adding an HBCI or EBICS contact. The adapter is built from
 * GetVisibleContacts during setup and rebuilt whenever the contacts collection raises Changed.
 * OnTeardown unsubscribes. OnGetObject gives the base no model object for any row, so deletion
 * resolves checked positions to contacts through the adapter itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Content.Res;
using Android.Views;
using Android.Widget;

using Galvira.FinModel;
using Galvira.Forms;
using Galvira.BankingForms;
using Galvira.Android;

namespace Galvira.Banking
{
public sealed class ViewContacts: ViewBase
{
// public methods

    public
    ViewContacts(IMainActivityLegacy aMainActivity): base(aMainActivity, ViewID.Contacts, Resource.Layout.viewcontacts)
    {
    }

    protected override void
    OnSetup(ViewGroup aViewLayout)
    {
        m_vContacts = ModelSession.Singleton.Model.Contacts;
        m_vContacts.Changed += Contacts_Changed;

        AddMenuItem(GetString(Resource.String.viewcontacts_addhbcimenuitem), MENUITEM_ADDHBCI, 0);

        // The EBICS entry appears only when ModelOEM.NoEBICS is false.
        if (!ModelOEM.NoEBICS)
        {
            AddMenuItem(GetString(Resource.String.viewcontacts_addebicsmenuitem), MENUITEM_ADDEBICS, 0);
        }

        // Fills the list for the first time; later fills come from Contacts_Changed.
        _UpdateAdapter();
    }

    protected override void
    OnTeardown()
    {
        if (m_vContacts != null)
        {
            m_vContacts.Changed -= Contacts_Changed;
            m_vContacts = null;
        }

        m_aAdapter = null;
    }

    protected override ModelObject
    OnGetObject(int nPosition)
    {
        // Rows have no ModelObject, so base features that rely on this return get null for every
        // position.
        return null;
    }

    protected override void
    OnListItemClick(int nPosition)
    {
        OnlineContact aContact = m_aAdapter.GetContactAt(nPosition);

        if (aContact != null)
        {
            MainActivity.Payments.ShowContact(aContact, MainActivity.Banking, FormMode.Edit);
        }
    }

    protected override void
    OnDelete()
    {
        _DeleteContacts();
    }

    protected override void
    OnMenuItemClick(int nItemId)
    {
        switch (nItemId)
        {
        case MENUITEM_ADDHBCI:
            MainActivity.ShowAddHbci();
            break;

        case MENUITEM_ADDEBICS:
            MainActivity.ShowAddEbics();
            break;
        }
    }

    private void
    Contacts_Changed(Object sender, EventArgs e)
    {
        _UpdateAdapter();
    }

    private void
    _UpdateAdapter()
    {
        // Each refresh replaces the adapter with a new one instead of updating the existing one.
        m_aAdapter = new ViewContactsListAdapter(m_vContacts.GetVisibleContacts());
        SetListAdapter(m_aAdapter);
        SetEmptyText(GetString(Resource.String.viewcontacts_empty));
    }

    private void
    _DeleteContacts()
    {
        List<int> aCheckedPositions = GetCheckedItemPositions();

        // Nothing is checked, so nothing happens.
        if (aCheckedPositions == null || aCheckedPositions.Count == 0)
        {
            return;
        }

        List<OnlineContact> aContacts = new List<OnlineContact>();

        for (int n = aCheckedPositions.Count, i = 0; i < n; i++)
        {
            // Positions the adapter cannot resolve to a contact are left out of the delete list.
            OnlineContact aContact = m_aAdapter.GetContactAt(aCheckedPositions[i]);

            if (aContact != null)
            {
                aContacts.Add(aContact);
            }
        }

        // The checks are cleared only after every position has been turned into a contact, so the
        // delete works on the collected contacts and no longer needs the positions.
        CheckAll(false);

        MainActivity.Payments.DeleteContacts(aContacts, null);
    }

// private fields

    private OnlineContacts            m_vContacts;
    private ViewContactsListAdapter   m_aAdapter;

    /// <summary>
    /// Menu item ids that OnMenuItemClick switches on.
    /// </summary>
    private const int                 MENUITEM_ADDHBCI = 12;
    private const int                 MENUITEM_ADDEBICS = 13;

} // ViewContacts
} // Galvira.Banking
