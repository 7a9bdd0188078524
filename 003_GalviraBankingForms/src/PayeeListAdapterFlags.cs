/*
 * Bit flags selecting which actions and icons a payee list adapter shows; combine them with
 * bitwise OR.
 */
#region PayeeListAdapterFlags

using System;

namespace Galvira.BankingForms
{
    [Flags]
    public enum PayeeListAdapterFlags
    {
        None = 0x0000,

        WithActionAddPayee = 0x0001,
        WithActionScanQR = 0x0002,
        WithActionPhoto = 0x0004,
        WithActionClipboard = 0x0008,
        WithRemittIcon = 0x0100,

        /// <summary>
        /// Add, QR scan, photo and remitt icon together, 0x0001|0x0002|0x0004|0x0100 = 0x0107;
        /// clipboard, 0x0008, is not included.
        /// </summary>
        ViewPayees = WithActionAddPayee | WithActionScanQR | WithActionPhoto | WithRemittIcon,

        // The names the payees views use for these flags.
        Add = WithActionAddPayee,
        QRScan = WithActionScanQR,
        Camera = WithActionPhoto,
        Remitt = WithRemittIcon,
        OmitAll = ViewPayees,
    }
}

#endregion // PayeeListAdapterFlags
