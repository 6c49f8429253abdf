namespace Cognex.VS.GC.FactoryFloorProtocol
{
    /// <summary>
    /// State of the router (see RouterNotificationEventArgs).
    /// </summary>
    public enum RouterState
    {
    }
}
