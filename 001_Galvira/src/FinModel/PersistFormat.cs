namespace Galvira.FinModel
{
    /// <summary>
    /// File formats for Persist, suitable for passing between Android activities.
    /// Different from file formats supported by File.Import and File.Export.
    /// </summary>
    public enum PersistFormat
    {
        /// <summary>
        /// These numeric values may be passed between activities, so keep them fixed.
        /// </summary>
        Raw = 0,
        Xml = 1,
        Bin = 2,
    }
}
