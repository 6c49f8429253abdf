namespace Cognex.VS.GC.FactoryFloorProtocol
{
    /// <summary>
    /// A service that talks to a PLC (see PLCReader).
    /// </summary>
    public interface ICogPLCService
    {
    }
}
