using System;
using System.Text;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace Galvira.Forms
{
    /// <summary>
    /// Generic adapter to provide data for a form component based on an Android spinner control.
    /// </summary>
    internal class FormSelectorAdapter : BaseAdapter
    {
        private Context m_aContext;
        private LayoutInflater m_aInflater;
        private FormComponent m_aSelector;
        private String[] m_vTexts;
        private Boolean m_fFileNames;
        
        /// <summary>
        /// Initializes a new instance of the "FormSelectorAdapter" class.
        /// </summary>
        /// <param name="aContext">Application context.</param>
        /// <param name="aLayoutInflater">Layout inflater.</param>
        /// <param name="aSelector">Selector using this adapter.</param>
        /// <param name="vTexts">Selector texts.</param>
        /// <param name="fFileNames">Whether the texts are paths of which only the file name is shown.</param>
        public FormSelectorAdapter(Context aContext, LayoutInflater aLayoutInflater, FormComponent aSelector, String[] vTexts, Boolean fFileNames = false)
        {
            m_aContext = aContext;
            m_aInflater = aLayoutInflater;
            m_aSelector = aSelector;
            m_vTexts = vTexts;
            m_fFileNames = fFileNames;
        }
        
        /// <summary>
        /// Gets the number of items in the data set represented by this <see cref="FormSelectorAdapter"/>.
        /// </summary>
        public override Int32 Count
        {
            get
            {
                // When the selector is not mandatory, one extra entry is added before the texts
                // for the "please select" row, so three texts give a count of four; with null
                // texts the count is zero or one.
                Int32 n = m_vTexts != null ? m_vTexts.Length : 0;
                if (!m_aSelector.Mandatory)
                    ++n;
                return n;
            }
        }
        
        /// <summary>
        /// Returns the data item associated with the specified position in the data set.
        /// </summary>
        /// <returns>Always null.</returns>
        /// <param name="nPosition">Position.</param>
        public override Java.Lang.Object GetItem(Int32 nPosition)
        {
            // Items are not exposed through the adapter; callers map positions to texts with
            // GetText and GetTextPosition instead.
            return null;
        }
        
        /// <summary>
        /// Returns the item id for the specified position.
        /// </summary>
        /// <returns>Always 0.</returns>
        /// <param name="nPosition">Position.</param>
        public override Int64 GetItemId(Int32 nPosition)
        {
            return 0;
        }
        
        /// <summary>
        /// Indicates whether the item ids are stable across changes to the underlying data.
        /// </summary>
        /// <returns><c>true</c> if the same id always refers to the same object.</returns>
        public override Boolean HasStableIds
        {
            // Ids are all zero, so they cannot identify an item across data changes.
            get { return false; }
        }
        
        /// <summary>
        /// Gets the View that displays the data at the specified position in the data set.
        /// </summary>
        /// <returns>A View corresponding to the data at the specified position.</returns>
        /// <param name="nPosition">Position.</param>
        /// <param name="aConvertView">Recycled View.</param>
        /// <param name="aParentView">Parent.</param>
        public override View GetView(Int32 nPosition, View aConvertView, ViewGroup aParentView)
        {
            return _GetView(nPosition, aConvertView, aParentView, Android.Resource.Layout.SimpleSpinnerItem);
        }
        
        /// <summary>
        /// Gets the drop-down View that displays the data at the specified position in the data set.
        /// </summary>
        /// <returns>A View corresponding to the data at the specified position, to be used in drop-down list.</returns>
        /// <param name="nPosition">Position.</param>
        /// <param name="aConvertView">Recycled View.</param>
        /// <param name="aParentView">Parent.</param>
        public override View GetDropDownView(Int32 nPosition, View aConvertView, ViewGroup aParentView)
        {
            return _GetView(nPosition, aConvertView, aParentView, Android.Resource.Layout.SimpleSpinnerDropDownItem);
        }
        
        /// <summary>
        /// Gets the text of the selector.
        /// </summary>
        /// <returns>Selector text. Null if not set.</returns>
        /// <param name="nSpinnerPosition">Spinner position. -1 if none is selected.</param>
        internal String GetText(Int32 nSpinnerPosition)
        {
            if (m_vTexts == null)
                return null;
            // Spinner positions and text positions differ by one when the selector is optional;
            // this mapping is the only place that offset is applied.
            Int32 nPosition = GetTextPosition(nSpinnerPosition);
            // Negative means the optional leading entry or an out-of-range position; both show as
            // no text.
            if (nPosition < 0)
                return null;                    // e.g. "Please select"
            return m_vTexts[nPosition];
        }
        
        /// <summary>
        /// Finds the text position.
        /// </summary>
        /// <returns>The spinner position of the text. -1 if not found.</returns>
        /// <param name="sText">Text to be found. Null is considered an invalid text.</param>
        /// <param name="nComparison">String comparison method.</param>
        internal Int32 FindText(String sText, StringComparison nComparison)
        {
            if (m_vTexts != null)
            {
                for (Int32 i = 0; i < m_vTexts.Length; i++)
                {
                    // String.Compare treats null as less than any non-null string, so a null
                    // search text matches only a null entry.
                    if (String.Compare(sText, m_vTexts[i], nComparison) == 0)
                        return GetSpinnerPosition(i);
                }
            }
            return -1;
        }
        
        /// <summary>
        /// Gets the text position given the spinner position.
        /// </summary>
        /// <returns>The text position. -1 for the invalid text.</returns>
        /// <param name="nSpinnerPosition">Spinner position.</param>
        internal Int32 GetTextPosition(Int32 nSpinnerPosition)
        {
            // Example for an optional selector: spinner position 0 maps to -1 (the "please select"
            // row), position 3 maps to text 2.
            Int32 n = m_aSelector.Mandatory ? nSpinnerPosition : nSpinnerPosition - 1;
            // Positions past the end, including -1 from a spinner with nothing selected, fall back
            // to -1.
            if (m_vTexts != null && n >= 0 && n < m_vTexts.Length)
                return n;
            return -1;
        }
        
        /// <summary>
        /// Gets the spinner position given the text position.
        /// </summary>
        /// <returns>The spinner position. -1 for null text.</returns>
        /// <param name="nTextPosition">Text position.</param>
        internal Int32 GetSpinnerPosition(Int32 nTextPosition)
        {
            // Inverse of GetTextPosition: for an optional selector, text 2 maps to spinner
            // position 3; an invalid text position maps to -1, which leaves the spinner with no
            // valid item.
            if (m_vTexts != null && nTextPosition >= 0 && nTextPosition < m_vTexts.Length)
                return m_aSelector.Mandatory ? nTextPosition : nTextPosition + 1;
            return -1;
        }
        
        /// <summary>
        /// Shared by the closed and drop-down views, which differ only in the layout resource used
        /// to inflate them.
        /// </summary>
        private View _GetView(Int32 nPosition, View aConvertView, ViewGroup aParentView, Int32 nItemResID)
        {
            String sText = GetText(nPosition);
            // A null text, whether from the leading row or a null entry in the array, is shown as
            // the localized "please select" prompt.
            if (sText == null)
                sText = (m_aSelector as FormSelectorComponent)?.NullChoiceText ?? m_aContext.GetString(Resource.String.FormSelector_PleaseSelect);
            else if (m_fFileNames)
                sText = System.IO.Path.GetFileName(sText);
            
            // A recycled view is reused as is; only a fresh one is inflated, and it is not
            // attached to the parent because the spinner attaches it.
            if (aConvertView == null)
                aConvertView = m_aInflater.Inflate(nItemResID, aParentView, false);
            // The standard spinner item layouts hold their label under Text1; a custom layout
            // without it keeps its stale text.
            TextView tw = (TextView)aConvertView.FindViewById(Android.Resource.Id.Text1);
            if (tw != null)
                tw.Text = sText;
            
            return aConvertView;
        }
    }
}
