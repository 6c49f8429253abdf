// Stand-in for the TwinCAT.Ads client library, written from the product's callers (Cognex.PLCDirect).
using System;

namespace TwinCAT.Ads
{
    public enum AdsErrorCode
    {
        NoError = 0,
        /// <summary>
        /// After NoError these members count up from 1 here, unlike TwinCAT.Ads, where each member
        /// carries its own ADS error number.
        /// </summary>
        ClientPortNotOpen,
        ClientSyncTimeOut,
        DeviceSymbolNotFound,
        DeviceSymbolVersionInvalid,
        DeviceInvalidOffset,
        DeviceInvalidSize,
        DeviceNotifyHandleInvalid
    }

    public class AdsErrorException : Exception
    {
        public AdsErrorException(string message, AdsErrorCode errorCode)
            : base($"{message} ({errorCode})")
        {
            ErrorCode = errorCode;
        }

        public AdsErrorCode ErrorCode { get; }
    }
}
