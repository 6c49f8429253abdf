// Stand-in for the TwinCAT.Ads client library, written from the product's callers (Cognex.PLCDirect).
namespace TwinCAT.Ads
{
    /// <summary>
    /// State of the ADS device. Invalid is the default, so a first Run or Stop counts as a change.
    /// </summary>
    public enum AdsState
    {
        Invalid,
        Run,
        Stop
    }

    /// <summary>
    /// What ReadState returns: the ADS state and the device-specific state.
    /// </summary>
    public struct StateInfo
    {
        public StateInfo(AdsState adsState, short deviceState)
        {
            AdsState = adsState;
            DeviceState = deviceState;
        }

        public AdsState AdsState { get; }
        public short DeviceState { get; }
    }
}
