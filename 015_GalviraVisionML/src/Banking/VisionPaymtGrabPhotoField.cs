/*
 * Names the fields read from a remittance document and maps each one to a localized caption
 * through Txt.Get.
 */
namespace Galvira.VisionML.Banking
{
    /// <summary>
    /// Fields to be enquired from a remittance document (or its photo).
    /// </summary>
    public enum VisionPaymtGrabPhotoFieldKind
    {
        None,
        PayeeName,
        PayeeIban,
        InvoiceNumber,
        ClientNumber,
        Amount,
    }

    public static class VisionPaymtGrabPhotoField
    {
        /// <summary>
        /// None and any value outside the five named fields return null, so callers must handle a
        /// missing caption. ClientNumber uses the CustomerNumber text key.
        /// </summary>
        public static string GetFieldCaption(VisionPaymtGrabPhotoFieldKind nKind)
        {
            switch (nKind)
            {
                case VisionPaymtGrabPhotoFieldKind.PayeeName: return Txt.Get("VisionPaymtGrabPhotoField_PayeeName");
                case VisionPaymtGrabPhotoFieldKind.PayeeIban: return Txt.Get("VisionPaymtGrabPhotoField_PayeeIban");
                case VisionPaymtGrabPhotoFieldKind.InvoiceNumber: return Txt.Get("VisionPaymtGrabPhotoField_InvoiceNumber");
                case VisionPaymtGrabPhotoFieldKind.ClientNumber: return Txt.Get("VisionPaymtGrabPhotoField_CustomerNumber");
                case VisionPaymtGrabPhotoFieldKind.Amount: return Txt.Get("VisionPaymtGrabPhotoField_Amount");
                default: return null;
            }
        }
    }
}
