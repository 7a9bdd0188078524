using System;
using System.Collections.Generic;

namespace Galvira.Forms
{
    /// <summary>
    /// Form text component based on selecting one out of several texts.
    /// </summary>
    public abstract class FormSelectorComponent : FormComponentImpl
    {
        /// <summary>
        /// Texts and items are parallel arrays: the text at an index is shown for the item at the
        /// same index. SetItems does not check that the two lengths agree.
        /// </summary>
        private String[] m_vTexts;
        private Object[] m_vItems;

        /// <summary>
        /// Initializes a new instance of the <see cref="FormSelectorComponent"/> class.
        /// </summary>
        /// <param name="aPanel">The form panel that this form component is a child of.</param>
        public FormSelectorComponent(FormPanelImpl aPanel) : base(aPanel)
        {
        }
        
        /// <summary>
        /// Gets the list of standard texts.
        /// </summary>
        /// <value>List of standard texts.</value>
        public String[] Texts
        {
            get { return m_vTexts; }
        }

        /// <summary>
        /// Gets the list of internal items.
        /// </summary>
        /// <value>List of internal items.</value>
        public Object[] Items
        {
            get { return m_vItems; }
        }

        /// <summary>
        /// Gets the number of available selector items.
        /// </summary>
        /// <value>Number of available selector items.</value>
        public Int32 ItemCount
        {
            get
            {
                Int32 n = m_vItems != null ? m_vItems.Length : 0;
                return n;
            }
        }

        /// <summary>
        /// Index of currently selected item. -1 if no item is selected.
        /// </summary>
        /// <value>Index of currently selected item.</value>
        public abstract Int32 SelectedIndex { get; set; }

        /// <summary>
        /// Gets or sets the current selected item.
        /// </summary>
        /// <value>Current selected item if found in the internal list. Otherwise null.</value>
        public Object SelectedItem
        {
            get
            {
                if (m_vItems == null)
                    return null;
                Int32 n = SelectedIndex;
                // SelectedIndex is an index into the items as well as the texts, so it is
                // range-checked against the items array separately.
                if (0 <= n && n < m_vItems.Length)
                    return m_vItems[n];
                return null;
            }
            set
            {
                // An item that is not found gives -1, which clears the selection.
                SelectedIndex = FindItem(value);
                // Selection affects validity, for example of a mandatory selector, so every
                // component is revalidated after it changes.
                Form.FormRevalidateComponents();
            }
        }
        
        /// <summary>
        /// The object of the selected item: for an IFormSelectorItem the object it stands for,
        /// else the item itself; null when nothing (or the null choice) is selected.
        /// </summary>
        public Object SelectedObject
        {
            get
            {
                Object aItem = SelectedItem;
                IFormSelectorItem aSelectorItem = aItem as IFormSelectorItem;
                return (aSelectorItem != null) ? aSelectorItem.Object : aItem;
            }
            set
            {
                SelectedIndex = FindObject(value);
                Form.FormRevalidateComponents();
            }
        }

        /// <summary>
        /// The text of the leading choice that stands for no object (shown by a selector that is
        /// not mandatory); null shows the "please select" prompt.
        /// </summary>
        public String NullChoiceText { get; set; }

        public FormSelectorComponentFlags Flags { get; set; }

        /// <summary>
        /// Raised, as ItemSelected, when the selection has changed.
        /// </summary>
        public event EventHandler SelectedIndexChanged
        {
            add { ItemSelected += value; }
            remove { ItemSelected -= value; }
        }

        /// <summary>
        /// The index of the item that stands for the given object (see SelectedObject), or -1.
        /// </summary>
        public Int32 FindObject(Object aObject)
        {
            if (m_vItems != null)
            {
                for (Int32 i = 0; i < m_vItems.Length; i++)
                {
                    IFormSelectorItem aSelectorItem = m_vItems[i] as IFormSelectorItem;
                    Object aItemObject = (aSelectorItem != null) ? aSelectorItem.Object : m_vItems[i];
                    if (Object.Equals(aItemObject, aObject))
                        return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Sets texts that are their own items.
        /// </summary>
        public void SetStrings(String[] vsTexts)
        {
            SetItems(vsTexts, vsTexts);
        }

        /// <summary>
        /// Sets objects, each wrapped in a selector item showing its own text; null sets an empty list.
        /// </summary>
        public void SetObjects(Object[] vItems)
        {
            SetItems(Array.ConvertAll(vItems ?? new Object[0], aItem => (Object)new FormSelectorItem(aItem)));
        }

        /// <summary>
        /// Adds an item at the end of the list.
        /// </summary>
        public void AddItem(String sText, Object aItem)
        {
            List<String> vTexts = new List<String>(m_vTexts ?? new String[0]);
            List<Object> vItems = new List<Object>(m_vItems ?? new Object[0]);
            vTexts.Add(sText);
            vItems.Add(aItem);
            SetItems(vTexts.ToArray(), vItems.ToArray());
        }

        /// <summary>
        /// Gets the text of the selected item.
        /// </summary>
        /// <returns>The selected item. Null if none is selected.</returns>
        protected sealed override String GetText()
        {
            if (m_vTexts == null)
                return null;
            Int32 i = SelectedIndex;
            if (0 <= i && i < m_vTexts.Length)
                return m_vTexts[i];
            return null;
        }
        
        /// <summary>
        /// Selects the selector item with the specified text.
        /// </summary>
        /// <remarks>
        /// If the text is not found, no item is selected.
        /// </remarks>
        /// <param name="sText">Text of the item.</param>
        protected sealed override void SetText(String sText)
        {
            // Unknown or null text gives -1 and clears the selection rather than keeping the
            // previous one.
            SelectedIndex = FindText(sText);
        }


        /// <summary>
        /// Sets the items as a list built by the caller.
        /// </summary>
        public void SetItems(System.Collections.Generic.List<IFormSelectorItem> vItems)
        {
            SetItems(vItems.ToArray());
        }

        /// <summary>
        /// Gets the index of the selector item with the specified text.
        /// </summary>
        /// <returns>Index of the item in the standard text list. -1 if the text is not found.</returns>
        /// <param name="sText">Text of the item. Null is considered "not found".</param>
        public Int32 FindText(String sText)
        {
            Int32 i = -1;
            if (m_vTexts != null)
            {
                for (Int32 j = 0; j < m_vTexts.Length; j++)
                {
                    // Ordinal, case-sensitive comparison; the first match wins when texts repeat.
                    if (m_vTexts[j] == sText)       // "==" works even if both values are null
                    {
                        i = j;      // found
                        break;
                    }
                }
            }
            return i;
        }
        
        /// <summary>
        /// Gets the index of the specified selector item.
        /// </summary>
        /// <returns>Index of the item in the internal item list. -1 if the item is not found.</returns>
        /// <param name="aItem">Selector item.</param>
        public Int32 FindItem(Object aItem)
        {
            Int32 i = -1;
            if (m_vItems != null)
            {
                for (Int32 j = 0; j < m_vItems.Length; j++)
                {
                    // Null entries are compared by reference so that Equals is never called on
                    // null; a null item matches the first null entry.
                    if (m_vItems[j] == null)
                    {
                        if (aItem == null)
                        {
                            i = j;
                            break;
                        }
                        continue;
                    }
                    if (m_vItems[j].Equals(aItem))
                    {
                        i = j;
                        break;
                    }
                }
            }
            return i;
        }
        
        /// <summary>
        /// Sets the list of selector items and their text.
        /// </summary>
        /// <param name="vItems">List of selector items.</param>
        public void SetItems(params Object[] vItems)
        {
            // Texts come from each item's ToString; a null array or a null item throws here.
            String[] vTexts = new String[vItems.Length];
            for (Int32 i = 0; i < vItems.Length; i++)
            {
                Object item = vItems[i];
                vTexts[i] = item.ToString();
            }
            SetItems(vTexts, vItems);
        }

        /// <summary>
        /// Sets the list of texts and items.
        /// </summary>
        /// <example>
        /// // Enumeration type
        /// enum PaymentType { Payment, Debit, Transfer };
        /// // Texts and items
        /// String[] vTexts = new String[] { T["PaymentDebit"], T["Payment"], T["Transfer"] };
        /// PaymentType[] vItems = new PaymentType[] { PaymentType.Debit, PaymentType.Payment, PaymentType.Transfer };
        /// SetItems(vTexts, vItems);
        /// </example>
        /// <param name="vTexts">List of standard texts to show.</param>
        /// <param name="vItems">List of internal items.</param>
        public void SetItems(String[] vTexts, Object[] vItems)
        {
            m_vTexts = vTexts;
            m_vItems = vItems;
            // Subclasses rebuild their native view before the revalidation below, so validation
            // sees the new list.
            OnSetItems(m_vTexts, m_vItems);
            Form.FormRevalidateComponents();
        }

        /// <summary>
        /// Called when the texts and items have been set.
        /// </summary>
        /// <param name="vTexts">List of standard texts.</param>
        /// <param name="vItems">List of internal items.</param>
        protected abstract void OnSetItems(String[] vTexts, Object[] vItems);

        /// <summary>
        /// Occurs when item is selected in the selector.
        /// </summary>
        public event EventHandler ItemSelected;

        /// <summary>
        /// Raises the <see cref="ItemSelected"/> event.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected virtual void OnItemSelected(EventArgs e)
        {
            // Revalidation runs before listeners are notified, so handlers see the updated
            // validation state.
            Form.FormRevalidateComponents();
            if (ItemSelected != null)
                ItemSelected(this, e);
        }


    }
}
