using System;

namespace Galvira.Forms
{
    /// <summary>
    /// The accessory after a button, text field or combo box.
    /// </summary>
    public enum FormAccessory
    {
        /// <summary>
        /// None is 0, so controls show no accessory by default.
        /// </summary>
        None = 0,
        DropDown,
        Info,
        Action,
        Random,

        // The callers' other names for these accessories.
        Arrow = DropDown,
        HintLight = Info,
        Link = Action,
        RWD = Action,
    }
}
