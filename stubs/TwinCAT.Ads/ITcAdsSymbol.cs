// Stand-in for the TwinCAT.Ads client library, written from the product's callers (Cognex.PLCDirect).
namespace TwinCAT.Ads
{
    /// <summary>
    /// Where a PLC symbol lives and how many bytes it takes.
    /// </summary>
    public interface ITcAdsSymbol
    {
        long IndexGroup { get; }
        long IndexOffset { get; }
        int Size { get; }
    }
}
