namespace Cognex.VS.GC.FactoryFloorProtocol
{
    /// <summary>
    /// Why the connection state changed (see ConnectionStateChangedEventArgs).
    /// </summary>
    public enum ConnectionStateChangedReason
    {
    }
}
