namespace Cognex.VS.GC.FactoryFloorProtocol.Mitsubishi
{
    /// <summary>
    /// Number of 16-bit words a value takes in the PLC.
    /// </summary>
    public enum DeviceSize
    {
        WORD = 1,
        DWORD = 2
    }
}
