using System;
using System.Collections.Generic;
using System.Text;
using Galvira.FinModel;

namespace Galvira.FinModel
{
    /// <summary>
    /// An instance for one column of a TableLayout.
    /// </summary>
    /// <seealso cref="TableLayout"/>
    public sealed class TableColumn
    {
        /// <summary>
        /// The serialised form is tag, visible flag, width and an optional display index. For
        /// example "Amount,1,80,2".
        /// </summary>
        private const char SEPARATOR = ',';

        private TableLayout m_aParentTable;
        private TableColumnInfo m_aColumnInfo;
        private string m_sTag;
        private int m_nWidth;
        private bool m_fVisible;
        private int m_nDisplayIndex;


        /// <summary>
        /// Create table column from scratch. Only used within TableLayout
        /// </summary>
        public TableColumn(TableLayout aTableLayout, TableColumnInfo aColumnInfo, AcctTypes nAcctTypes, int nDisplayIndex)
        {
            // The column keeps its parent so that later changes can be saved or reordered through
            // the TableLayout.
            m_aParentTable = aTableLayout;
            m_aColumnInfo = aColumnInfo;

            m_sTag = aColumnInfo.Tag;
            m_nWidth = aColumnInfo.DefaultWidth;
            // Visible by default only if the given account types share at least one flag with the
            // column's default visibility types. None never matches.
            m_fVisible = ((nAcctTypes & aColumnInfo.DefaultVisibilityAcctTypes) != AcctTypes.None);
            m_nDisplayIndex = nDisplayIndex;
        }



        /// <summary>
        /// Tag are i.e. 'a','b','c' etc
        /// </summary>
        public string Tag
        {
            get { return m_sTag; }
        }

        /// <summary>
        /// Column Info for this table column
        /// </summary>
        public TableColumnInfo ColumnInfo
        {
            get { return m_aColumnInfo; }
        }

        /// <summary>
        /// DisplayName are the names on the HeaderText (aka 'Account Code')
        /// </summary>
        public string DisplayName
        {
            get { return m_aColumnInfo.DisplayName; }
        }

        public string HeaderText
        {
            get
            {
                // Icon columns and the CurrencyCode column get an empty header. DisplayName still
                // returns the name.
                if (m_aColumnInfo.DataType == TableColumnDataType.Icon || m_sTag == "CurrencyCode")
                    return String.Empty; // no header for these columns...

                return m_aColumnInfo.DisplayName;
            }
        }

        /// <summary>
        /// Datatypes are i.e. text, integer, currency, icon etc
        /// </summary>
        public TableColumnDataType DataType
        {
            get { return m_aColumnInfo.DataType; }
        }

        /// <summary>
        /// DisplayStyle is for example Right Aligned, bold etc
        /// </summary>
        public TableColumnDisplayStyle DisplayStyle
        {
            get { return m_aColumnInfo.DisplayStyle; }
        }

        public bool IsTextColumn
        {
            get { return (m_aColumnInfo.DataType != TableColumnDataType.Icon); }
        }


        public int Width
        {
            get { return m_nWidth; }
            set
            {
                // Saves only on a real change, so setting the same value does not write again.
                if (value != m_nWidth)
                {
                    m_nWidth = value;
                    m_aParentTable.InternalSave();
                }
            }
        }


        public bool Visible
        {
            get { return m_fVisible; }
            set
            {
                if (value != m_fVisible)
                {
                    m_fVisible = value;
                    m_aParentTable.InternalSave();
                }
            }

        }

        public int DisplayIndex
        {
            get { return m_nDisplayIndex; }
            set
            {
                // Only TableLayout stores the new index. This setter never writes m_nDisplayIndex
                // itself, so the other columns can be renumbered too.
                if (value != m_nDisplayIndex)
                {
                    m_aParentTable.InternalMoveColumn(this, value);
                }
            }
        }


        /// <summary>
        /// Unlike DisplayIndex = value, this one does NOT set Dirty flags etc.
        /// It is intended for table init only! Call TableConfiguration.Save()
        /// after it.
        /// </summary>
        internal void SetDisplayIndex(int nDisplayIndex)
        {
            m_nDisplayIndex = nDisplayIndex;
        }

        /// <summary>
        /// The display index from the string, if present, replaces the nDisplayIndex argument.
        /// Fields beyond the fourth are ignored.
        /// </summary>
        internal void LoadInitString(string sInitString, int nDisplayIndex)
        {
            // Set first so that strings with fewer than four fields keep the given index.
            m_nDisplayIndex = nDisplayIndex;

            string[] aPropList = sInitString.Split(SEPARATOR);
            int nPropCount = aPropList.Length;
            for(int i = 0; i < nPropCount; ++i)
            {
                string sValue = aPropList[i];
                switch(i)
                {
                    case 0 :
                        m_sTag = sValue;
                        break;
                    case 1 :
                        // Any value other than "1" counts as hidden.
                        m_fVisible = (sValue == "1");
                        break;
                    case 2 :
                        // TryParse sets the width to 0 when parsing fails, so a bad field wipes
                        // the default width instead of keeping it.
                        int.TryParse(sValue, out m_nWidth);
                        break;
                    case 3 :
                        int.TryParse(sValue, out m_nDisplayIndex);
                        break;
                }
            }
        }

        internal static string GetInitStringTag(string sInitString)
        {
            // Tag is the first in the list, if it exists at all...
            string sTag = null;

            // Null input throws. A string with no separator, or one starting with it, gives null,
            // even when it holds a bare tag.
            int nSepPos = sInitString.IndexOf(SEPARATOR);
            if (nSepPos > 0)
            {
                sTag = sInitString.Substring(0, nSepPos);
            }

            return sTag;
        }


        public override string ToString()
        {
            StringBuilder aSB = new StringBuilder();
            aSB.Append(m_sTag);
            aSB.Append(SEPARATOR);
            aSB.Append( m_fVisible ? "1" : "0");
            aSB.Append(SEPARATOR);
            aSB.Append(m_nWidth);
            // A negative display index is left out, so reading it back keeps the index passed to
            // LoadInitString.
            if (m_nDisplayIndex >= 0)
            {
                aSB.Append(SEPARATOR);
                aSB.Append(m_nDisplayIndex);
            }
            return aSB.ToString();
        }

    }
    
    
    /// <summary>
    /// A further description for a table column, referenced from one or more TableLayout instances.
    /// </summary>
    /// <remarks>
    /// The TableColumnInfo defines properties for columns that are specific to a particular list 
    /// implementation. For example the CategoryId is a database value that is NOT used for 
    /// input from the user.
    /// </remarks>
    /// <seealso cref="TableColumn"/>
    /// <seealso cref="TableLayout"/>
    public sealed class TableColumnInfo
    {
        private string m_sTag;
        private string m_sDisplayName;
        private int m_nDefaultWidth;

        private TableColumnDataType m_nDataType;
        private TableColumnDisplayStyle m_nDisplayStyle;

        private AcctTypes m_nDefaultVisibilityAcctTypes;


        /// <summary>
        /// Initializes an instance of <see cref ="TableColumnInfo"/>.
        /// </summary>
        /// <param name="sTag">The tag which serves as identifier</param>
        /// <param name="nDefaultWidth">The default width</param>
        /// <param name="nDataType">The data type of that column</param>
        /// <param name="nDisplayStyle">The display style of that column</param>
        /// <param name="nDefaultVisibility">The account types for which the column is visible by default</param>
        internal TableColumnInfo(string sTag, 
                     int nDefaultWidth, 
                     TableColumnDataType nDataType,
                     TableColumnDisplayStyle nDisplayStyle,
                     AcctTypes nDefaultVisibility)
        {
            m_sTag = sTag;
            // The display name is looked up once, when the column info is created, with the tag as
            // the text key.
            m_sDisplayName = Galvira.Util.Txt.Get(sTag);
            m_nDefaultWidth = nDefaultWidth;

            m_nDataType = nDataType;
            m_nDisplayStyle = nDisplayStyle;

            m_nDefaultVisibilityAcctTypes = nDefaultVisibility;
        }



        /// <summary>
        /// Tag are i.e. 'a','b','c' etc
        /// </summary>
        public string Tag
        {
            get { return m_sTag; }
        }

        /// <summary>
        /// DisplayName are the names on the HeaderText (aka 'Account Code')
        /// </summary>
        public string DisplayName
        {
            get { return m_sDisplayName; }
        }


        public int DefaultWidth
        {
            get { return m_nDefaultWidth; }
        }

        public AcctTypes DefaultVisibilityAcctTypes
        {
            get { return m_nDefaultVisibilityAcctTypes; }
        }

          /// <summary>
        /// Datatypes are i.e. text, integer, currency, icon etc
        /// </summary>
        public TableColumnDataType DataType
        {
            get { return m_nDataType; }
        }

        /// <summary>
        /// DisplayStyle is for example Right Aligned, bold etc
        /// </summary>
        public TableColumnDisplayStyle DisplayStyle
        {
            get { return m_nDisplayStyle; }
        }


        public string FormatValue(object aValue)
        {
            string sValue = String.Empty;

            if (aValue != null)
            {
                switch (m_nDataType)
                {
                    case TableColumnDataType.Icon:
                        break;
                    case TableColumnDataType.Integer:
                        // "D" works only for integer types. Any other boxed value, such as a
                        // decimal, makes String.Format throw a FormatException.
                        sValue = String.Format("{0:D}", aValue);
                        break;
                    case TableColumnDataType.Currency:
                        // Uses the current culture with two decimals, for example 1234.5 gives
                        // "1,234.50" in en-US.
                        sValue = String.Format("{0:N2}", aValue);
                        break;
                    case TableColumnDataType.Date:
                        // An unboxing cast: a value that is not a DateTime throws an
                        // InvalidCastException. DateTime.MinValue is treated as no date and shows
                        // as empty.
                        DateTime itemDate = (DateTime)aValue;
                        sValue = (itemDate == DateTime.MinValue) ? String.Empty : String.Format("{0:d}", itemDate);
                        break;
                    default:
                        sValue = aValue.ToString();
                        break;
                }
            }
            return sValue;
        }
    }

    /// <summary>
    /// Meta data for a table.
    /// </summary>
    public class TableInfo : System.Collections.ObjectModel.ReadOnlyCollection<TableColumnInfo>
    {
        ///<summary>
        /// Creates a new instance of <see cref="TableInfo" />. Only called by subclasses.
        ///</summary>
        internal TableInfo()
            : base(new List<TableColumnInfo>())
        {
        }


        /// <summary>
        /// Overloaded method to create and add a TableColumnInfo instance and add directly to assinged TableColumns collection .
        /// </summary>
        /// <param name="sTag">Tag for column</param>
        /// <param name="nDefaultWidth">Width of column</param>
        /// <param name="nType">Type of column</param>
        /// <param name="nStyle">Syle of column</param>
		/// <param name="nDefaultVisibilityAcctTypes"><see cref="AcctTypes"/>For Bank Accounts and type of TableLayout</param>
        internal void Add(string sTag, 
                         int nDefaultWidth, 
                         TableColumnDataType nType = TableColumnDataType.Text,
                         TableColumnDisplayStyle nStyle = TableColumnDisplayStyle.Plain,
                         AcctTypes nDefaultVisibilityAcctTypes = AcctTypes.None) 
        {
            // Only a Plain style is replaced by a type default, so an explicit style always wins.
            // Currency and Integer are right-aligned and Icon is centred.
            if (nStyle == TableColumnDisplayStyle.Plain)
            {
                switch (nType)
                {
                    case TableColumnDataType.Currency:
                    case TableColumnDataType.Integer:
                        nStyle = TableColumnDisplayStyle.AlignRight;
                        break;
                    case TableColumnDataType.Icon:
                        nStyle = TableColumnDisplayStyle.AlignCenter;
                        break;
                }
            }

            TableColumnInfo aColumnInfo = new TableColumnInfo(sTag, nDefaultWidth, nType, nStyle, nDefaultVisibilityAcctTypes);
            // Items is the list passed to the base constructor, so TableInfo can add columns while
            // callers see only a read-only collection.
            Items.Add(aColumnInfo);
        }
    }
}
