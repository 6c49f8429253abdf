/*
 * Verification outcomes as flags; Overtime combines with a base outcome, so Overtime_Fail is
 * 0x0010 | 0x0002 = 0x0012.
 */
using System;

namespace Cognex.PLCDirect
{
    [Flags]
    public enum VerifyResult
    {
        Unknown = 0x0000,
        Pass = 0x0001,
        Fail = 0x0002,
        False_Accept = 0x0004,
        False_Reject = 0x0008,
        Overtime = 0x0010,
        Overtime_Pass = Overtime | Pass,
        Overtime_Fail = Overtime | Fail,
        Overtime_False_Accept = Overtime | False_Accept,
        Overtime_False_Reject = Overtime | False_Reject
    }
}
