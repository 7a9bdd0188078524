using Android.Views;
using Android.Widget;
using Galvira.FinModel;

namespace Galvira.Banking
{
  /// <summary>
  /// Adapter providing the UI for list view controls
  /// hosting a list of accounts, either the model's accounts or a fixed choice of them
  /// </summary>
  internal sealed class AcctListAdapter : BaseAdapter
  {
    private LayoutInflater m_aInflater;
    private Accts m_vAccts;
    private Acct[] m_avAccts;
    private int m_nListItemResID;
    private int m_nDropDownItemResID;

    /// <summary>
    /// Constructor for the model's accounts; the list follows their changes
    /// </summary>
    internal AcctListAdapter(LayoutInflater aInflater,
      Accts vAccts, int nListItemResID, int nDropDownItemResID)
    {
      m_aInflater = aInflater;
      m_vAccts = vAccts;
      m_nListItemResID = nListItemResID;
      m_nDropDownItemResID = nDropDownItemResID;
    }

    /// <summary>
    /// Constructor for a fixed choice of accounts
    /// </summary>
    internal AcctListAdapter(LayoutInflater aInflater,
      Acct[] avAccts, int nListItemResID, int nDropDownItemResID)
      : this(aInflater, (Accts)null, nListItemResID, nDropDownItemResID)
    {
      m_avAccts = avAccts;
    }

    /// <summary>
    /// Returns an object for the requested position in the list
    /// </summary>
    public override Java.Lang.Object GetItem(int nPosition)
    {
      // No Java object is returned; callers look accounts up with GetAcct instead.
      return null;
    }

    /// <summary>
    /// Returns a unique integer for a given list position
    /// </summary>
    public override long GetItemId(int nPosition)
    {
      Acct aAcct = GetAcct(nPosition);
      return (aAcct != null) ? aAcct.OID : -1;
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
      get { return (m_vAccts != null) ? m_vAccts.Count : m_avAccts.Length; }
    }

    /// <summary>
    /// Returns a view for the requested list item
    /// </summary>
    public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
    {
      return _GetView(nPosition, aConvertView, aParentView, m_nListItemResID);
    }

    /// <summary>
    /// Returns a view for the requested item of a drop-down list
    /// </summary>
    public override View GetDropDownView(int nPosition, View aConvertView, ViewGroup aParentView)
    {
      return _GetView(nPosition, aConvertView, aParentView, m_nDropDownItemResID);
    }

    /// <summary>
    /// Returns the account at the requested position
    /// </summary>
    public Acct GetAcct(int nPosition)
    {
      if (nPosition < 0 || nPosition >= Count) return null;
      return (m_vAccts != null) ? m_vAccts[nPosition] : m_avAccts[nPosition];
    }

    private View _GetView(int nPosition, View aConvertView, ViewGroup aParentView, int nItemResID)
    {
      if (aConvertView == null)
        aConvertView = m_aInflater.Inflate(nItemResID, aParentView, false);

      Acct aAcct = GetAcct(nPosition);
      if (aAcct == null) return aConvertView;

      var aText = (TextView)aConvertView.FindViewById(Android.Resource.Id.Text1);
      var aSubText = (TextView)aConvertView.FindViewById(Android.Resource.Id.Text2);

      if (aText != null)
        aText.Text = aAcct.AcctName;

      if (aSubText != null)
        aSubText.Text = aAcct.AcctInfoDisplayString;

      return aConvertView;
    }
  }
}
