// Stand-in for the TwinCAT.Ads client library, written from the product's callers (Cognex.PLCDirect).
using System.IO;

namespace TwinCAT.Ads
{
    /// <summary>
    /// A fixed-length memory stream that ADS reads and notifications fill.
    /// </summary>
    public class AdsStream : MemoryStream
    {
        public AdsStream(int length)
            : base(new byte[length], 0, length, true, true)
        {
        }
    }
}
