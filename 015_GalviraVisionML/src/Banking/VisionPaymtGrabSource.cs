/*
 * Records which decoder or input kind produced a payment grab.
 */
namespace Galvira.VisionML.Banking
{
    public enum VisionPaymtGrabSource
    {
        Unknown,
        SepaQrCode,
        Bezahlcode,
        Text,
        PhotoRemitt,
        SupaUri,
    }
}
