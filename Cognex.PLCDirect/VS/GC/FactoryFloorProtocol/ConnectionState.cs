namespace Cognex.VS.GC.FactoryFloorProtocol
{
    /// <summary>
    /// The state of the PLC connection.
    /// </summary>
    public enum ConnectionState
    {
        /// <summary> PLC has not connected yet </summary> 
        None = 0,
        /// <summary> PLC has not connected yet </summary> 
        Unknown = 0,
        /// <summary> Disconnected </summary> 
        Disconnected = 1,
        /// <summary> Connected to PLC </summary> 
        Connected = 2,
        /// <summary> Connection lost </summary> 
        Lost = 3,
    }

}
