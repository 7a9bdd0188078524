namespace Galvira.Forms
{
    /// <summary>
    /// Print an object from an Activity.
    /// </summary>
    /// <param name="aObject"></param>
    public delegate void FormActivityPrintDelegate(object aObject);
}
