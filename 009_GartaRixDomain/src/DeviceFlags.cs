/*
 * Device option bits, one bit per member, combined with bitwise OR; for example,
 * PrintDeliveryReport | Encryption is 1 + 32 = 33.
 */
using System;

namespace GartaRix.Domain
{
    [Flags]
    public enum DeviceFlags
    {
        PrintDeliveryReport = 1 << 0,
        PrintReceivedFax = 1 << 1,
        RemotePrintServiceEnable = 1 << 2,
        AllowRemotePrint = 1 << 3,
        EmailDerliveryReport = 1 << 4,
        Encryption = 1 << 5,
        EncryptionRequired = 1 << 6,
        AttachThumbnail = 1 << 7,
        OverrideCSID = 1 << 8,
        OverrideSenderEmailToFax = 1 << 9,
    }
}
