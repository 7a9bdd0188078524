using Android.Content;
using Android.Views;
using Android.Widget;
using Galvira.BotUtil;
using Galvira.FinModel;
using Bank3AcctType = Galvira.FinModel.AcctTypes;
using Galvira.Forms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galvira.Banking
{
  /// <summary>
  /// Form panel listing the accounts in user-defined order; tapping an item offers edit choices,
  /// long-pressing offers delete, and dragging reorders the underlying Accts collection.
  /// </summary>
  internal class EditAcctsFragment : FormPanelImpl
  {
    private MainActivity m_aMainActivity;
    private Accts m_vAccts;
    private BotSortableListView m_aListView;
    private AcctListAdapter m_aAdapter;
    /// <summary>
    /// Position captured when the context menu opens, so the later item selection acts on the same
    /// row; -1 while no menu is pending.
    /// </summary>
    private int m_nContextPosition;

    //------------------------------------------------------------------------
    // Constructor
    //

    public EditAcctsFragment(MainActivity aMainActivity, Accts vAccts)
    {
      m_aMainActivity = aMainActivity;
      m_vAccts = vAccts;
      m_aListView = null;
      m_aAdapter = null;
      m_nContextPosition = -1;
    }

    //------------------------------------------------------------------------
    // Editor fragment life cycle
    //

    protected override void OnFormCreate()
    {
      m_aAdapter = new AcctListAdapter(Inflater, m_vAccts, Resource.Layout.list_item_acct,
        Android.Resource.Layout.SimpleListItem2);

      m_aListView = new BotSortableListView(Activity);
      m_aListView.LayoutParameters = new ViewGroup.LayoutParams(
        ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
      m_aListView.SetBackgroundColor(Resources.GetColor(Resource.Color.light_color));
      m_aListView.CacheColorHint = Android.Graphics.Color.Transparent;
      m_aListView.EmptyView = FragmentView.FindViewById(Android.Resource.Id.Empty);
      m_aListView.Adapter = m_aAdapter;
      m_aListView.ItemClick += ListView_ItemClick;
      m_aListView.ListSorted += ListView_ListSorted;

      // Unsubscribed in OnDestroyView; without that, a destroyed fragment would keep receiving
      // change events and touch a null adapter.
      m_vAccts.Changed += Accts_Changed;

      FormAddView(m_aListView);

      // The hosting activity forwards OnCreateContextMenu and OnContextItemSelected to this
      // fragment, which is how the long-press menu reaches the handlers below.
      Activity.RegisterForContextMenu(m_aListView);
    }

    public override void OnDestroyView()
    {
      Activity.UnregisterForContextMenu(m_aListView);
      m_vAccts.Changed -= Accts_Changed;
      m_aListView = null;
      m_aAdapter = null;
      m_nContextPosition = -1;
      base.OnDestroyView();
    }

    //------------------------------------------------------------------------
    // Context menus
    //

    public override void OnCreateContextMenu(IContextMenu aMenu,
      View aView, IContextMenuContextMenuInfo aMenuInfo)
    {
      var aMenuInfo2 = (AdapterView.AdapterContextMenuInfo)aMenuInfo;
      // Stored because OnContextItemSelected receives no menu info of its own.
      m_nContextPosition = aMenuInfo2.Position;

      Acct aAcct = m_aAdapter.GetAcct(m_nContextPosition);
      // An out-of-range position yields no account, and then no menu is inflated.
      if (aAcct != null)
      {
        aMenu.SetHeaderTitle(aAcct.Caption);
        Activity.MenuInflater.Inflate(Resource.Menu.acct_context, aMenu);
      }
    }

    public override bool OnContextItemSelected(IMenuItem aMenuItem)
    {
      Acct aAcct = m_aAdapter.GetAcct(m_nContextPosition);
      if (aAcct == null) return false;
      bool fHandled = false;

      switch (aMenuItem.ItemId)
      {
        case Resource.Id.menu_delete_acct:
          m_aMainActivity.DeleteAcct(Activity, aAcct);
          fHandled = true;
          break;
      }

      return fHandled;
    }

    //------------------------------------------------------------------------
    // Form panel
    //

    protected override void OnFormFillIn(object aObject)
    {
    }

    //------------------------------------------------------------------------
    // Events
    //

    private void ListView_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
    {
      Acct aAcct = m_aAdapter.GetAcct(e.Position);
      if (aAcct == null) return;

      var choices = new List<string>();
      choices.Add(GetString(Resource.String.edit_acctdetails));
      choices.Add(GetString(Resource.String.edit_acctsettings));

      // The balance choice is added only for account types that carry a balance, so it is always
      // the third entry and matches case 2 below.
      if ((byte)(aAcct.AcctType & (Bank3AcctType.AccountBalance |
        Bank3AcctType.Savings | Bank3AcctType.Loan)) != 0)
      {
        choices.Add(GetString(Resource.String.edit_acctbalance));
      }

      BotDialogs.Choose(Activity, Resource.String.edit_acct, choices.ToArray(),
        (object aSender, DialogClickEventArgs aClick) =>
        {
          switch (aClick.Which)
          {
            case 0: m_aMainActivity.ShowEditAcctDetails(aAcct); break;
            case 1: m_aMainActivity.ShowEditAcctSettings(aAcct); break;
            case 2: m_aMainActivity.ShowEditAcctBalance(aAcct); break;
          }
        }
      );
    }

    private void ListView_ListSorted(object sender, BotListSortedEventArgs e)
    {
      // A drop onto the same position is ignored, so MoveAcct is only called for real moves.
      if (e.FromPosition != e.ToPosition)
        m_vAccts.MoveAcct(m_vAccts[e.FromPosition], e.ToPosition);
    }

    private void Accts_Changed(object sender, EventArgs e)
    {
      // Redraws the list after any change to the accounts, including the reorder made by
      // ListView_ListSorted.
      m_aAdapter.NotifyDataSetChanged();
    }
  }
}
