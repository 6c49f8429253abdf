namespace Cognex.VS.GC.FactoryFloorProtocol.Mitsubishi
{
    /// <summary>
    /// PLC devices by name; each value is the device code sent in a binary MC protocol request.
    /// X, Y, B, W, SB and SW are numbered in hexadecimal, the others in decimal.
    /// </summary>
    public enum PlcDeviceType
    {
        /// <summary> Internal relay (bit) </summary>
        M = 0x90,
        /// <summary> Special relay (bit) </summary>
        SM = 0x91,
        /// <summary> Latch relay (bit) </summary>
        L = 0x92,
        /// <summary> Annunciator (bit) </summary>
        F = 0x93,
        /// <summary> Edge relay (bit) </summary>
        V = 0x94,
        /// <summary> Input (bit, hexadecimal) </summary>
        X = 0x9C,
        /// <summary> Output (bit, hexadecimal) </summary>
        Y = 0x9D,
        /// <summary> Link relay (bit, hexadecimal) </summary>
        B = 0xA0,
        /// <summary> Link special relay (bit, hexadecimal) </summary>
        SB = 0xA1,
        /// <summary> Data register (word) </summary>
        D = 0xA8,
        /// <summary> Special register (word) </summary>
        SD = 0xA9,
        /// <summary> File register, block switching (word) </summary>
        R = 0xAF,
        /// <summary> File register, serial numbers (word) </summary>
        ZR = 0xB0,
        /// <summary> Link register (word, hexadecimal) </summary>
        W = 0xB4,
        /// <summary> Link special register (word, hexadecimal) </summary>
        SW = 0xB5,
        /// <summary> Timer contact, coil, current value </summary>
        TC = 0xC0,
        TS = 0xC1,
        TN = 0xC2,
        /// <summary> Counter contact, coil, current value </summary>
        CC = 0xC3,
        CS = 0xC4,
        CN = 0xC5,
        /// <summary> Index register (word) </summary>
        Z = 0xCC
    }
}
