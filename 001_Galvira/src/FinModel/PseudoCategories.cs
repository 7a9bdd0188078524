using System;

namespace Galvira.FinModel
{
    /// <summary>
    /// Pseudo categories.
    /// </summary>
    [Flags]
    public enum PseudoCategories
    {
        /// <summary>
        /// These are bit flags, so one category may be marked with several pseudo categories at
        /// once.
        /// </summary>
        None = 0,
        Root = 1,
        Need = 2,
        Auto = 4,
        Omit = 8,

        /// <summary>
        /// The person's categories with the root, as a parent is chosen.
        /// </summary>
        UserCategoriesMask = Root,
        // The category pickers' names for the automatic (suggested) category.
        Suggested = Auto, Categorizer = Auto, AutoIndustry = Auto,
        // The main screen's names for the "not assigned" (left out) category.
        NotAssigned = Omit, External = Omit,
    }
}
