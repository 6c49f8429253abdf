/*
 * Single-precision tag; bit-level SetValue returns false for float.
 */
namespace Cognex.PLCDirect
{
    public class RealTag : GenericNumericTag<float> { }
}
