/*
 * Double-precision tag; bit-level SetValue returns false for double.
 */
namespace Cognex.PLCDirect
{
    public class LRealTag : GenericNumericTag<double> { }
}
