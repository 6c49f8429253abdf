namespace Cognex.VS.GC.FactoryFloorProtocol.Mitsubishi
{
    /// <summary>
    /// MC protocol message frame, binary code.
    /// </summary>
    public enum McFrame
    {
        /// <summary> 3E frame: subheader 0x50 0x00 </summary>
        MC3E,
        /// <summary> 4E frame: subheader 0x54 0x00 and a serial number </summary>
        MC4E
    }
}
