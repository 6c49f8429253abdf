namespace Cognex.VS.GC.FactoryFloorProtocol
{
    /// <summary>
    /// State of a PLCReader's polling.
    /// </summary>
    public enum SLMPServiceState
    {
        /// <summary> Polling has stopped </summary>
        Stop = 0,
        /// <summary> Polling </summary>
        Run = 1,
        /// <summary> A polling pass failed </summary>
        Exception = 2,
    }
}
