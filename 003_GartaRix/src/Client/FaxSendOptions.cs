/*
 * Bit flags for sending a fax; combine them with '|', and zero means none is set.
 */
using System;

namespace GartaRix.Client
{
    [Flags]
    public enum FaxSendOptions
    {
        NoFaxHeader = 0x1,
        NativeDocument = 0x2,
        Encrypted = 0x4,
        Color = 0x8
    }
}
