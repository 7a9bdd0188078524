namespace Galvira.FinModel
{
    /// <summary>
    /// Status of a TAN list.
    /// </summary>
    public enum TanListStatus
    {
        /// <summary>
        /// Active is 0 and so the default for a new list.
        /// </summary>
        Active = 0,
        Inactive,
        Blocked,
        Superseded,
    }

    /// <summary>
    /// Status of a single TAN.
    /// </summary>
    public enum TanStatus
    {
        /// <summary>
        /// Available is 0, so a TAN counts as unused until it is marked Used.
        /// </summary>
        Available = 0,
        Used,
        Unused = Available,
    }
}
