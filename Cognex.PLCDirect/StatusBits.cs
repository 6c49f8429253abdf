using System;

namespace Cognex.PLCDirect
{
    /// <summary>
    /// 16-bit status word. The values are bit masks, so several statuses can be set at once.
    /// </summary>
    [Flags]
    public enum StatusBits : ushort
    {
        Online = 0x0001,  // Bit 0
        Toggle = 0x0002,  // Bit 1
        SaveError = 0x0004, // Bit 2
        Busy = 0x0008,  // Bit 3
        QualitySubmitErr = 0x0010, // Bit 4
        ImageError = 0x0020, // Bit 5
        TriggerReady = 0x0040, // Bit 6
        ExposureComplete = 0x0080, // Bit 7
        Bit8NotUsed = 0x0100, // Bit 8 => Junk
        Bit9NotUsed = 0x0200, // Bit 9 => Junk
        GlobalPass = 0x0400, // Bit 10
        GlobalFail = 0x0800, // Bit 11
        ResultsReady = 0x1000, // Bit 12
        LightingNOK = 0x2000, // Bit 13 => Junk
        TurnLightOn = 0x4000, // Bit 14 => Junk
        Bit15NotUsed = 0x8000 // Bit 15
    }
}
