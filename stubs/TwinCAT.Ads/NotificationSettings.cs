// Stand-in for the TwinCAT.Ads client library, written from the product's callers (Cognex.PLCDirect).
namespace TwinCAT.Ads
{
    public enum AdsTransMode
    {
        OnChange
    }

    /// <summary>
    /// How a device notification is sent. The stand-in ignores it: every write of a symbol
    /// sends its notifications at once.
    /// </summary>
    public class NotificationSettings
    {
        public NotificationSettings(AdsTransMode transMode, int cycleTime, int maxDelay)
        {
        }
    }
}
