/*
 * Flags giving why a PLC link dropped. Each specific reason also carries UserActionRequired or
 * AutoReconnect, so one bit test suffices; for example, ConnectionLost is 0x0022.
 */
using System;

namespace Cognex.PLCDirect
{
    [Flags]
    public enum PLCDisconnectReason
    {
        Unknown = 0x0000,
        UserActionRequired = 0x0001,
        AutoReconnect = 0x0002,

        TagWriteFailure = 0x0010 | UserActionRequired,

        ConnectionLost = 0x0020 | AutoReconnect,

        DriverOrLicensing = 0x0040 | UserActionRequired,

        RequestedStop = 0x0080 | UserActionRequired,

        Error = 0x0100 | UserActionRequired
    }
}
