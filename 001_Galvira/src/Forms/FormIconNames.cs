namespace Galvira.Forms
{
    /// <summary>
    /// Names of icons used in forms.
    /// </summary>
    public static class FormIconNames
    {
        /// <summary>
        /// These values name icon resources and must match the resource names exactly.
        /// </summary>
        public const string STATUS_SUCCESS = "status_success";
        public const string STATUS_INFO = "status_info";
        public const string STATUS_WARN = "status_warn";
        public const string STATUS_FAIL = "status_fail";
    }
}
