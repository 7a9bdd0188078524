using System;
using Android.Views;
using Android.Widget;

namespace Galvira.Forms
{
    /// <summary>
    /// A list of items shown in the form, one row each (primary and secondary text). A tap selects
    /// the item; with CanCreate a last row creates a new item, with CanRemove a long press removes
    /// one. A mandatory list box needs a selected item.
    /// </summary>
    public class FormListBoxComponent : FormComponentImpl
    {
        private LinearLayout m_aListLayout;
        private FormSelectorItem[] m_vItems = new FormSelectorItem[0];
        private int m_nSelectedIndex = -1;

        public FormListBoxComponent(FormPanelImpl aForm, LinearLayout aListLayout) : base(aForm)
        {
            m_aListLayout = aListLayout;
        }

        public event EventHandler<FormSelectorIndexEventArgs> ItemSelected;
        public event EventHandler<FormSelectorIndexEventArgs> ItemRemoved;
        public event EventHandler CreateNewItem;

        public FormSelectorComponentFlags Flags { get; set; }
        public int MinVisibleItems { get; set; }
        public int MaxVisibleItems { get; set; }
        public string CreateItemText { get; set; }
        public string RemoveItemText { get; set; }

        /// <summary>
        /// Setting the items clears the selection.
        /// </summary>
        public FormSelectorItem[] Items
        {
            get { return m_vItems; }
            set
            {
                m_vItems = value ?? new FormSelectorItem[0];
                m_nSelectedIndex = -1;
                _BuildRows();
                Form.FormRevalidateComponents();
            }
        }

        public int SelectedIndex
        {
            get { return m_nSelectedIndex; }
            set
            {
                m_nSelectedIndex = (value >= 0 && value < m_vItems.Length) ? value : -1;
                _UpdateRows();
                Form.FormRevalidateComponents();
            }
        }

        public FormSelectorItem SelectedItem
        {
            get { return (m_nSelectedIndex >= 0) ? m_vItems[m_nSelectedIndex] : null; }
        }

        protected override string GetText()
        {
            return SelectedItem?.PrimaryText;
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            m_aListLayout.Enabled = EffectiveEnabled;
            base.OnEnabledChanged(e);
        }

        private void _BuildRows()
        {
            m_aListLayout.RemoveAllViews();
            for (int i = 0; i < m_vItems.Length; i++)
            {
                int nIndex = i;
                View aRow = _AddRow(m_vItems[i].PrimaryText, m_vItems[i].SecondaryText);
                aRow.Click += (a, e) => _Select(nIndex);
                if ((Flags & FormSelectorComponentFlags.CanRemove) != 0)
                    aRow.LongClick += (a, e) => _Remove(nIndex);
            }
            if ((Flags & FormSelectorComponentFlags.CanCreate) != 0)
            {
                View aRow = _AddRow(CreateItemText, null);
                aRow.Click += (a, e) => CreateNewItem?.Invoke(this, EventArgs.Empty);
            }
            _UpdateRows();
        }

        private View _AddRow(string sPrimaryText, string sSecondaryText)
        {
            View aRow = Form.Inflater.Inflate(Android.Resource.Layout.SimpleListItem2, m_aListLayout, false);
            ((TextView)aRow.FindViewById(Android.Resource.Id.Text1)).Text = sPrimaryText;
            TextView aSecondary = (TextView)aRow.FindViewById(Android.Resource.Id.Text2);
            aSecondary.Text = sSecondaryText;
            aSecondary.Visibility = (sSecondaryText == null) ? ViewStates.Gone : ViewStates.Visible;
            m_aListLayout.AddView(aRow);
            return aRow;
        }

        private void _UpdateRows()
        {
            for (int i = 0; i < m_vItems.Length && i < m_aListLayout.ChildCount; i++)
                m_aListLayout.GetChildAt(i).Activated = (i == m_nSelectedIndex);
        }

        private void _Select(int nIndex)
        {
            if (!EffectiveEnabled)
                return;
            SelectedIndex = nIndex;
            ItemSelected?.Invoke(this, new FormSelectorIndexEventArgs(nIndex));
        }

        private void _Remove(int nIndex)
        {
            if (!EffectiveEnabled)
                return;
            ItemRemoved?.Invoke(this, new FormSelectorIndexEventArgs(nIndex));
            FormSelectorItem[] vItems = new FormSelectorItem[m_vItems.Length - 1];
            Array.Copy(m_vItems, 0, vItems, 0, nIndex);
            Array.Copy(m_vItems, nIndex + 1, vItems, nIndex, vItems.Length - nIndex);
            Items = vItems;
        }
    }
}
