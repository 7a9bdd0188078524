using System;

namespace Galvira.Forms
{
    /// <summary>
    /// An entry of a selector or list box that stands for an object.
    /// </summary>
    public interface IFormSelectorItem
    {
        object Object { get; }
    }

    /// <summary>
    /// How a selector item behaves and shows.
    /// </summary>
    [Flags]
    public enum FormSelectorItemFlags
    {
        Default = 0,
        Selectable = 0x0001,
        Activatable = 0x0002,
        AcceptImmediately = 0x0004,
        AccessoryNone = 0x0008,
        LoosingHighlight = 0x0010,
        CanConvert = 0x0020,
        CanCopy = 0x0040,
        Removable = 0x0080,
        IsExpandable = 0x0100,
        EnabledBit = 0x0200,
        VisibleBit = 0x0400,
        Key = 0x0800,
        Data = 0x1000,

        // The callers' other names for these flags.
        IsSelectable = Selectable,
        Enabled = EnabledBit,
        Visible = VisibleBit,
        VisibleChoice = VisibleBit,
    }

    /// <summary>
    /// How a selector or list box shows its items and what the user can do with them.
    /// </summary>
    [Flags]
    public enum FormSelectorComponentFlags
    {
        CanSelect = 0x0001,
        CanCreate = 0x0002,
        CanRemove = 0x0004,
        NoSelection = 0x0008,
        ImmediateSelect = 0x0010,
        AcceptImmediately = 0x0020,
        SelectAlways = 0x0040,
        EnableActivateAccessory = 0x0080,
        AccessoryNone = 0x0100,
        CenterSingleLine = 0x0200,
        LineTwo = 0x0400,
        ShowDetails = 0x0800,
        IsCollapsed = 0x1000,
        SelectorView = 0x2000,
    }

    /// <summary>
    /// An entry of a selector or list box: the object it stands for, its texts and its icon. A
    /// selector shows the primary text, which is the object's own text when none is given.
    /// </summary>
    public class FormSelectorItem : IFormSelectorItem
    {
        public FormSelectorItem(object aObject, string sPrimaryText = null, string sSecondaryText = null, string sIconName = null,
            string sExtraText = null, FormSelectorItemFlags nFlags = FormSelectorItemFlags.Default)
        {
            Object = aObject;
            PrimaryText = sPrimaryText ?? aObject?.ToString();
            SecondaryText = sSecondaryText;
            IconName = sIconName;
            ExtraText = sExtraText;
            Flags = nFlags;
        }

        public object Object { get; private set; }
        public string PrimaryText { get; set; }
        public string SecondaryText { get; set; }
        public string IconName { get; set; }
        public string ExtraText { get; set; }
        public FormSelectorItemFlags Flags { get; set; }

        public override string ToString()
        {
            return PrimaryText;
        }
    }

    /// <summary>
    /// The index of the list box item an event is about.
    /// </summary>
    public class FormSelectorIndexEventArgs : EventArgs
    {
        public FormSelectorIndexEventArgs(int nIndex)
        {
            Index = nIndex;
        }

        public int Index { get; private set; }
    }
}
