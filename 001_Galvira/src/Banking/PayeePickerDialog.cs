using Android.App;
using Android.Content;
using Galvira.BotUtil;
using Galvira.FinModel;
using Galvira.Util;
using System;

namespace Galvira.Banking
{
  internal class PayeeSelectedEventArgs : EventArgs
  {
    private Payee m_aPayee;

    internal PayeeSelectedEventArgs(Payee aPayee)
    {
      m_aPayee = aPayee;
    }

    public Payee Payee { get { return m_aPayee; } }
  }

  /// <summary>
  /// A modal popup to display a payee picker
  /// </summary>
  internal class PayeePickerDialog
  {
    private Activity m_aActivity;
    private Payees m_vPayees;
    private int m_nStartPosition;

    public event EventHandler<PayeeSelectedEventArgs> PayeeSelected;

    public PayeePickerDialog(Activity aActivity, Payees vPayees)
    {
      m_aActivity = aActivity;
      m_vPayees = vPayees;
    }

    public void ShowPicker(string sPayeeName)
    {
      m_nStartPosition = -1;
      // A null or empty name gives no start position, and the list opens at its top.
      if (sPayeeName != null && sPayeeName != "")
      {
        for (int nPosition = 0; nPosition < m_vPayees.Count; nPosition++)
        {
          // Picks the first payee whose name sorts at or after the given name, ignoring case, so
          // the list opens near that name. This assumes the payees are in name order.
          if (string.Compare(sPayeeName, m_vPayees[nPosition].Name, true) <= 0)
          {
            m_nStartPosition = nPosition;
            break;
          }
        }
      }

      AlertDialog.Builder aBuilder = BotDialogs.CreateAlert(m_aActivity, Resource.String.select_payee);
      aBuilder.SetIcon(Resource.Drawable.ic_menu_addr);
      var aAdapter = new PayeeListAdapter(m_aActivity.LayoutInflater, m_vPayees);
      aBuilder.SetAdapter(aAdapter, Dialog_Click);

      AlertDialog aDialog = aBuilder.Create();
      aDialog.SetCanceledOnTouchOutside(true);
      aDialog.ShowEvent += Dialog_ShowEvent;
      aDialog.Show();
    }

    private void Dialog_ShowEvent(object a, EventArgs e)
    {
      if (m_nStartPosition != -1)
      {
        var aDialog = (AlertDialog)a;
        // The selected row is placed 24 dp below the top of the list so that some room shows above
        // it.
        aDialog.ListView.SetSelectionFromTop(m_nStartPosition, Bot.ScaleDP(m_aActivity, 24));
      }
    }

    private void Dialog_Click(object a, DialogClickEventArgs e)
    {
      // e.Which is the tapped row, which is a position in the same Payees collection the adapter
      // shows.
      Payee aPayee = m_vPayees[e.Which];
      if (aPayee != null && PayeeSelected != null)
        PayeeSelected(this, new PayeeSelectedEventArgs(aPayee));
    }
  }
}
