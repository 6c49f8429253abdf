namespace Cognex.VS.GC.FactoryFloorProtocol
{
    /// <summary>
    /// PLC data type of a symbol (see MCPLCData.Datatype).
    /// </summary>
    public enum DatatypeId
    {
    }
}
