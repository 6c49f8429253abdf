namespace Cognex.VS.GC.FactoryFloorProtocol
{
    /// <summary>
    /// Result of a PLCReader request.
    /// </summary>
    public enum SLMPErrorCode
    {
        /// <summary> Success </summary>
        NoError = 0,
        /// <summary> Success (the name SLMPPLCServer uses) </summary>
        ErrorNone = NoError,
        /// <summary> Unknown handle or no polling list </summary>
        InternalError = 1,
        /// <summary> The PLC's symbols changed; notifications must be added again </summary>
        DeviceSymbolVersionInvalid = 2,
    }
}
