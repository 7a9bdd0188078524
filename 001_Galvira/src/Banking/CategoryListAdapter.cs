using Android.Views;
using Android.Widget;
using Galvira.FinModel;

namespace Galvira.Banking
{
  /// <summary>
  /// Adapter providing the UI for list view controls
  /// hosting the model's categories, in their order, each indented below its parent
  /// </summary>
  internal sealed class CategoryListAdapter : BaseAdapter
  {
    private LayoutInflater m_aInflater;
    private Categories m_vCategories;
    private int m_nListItemResID;

    /// <summary>
    /// Constructor
    /// </summary>
    internal CategoryListAdapter(LayoutInflater aInflater,
      Categories vCategories, int nListItemResID)
    {
      m_aInflater = aInflater;
      m_vCategories = vCategories;
      m_nListItemResID = nListItemResID;
    }

    /// <summary>
    /// Returns an object for the requested position in the list
    /// </summary>
    public override Java.Lang.Object GetItem(int nPosition)
    {
      // No Java object is returned; callers look categories up with GetCategoryAt instead.
      return null;
    }

    /// <summary>
    /// Returns a unique integer for a given list position
    /// </summary>
    public override long GetItemId(int nPosition)
    {
      Category aCategory = GetCategoryAt(nPosition);
      return (aCategory != null) ? aCategory.OID : -1;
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
      get { return m_vCategories.Count; }
    }

    /// <summary>
    /// Returns a view for the requested list item
    /// </summary>
    public override View GetView(int nPosition, View aConvertView, ViewGroup aParentView)
    {
      if (aConvertView == null)
        aConvertView = m_aInflater.Inflate(m_nListItemResID, aParentView, false);

      Category aCategory = GetCategoryAt(nPosition);
      if (aCategory == null) return aConvertView;

      var aText = (TextView)aConvertView.FindViewById(Android.Resource.Id.Text1);
      var aSubText = (TextView)aConvertView.FindViewById(Android.Resource.Id.Text2);

      if (aText != null)
        aText.Text = aCategory.ToString(1);

      if (aSubText != null)
        aSubText.Text = aCategory.Description;

      return aConvertView;
    }

    /// <summary>
    /// Returns the category at the requested position; positions are the collection's indexes
    /// </summary>
    public Category GetCategoryAt(int nPosition)
    {
      if (nPosition < 0 || nPosition >= m_vCategories.Count) return null;
      return (Category)m_vCategories.ObjectAt(nPosition);
    }
  }
}
