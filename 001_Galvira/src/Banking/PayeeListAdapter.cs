using Android.Views;
using Android.Widget;
using Galvira.FinModel;

namespace Galvira.Banking
{
  /// <summary>
  /// Adapter providing the UI for list view controls
  /// hosting a list of payees
  /// </summary>
  internal sealed class PayeeListAdapter : BaseAdapter
  {
    private LayoutInflater m_aInflater;
    private Payees m_vPayees;
    private int m_nListItemResID;

    /// <summary>
    /// Constructor
    /// </summary>
    internal PayeeListAdapter(LayoutInflater aInflater,
      Payees vPayees, int nListItemResID = Resource.Layout.list_item_payee)
    {
      m_aInflater = aInflater;
      m_vPayees = vPayees;
      m_nListItemResID = nListItemResID;
    }

    /// <summary>
    /// Returns an object for the requested position in the list
    /// </summary>
    public override Java.Lang.Object GetItem(int nPosition)
    {
      // No Java object is returned; callers look payees up with GetPayeeAt instead.
      return null;
    }

    /// <summary>
    /// Returns a unique integer for a given list position
    /// </summary>
    public override long GetItemId(int nPosition)
    {
      Payee aPayee = GetPayeeAt(nPosition);
      // The payee OID serves as the row ID, which is why the IDs are reported as stable.
      return (aPayee != null) ? aPayee.OID : -1;
    }

    /// <summary>
    /// Indicates that item ids are stable
    /// </summary>
    public override bool HasStableIds
    {
      get { return true; }
    }

    /// <summary>
    /// Count the number of items in the list
    /// </summary>
    public override int Count
    {
      get { return m_vPayees.Count; }
    }

    /// <summary>
    /// Returns a view for the requested list item
    /// </summary>
    public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
    {
      if (aConvertView == null)
        aConvertView = m_aInflater.Inflate(m_nListItemResID, aParentView, false);

      Payee aPayee = GetPayeeAt(nPosition);
      // Positions out of range return the row untouched instead of throwing.
      if (aPayee == null) return aConvertView;

      var aText = (TextView)aConvertView.FindViewById(Android.Resource.Id.Text1);
      var aSubText = (TextView)aConvertView.FindViewById(Android.Resource.Id.Text2);

      if (aText != null)
        aText.Text = aPayee.Name;

      if (aSubText != null)
        aSubText.Text = aPayee.SecondaryText;

      return aConvertView;
    }

    /// <summary>
    /// Returns the payee at the requested position
    /// </summary>
    public Payee GetPayeeAt(int nPosition)
    {
      if (nPosition < 0 || nPosition >= m_vPayees.Count) return null;
      return m_vPayees[nPosition];
    }
  }
}
