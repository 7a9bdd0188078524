namespace Galvira.Forms
{
    /// <summary>
    /// Request codes of forms that a host opens by number; they come back in the host's
    /// OnActivityResult and stay apart from the hosts' own request codes.
    /// </summary>
    public static class FormID
    {
        public const int TotalsSettings = 101;
    }
}
